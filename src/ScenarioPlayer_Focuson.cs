using UnityEngine;
using ZalteRex.EventTypes;

public static class ScenarioPlayer_Focuson	
{
	public const float 	time = .5f;
	public const float  size = .9f;			// Size = 1f -> SPRITE IS NOT SCALED
	public const float  size_small = 1f;		// Size = 1f -> SPRITE IS NOT SCALED
	public const float  hpos = 0f;
	public const float  hpos_small = 0f;
	public const float  vpos = 0f;
	public const float  vpos_small = 0f;
}
