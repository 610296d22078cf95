/*
 * Exposes the eraser and marker brush presets by index into BrushPresets, and on Awake makes sure
 * the array holds at least one initialized preset so those lookups have something to index.
 */
using UnityEngine;
using Beldero.Utils;

public partial class ContourAnalyzisSettings : MonoBehaviourSingleton<ContourAnalyzisSettings>
{
	public int EraserBrushPresetID = 0;
	public int MarkerBrushPresetID = 0;
	public CanvasBrushPreset[] BrushPresets;
	
	public CanvasBrushPreset EraserBrushPreset
	{
		get 
		{
			// Clamping writes the corrected index back; with 3 presets an ID of 5 becomes 2. An
			// empty array would clamp to -1, so this relies on Awake having filled it.
			EraserBrushPresetID = Mathf.Clamp(EraserBrushPresetID, 0, BrushPresets.Length - 1);
			return BrushPresets[EraserBrushPresetID];
		}
	}
	
	public CanvasBrushPreset MarkerBrushPreset
	{
		get 
		{
			MarkerBrushPresetID = Mathf.Clamp(MarkerBrushPresetID, 0, BrushPresets.Length - 1);
			return BrushPresets[MarkerBrushPresetID];
		}
	}
	
	public CanvasBrushPreset ActiveBrushPreset(bool eraser_mode)
	{
		return eraser_mode ? EraserBrushPreset : MarkerBrushPreset;
	}
	
	public void ClearBrushCollections(ContourDrawable drawable)
	{
		for (int i = 0; i < BrushPresets.Length; i++)
		{
			BrushPresets[i].ClearBrushCollection(drawable);
		}
	}
	
	void Awake()
	{
		if (BrushPresets == null || BrushPresets.Length == 0)
		{
			BrushPresets = new CanvasBrushPreset[1];
		}
		
		for (int i = 0; i < BrushPresets.Length; i++)
		{
			var preset = BrushPresets[i];
			if (preset == null)
			{
				preset = new CanvasBrushPreset();
				BrushPresets[i] = preset;
			}
			
			preset.Initialize();
		}
	}
}
