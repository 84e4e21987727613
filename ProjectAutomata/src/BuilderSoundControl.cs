/*
 * Holds Inspector references to moving and building audio sources and spatial blend settings,
 * alongside private volume and blend fields.
 */
using UnityEngine;

namespace ProjectAutomata { 
public class BuilderSoundControl : MonoBehaviour
{
	public AudioSource Moving;
	public AudioSource Building;
	public float VisibleSpatialBlend;
	public float SpatialBlendLerpSpeed;

	private float _movingVol;
	private float _buildingVol;
	private float _spatialblend;

	}
}
