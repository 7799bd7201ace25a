/*
 * Fires the attached Animator's "trig" trigger when Animate is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class NickNameCatchCount : MonoBehaviour
{
  public void Animate()
  {
    GetComponent<Animator>().SetTrigger("trig");
  }
}
