/*
 * Builds one mouse state from either the real mouse or a single tracked touch, and sends
 * OnMouse*MT messages to the objects found by raycasting that pointer. It also drives axis and key
 * navigation over the registered menus. Refresh runs at most once per rendered frame, because
 * frame_count only advances at end of frame. Update, FixedUpdate and every public getter (through
 * Instance.Update) reach it. Within a frame the order is fixed: choose the input source and update
 * the button states, then menu navigation, then the raycast hover test, then down, drag and up
 * dispatch. All of this state lives in static fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beldero.Utils;
using UnityEngine;

namespace UnityEngine
{
	[MonoBehaviourSingleton(true, true, true)]
	public class InputMT : MonoBehaviourSingleton<InputMT>
	{
		#region user setting
		public enum TrackingMode
		{
			Unity = 0, //disabled
			Any = 1, //touch does not contain fingerId
			First = 2, //onMouseDown only for the first touch
			Last = 3, //onMouseDown for every touch event
		}

		public enum SwitchingCondition
		{
			Always,
			NotWhileDrag,
			OnCollider, //only for the "Last" tracking mode
		}

		public static TrackingMode trackingMode { get; set; } = TrackingMode.Last; //what kind of mouse input will we use

		public static SwitchingCondition switchingCondition { get; set; } = SwitchingCondition.OnCollider; //when trackingMode == InputMT.TrackingMode.Last, this will determine when is it possible to track the latest touched item

		public enum RaycastPreference
		{
			Closest, //closest to the camera origin
			Collider2D, //collider2D when both the Raycast and Raycast2D hit something
			Collider3D, //collider3D when both the Raycast and Raycast2D hit something
		}

		public static RaycastPreference raycastPreference { get; set; } = RaycastPreference.Closest;

		#endregion
		#region implementation METHODS
		private static int frame_count = 0;
		/// <summary>
		/// Starts at -1 so that the first Refresh, when frame_count is still 0, is not skipped.
		/// </summary>
		private static int last_frame = -1;

		void Start()
		{
			StartCoroutine(EndFrameCoroutine());
			// Until the first mouse or touch input arrives, the pointer sits at the screen centre.
			_mousePosition = new Vector3(Screen.width, Screen.height, 0) * 0.5f;
			// Seeding the previous any-key value keeps a key already held at startup from counting
			// as a press.
			any_key_prev = AnyKey;
		}

		IEnumerator EndFrameCoroutine()
		{
			while (true)
			{
				yield return new WaitForEndOfFrame();
				frame_count += 1;
			}
		}

		void FixedUpdate()
		{
			// Only the component stored as Instance refreshes; any other copy does nothing.
			if (this == InputMT.Instance) Refresh();
		}

		void Update()
		{
			if (this == InputMT.Instance) Refresh();
		}

		private static void Refresh()
		{
			// FixedUpdate can run several times in one frame. Because frame_count changes only
			// after the frame is rendered, those extra calls and any getter calls return here
			// without reading input again.
			int frame = frame_count;
			if (frame == last_frame) { return; }
			last_frame = frame;

			// Unity's own touch-to-mouse simulation is enabled only in Unity mode; in every other
			// mode, touches are handled by the branch below.
			Input.simulateMouseWithTouches = trackingMode == TrackingMode.Unity;

			bool did_change = false;
			bool mouse_event = false;
			bool unity_sim_mouse = trackingMode == TrackingMode.Unity;
			{
				bool any_mouse_button_event = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
				// A held mouse button, or Unity mode, makes the real mouse the source. It copies
				// Unity's button states, restores the stylus defaults and drops any tracked
				// finger.
				bool mouse_record_update = any_mouse_button_event || unity_sim_mouse;
				if (mouse_record_update)
				{
					_mousePosition = Input.mousePosition;
					mouse_event = true;
					_mouseButton0.Read(0);
					_mouseButton1.Read(1);
					_mouseButton2.Read(2);
					_touchPressure = DEFAULT_touchPressure;
					_touchAltitude = DEFAULT_touchAltitude;
					_touchAzimuth = DEFAULT_touchAzimuth;
					tracking = false;
					tracking_id = -1;
				}
				else
				{
					if (Input.touchCount == 0)
					{
						tracking = false;
						tracking_id = -1;
					}
					else
					{
						// No finger is tracked yet, so one is picked. first_d ends up as the last
						// Began touch in the list, because it is overwritten on each match, while
						// first_p keeps the first Moved or Stationary touch.
						if (!tracking)
						{
							bool any_p = false;
							bool any_d = false;
							Touch first_p = new Touch();
							Touch first_d = new Touch();
							for (int i = 0; i < Input.touchCount; ++i)
							{
								var t = Input.GetTouch(i);
								if (t.phase == TouchPhase.Began)
								{
									any_d = true;
									first_d = t;
								}
								else if (t.phase == TouchPhase.Moved
								         || t.phase == TouchPhase.Stationary)
								{
									if (!any_p)
									{
										any_p = true;
										first_p = t;
									}
								}
							}

							// Any mode prefers a finger that is already moving or resting and
							// falls back to a new one. First and Last modes start tracking only
							// from a touch that began this frame.
							if (trackingMode == TrackingMode.Any)
							{
								tracking = any_p ? true : any_d;
								if (tracking)
								{
									var it = !any_p ? first_d : first_p;
									tracking_id = it.fingerId;
								}
							}
							else
							{
								tracking = any_d;
								if (tracking)
								{
									tracking_id = first_d.fingerId;
								}
							}
						}
						else if (trackingMode == TrackingMode.Last)
						{
							// In Last mode a newly began touch takes over tracking. This is
							// blocked while a drag is active under NotWhileDrag, and under
							// OnCollider the new touch must hit something. did_change makes this
							// frame release button 0, and the next frame's Press then produces a
							// fresh down edge.
							if (switchingCondition != SwitchingCondition.NotWhileDrag || !drag_obj)
							{
								for (int i = 0; i < Input.touchCount; ++i)
								{
									var t = Input.GetTouch(i);
									if (t.phase == TouchPhase.Began)
									{
										if (switchingCondition != SwitchingCondition.OnCollider || Raycast(t.position))
										{
											tracking = true;
											tracking_id = t.fingerId;
											did_change = true;
										}
									}
								}
							}
						}
					}

					// Follows the tracked finger: it copies that finger's position, and its
					// pressure and angles if it is a stylus.
					if (tracking & !did_change)
					{
						for (int i = 0; i < Input.touchCount; ++i)
						{
							var t = Input.GetTouch(i);
							if (t.fingerId == tracking_id)
							{
								_mousePosition = new Vector3(t.position.x, t.position.y, 0);
								if (t.type == TouchType.Stylus)
								{
									_touchPressure = t.pressure;
									_touchAltitude = t.altitudeAngle;
									_touchAzimuth = t.azimuthAngle;
								}
								else
								{
									_touchPressure = DEFAULT_touchPressure;
									_touchAltitude = DEFAULT_touchAltitude;
									_touchAzimuth = DEFAULT_touchAzimuth;
								}

								mouse_event = true;
								
								// A finger that ended or was cancelled stops tracking. The check
								// below then unpresses button 0 in this same frame, so the up edge
								// is reported.
								if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
								{
									tracking = false;
									tracking_id = -1;
									break;
								}
							}
						}

						// Press runs every tracked frame, but down is true only on the first one,
						// because held stays true afterwards.
						if (tracking)
						{
							_mouseButton0.Press();
						}
					}

					// This also produces the up edge on the frame a real mouse button is released.
					// That frame takes this branch with no touches, and Unpress sets up from the
					// previous held value.
					if (!tracking | did_change)
					{
						_mouseButton0.Unpress();
						_touchPressure = DEFAULT_touchPressure;
						_touchAltitude = DEFAULT_touchAltitude;
						_touchAzimuth = DEFAULT_touchAzimuth;
					}

					// Touch input can only produce button 0.
					_mouseButton1.Unpress();
					_mouseButton2.Unpress();
				}
			}

			// The previous count lets _GetMouseButtonDown ignore a press made while another button
			// was already held.
			_prev_count_held_buttons = _count_held_buttons;
			_count_held_buttons = CountHeldButtons();

			moveX_prev = moveX;
			moveY_prev = moveY;
			// A navigation press counts only when an axis changes to a non-zero sign, such as 0→1
			// or 1→-1, but not 1→1. Holding a direction is left to the repeat logic.
			moveX = AxisSign("Horizontal");
			moveY = AxisSign("Vertical");
			bool press_nav_X = moveX != 0 && moveX != moveX_prev;
			bool press_nav_Y = moveY != 0 && moveY != moveY_prev;
			// This is true on both the press and the release of any key.
			bool press_any_key = AnyKey != any_key_prev;
			any_key_prev = AnyKey;

			// Sorting by ascending priority makes the last entry the highest priority. Destroyed
			// menus at the end are popped until a live one remains.
			menus.Sort((menuA, menuB) => menuA.Priority.CompareTo(menuB.Priority));
			InputMTMenu menu = null;
			while (menus.Count > 0)
			{
				menu = menus[menus.Count - 1];
				if (menu) { break; }
				menus.RemoveAt(menus.Count - 1);
			}
			// While no direction is held, the repeat period resets to the initial delay. For
			// example, RepeatDelay 0.4 with RepeatTime 0.1 waits 0.4 s before the first repeat and
			// then 0.1 s between repeats (see below).
			if (moveX == 0 && moveY == 0 && menu) { key_repeat_period = Mathf.Max(menu.RepeatDelay, Mathf.Max(menu.RepeatTime, min_navigation_delay)); }
			if (menu)
			{
				// OnActivation fires whenever the top menu differs from last frame's, including
				// after a frame with no menu.
				if (last_menu != menu) { menu.OnActivation(); }

				float time = Time.realtimeSinceStartup;

				if (press_nav_X || press_nav_Y)
				{
					// A new direction press within 0.05 s of the last accepted navigation is
					// dropped.
					if (time > last_navigation_time + min_navigation_delay) { last_navigation_time = time; }
					else
					{
						press_nav_X = false;
						press_nav_Y = false;
					}
				}

				// Auto-repeat while a direction is held, limited to menus with a positive
				// RepeatTime.
				if ((moveX != 0 || moveY != 0) && menu.RepeatTime > 0 && time > last_navigation_time + key_repeat_period)
				{
					last_navigation_time = time;
					key_repeat_period = Mathf.Max(menu.RepeatTime, min_navigation_delay);
					press_nav_X = moveX != 0;
					press_nav_Y = moveY != 0;
				}

				// Every menu button is visited. Selectable ones grow total_bounds, which is used
				// for wrap-around in MoveSelection, and the others are checked for their bound
				// input buttons.
				if (press_any_key || press_nav_X || press_nav_Y)
				{
					Bounds total_bounds = new Bounds();
					bool bounds_init = false;
					menu.Process((btn) =>
					{
						if (btn.Selectable)
						{
							btn.UpdateBounds(ref total_bounds, ref bounds_init);
						}
						else
						{
							CheckButton(menu, btn);
						}
					});

					// Navigation is skipped while something is being dragged, or when no
					// selectable button has bounds.
					if ((press_nav_X || press_nav_Y) && bounds_init && !drag_obj)
					{
						var new_selection = MoveSelection(menu, total_bounds, press_nav_X, press_nav_Y);
						var prev_selection = menu.Selected;
						// The navigate messages go to the current selection before it changes.
						if (press_nav_X) TrySendMessage(menu.Selected, "OnMouseNavigate" + (moveX >= 0 ? "Right" : "Left") + "MT");
						if (press_nav_Y) TrySendMessage(menu.Selected, "OnMouseNavigate" + (moveY >= 0 ? "Up" : "Down") + "MT");

						// A receiver of the navigate message may change Selected itself; in that
						// case the computed selection is not applied.
						if (new_selection && menu.Selected == prev_selection)
							menu.Selected = new_selection;

						if (menu.Selected && menu.EmulateMouse)
						{
							var btn = menu.Selected.GetComponent<InputMTButton>();
							Bounds bounds = !btn ? InputMTButton.CalcBounds(menu.Selected) : btn.bounds;
							MousePosFromBounds(bounds);
							// With ReactToSelection, moving onto a button also presses button 0
							// and sends a full click.
							if (btn && btn.ReactToSelection)
							{
								_mouseButton0.Press();
								TrySendMessage(menu.Selected, "OnMouseDownMT");
								TrySendMessage(menu.Selected, "OnMouseUpAsButtonMT");
								TrySendMessage(menu.Selected, "OnMouseUpMT");
							}
						}
					}

					if (menu.Selected)
					{
						var btn = menu.Selected.GetComponent<InputMTButton>();
						// The selected button also reacts to the menu's default ButtonName.
						if (btn) { CheckButton(menu, btn, menu.ButtonName); }
					}
				}
			}

			last_menu = menu;

			// Without mouse or touch input, the hover target is the menu's selection, or last
			// frame's hit when there is no menu. Pointer input replaces it with a raycast, and
			// that result is written back as the selection.
			GameObject hit_obj = menu == null ? prev_hit_obj : menu.Selected;
			if (unity_sim_mouse || mouse_event) { hit_obj = Raycast(mousePosition); }
			if (menu) menu.Selected = hit_obj;

			if (prev_hit_obj != hit_obj)
			{
				TrySendMessage(prev_hit_obj, "OnMouseExitMT");
				TrySendMessage(hit_obj, "OnMouseEnterMT");
				// The broadcast is sent only when Messenger's event table has an entry under that
				// name.
				if (Messenger.eventTable.ContainsKey("OnHightlightChange")) Messenger.Broadcast("OnHightlightChange", prev_hit_obj, hit_obj);
			}

			if (hit_obj)
			{
				TrySendMessage(hit_obj, "OnMouseOverMT");
				// A drag starts only on a down edge with no button held last frame.
				if (_GetMouseButtonDown())
				{
					drag_obj = hit_obj;
					TrySendMessage(drag_obj, "OnMouseDownMT");
				}
			}
			else { hit_obj = null; }

			if (drag_obj)
			{
				if (_GetMouseButtonUp() || !_GetMouseButton())
				{
					// A button click needs the release over the same object and no finger switch
					// in this frame; an up message is sent either way.
					if (drag_obj == hit_obj & !did_change) { TrySendMessage(drag_obj, "OnMouseUpAsButtonMT"); }
					TrySendMessage(drag_obj, "OnMouseUpMT");
					drag_obj = null;
				}
				else
				{
					TrySendMessage(drag_obj, "OnMouseDragMT");
				}
			}
			else { drag_obj = null; }
			prev_hit_obj = hit_obj;
		}

		static bool tracking = false;
		static int tracking_id = -1;

		static GameObject prev_hit_obj = null;
		static GameObject drag_obj = null;

		/// <summary>
		/// Cameras are tried front to back, each with both a 3D and a 2D ray limited to its culling
		/// mask. When both hit, Closest keeps the nearer hit, Collider2D keeps the 2D hit and
		/// Collider3D keeps the 3D hit. The first camera that hits anything decides the result.
		/// </summary>
		static GameObject Raycast(Vector3 screen_pos)
		{
			foreach (var cam in IterCameras(screen_pos))
			{
				var ray = cam.ScreenPointToRay(screen_pos);

				GameObject hit_obj = null;
				RaycastHit rayHit;
				if (Physics.Raycast(ray, out rayHit, float.MaxValue, cam.cullingMask))
				{
					hit_obj = rayHit.transform.gameObject;
				}

				RaycastHit2D hit = Physics2D.GetRayIntersection(ray, float.MaxValue, cam.cullingMask);
				if (hit.transform)
				{
					if (hit_obj == null) { hit_obj = hit.transform.gameObject; }
					else if (raycastPreference == RaycastPreference.Closest) { if (hit.distance < rayHit.distance) { hit_obj = hit.transform.gameObject; } }
					else if (raycastPreference == RaycastPreference.Collider2D) { hit_obj = hit.transform.gameObject; }
				}

				if (hit_obj) { return hit_obj; }
			}

			return null;
		}

		/// <summary>
		/// Yields game cameras that are active, render to the screen and contain the position,
		/// ordered by descending depth.
		/// </summary>
		static IEnumerable<Camera> IterCameras(Vector3 pos)
		{
			List<Camera> res_cameras = null;
			foreach (var cam in Camera.allCameras)
			{
				if (cam.cameraType != CameraType.Game)     continue;
				if (!cam.isActiveAndEnabled)               continue;
				if (cam.targetTexture != null)             continue;
				if (!cam.pixelRect.Contains(pos))          continue;
				if (res_cameras == null)
					res_cameras = new List<Camera>();
				res_cameras.Add(cam);
			}
			if (res_cameras == null) yield break;
			res_cameras.Sort((cam0, cam1) => -cam0.depth.CompareTo(cam1.depth));
			for (int i = 0; i < res_cameras.Count; ++i)
			{
				var cam = res_cameras[i];
				yield return cam;
				// A camera that clears to skybox or solid colour hides every camera beneath it, so
				// iteration stops after yielding it.
				switch (cam.clearFlags)
				{
				case CameraClearFlags.Skybox:
				case CameraClearFlags.SolidColor:
					yield break;
				}
			}
		}

		private static void TrySendMessage(GameObject obj, string msg)
		{
			if (!obj) { return; }
			obj.SendMessage(msg, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// The current frame is refreshed before the menu joins, so the menu is first processed
		/// next frame. A menu that is already present is not added again.
		/// </summary>
		public static void AddMenu(InputMTMenu menu)
		{
			InputMT.Instance.Update();
			if (!menus.Contains(menu)) { menus.Add(menu); }
		}

		public static void RemoveMenu(InputMTMenu menu)
		{
			menus.Remove(menu);
		}

		private static InputMTMenu last_menu = null;
		private static List<InputMTMenu> menus = new List<InputMTMenu>();

		/// <summary>
		/// btn_name is the menu's default button and is ignored unless the button has
		/// ReactToDefault. Either that name or the button's own name sends down and up messages.
		/// With EmulateMouse the pointer also moves to the button and button 0 follows.
		/// </summary>
		private static void CheckButton(InputMTMenu menu, InputMTButton btn, string btn_name = null)
		{
			if (!btn.ReactToDefault)
			{
				btn_name = null;
			}
			if (_BtnDown(btn_name) || _BtnDown(btn.ButtonName))
			{
				TrySendMessage(btn.gameObject, "OnMouseDownMT");
				if (menu.EmulateMouse)
				{
					MousePosFromBounds(btn.bounds);
					_mouseButton0.Press();
				}
			}
			if (_BtnUp(btn_name) || _BtnUp(btn.ButtonName))
			{
				TrySendMessage(btn.gameObject, "OnMouseUpAsButtonMT");
				TrySendMessage(btn.gameObject, "OnMouseUpMT");
				if (menu.EmulateMouse)
				{
					MousePosFromBounds(btn.bounds);
					_mouseButton0.Unpress();
				}
			}
		}

		/// <summary>
		/// Names like "Horizontal:Left" map to edges of the axis sign; for example, moveX_prev 0
		/// and moveX -1 gives a Left down. Any other non-empty name is read as a Unity input
		/// button.
		/// </summary>
		private static bool _BtnDown(string btn_name)
		{
			if (btn_name == "Horizontal:Left") return moveX < 0 && moveX_prev >= 0;
			if (btn_name == "Horizontal:Right") return moveX > 0 && moveX_prev <= 0;
			if (btn_name == "Vertical:Up") return moveY > 0 && moveY_prev <= 0;
			if (btn_name == "Vertical:Down") return moveY < 0 && moveY_prev >= 0;
			if (!string.IsNullOrEmpty(btn_name)) return UnityEngine.Input.GetButtonDown(btn_name);
			return false;
		}

		private static bool _BtnUp(string btn_name)
		{
			if (btn_name == "Horizontal:Left") return moveX >= 0 && moveX_prev < 0;
			if (btn_name == "Horizontal:Right") return moveX <= 0 && moveX_prev > 0;
			if (btn_name == "Vertical:Up") return moveY <= 0 && moveY_prev > 0;
			if (btn_name == "Vertical:Down") return moveY >= 0 && moveY_prev < 0;
			if (!string.IsNullOrEmpty(btn_name)) return UnityEngine.Input.GetButtonUp(btn_name);
			return false;
		}

		private const float AxisSign_Threshold = 0.1f;
		/// <summary>
		/// Raw axis by default. For example, 0.05 gives 0 and -0.7 gives -1.
		/// </summary>
		private static int AxisSign(string axis, bool raw = true, float threshold = AxisSign_Threshold)
		{
			float val = !raw ? Input.GetAxis(axis) : Input.GetAxisRaw(axis);
			return Mathf.Abs(val) < threshold ? 0 : (int)Mathf.Sign(val);
		}

		private static int moveX = 0;
		private static int moveY = 0;
		private static int moveX_prev = 0;
		private static int moveY_prev = 0;

		private static bool any_key_prev = false;
		private static float key_repeat_period = 0f; //calculated

		private static float last_navigation_time = 0f;
		private const float min_navigation_delay = 0.05f;

		/// <summary>
		/// Either the values copied from Unity for one frame, or a state driven by Press and
		/// Unpress.
		/// </summary>
		private struct ButtonState
		{
			public bool held;
			public bool down;
			public bool up;

			public void Read(int button)
			{
				held = Input.GetMouseButton(button);
				down = Input.GetMouseButtonDown(button);
				up = Input.GetMouseButtonUp(button);
			}

			/// <summary>
			/// down is true only when the button was not already held.
			/// </summary>
			public void Press()
			{
				up = false;
				down = !held;
				held = true;
			}

			/// <summary>
			/// up is true only when the button was held.
			/// </summary>
			public void Unpress()
			{
				up = held;
				down = false;
				held = false;
			}
		}

		private static bool AnyKey { get { return Input.anyKey; } }

		/// <summary>
		/// The pointer is set to the bounds centre with z cleared.
		/// </summary>
		private static void MousePosFromBounds(Bounds bounds)
		{
			_mousePosition = bounds.center;
			_mousePosition.z = 0f;
		}

		/// <summary>
		/// Returns the next selection without applying it, except that FirstImplicit selects
		/// FistItem first and navigates on from there. Without FirstImplicit, when nothing is
		/// selected it returns FistItem directly.
		/// </summary>
		private static GameObject MoveSelection(InputMTMenu menu, Bounds total_bounds, bool pressX, bool pressY)
		{
			if (!menu.Selected && menu.FistItem)
			{
				if (menu.FirstImplicit) { menu.Selected = menu.FistItem; }
				else { return menu.FistItem; }
			}

			// With nothing selected, the search starts from the centre of all selectable bounds.
			Bounds current_bounds = new Bounds(total_bounds.center, Vector3.zero);
			InputMTButton current_btn = null;
			if (menu.Selected)
			{
				current_btn = menu.Selected.GetComponent<InputMTButton>();
				current_bounds = !current_btn ? InputMTButton.CalcBounds(menu.Selected) : current_btn.bounds;
			}

			if (current_btn)
			{
				// AND with -1 keeps the axis value and AND with 0 clears it, so an axis is passed
				// only if it was pressed this step.
				var transition = current_btn.GetTransition(moveX & (pressX ? -1 : 0), moveY & (pressY ? -1 : 0));
				if (transition && transition.activeInHierarchy) { return transition; }
			}

			Vector3 center = current_bounds.center;
			// With looping enabled, each candidate is also tried shifted by one whole menu width
			// or height in either direction, giving offsets -1, 0 and 1.
			int flipX = menu.LoopX ? 1 : 0;
			int flipY = menu.LoopY ? 1 : 0;
			Vector2 move_vec = new Vector2(moveX, moveY);
			Vector2 direction = move_vec.normalized;
			float best_cost = float.MaxValue;
			InputMTButton best_btn = null;
			menu.Process((btn) =>
			{
				if (!btn.Selectable) { return; }
				if (!btn.bounds_initialized) { return; }
				if (menu.Selected == btn.gameObject) { return; }
				if (!btn.CanConnect(menu.Selected, pressX, pressY)) { return; }
				if (current_btn && !current_btn.CanConnect(btn.gameObject, pressX, pressY)) { return; }
				for (int iY = -flipY; iY <= flipY; ++iY)
				{
					for (int iX = -flipX; iX <= flipX; ++iX)
					{
						Vector3 btn_center = btn.bounds.center;
						btn_center.x += total_bounds.size.x * iX;
						btn_center.y += total_bounds.size.y * iY;
						Vector2 delta = btn_center - center;

						// Candidates behind or level with the current centre along the movement
						// are skipped, as are those beyond AngleLimit from it.
						float proj_dist = Vector2.Dot(delta, direction);
						if (proj_dist <= 0) { continue; }
						Vector2 orth_delta = delta - direction * proj_dist;
						float orth_dist = orth_delta.magnitude;

						float angle = Mathf.Atan2(orth_dist, proj_dist) * Mathf.Rad2Deg;
						if (angle > menu.AngleLimit) { continue; }

						// Cost is distance plus sideways offset. Moving right, a candidate at
						// delta (3,4) is 53° off and costs 5+4 = 9, so one at (4,0), costing 4,
						// wins.
						float cost = delta.magnitude + orth_dist;
						if (cost < best_cost)
						{
							best_cost = cost;
							best_btn = btn;
						}
					}
				}

			});
			return best_btn ? best_btn.gameObject : null;
		}

		private static int _count_held_buttons = 0;
		private static int _prev_count_held_buttons = 0;
		private static int CountHeldButtons()
		{
			int res = 0;
			if (_mouseButton0.held) res += 1;
			if (_mouseButton1.held) res += 1;
			if (_mouseButton2.held) res += 1;
			return res;
		}

		private static Vector3 _mousePosition;
		private static ButtonState _mouseButton0;
		private static ButtonState _mouseButton1;
		private static ButtonState _mouseButton2;

		private static float DEFAULT_touchPressure = 1f;
		/// <summary>
		/// Default stylus values: pressure 1, altitude π/2 (90 degrees), azimuth 0.
		/// </summary>
		private static float DEFAULT_touchAltitude = Mathf.PI * 0.5f;
		private static float DEFAULT_touchAzimuth = 0.0f;

		private static float _touchPressure = DEFAULT_touchPressure;
		private static float _touchAltitude = DEFAULT_touchAltitude;
		private static float _touchAzimuth = DEFAULT_touchAzimuth;

		/// <summary>
		/// Each getter refreshes first, so its value is current even when read before this
		/// component's own Update runs this frame.
		/// </summary>
		public static Vector3 mousePosition { get { InputMT.Instance.Update(); return _mousePosition; } }
		public static float touchPressure { get { InputMT.Instance.Update(); return _touchPressure; } }
		public static float touchAltitude { get { InputMT.Instance.Update(); return _touchAltitude; } }
		public static float touchAzimuth { get { InputMT.Instance.Update(); return _touchAzimuth; } }

		public static bool GetMouseButton(int button)
		{
			InputMT.Instance.Update();
			switch (button)
			{
			case 0: return _mouseButton0.held;
			case 1: return _mouseButton1.held;
			case 2: return _mouseButton2.held;
			}
			return false;
		}

		public static bool _GetMouseButton()
		{
			return _mouseButton0.held || _mouseButton1.held || _mouseButton2.held;
		}

		public static bool GetMouseButton()
		{
			InputMT.Instance.Update();
			return _GetMouseButton();
		}

		public static bool GetMouseButtonDown(int button)
		{
			InputMT.Instance.Update();
			switch (button)
			{
			case 0: return _mouseButton0.down;
			case 1: return _mouseButton1.down;
			case 2: return _mouseButton2.down;
			}
			return false;
		}

		/// <summary>
		/// The down edge is suppressed if any button was held last frame, so pressing a second
		/// button does not start a new press.
		/// </summary>
		public static bool _GetMouseButtonDown()
		{
			if (_prev_count_held_buttons > 0) return false;
			return _mouseButton0.down || _mouseButton1.down || _mouseButton2.down;
		}

		public static bool GetMouseButtonDown()
		{
			InputMT.Instance.Update();
			return _GetMouseButtonDown();
		}

		public static bool GetMouseButtonUp(int button)
		{
			InputMT.Instance.Update();
			switch (button)
			{
			case 0: return _mouseButton0.up;
			case 1: return _mouseButton1.up;
			case 2: return _mouseButton2.up;
			}
			return false;
		}

		/// <summary>
		/// Reported only once every button is released.
		/// </summary>
		public static bool _GetMouseButtonUp()
		{
			if (CountHeldButtons() > 0) return false;
			return _mouseButton0.up || _mouseButton1.up || _mouseButton2.up;
		}

		public static bool GetMouseButtonUp()
		{
			InputMT.Instance.Update();
			return _GetMouseButtonUp();
		}
		#endregion
	}
}
