/*
 * Each frame, in the editor too, moves the object to angle alpha on an ellipse with half-axes
 * cosMult and sinMult, rotated by tilt degrees, shifted by the offsets, with z set to 0.
 */
using UnityEngine;
[ExecuteInEditMode]
public class EllipsoidPosition : MonoBehaviour {
    public float alpha;
    public float tilt = 45;
    public float xOffset, yOffset;
    public float cosMult = 10;
    public float sinMult = 5;

	void Update ()
    {
        // With alpha 90, tilt 0 and the default multipliers, the point is (xOffset, yOffset + 5).
        transform.localPosition = new Vector2(xOffset + cosMult * MCos(alpha) * MCos(tilt) - sinMult * MSin(alpha) * MSin(tilt), yOffset + cosMult * MCos(alpha) * MSin(tilt) + sinMult * MSin(alpha) * MCos(tilt));
    }

    float MCos(float value)
    {
        return Mathf.Cos(Mathf.Deg2Rad * value);
    }

    float MSin(float value)
    {
        return Mathf.Sin(Mathf.Deg2Rad * value);
    }
}
