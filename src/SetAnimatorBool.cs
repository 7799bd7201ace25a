/*
 * Sets a named bool parameter on the assigned Animator to true or false from just the parameter
 * name.
 */
using UnityEngine;

public class SetAnimatorBool : MonoBehaviour
{
    public Animator animator;
    public void SetTrue(string param)
    {
        animator.SetBool(param, true);
    }
    public void SetFalse(string param)
    {
        animator.SetBool(param, false);
    }
}
