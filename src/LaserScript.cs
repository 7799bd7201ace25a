/*
 * Draws a two-point LineRenderer beam from a start point along a direction, cut short at the first
 * physics collider hit within the given length.
 */
using UnityEngine;

public class LaserScript : MonoBehaviour
{
    public float laserWidth = 0.1f;

    public float laserMaxLength = 5f;

    public LineRenderer laserLineRenderer;

    void Start()
    {

    }

    void Update()
    {

    }

    public void ShootLaserFromTargetPosition(Vector3 targetPosition, Vector3 direction, float length)
    {
        Ray ray = new Ray(targetPosition, direction);
        RaycastHit raycastHit;
        // This is the end point used when the raycast below hits nothing within length.
        Vector3 endPosition = targetPosition + (length * direction);

        if (Physics.Raycast(ray, out raycastHit, length))
        {
            endPosition = raycastHit.point;
        }

        laserLineRenderer.SetPosition(0, targetPosition);
        laserLineRenderer.SetPosition(1, endPosition);
    }
}
