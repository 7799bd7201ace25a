/*
 * Spins a skybox material each frame by setting its rotation from elapsed time.
 */
using UnityEngine;

public class SkyboxRotator : MonoBehaviour
{
	public Material skyboxMat;
	public float speed = 1f;

	void Update ()
	{
		// Absolute, not incremental: speed 2 gives rotation 20 after 10 seconds.
		skyboxMat.SetFloat ("_Rotation", Time.time * speed);
	}
}
