/*
 * Inspector-edited settings for one dance: the animated object and its clips, speed arrays per
 * clip for different sounds, the track and how many tacts it is split into.
 */
using UnityEngine;
using FullInspector;

public class DataForDance : BaseBehavior{

	[InspectorCategory("Animation")]
	public GameObject animaObject;

	[InspectorCategory("Animation")]
	public AnimationClip[] animaClips;

	[InspectorCategory("Animation")]
	public float animaSpeedMainScreenMode;

	[InspectorCategory("Animation")]
	public int amountOfTactMainScreenMode;

	[InspectorCategory("Animation")]
	public float[] animaSpeed;

	[InspectorCategory("Animation")]
	public float[] animaSpeedSecondSound;

	[InspectorCategory("Animation")]
	public float[] animaSpeedThirdSound;

	[InspectorCategory("Animation")]
	public AudioClip animaSound;

	/// <summary>
	/// DanceMechanism divides the playing clip's length by this to get the length of one tact.
	/// </summary>
	[InspectorCategory("Animation")]
	public int amountOfTact;

	void Start ()
	{

	}
	
	void Update ()
	{
	}
}
