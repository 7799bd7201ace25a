/*
 * Image effect, active in edit mode too, that copies the camera image through mat on each render.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu ("Image Effects/Night Vision")]
public class GreenNightVision : MonoBehaviour {

	public Shader shader;
	public Color luminence;
	public Material mat;
    public float noiseFactor = 0.005f;

	void Start () {

	}

	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {

		// Sine of elapsed time times frame delta, so the shader's time input changes every frame.
		mat.SetFloat("time", Mathf.Sin(Time.time * Time.deltaTime));

        Graphics.Blit (source, destination, mat);
	}

	void Update() {

	}
}
