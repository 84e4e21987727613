/*
 * Creates a private water material at Start and pushes every inspector value into it each frame,
 * so that edits show live.
 */
using UnityEngine;

public class WaterInspector : MonoBehaviour {

	[Header("Shader")]
	public Shader waterShader;
	
	[Header("Color / Lighting")]
	public Color color = Color.red;
	public float specularShininess;
	public Color specularColor = Color.white;
	public float alpha = 0.85f;
	
	[Header("Waves")]
	public float waveLength = 0.5f;
	public float waveHeight = 0.5f;
	public float waveSpeed = 1.0f;
	public float randomHeight = 0.5f;
	public float randomSpeed = 0.5f;
	
	[Header("Foam")]
	public float foamStartDepthDifference = 1.0f;
	public Color foamColor = Color.white;
	public float foamIntensity = 1.5f;
	public float foamNoise = 0.15f;
	
	[Header("Mesh")]
	public Mesh mesh;
	
	private Material matInstance;
	private MeshRenderer meshRenderer;
	
	public void Start () {
		matInstance = new Material(waterShader);
		
		meshRenderer = GetComponent<MeshRenderer>();
		// Makes the new material the renderer's only material.
		meshRenderer.sharedMaterials = new Material[]{matInstance};
	}
	
	public void Update () {
		matInstance.SetColor("_Color", color);
		matInstance.SetColor("_SpecColor", specularColor);
		matInstance.SetFloat("_Shininess", specularShininess);
		matInstance.SetFloat("_Alpha", alpha);
		matInstance.SetFloat("_WaveLength", waveLength);
		matInstance.SetFloat("_WaveHeight", waveHeight);
		matInstance.SetFloat("_WaveSpeed", waveSpeed);
		matInstance.SetFloat("_RandomHeight", randomHeight);
		matInstance.SetFloat("_RandomSpeed", randomSpeed);
		matInstance.SetFloat("_FoamStartDepthDiff", foamStartDepthDifference);
		matInstance.SetColor("_FoamColor", foamColor);
		matInstance.SetFloat("_FoamIntensity", foamIntensity);
		matInstance.SetFloat("_FoamNoise", foamNoise);
	}

	private void OnDestroy()
	{
		// The material was created in code, so it is destroyed together with this component.
		if ( matInstance )
			Destroy ( matInstance );

	}
}
