/*
 * Moves a hand along a drawable's paint paths as a drawing hint, and can steer the emulated mouse
 * so the tracing also paints. SetDrawable loads the paths and resets state. Update then runs a
 * cycle: wait while hidden, Restart on the nearest unused path, walk its points through
 * CurrentWaypoint and SelectNextWaypoint, hop to the next path (fading across long gaps), and once
 * no path remains, return to the start position and hide. Time stamps from time_since_hint and the
 * drawable's TimeSinceMousePress decide when the hand shows or hides.
 */
using UnityEngine;
using System.Collections.Generic;
using Beldero.Utils;

[MonoBehaviourSingleton(OnlyActive = true, AutoCreate = false)]
public class DrawableHintAnimator : MonoBehaviourSingleton<DrawableHintAnimator> {
	/// <summary>
	/// Seconds the hand rests on the first point of the first path, used only when UseFade is off.
	/// </summary>
	public float painting_pause = 0.25f;
	public float wait_initial = 5;
	public float wait_usual = 10;
	public bool wait_intial_only_once = true;
	public float attraction_max = 0.5f;
	public float attraction = 10f;
	public float speed = 0.5f;
	/// <summary>
	/// Rounded to an int. Above zero the hint reacts to presses, and zero or below ignores them.
	/// Exactly zero switches reactions on in Restart once a cycle has drawn a path.
	/// </summary>
	public float ReactToUser = 1f;
	bool react_to_user = true;
	public bool OnTopOfEverything = true;
	public bool UseFade = true;
	public float FadeTime = 0.3f;
	public float FadeDistance = 20f;
	
	/// <summary>
	/// Start position as fractions of the screen size; y = -0.05 puts it just below the bottom
	/// edge.
	/// </summary>
	public Vector2 initial_pos = new Vector2(0.5f, -0.05f);
	float wait_period = 0;
	
	public bool DriveMouse;
	public bool DontHide;
	public bool AlwaysHide;
	public bool HideZone;
	public bool ForceAppear;
	public bool ForceDisappear;
	
	int fade_direction = 0;
	float fade_time_start = 0;
	
	ContourDrawable drawable;
	Transform drawable_tfm;
	Rect drawable_rect;
	/// <summary>
	/// Path points are normalized to drawable_rect (0..1 across it). used_paths marks paths traced
	/// this cycle and path_counter counts them.
	/// </summary>
	List<PaintPath> paint_paths;
	bool[] used_paths;
	int current_path_id;
	int path_counter;
	/// <summary>
	/// The current waypoint is point_id_offset stepped point_counter times in point_direction (+1
	/// or -1), wrapped by WrappedPointID.
	/// </summary>
	int point_id_offset;
	int point_counter;
	int point_direction;
	/// <summary>
	/// Counts SetDrawable calls. From the second one on, any user press stops the hint instead of
	/// delaying it.
	/// </summary>
	int drawable_counter = 0;
	
	
	Renderer hand_renderer;
	
	int drawables_counter = 0;
	/// <summary>
	/// Logical hidden state that drives Update even when DontHide or AlwaysHide keep the renderer's
	/// real state fixed.
	/// </summary>
	bool hand_is_hidden = false;
	
	bool has_prev_waypoint = false;
	bool has_next_waypoint = false;
	
	Vector3 AbsInitialPos {
		get {
			var pos = new Vector3(initial_pos.x * Screen.width, initial_pos.y * Screen.height);
			var abs_pos = Camera.main.ScreenToWorldPoint(pos);
			abs_pos.z = drawable_tfm.position.z;
			return abs_pos;
		}
	}
	
	/// <summary>
	/// A time stamp, refreshed every frame the hand is visible, so a hidden hand waits wait_period
	/// from the moment it hid.
	/// </summary>
	float time_since_hint = 0;
	public void SetDrawable(ContourDrawable drawable) {
		// All path state is cleared first, so a rejected drawable leaves the animator idle and
		// Update stops.
		react_to_user = Mathf.RoundToInt(ReactToUser) > 0;
		if (!wait_intial_only_once) {
			wait_period = wait_initial;
		}
		drawable_counter++;
		InitHandRenderer();
		HideHand();
		this.drawable = null;
		this.drawable_tfm = null;
		this.paint_paths = null;
		this.used_paths = null;
		Broadcast("SetDrawable");
		if (drawable == null) return;
		if (!drawable.ShowHintAnimation) return;
		var deriv_info = drawable.deriv_info;
		if (deriv_info == null) return;
		var metadata = deriv_info.Metadata;
		if (metadata == null) return;
		var pps = metadata.PaintPaths;
		if (pps == null) return;
		if (pps.Count == 0) return;
		this.drawable = drawable;
		this.drawable_tfm = drawable.transform;
		this.drawable_rect = drawable.DrawingZoneFullRect;
		this.paint_paths = pps;
		this.used_paths = new bool[pps.Count];
		time_since_hint = Time.time;
		is_paused = 0;
	}
	
	void FindNearestPath() {
		
		float best_dist = float.MaxValue;
		int best_path_id = -1;
		int best_point_id = 0;
		
		// Hand position moved into the same normalized rect space as the path points, so distances
		// compare directly.
		var mouse_pos = drawable_tfm.worldToLocalMatrix.MultiplyPoint3x4(transform.position).To2D();
		mouse_pos = (mouse_pos - drawable_rect.min()).Div(drawable_rect.size());
		// With an order, only the first unused entry is tried. Entries are 1-based path numbers
		// whose sign fixes the direction, e.g. -3 is path index 2 traced from its last point.
		if (drawable.PaintPath_HasOrder) {
			foreach (int idx in drawable.PaintPath_Indices()) {
				int i = Mathf.Abs(idx) - 1;
				if (used_paths[i]) continue;
				int sign = System.Math.Sign(idx);
				FindClosestPoint(i, sign, mouse_pos, ref best_dist, ref best_path_id, ref best_point_id);
				break;							
			}
		}
		else {
			for (int i = 0; i < paint_paths.Count; i++) {
				if (used_paths[i]) continue;
				FindClosestPoint(i, 0, mouse_pos, ref best_dist, ref best_path_id, ref best_point_id);
			}
		}
		
		current_path_id = best_path_id;
		point_id_offset = best_point_id;
		point_counter = 0;
		// Stays -1 when every path is used; the hand then heads back to the start and the cycle
		// ends.
		if (current_path_id >= 0) {
			used_paths[current_path_id] = true; // it's better to be failsafe
			path_counter++;
		}
	}
	
	/// <summary>
	/// Updates the running best through the refs. Looped paths may start at any point, open paths
	/// only at an end. A forced sign overwrites the best without comparing, relying on the ordered
	/// search making a single call.
	/// </summary>
	void FindClosestPoint(int i, int sign, Vector2 p0, ref float best_dist, ref int best_path_id, ref int best_point_id) {
		var path = paint_paths[i];
		if (path.looped) {
			for (int j = 0; j < path.Points.Count; j++) {
				var p = path.Points[j];
				float dist = (p - p0).sqrMagnitude;
				if (dist < best_dist) {
					best_dist = dist;
					best_path_id = i;
					best_point_id = j;
					point_direction = (sign != 0 ? sign : 1);
				}
			}
		}
		else {
			if (sign < 0) {
				int j = path.Points.Count - 1;
				var p = path.Points[j];
				float dist = (p - p0).sqrMagnitude;
				best_dist = dist;
				best_path_id = i;
				best_point_id = j;
				point_direction = -1;
			}
			else 
			if (sign > 0) {
				int j = 0;
				var p = path.Points[j];
				float dist = (p - p0).sqrMagnitude;
				best_dist = dist;
				best_path_id = i;
				best_point_id = j;
				point_direction = 1;
			}
			else 
			{
				int j = 0;
				var p = path.Points[j];
				float dist = (p - p0).sqrMagnitude;
				if (dist < best_dist) {
					best_dist = dist;
					best_path_id = i;
					best_point_id = j;
					point_direction = 1;
				}
				
				j = path.Points.Count - 1;
				p = path.Points[j];
				dist = (p - p0).sqrMagnitude;
				if (dist < best_dist) {
					best_dist = dist;
					best_path_id = i;
					best_point_id = j;
					point_direction = -1;
				}
			}
		}
	}
	
	void InitHandRenderer() {
		// Captured before the lookup, so the one-time setup below runs only on the first call.
		bool first = hand_renderer == null;
		hand_renderer = GetComponentInChildren<Renderer>();
		if (OnTopOfEverything) {
			hand_renderer.material.renderQueue = 5002;
		}
		fade_direction = 0;
		if (!first) return;
		
		HideHand(true);
		wait_period = wait_initial;
		if (HideZone) {
			// Copies the shared drawing-zone material, makes its three colors fully transparent
			// and installs the copy, hiding the zone; MarkGC may tag it for
			// RuntimeAssets.GCCollect.
			var mtl = ObjectUtils.CopyMaterial(MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance.DrawingZoneMaterial).MarkGC();
			var a = mtl.GetColor("_ColorG");
			var b = mtl.GetColor("_ColorB");
			var c = mtl.GetColor("_ColorA");
			mtl.SetColor("_ColorG", a.SetA(0));
			mtl.SetColor("_ColorB", b.SetA(0));
			mtl.SetColor("_ColorA", c.SetA(0));
			MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance.DrawingZoneMaterial = mtl;
		}
	}
	
	void Start() {
		InitHandRenderer();
	}
	
	Vector3 CurrentWaypoint(Matrix4x4 m) {
		// No path left: the start position becomes the target. With DriveMouse and DontHide the
		// drawable is dropped, so the next Update stops.
		if (current_path_id < 0) {
			if (DriveMouse && DontHide) {
				drawable = null;
			}
			// Without fades, a pending first-point pause (state 1) restarts here, so the hand also
			// rests before the return leg.
			if (!UseFade) {
				if (is_paused == 1) {
					time_to_unpause = Time.time + painting_pause;
				}
				is_paused = 2;
			}
			return AbsInitialPos;
		}
		var path = paint_paths[current_path_id];
		var point = path.Points[WrappedPointID(path)];
		Vector3 abs_pos = (point.Mul(drawable_rect.size()) + drawable_rect.min()).To3D();
		abs_pos = m.MultiplyPoint3x4(abs_pos);
		return abs_pos;
	}
	
	/// <summary>
	/// Example with 10 points: offset 7, counter 3, direction +1 gives 10 % 10 = 0. Direction -1
	/// gives 7 - 3 = 4.
	/// </summary>
	int WrappedPointID(PaintPath path = null) {
		if (path == null) path = paint_paths[current_path_id];
		int i = point_counter % path.Points.Count;
		if (point_direction < 0) i = -i;
		i = point_id_offset + i;
		if (i < 0) i += path.Points.Count;
		i %= path.Points.Count;
		return i;
	}
	
	bool SelectNextWaypoint() {
		if (current_path_id < 0) {
			HideHand();
			wait_period = wait_usual;
			if (DriveMouse) {
				drawable = null;
			}
			has_next_waypoint = false;
			return false;
		}
		
		if (!UseFade && path_counter <= 1 && point_counter == 0) {
			time_to_unpause = Time.time + painting_pause;
			is_paused = 1;
		}
		
		var path = paint_paths[current_path_id];
		// Capped at the point count. Reaching it means the path's last point was just visited, so
		// the nearest unused path is picked next.
		point_counter = Mathf.Min(point_counter + 1, path.Points.Count);
		if (point_counter == path.Points.Count) {
			FindNearestPath();
		}
		has_prev_waypoint = true;
		has_next_waypoint = (current_path_id < 0 ? false : true);
		return current_path_id >= 0;
	}
	
	void Restart() {
		if (path_counter > 0 && Mathf.RoundToInt(ReactToUser) == 0) {
			react_to_user = true;
		}
		drawables_counter++;
		for (int i = 0; i < used_paths.Length; i++) {
			used_paths[i] = false;
		}
		path_counter = 0;
		// Later restarts with DriveMouse and DontHide continue from where the hand already is.
		if (drawables_counter <= 1 || !DriveMouse || !DontHide) {
			transform.position = this.AbsInitialPos;
		}
		FindNearestPath();
		// Not the first call, so this only reapplies the render queue and clears a leftover fade.
		InitHandRenderer();
		ShowHand();
		is_paused = 0;
		has_prev_waypoint = false;
		has_next_waypoint = true;
	}
	
	void Stop() {
		drawable = null;
		HideHand();
		has_prev_waypoint = false;
		has_next_waypoint = false;
	}
	
	void HideHand(bool force = false) {
		if (!DontHide || force) {
			hand_renderer.enabled = false;
		}
		hand_is_hidden = true;
	}
	
	void ShowHand(bool force = false) {
		if (!AlwaysHide || force) {
			hand_renderer.enabled = true;
		}
		hand_is_hidden = false;
	}
	
	public bool UsePlaymakerEvent = false;
	
	public string PlaymakerEventSetDrawable = "SetDrawable";
	public string PlaymakerEventIterationStart = "IterationStart";
	public string PlaymakerEventIterationEnd = "IterationEnd";
	void Broadcast(string evt_name) {
		// Sends the drawable's GameObject (or null), and only when the Messenger table already
		// holds that event name.
		evt_name = "DrawableHintAnimator_" + evt_name;
		if (Messenger.eventTable.ContainsKey(evt_name))
			Messenger.Broadcast(evt_name, drawable != null ? drawable.gameObject : null);
		
	}
	
	int is_paused = 0; // 0 - no, 1 - paused if painted, 2 - paused always

	float time_to_unpause;
	
	void Update() {
		if (drawable == null) {
			if (DriveMouse) {
				MonoBehaviourSingleton<MouseEmulator>.Instance.SetButton(0, false);
			}
			Stop();
			return;
		}
		if (!drawable.DrawingEnabled) {
			Stop();
			return;
		}
		if (ForceAppear) {
			// -1 means no press, so the checks below ignore the user.
			drawable.TimeSinceMousePress = -1;
		}
		float time_since_mouse_down = drawable.TimeSinceMousePress;
		if (DriveMouse) {
			MonoBehaviourSingleton<MouseEmulator>.Instance.UserInput = false;
			time_since_mouse_down = -1;
		}
		if (!react_to_user) {
			time_since_mouse_down = -1;
		}
		// From the second drawable on, a press cancels the hint until the next SetDrawable. On the
		// first drawable, it only switches the delay to wait_usual.
		if (drawable_counter > 1) {
			if (time_since_mouse_down > 0) {
				Stop();
				return;
			}
		}
		else if (time_since_mouse_down > 0) {
			wait_period = wait_usual;
		}
		
		if (hand_is_hidden) {
			// Both are time stamps. For example, hand hidden at 20, press at 23 and wait_period 10
			// shows the hand after 33.
			float time_since_unlock = Mathf.Max(time_since_hint, time_since_mouse_down);
			float time_to_show = time_since_unlock + wait_period;
			if (ForceAppear || Time.time > time_to_show) {
				Restart();
				Broadcast("IterationStart");
			}
			else {
				return;
			}
		}
		else {
			time_since_hint = Time.time;
			// Hides while a press is younger than wait_period.
			float time_to_hide = time_since_mouse_down + wait_period;
			if (ForceDisappear || Time.time <= time_to_hide) {
				HideHand();
				Broadcast("IterationEnd");
				return;
			}
		}
		
		bool clicks = false;
		bool broadcast_end = false;
			
		if (Time.time >= time_to_unpause)
		{
			var pos_00 = Camera.main.ScreenToWorldPoint(Vector3.zero);
			var pos_w0 = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0));
			var pos_0h = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height));
			var dx = pos_w0 - pos_00;
			var dy = pos_0h - pos_00;
			float time_from_start = Time.time;
			float delta_time = Time.deltaTime;
			// Speed is in shorter-screen-sides per second. A 10 x 5.6 world view, speed 0.5 and a
			// 0.02 s frame give 0.056 units, which may span several waypoints.
			float distance_to_go = Mathf.Min(dx.magnitude, dy.magnitude) * speed * delta_time;
			float distance_to_go_copy = distance_to_go;
			Vector3 pos = transform.position;
			Matrix4x4 m = drawable_tfm.localToWorldMatrix;
			while (distance_to_go > 0) {
				Vector3 wp = CurrentWaypoint(m);
				pos.z = wp.z;
				Vector3 dist_vec = wp - pos;
				float dist = dist_vec.magnitude;
				if (UseFade)
				{
					// Fade timeline in FadeTime units: below 1 fade out in place, 1 to 2 sit on
					// the waypoint fading in, past 2 the leftover time becomes distance. E.g.
					// FadeTime 0.3 and 0.63 s elapsed give k 2.1 and 0.03 s left, scaling a 0.02 s
					// frame's distance by 1.5.
					if (fade_direction != 0) {
						var d = time_from_start - fade_time_start;
						var k = d / FadeTime;
						var mtl = hand_renderer.material;
						if (k < 1) {
							if (has_prev_waypoint) {
								mtl.color = mtl.color.SetA(1 - k);
							}
							else {
								mtl.color = mtl.color.SetA(0);
							}
							break; // no movement
						}
						else {
							if (k < 2 ) {
								pos = wp;
								if (has_next_waypoint) {
									mtl.color = mtl.color.SetA(k-1);
								}
								else {
									mtl.color = mtl.color.SetA(0);
								}
								break; // no movement (paused at the new path)
							}
							else {
								pos = wp;
								float used_time = (k - 2) * FadeTime;
								var sm = used_time / delta_time;
								distance_to_go *= sm;
								distance_to_go_copy *= sm;
								delta_time = used_time;
						
								fade_direction = 0;
								continue;
							}
						}
					}
					else 
					if (dist > FadeDistance) {
						// Backdates the fade start by the unspent part of the frame, so that time
						// counts toward the fade.
						delta_time *= distance_to_go / distance_to_go_copy;
						fade_time_start = time_from_start - delta_time;
				
						distance_to_go_copy = distance_to_go;
				
						fade_direction = -1;
				
						continue;
					}
				}
				
				// Waypoint reached within budget: press the emulated button, snap, and spend the
				// distance. No next waypoint ends the cycle.
				if (dist <= distance_to_go) {
					clicks = true;
					pos = wp;
					distance_to_go -= dist;
					
					if (!SelectNextWaypoint()) {
						distance_to_go = 0;
						broadcast_end = true;
					}
				} else {
					pos += dist_vec * (distance_to_go / dist);
					distance_to_go = 0;
				}
			}
			transform.position = pos;
		}
		
		if (broadcast_end) {
			Broadcast("IterationEnd");
		}
		
		if (DriveMouse) {
			MonoBehaviourSingleton<MouseEmulator>.Instance.SetPos(transform.position);
			MonoBehaviourSingleton<MouseEmulator>.Instance.SetButton(0, clicks);
		}
		
		// Without DriveMouse, the emulator pointer still follows the hand while the user holds
		// neither button.
		if (!DriveMouse && !InputMT.GetMouseButton(0) && !InputMT.GetMouseButton(1)) {
			MonoBehaviourSingleton<MouseEmulator>.Instance.SetPos(transform.position);
		}
	}
}
