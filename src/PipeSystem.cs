/*
 * Moves a flow along a chain of Pipe components as one number, PipeProgress, and fires events when
 * that number crosses their positions. Awake loads the water frames and parses ProgressEventsInfo.
 * Start walks the flowEnd1 links from StartingPipe, builds each pipe with running totals, adds
 * automatic manual-segment events for balloon pipes and sorts all events by progress. Each Update
 * first advances PipeProgress in UpdateFlow, either by FlowSpeed or by dragging the pointer inside
 * a manual range. UpdateWaterFrames then pushes progress, wave, colour and the current texture
 * frame to every pipe. Unnamed events switch manual control; named events are broadcast through
 * Messenger.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

using Beldero.Utils;

public class PipeSystem : MonoBehaviour
{
	/// <summary>
	/// An event with a null name only switches ManualFlow. ToString marks isOn with a leading
	/// "&lt;" and isOff with a trailing "&gt;", so progress 120, name "door", isOn prints "(120
	/// &lt;door)".
	/// </summary>
	public class ProgressEvent
	{
		public string name;
		public float progress;

		public bool isOn;
		public bool isOff;

		public override string ToString()
		{
			var strProgress = progress.ToString();
			var strName = name;
			if (isOn)
				strName = "<" + strName;
			if (isOff)
				strName += ">";

			return string.Format("({0} {1})", strProgress, strName);
		}
	}

	/// <summary>
	/// The Messenger key is built from the two type names, giving "PipeSystem_ProgressEvent".
	/// PipeSystemFlowListener subscribes under the same key.
	/// </summary>
	public static readonly string progressEventType = typeof(PipeSystem).Name + "_" + typeof(ProgressEvent).Name;


	List<Pipe> pipes = new List<Pipe>();

	public bool AutoManualSegment = true;

	public Pipe StartingPipe;

	public bool SpatialResolutionInMm = true;

	public float SpatialResolution = 2.0f;

	/// <summary>
	/// When SpatialResolutionInMm is set, the value is scaled by PlatformUtils.PixelsPerCm / 10.
	/// Example: SpatialResolution 2 and PixelsPerCm 40 give 8.
	/// </summary>
	public float ActualSpatialResolution
	{
		get
		{
			var val = this.SpatialResolution;

			if (SpatialResolutionInMm)
				val *= PlatformUtils.PixelsPerCm / 10f;

			return val;
		}
	}

	public float InflationLength = 100f;

	public float InflationLengthBallon = 10f;

	public float PipeProgress;

	public float ManualStartOffset = 10f;

	public float ManualFinishOffset = -10f;

	public float WaveAmpl = 1f;

	public float WaveFreq = 1f;

	public float FlowSpeed = 100f;

	public bool StopFlow = false;

	public float InteractionRadius = 50f;

	public float LossRadiusScale = 1.5f;

	public float RetreatDelay = 1f;

	public float RetreatSpeed = 50f;

	public bool forceBrodcastFSM = true;

	public string[] ProgressEventsInfo;
	public List<ProgressEvent> ProgressEvents { get; private set; }

	bool ManualFlow;

	/// <summary>
	/// Set only by ProcessEvent when manual flow turns on; they stay -1 until then.
	/// </summary>
	float ManualMin = -1f;
	float ManualMax = -1f;

	Vector2 PrevMousePos = Vector2.zero;

	bool ManualHold;

	float ManualHoldTime;

	bool MousePosInitialized;

	public float TotalLength { get; private set; }

	float PrevProgress;
	/// <summary>
	/// Index in the sorted ProgressEvents of the first event not yet crossed going forward, kept
	/// between 0 and Count.
	/// </summary>
	private int NextEventID;

	public float PipeColorization;

	public Color WaterColorTint = Color.white;

	public float WaterTexScale = 20f;

	public float WaterTexFPS = 15;

	public string WaterTexPath = string.Empty;

	public Material WaterMaterial;

	private Texture2D[] water_frames;

	private float water_frame_next_time = -1f;

	private int water_frame_id = 0;

	private ProgressEvent GetProgressEvent(int i)
	{
		if (i < 0 || i >= ProgressEvents.Count)
			return null;

		return ProgressEvents[i];
	}

	/// <summary>
	/// Returns -1 when no event has been passed. PipeProgress is clamped to 0 or more, so a
	/// backward crossing then never fires.
	/// </summary>
	private float PrevEventProgress
	{
		get
		{
			var _i = Mathf.Clamp(NextEventID, 0, ProgressEvents.Count);
			if (_i == 0)
				return -1f;

			var evt = GetProgressEvent(_i - 1);

			return evt.progress;
		}
	}

	/// <summary>
	/// Returns float.MaxValue once every event is passed, which ends the forward loop in
	/// UpdateFlow.
	/// </summary>
	private float NextEventProgress
	{
		get
		{
			var _i = Mathf.Clamp(NextEventID, 0, ProgressEvents.Count);
			if (_i == ProgressEvents.Count)
				return float.MaxValue;

			var evt = GetProgressEvent(_i);

			return evt.progress;
		}
	}
	
	public Texture current_tex
	{
		get
		{
			return water_frames.Length > 0 ? water_frames[water_frame_id] : null;
		}
	}

	/// <summary>
	/// The wave phase is the fractional part of Time.time * WaveFreq turned into radians. Example:
	/// WaveFreq 1 at time 2.25 gives 0.25, so tangle = π/2.
	/// </summary>
	void UpdateWaterFrames()
	{
		var time = (Time.time * WaveFreq) % 1f;
		var tangle = time * Mathf.PI * 2;

		foreach (var pipe in pipes)
		{
			pipe.SetWaterParams(current_tex, this.WaterTexScale, this.WaterColorTint);
			pipe.SetPipeColorization(this.PipeColorization);

			pipe.SetWave(WaveAmpl, tangle);

			pipe.SetAbsoluteProgress(PipeProgress, pipe.isBallon ? InflationLengthBallon : InflationLength);
		}

		// At most one frame advances per call, at no more than WaterTexFPS. The modulo by Max(1,
		// Length) avoids dividing by zero when no frames were loaded.
		if (Time.time > water_frame_next_time)
		{
			water_frame_id = (water_frame_id + 1 ) % Mathf.Max(1, water_frames.Length);
			water_frame_next_time = Time.time + 1f / WaterTexFPS;
		}
	}

	/// <summary>
	/// Loads every asset under the Resources path as Texture2D; an asset of another type gives a
	/// null slot.
	/// </summary>
	static Texture2D[] LoadFrames(string path, bool compress = false)
	{
		var frames = Resources.LoadAll(path, typeof(Texture2D));

		var frames2d = new Texture2D[frames.Length];
		for (int i=0; i < frames.Length; i++)
			frames2d[i] = frames[i] as Texture2D;

		return frames2d;
	}

	void Awake()
	{
		water_frames = LoadFrames(WaterTexPath);

		ParseProgressEvents();
	}

	/// <summary>
	/// Each entry is "progress name" split on spaces; only the first two tokens are used. Example:
	/// "150 &lt;door&gt;" gives progress 150, isOn, isOff, name "door", while "80 &lt;" leaves an
	/// empty name and so becomes an unnamed switch event. Entries with fewer than two tokens or a
	/// non-numeric first token are skipped.
	/// </summary>
	void ParseProgressEvents()
	{
		ProgressEvents = new List<ProgressEvent>();

		if (ProgressEventsInfo != null)
		{
			var splitChar = new char[]{' '};
			foreach (var pevent in ProgressEventsInfo)
			{
				var pe = pevent.Trim().Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
	
				if (pe.Length < 2)
					continue;
	
				float progress;
				if (!float.TryParse(pe[0], NumberStyles.Float, CultureInfo.InvariantCulture, out progress))
					continue;

				var evt = pe[1];
	
				if (string.IsNullOrEmpty(evt))
					continue;
	
				var isOn = evt.Contains("<");
				var isOff = evt.Contains(">");
				evt = evt.Replace("<", string.Empty).Replace(">", string.Empty);
	
				AddProgressEvent(progress, isOn, isOff, evt);
			}
		}
	}

	/// <summary>
	/// Events with negative progress are dropped. An empty name is turned into null, so it becomes
	/// a ManualFlow switch event.
	/// </summary>
	void AddProgressEvent(float progress, bool isOn, bool isOff, string name=null)
	{
		if (progress < 0)
			return;
		
		if (string.IsNullOrEmpty(name))
			name = null;
		
		if (name == null)
		{
			// skip event that will not change ManualFlow state
			if (isOn == isOff)
				return;
		}
		
		var evt = new ProgressEvent();
		evt.name = name;
		evt.progress = progress;
		evt.isOn = isOn;
		evt.isOff = isOff;
		
		ProgressEvents.Add(evt);
	}

	/// <summary>
	/// Build receives totalLength and flowPos2d by ref, so each pipe starts where the previous one
	/// ended. The length is summed in double. The walk stops at a pipe whose flowEnd1 or its pipe
	/// is null.
	/// </summary>
	void InitPipeLine()
	{
		if (StartingPipe == null)
			return;


		var totalLength = (double)0f;
		var flowPos2d = Vector3.zero;

		// start traverse through the pipe-path to gather keypoins,
		// inflate each pipe section and write it into PathPoints
		// flowPos2d - Vector3 is packed 2d-pos + 1d-size value (size is length for pipe)
		for (Pipe flowPipe = StartingPipe; flowPipe != null; flowPipe = flowPipe.flowEnd1 != null ? flowPipe.flowEnd1.pipe : null)
		{
			pipes.Add(flowPipe);

			// transfer global water material from PipeSystem to each child-pipe
			if (flowPipe.WaterMaterial == null)
				flowPipe.WaterMaterial = this.WaterMaterial;

			flowPipe.Build(ActualSpatialResolution, ref totalLength, ref flowPos2d);

			if (flowPipe.isBallon && AutoManualSegment)
			{
				// A balloon pipe adds an isOff-only event at its start and an isOn-only event at
				// its finish, each moved by the pipe's offset plus the system-wide offset.
				AddProgressEvent(flowPipe.ManualSegmentStart + flowPipe.ManualStartOffset + ManualStartOffset, false, true);
				AddProgressEvent(flowPipe.ManualSegmentFinish + flowPipe.ManualFinishOffset + ManualFinishOffset, true, false);
			}
		}

		TotalLength = (float)totalLength;


		// The NextEventID walk in UpdateFlow and the search in FindManualFlowEvent both need
		// events in ascending progress. Parsed and automatic events are added without any order.
		ProgressEvents.Sort((a, b) => a.progress.CompareTo(b.progress));
	}
	
	/// <summary>
	/// InitPipeLine runs here, after Awake has created ProgressEvents, so the automatic events join
	/// the parsed ones. Pipes get their water parameters before the first Update.
	/// </summary>
	void Start ()
	{
		InitPipeLine();
		
		UpdateWaterFrames();
	}

	public Vector3 PointAtProgress(float progress)
	{
		var pipe_i = 0;
		return PointAtProgress(progress, ref pipe_i);
	}

	/// <summary>
	/// Pipe selection scores each pipe by its distance from progress to its [ProgressMin,
	/// ProgressMax] range (zero when inside) and starts from index i. The chosen index is written
	/// back to i so the next call can start there. The result holds world x and y, and in z the
	/// pipe-local width converted to world length.
	/// </summary>
	public Vector3 PointAtProgress(float progress, ref int i)
	{
		// Find pipe, that contains progress

		i = CollectionsUtils.IndexOfLocalMinimum(pipes, _pipe => {

			var pMin = _pipe.ProgressMin;
			var pMax = _pipe.ProgressMax;
			
			if (progress < pMin)
				return Mathf.Abs(progress - pMin);
			
			if (progress > pMax)
				return Mathf.Abs(progress - pMax);
			
			return 0f;

		}, i);


		// Init local variables
		var pipe = pipes[i];
		var pMin2 = pipe.ProgressMin;
		var pMax2 = pipe.ProgressMax;
		var pRange2 = pMax2 - pMin2;
		// Uses the reciprocal of the range, or 1 for an empty range so nothing divides by zero.
		// Example: range 100–300 with 51 path points (pCount 50) and progress 200 gives pt0 0.5
		// and a first guess of point 25.
		pRange2 = pRange2 > Single.Epsilon ? (1f / pRange2) : 1f;
		var pCount = pipe.path_points.Count - 1;

		// Calc bezier-nes point for midle of final interpolation-part
		var pt0 = Mathf.Clamp01((progress - pMin2) * pRange2);
		var pp0 = Mathf.RoundToInt(pt0 * pCount);

		// Refine point close to path really
		pp0 = CollectionsUtils.IndexOfLocalMinimum(pipe.path_points, pp => {
			
			return Mathf.Abs(progress - pp.w);

		}, pp0);

		// Calc left and right interpolation-indexes around previous point 
		int pili, pire;

		var ppp = pipe.path_points[pp0];
		// Brackets progress with the refined point and its neighbour on the side where progress
		// lies. Indices are clamped, so at either end both may be the same point.
		if (ppp.w <= progress)
		{
			pili = pp0;
			pire = Mathf.Min(pp0 + 1, pCount);
		}
		else
		{
			pili = Mathf.Max(pp0 - 1, 0);
			pire = pp0;
		}


		// Start of really final interpolation part !

		var pp1 = pipe.path_points[pili];
		var pp2 = pipe.path_points[pire];

		// InverseLerp by t-parameter
		pMin2 = pp1.w;
		pMax2 = pp2.w;

		pRange2 = pMax2 - pMin2;
		pRange2 = pRange2 > Single.Epsilon ? (1f / pRange2) : 1f;

		var pt1 = (progress - pMin2) * pRange2;

		// Vector4.Lerp clamps pt1 to 0–1, so a progress past the bracket yields the nearer point.
		var ppRes = Vector4.Lerp(pp1, pp2, pt1);
		var ppResWorld = pipe.transform.TransformPoint(new Vector3(ppRes.x, ppRes.y));
		// Transforming a right vector of length z through the pipe's transform gives that width in
		// world units, including the pipe's scale.
		var sizeFactor = pipe.transform.TransformDirection(Vector3.right * ppRes.z).magnitude;

		var res = new Vector3(ppResWorld.x, ppResWorld.y, sizeFactor);
		return res;
	}

	/// <summary>
	/// Tries one step back and one step forward, both kept within the manual range. It moves only
	/// if a probe is strictly closer to the pointer mp than the current point pp. When both probes
	/// are equally close, the backward step wins because it is tested first.
	/// </summary>
	float ClosestNextProgress(Vector2 mp, Vector2 pp, float progress, float step, ref int pipe_i, out bool moved)
	{
		var result_L = Mathf.Clamp(progress - step, ManualMin, ManualMax);
		var result_R = Mathf.Clamp(progress + step, ManualMin, ManualMax);

		var pp_L = (Vector2)PointAtProgress(result_L, ref pipe_i);
		var pp_R = (Vector2)PointAtProgress(result_R, ref pipe_i);

		float m_dist = (mp - pp).sqrMagnitude;
		float l_dist = (mp - pp_L).sqrMagnitude;
		float r_dist = (mp - pp_R).sqrMagnitude;

		moved = true;

		if (l_dist < m_dist && l_dist <= r_dist)
			return result_L;

		if (r_dist < m_dist && r_dist <= l_dist)
			return result_R;

		moved = false;
		return progress;
	}

	void UpdateFlow()
	{
		var emulator = MouseEmulator.Instance;

		var mp = (Vector2)emulator.GetPos();

		// if we at first frame with touch - need to fix speed
		var mp_vel = mp - PrevMousePos;

		if (!StopFlow)
		{
			// Example: 1.5 × 50 = 75. While held, each frame the point ends within 75 of the
			// pointer refreshes ManualHoldTime.
			var snapRadius = LossRadiusScale * InteractionRadius; // Extra distance to keep control


			if (ManualFlow)
			{
				// Manual control within [ManualMin, ManualMax]

				PipeProgress = Mathf.Clamp(PipeProgress, ManualMin, ManualMax);

				// Calculate current progress point
				int pipe_i = 0;
				var pp = (Vector2)PointAtProgress(PipeProgress, ref pipe_i);

				// A hold starts only if the press lands within InteractionRadius of the current
				// flow point.
				if (emulator.GetButtonDown(0))
				{
					if (!MousePosInitialized)
					{
						PrevMousePos = mp;
						mp_vel = Vector2.zero;

						MousePosInitialized = true;
					}

					var d = (mp - pp);
					if (d.magnitude <= InteractionRadius)
						ManualHold = true;
				}
				else if (emulator.GetButtonUp(0))
				{
					ManualHold = false;
					MousePosInitialized = false;
				}

				if (ManualHold)
				{
					// Splits this frame's pointer movement into about one sample per resolution
					// step so fast drags are followed. Example: movement 20 with resolution 8
					// gives 3 samples at t = 0, 0.5 and 1. No movement gives no samples.
					var segment_N = Mathf.CeilToInt(mp_vel.magnitude / ActualSpatialResolution);
					var segment_n = Mathf.Max(segment_N - 1, 1);
					for(int segment_i=0; segment_i < segment_N; segment_i++)
					{
						var segment_t = (float)segment_i / (float)segment_n;

						var mp_seg = Vector2.Lerp(PrevMousePos, mp, segment_t);

						var moved = true;
						// Steps repeatedly until neither neighbour is closer, which leaves
						// progress at a locally closest point to the sample.
						while (moved)
						{
							PipeProgress = ClosestNextProgress(mp_seg, pp, PipeProgress, ActualSpatialResolution, ref pipe_i, out moved);

							if (moved)
								pp = (Vector2)PointAtProgress(PipeProgress, ref pipe_i);
						}
					}

					var d2 = (mp - pp);
					if (d2.magnitude < snapRadius)
						ManualHoldTime = Time.time;
				}

				// After RetreatDelay seconds without a refresh, the hold is released and progress
				// slides back against the sign of FlowSpeed.
				if (Time.time > ManualHoldTime + RetreatDelay)
				{
					ManualHold = false;
					PipeProgress -= Time.deltaTime * RetreatSpeed * Mathf.Sign(FlowSpeed);
				}

				PipeProgress = Mathf.Clamp(PipeProgress, ManualMin, ManualMax);
	
				// Within half a step of the end in the flow direction, progress is set half a step
				// past the range. Example: ManualMax 500 and resolution 8 turn 496 or more into
				// 504. The closing event at 500 is then crossed, since forward crossing needs a
				// strictly greater progress.
				var offset = ActualSpatialResolution * 0.5f;

				if (FlowSpeed > 0f)
				{
					// Over finish?

					if (PipeProgress >= (ManualMax - offset))
						PipeProgress = ManualMax + offset;
				}
				else
				{
					// Over start?
					
					if (PipeProgress <= (ManualMin + offset))
						PipeProgress = ManualMin - offset;
				}
			}
			else
			{
				// Automatic flow

				PipeProgress += Time.deltaTime * FlowSpeed;
				MousePosInitialized = false;
			}

			// The upper bound lets the flow run InflationLength past the end of the last pipe.
			PipeProgress = Mathf.Clamp(PipeProgress, 0f, TotalLength + InflationLength);

			var progress_change = PipeProgress - PrevProgress;

			// Processes every event crossed this frame. Forward, the event at NextEventID fires
			// and the index then advances. Backward, the index steps back first, so the event just
			// passed fires with forward false.
			while (true)
			{
				if (progress_change > 0f)
				{
					if (PipeProgress > NextEventProgress)
					{
						ProcessEvent(NextEventID, true);
						NextEventID = Mathf.Clamp(NextEventID + 1, 0, ProgressEvents.Count);
					}
					else
						break;
				}
				else if (progress_change < 0f)
				{
					if (PipeProgress < PrevEventProgress)
					{
						NextEventID = Mathf.Clamp(NextEventID - 1, 0, ProgressEvents.Count);
						ProcessEvent(NextEventID, false);
					}
					else
						break;
				}
				else
					break;
			}

			PrevProgress = PipeProgress;
		}

		// Updated every frame, even while StopFlow is set, so mp_vel always spans a single frame.
		PrevMousePos = mp;
	}

	/// <summary>
	/// Scans from the neighbour of i in the given direction for an unnamed event. It matches when
	/// the ManualFlow value the event would set in that direction equals expected_value. Named
	/// events are skipped, and null means none was found.
	/// </summary>
	PipeSystem.ProgressEvent FindManualFlowEvent(int i, bool forward, bool expected_value)
	{
		var dir = forward ? 1 : -1;
		i += dir;

		while (i >= 0 && i < ProgressEvents.Count)
		{
			var evtI = ProgressEvents[i];

			if (evtI.name == null)
			{
				// ManualFlow value this event would set in the given direction
				var isOn = forward ? evtI.isOn : evtI.isOff;

				if (isOn == expected_value)
					return evtI;
			}

			i+=dir;
		}

		return null;
	}

	/// <summary>
	/// Example with unnamed events at 100 (isOn) and 300 (isOff). Forward at 100 sets ManualFlow
	/// true, finds 300 as the closing event, and sets range 100–300 with progress 100. Backward at
	/// 300 uses isOff, finds 100, sets the same range and starts at 300. Turning on needs a closing
	/// event; turning off always applies.
	/// </summary>
	void ProcessEvent(int i, bool forward)
	{
		var evt = GetProgressEvent(i);

		if (evt.name == null)
		{
			// event would broadcast new ManualFlow value

			var manualFlowNewVal = forward ? evt.isOn : evt.isOff;

			// If ManualFlow becomes true, the manual range lies between this event and the next one switching it back

			var nextManualEvt = FindManualFlowEvent(i, forward, !manualFlowNewVal);
			if (nextManualEvt != null || manualFlowNewVal == false)
			{
				ManualFlow = manualFlowNewVal;

				if (ManualFlow)
				{
					if (forward)
					{
						ManualMin = evt.progress;
						ManualMax = nextManualEvt.progress;
						
						PipeProgress = ManualMin; // PipeProgress goes positive direction
					}
					else
					{
						ManualMin = nextManualEvt.progress;
						ManualMax = evt.progress;
						
						PipeProgress = ManualMax; // PipeProgress goes negative direction
					}

					PipeProgress = Mathf.Clamp(PipeProgress, ManualMin, ManualMax);

					ManualHold = false;
					ManualHoldTime = Time.time;
				}
			}
		}
		else
		{
			// event need to broadcast message about itself

			if (Messenger.eventTable.ContainsKey(progressEventType))
				Messenger.Broadcast(progressEventType, evt);
		}
	}

	/// <summary>
	/// UpdateFlow runs first so the pipes receive this frame's progress.
	/// </summary>
	void Update ()
	{
		UpdateFlow();

		UpdateWaterFrames();
	}
}
