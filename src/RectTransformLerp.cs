/*
 * Moves a RectTransform part of the way toward another's anchors, offsets, pivot, size, position
 * and scale.
 */
using UnityEngine;

public class RectTransformLerp : MonoBehaviour
{
    /// <summary>
    /// Each property covers fraction t of its remaining gap. t 0 changes nothing and t 1 copies the
    /// target. With t 0.5, anchoredPosition (0,0) heading for (100,0) becomes (50,0).
    /// </summary>
    public static void Lerp(RectTransform targetObj, RectTransform targetValues, float t)
    {
        targetObj.anchorMax = Vector2.Lerp(targetObj.anchorMax, targetValues.anchorMax, t);
        targetObj.anchorMin = Vector2.Lerp(targetObj.anchorMin, targetValues.anchorMin, t);
        targetObj.offsetMax = Vector2.Lerp(targetObj.offsetMax, targetValues.offsetMax, t);
        targetObj.offsetMin = Vector2.Lerp(targetObj.offsetMin, targetValues.offsetMin, t);
        targetObj.pivot = Vector2.Lerp(targetObj.pivot, targetValues.pivot, t);
        targetObj.sizeDelta = Vector2.Lerp(targetObj.sizeDelta, targetValues.sizeDelta, t);
        targetObj.anchoredPosition = Vector2.Lerp(targetObj.anchoredPosition, targetValues.anchoredPosition, t);
        targetObj.localScale = Vector3.Lerp(targetObj.localScale, targetValues.localScale, t);
    }
}
