/*
 * Every frame, shows the horizontal object when the screen is wider than it is tall, and the
 * vertical one otherwise. A square screen counts as vertical.
 */
using UnityEngine;

public class OrientationScript : MonoBehaviour
{
    public GameObject horizontal;
    public GameObject vertical;

    private void Update()
    {
        if (Screen.width > Screen.height)
        {
            horizontal.SetActive(true);
            vertical.SetActive(false);
        }
        else
        {
            horizontal.SetActive(false);
            vertical.SetActive(true);
        }
    }
}
