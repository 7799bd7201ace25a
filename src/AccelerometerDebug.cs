/*
 * Shows the device accelerometer's x, y and z readings, two decimals each, in three labels every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccelerometerDebug : MonoBehaviour {
	public Text x;
	public Text y;
	public Text z;
	
	// Update is called once per frame
	void Update () {
		x.text = Input.acceleration.x.ToString("F2");
		y.text = Input.acceleration.y.ToString("F2");
		z.text = Input.acceleration.z.ToString("F2");
	}
}
