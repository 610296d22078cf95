/*
 * Squash-and-stretch animation for a GUI sprite widget, driven by the widget's NormalizationScale.
 * Update reads the mouse and GUI-controller singletons to decide whether to call TriggerReaction.
 * It then writes a base scale of initial × ExtraScale every frame, wobbled while a reaction runs.
 * The start and end flags each last one frame, so other scripts can poll them.
 */
using Beldero.Utils;
using UnityEngine;

public class WidgetWobbleReaction : MonoBehaviour
{
	SpriteGUIWidget widget;

	public bool IsReacting
	{
		get
		{
			return is_reacting;
		}
	}

	public bool ReactionStarted
	{
		get;
		private set;
	}


	public bool ReactionEnded
	{
		get;
		private set;
	}

	public bool IsReady
	{
		get
		{
			// True when idle, or in the frame a reaction has just begun.
			return !IsReacting || ReactionStarted;
		}
	}

	bool is_reacting;
	float start_time;
	Vector2 initial_scale = Vector2.one;

	public float Duration = 0.5f;
	public int Cycles = 5;
	public float PowerDecay = 1f;
	public float Amplitude = 0.125f;
	public Vector2 ExtraScale = Vector2.one;
	public float RefractoryTime = 0.5f;
	public bool Locked = false;
	public bool ReactToClickOnly = false;

	void Start()
	{
		widget = GetComponent<SpriteGUIWidget>();
		if (widget != null)
		{
			initial_scale = widget.NormalizationScale;
		}
	}

	void Update()
	{
		if (widget == null)
			return;

		var mouse = MonoBehaviourSingleton<MouseEmulator>.Instance;
		var widget_under_mouse = MonoBehaviourSingleton<SpriteGUIController>.Instance.WidgetUnderMouse;
		var prev_widget_under_mouse = MonoBehaviourSingleton<SpriteGUIController>.Instance.PrevWidgetUnderMouse;
		var clicked_widget = MonoBehaviourSingleton<SpriteGUIController>.Instance.ClickedWidget;

		// Reset before the trigger check, so it reads true for the rest of the frame in which
		// TriggerReaction succeeds.
		ReactionStarted = false;

		if (widget_under_mouse == widget)
		{
			bool trigger = mouse.GetButtonDown(0);

			if (ReactToClickOnly)
			{
				trigger |= mouse.GetButton(0) && clicked_widget == widget;
			}
			else
			{
				// Without ReactToClickOnly, dragging onto the widget with the button held also
				// triggers it.
				trigger |= mouse.GetButton(0) && prev_widget_under_mouse != widget;
			}

			if (trigger)
			{
				TriggerReaction();
			}
		}

		ReactionEnded = false;
		// Written every frame, so the widget returns to its base scale as soon as the reaction
		// ends.
		Vector2 new_scale = Vector2.Scale(initial_scale, ExtraScale);
		if (is_reacting)
		{
			float t = (Time.time - start_time) / Duration;

			if (t < 1)
			{
				// The phase runs from π/2 to (Cycles + 1)π. At t 0, x stretches by Amplitude while
				// y squashes by the same amount. Both return to the base scale at t 1 as the decay
				// reaches zero.
				float phase = (0.5f + t * (Cycles + 0.5f)) * Mathf.PI;
				float factor = Mathf.Pow(t, PowerDecay);
				float delta = Amplitude * (1f - factor) * Mathf.Sin(phase);
				new_scale.x *= 1f + delta;
				new_scale.y *= 1f - delta;
			}
			else
			{
				ReactionEnded = true;
				is_reacting = false;
			}
		}

		widget.NormalizationScale = new_scale;
	}

	public void TriggerReaction()
	{
		// A Locked widget never starts, and a new start must wait RefractoryTime × Duration
		// seconds since the last one.
		bool can_restart = Time.time - start_time > RefractoryTime * Duration;
		if (can_restart && (!Locked))
		{
			ReactionStarted = true;
			is_reacting = true;
			start_time = Time.time;
		}
	}
}
