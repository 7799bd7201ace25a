using UnityEngine;

/// <summary>
/// The indicators helper's on-screen crosshair: while shown (show 1) it is pulled toward the
/// screen point of targetItem, the character that was spawned last. show is also its alpha when
/// the object has a CanvasGroup.
/// </summary>
public class MagneticCrosshair : MonoBehaviour
{
    public float show;
    public CatchItem targetItem;

    private void Update()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.alpha = show;
        }

        if (show <= 0f || targetItem == null || !targetItem.gameObject.activeInHierarchy)
        {
            return;
        }

        Camera camera = PhotonSingleton<CatchManager>.Instance.m_Camera;
        Vector3 screenPoint = camera.WorldToScreenPoint(targetItem.transform.position);

        // Points behind the camera have no place on screen.
        if (screenPoint.z > 0f)
        {
            transform.position = Vector2.Lerp(transform.position, screenPoint, .25f);
        }
    }
}
