/*
 * Turns on the gyroscope at start, then each frame sets the target's local Euler angles from the
 * gyro attitude, swapping axes and adding offsets.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraGyroControl : MonoBehaviour 
{
	public Transform obj;
	public Vector3 gyroOffset;
	
	void Start () 
	{
		Input.gyro.enabled = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 eulerAngles = Input.gyro.attitude.eulerAngles;
		Vector3 targetAngle = new Vector3(eulerAngles.y + gyroOffset.x, -eulerAngles.x + gyroOffset.y, 0f + gyroOffset.z);
		obj.localEulerAngles = targetAngle;
	}
}
