/*
 * Rotates its object from one of three inputs chosen each frame: the arrow axes when useArrows is
 * set, single-touch drags when the gyroscope is off, and the gyro attitude otherwise. Gyro mode
 * depends on AttachGyro, which calibrates against the current device heading and camera facing and
 * builds referanceRotation. Start and SetGyroEnabled call AttachGyro, and the on/off choice is
 * saved in PlayerPrefs under "GYRO". Touch mode eases the current angles toward drag-driven
 * targets. After rotating, the object is either placed on a tilted ellipse from its yaw or kept at
 * the local origin. The OnGUI panel appears only while debug is true and toggles or recalibrates
 * the gyro.
 */
using UnityEngine;

//Attaching this script to a Camera will allow you to move it around using a
//Gyroscope or by Touching and Dragging on the screen.
public class GyroController : MonoBehaviour {

	//These can be adjusted to control the speed at which the Camera rotates
	[Range(0f,5f)]
	public float touchRotationSensivityX = 1f;
	[Range(0f,5f)]
	public float touchRotationSensivityY = 1f;
	/// <summary>
	/// This is the Slerp factor in gyro mode. At 1 the rotation jumps straight to the gyro value,
	/// while 0.2 moves a fifth of the way each frame and smooths jitter.
	/// </summary>
	public float lowPassFilterFactor = 1f;

	[System.Serializable]
	public class TouchRotation {
		public Vector3 firstPoint;
		public Vector3 secondPoint;
		public float xAngle;
		public float yAngle;
		public float xAngTemp;
		public float yAngTemp;

		public float targetAngleX;
		public float currentAngleX;

		public float targetAngleY;
		public float currentAngleY;
	}

	readonly Quaternion baseIdentity = Quaternion.Euler(90, 0, 0);
	Quaternion cameraBase = Quaternion.identity;
	Quaternion calibration = Quaternion.identity; //Used to adjust for the gyro not being initially aligned with the world
	Quaternion baseOrientation = Quaternion.Euler(90,0,0); //Rotate 90 degrees so we are looking down the horizon
	Quaternion baseOrientationRotationFix = Quaternion.identity;
	public float inputSensitivity = 75.0f;
	/// <summary>
	/// RecalculateReferenceRotation sets this to the inverse of baseOrientation times the inverse
	/// of calibration, so multiplying the raw attitude by it removes both.
	/// </summary>
	Quaternion referanceRotation = Quaternion.identity;
	private bool gyroEnabled = false;
	public float rotSpeed = 250f;
	public float damping = 10f;

	public Transform cameraContainer;
	[Header("Touch rotation")]
	public TouchRotation touchRotation;

	[Space]
	[Header("Ellipsoid positioning")]
	public bool useEllipsoidPositioning = false;
	public float ellipsoidTilt = 15f;
	public float ellipsoidX = 10f;
	public float ellipsoidY = 5f;

	private Quaternion rot;

	bool debug = false;
	public bool useArrows;

	public Vector3 desiredRot;

	private Vector3 refPos;
	private Vector3 refRot;



	protected void Start() {
		desiredRot = transform.eulerAngles;

		touchRotation.xAngle = 0;
		touchRotation.yAngle = 0;
		
		if (SystemInfo.supportsGyroscope) {
			// The default 1 turns the gyro on at first launch, while a 0 saved by
			// SetGyroEnabled(false) keeps touch rotation.
			if (PlayerPrefs.GetInt ("GYRO", 1) == 1) {
				AttachGyro ();
				Input.gyro.enabled = true;
			}
		}
		else {
			transform.rotation = Quaternion.Euler (Vector3.zero);
		}

	}
	
	protected void Update() {

		if (useArrows)
		{
			Vector3 input = new Vector3 (
				                Input.GetAxis ("Vertical"),
				                Input.GetAxis ("Horizontal"),
				                0);

			transform.Rotate(input * inputSensitivity * Time.deltaTime);
			// Rotate can add roll, so zeroing z keeps the horizon level.
			transform.localEulerAngles = new Vector3 (transform.localEulerAngles.x, transform.localEulerAngles.y, 0f);
		}
		else if (!Input.gyro.enabled)
		{
			TouchRotate ();
		} 
		else
		{
			// The attitude is first corrected by referanceRotation and then passed through
			// ConvertRotation and GetRotFix. The result is finally placed relative to cameraBase,
			// the heading captured at attach time.
			transform.rotation = Quaternion.Slerp (transform.rotation, cameraBase * (ConvertRotation (referanceRotation * Input.gyro.attitude) * GetRotFix ()), lowPassFilterFactor);
		}

		if (useEllipsoidPositioning)
		{
			// Example: with tilt 0, ellipsoidX 10 and ellipsoidY 5, a yaw of 0 puts the object at
			// (10, 0, 0) and a yaw of 90 at (0, 0, 5). A non-zero tilt rotates that ellipse within
			// the x-z plane.
			transform.localPosition =
				new Vector3
					(0 + ellipsoidX * MCos (transform.localEulerAngles.y) * MCos (ellipsoidTilt) - ellipsoidY * MSin (transform.localEulerAngles.y) * MSin (ellipsoidTilt),
						0,
						0 + ellipsoidX * MCos (transform.localEulerAngles.y) * MSin (ellipsoidTilt) + ellipsoidY * MSin (transform.localEulerAngles.y) * MCos (ellipsoidTilt));
		} else {
			transform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Takes degrees.
	/// </summary>
	private float MCos(float value)
	{
		return Mathf.Cos (value * Mathf.Deg2Rad);
	}

	private float MSin(float value)
	{
		return Mathf.Sin (value * Mathf.Deg2Rad);
	}

	/// <summary>
	/// Saved so the choice carries over to the next Start. Turning it on attaches the gyro as Start
	/// does.
	/// </summary>
	public void SetGyroEnabled(bool value)
	{
		// Attaching happens only on an off-to-on change, which recalibrates to the current pose.
		// Turning the gyro on while it is already on keeps the old calibration.
		if (value && !Input.gyro.enabled) {
			AttachGyro ();
		}
		Input.gyro.enabled = value;
		PlayerPrefs.SetInt ("GYRO", value ? 1 : 0);
	}

	public void TouchRotate()
	{
		float xAxixValue = Input.GetAxis ("Mouse X");
		float yAxixValue = Input.GetAxis ("Mouse Y");

		// Targets change only during a one-finger drag, and the touch delta replaces the mouse
		// reading. Otherwise only the easing below runs.
		if (Input.touchCount > 0 && Input.touchCount == 1) {

			xAxixValue = Input.touches [0].deltaPosition.x * touchRotationSensivityX;
			yAxixValue = Input.touches [0].deltaPosition.y * touchRotationSensivityY;

			if (Input.GetTouch(0).phase == TouchPhase.Began)
			{
				touchRotation.firstPoint = Input.GetTouch(0).position;
				touchRotation.xAngTemp = touchRotation.xAngle;
				touchRotation.yAngTemp = touchRotation.yAngle;
			}
			if (Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				touchRotation.secondPoint = Input.GetTouch(0).position;
				// xAngle and yAngle track drag distance from the touch start, where a full screen
				// height counts as 90 degrees and a full width as 180. The rotation itself uses
				// the target angles.
				touchRotation.yAngle = touchRotation.yAngTemp -(touchRotation.secondPoint.y-touchRotation.firstPoint.y)*90/Screen.height;
				touchRotation.targetAngleY += -yAxixValue * 0.1f;

				// These loops keep the target within 360 degrees of the current angle, so easing
				// never spins extra full turns. For example, current 10 and target -400 becomes
				// -40.
				if (touchRotation.targetAngleY < touchRotation.currentAngleY) {
					while (touchRotation.currentAngleY - touchRotation.targetAngleY > 360f)
					{
						touchRotation.targetAngleY += 360f;
					}
				} else if (touchRotation.targetAngleY > touchRotation.currentAngleY) {
					while (touchRotation.targetAngleY - touchRotation.currentAngleY > 360f)
					{
						touchRotation.targetAngleY -= 360f;
					}
				}

				touchRotation.xAngle = touchRotation.xAngTemp +(touchRotation.secondPoint.x-touchRotation.firstPoint.x)*180/Screen.width;
				touchRotation.targetAngleX += xAxixValue * 0.1f;
				if (touchRotation.targetAngleX < touchRotation.currentAngleX) {
					while (touchRotation.currentAngleX - touchRotation.targetAngleX > 360f)
					{
						touchRotation.targetAngleX += 360f;
					}
				} else if (touchRotation.targetAngleX > touchRotation.currentAngleX) {
					while (touchRotation.targetAngleX - touchRotation.currentAngleX > 360f)
					{
						touchRotation.targetAngleX -= 360f;
					}
				}
			}
		}



		// Each frame closes 3 × deltaTime of the remaining gap; at 60 fps a 30-degree gap shrinks
		// by 1.5 degrees. Within 1 degree the target snaps to the current angle, which stops the
		// easing.
		touchRotation.currentAngleX += Time.deltaTime * ((touchRotation.targetAngleX - touchRotation.currentAngleX) * 3f);
		if (Mathf.Abs (touchRotation.currentAngleX - touchRotation.targetAngleX) < 1f) {
			touchRotation.targetAngleX = touchRotation.currentAngleX;
		}

		touchRotation.currentAngleY += Time.deltaTime * ((touchRotation.targetAngleY - touchRotation.currentAngleY) * 3f);
		if (Mathf.Abs (touchRotation.currentAngleY - touchRotation.targetAngleY) < 1f) {
			touchRotation.targetAngleY = touchRotation.currentAngleY;
		}
		// Pitch comes from the Y angle and yaw from the X angle, with no roll.
		transform.rotation =  Quaternion.Euler (touchRotation.currentAngleY, touchRotation.currentAngleX, 0f);
	}

	//Use Debug mode to allow easy tweaking of gyro settings for specific devices.
	protected void OnGUI() {
		if (!debug) {
			return;
		}	
		GUILayout.Label("Orientation: " + Screen.orientation);
		GUILayout.Label("Calibration: " + calibration);
		GUILayout.Label("Camera base: " + cameraBase);
		GUILayout.Label("input.gyro.attitude: " + Input.gyro.attitude);
		GUILayout.Label("transform.rotation: " + transform.rotation);
		if (GUILayout.Button("On/off gyro: " + Input.gyro.enabled,GUILayout.Height(100))) {
			Input.gyro.enabled = !Input.gyro.enabled;
		}
		if (GUILayout.Button("On/off gyro controller: " + gyroEnabled, GUILayout.Height(100))) {
			if (gyroEnabled) {
				DetachGyro();
			}
			else {
				AttachGyro();
			}
		}
		if (GUILayout.Button("Update gyro calibration (Horizontal only)", GUILayout.Height(80))) {
			UpdateCalibration(true);
		}
		if (GUILayout.Button("Reset base orientation", GUILayout.Height(80))) {
			ResetBaseOrientation();
		}
		if (GUILayout.Button("Reset camera rotation", GUILayout.Height(80))) {
			transform.rotation = Quaternion.identity;
		}
		if (GUILayout.Button("Update camera base rotation (Horizontal only)", GUILayout.Height(80))) {
			UpdateCameraBaseRotation(true);
		}
		if (GUILayout.Button("Close", GUILayout.Height(80))) {
			debug = false;
		}
	}
	
	/// <summary>
	/// The order matters. Calibration uses baseOrientationRotationFix, which must be set first, and
	/// the reference rotation combines baseOrientation with the fresh calibration.
	/// </summary>
	private void AttachGyro() {
		gyroEnabled = true;
		ResetBaseOrientation();
		UpdateCalibration(true);
		UpdateCameraBaseRotation(true);
		RecalculateReferenceRotation();
	}
	
	private void DetachGyro() {
		gyroEnabled = false;
	}
	
	private void UpdateCalibration(bool onlyHorizontal) {
		if (onlyHorizontal) {
			// Dropping z keeps only the part in the x-y plane. When the rotated vector points
			// along z, the result is zero and calibration falls back to identity.
			var fw = (Input.gyro.attitude) * (-Vector3.forward);
			fw.z = 0;
			if (fw == Vector3.zero) {
				calibration = Quaternion.identity;
			}
			else {
				calibration = (Quaternion.FromToRotation(baseOrientationRotationFix * Vector3.up, fw));
			}
		}
		else {
			calibration = Input.gyro.attitude;
		}
	}
	
	private void UpdateCameraBaseRotation(bool onlyHorizontal) {
		if (onlyHorizontal) {
			// Dropping y leaves the camera's horizontal heading, so cameraBase becomes the yaw
			// turning world forward onto it. Looking straight up or down gives identity instead.
			var fw = transform.forward;
			fw.y = 0;
			if (fw == Vector3.zero) {
				cameraBase = Quaternion.identity;
			}
			else {
				cameraBase = Quaternion.FromToRotation(Vector3.forward, fw);
			}
		}
		else {
			cameraBase = transform.rotation;
		}
	}
	
	 private static Quaternion ConvertRotation(Quaternion q)
	{
		return new Quaternion(q.x, q.y, -q.z, -q.w);	
	}
	
	private Quaternion GetRotFix() {
		return (Quaternion.identity);
		
	}
	
		private void ResetBaseOrientation() {
		// GetRotFix returns identity, so baseOrientation becomes baseIdentity, a 90-degree turn
		// about x.
		baseOrientationRotationFix = GetRotFix();
		baseOrientation = baseOrientationRotationFix * baseIdentity;
	}
	
	private void RecalculateReferenceRotation() {
		referanceRotation = Quaternion.Inverse(baseOrientation) * Quaternion.Inverse(calibration);
	}
}
