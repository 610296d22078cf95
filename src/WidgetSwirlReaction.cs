/*
 * Makes a GUI sprite widget spin or cycle through textures for a short burst when it is pressed.
 * Each frame, Update reads the shared mouse and GUI-controller singletons to decide whether to
 * trigger. While a reaction runs, it advances the rotation, or the texture position, by an amount
 * that decays over Duration. A refractory window in TriggerReaction stops repeated triggers too
 * soon.
 */
using Beldero.Utils;
using UnityEngine;

public class WidgetSwirlReaction : MonoBehaviour
{
	SpriteGUIWidget widget;

	public bool IsReacting
	{
		get
		{
			return is_reacting;
		}
	}

	public bool ReactionEnded
	{
		get;
		private set;
	}

	bool is_reacting;
	float start_time = float.NegativeInfinity;

	public float Duration = 0.5f;
	public float PowerDecay = 1f;
	public float Speed = 2000f;
	public float RefractoryTime = 1f;

	public bool rotateTextures = false;
	public Texture[] textures;
	float texture_t = 0f;

	void Start()
	{
		widget = GetComponent<SpriteGUIWidget>();
	}

	void Update()
	{
		if (widget == null)
			return;

		var mouse = MonoBehaviourSingleton<MouseEmulator>.Instance;
		var widget_under_mouse = MonoBehaviourSingleton<SpriteGUIController>.Instance.WidgetUnderMouse;
		var clicked_widget = MonoBehaviourSingleton<SpriteGUIController>.Instance.ClickedWidget;

		if (widget_under_mouse == widget)
		{
			bool trigger = mouse.GetButtonDown(0);
			// Holding the button also keeps re-triggering while this widget is the clicked one,
			// subject to the refractory window.
			trigger |= mouse.GetButton(0) && clicked_widget == widget;

			if (trigger)
			{
				TriggerReaction();
			}
		}

		// ReactionEnded is true only for the single frame in which the reaction finishes.
		ReactionEnded = false;
		if (is_reacting)
		{
			float t = (Time.time - start_time) / Duration;

			if (t < 1)
			{
				float factor = Mathf.Pow(t, PowerDecay);
				// The spin rate decays from Speed toward zero. With PowerDecay 1 at t 0.5, it
				// turns 1000 degrees per second.
				float delta = Speed * (1f - factor) * Time.deltaTime;

				if (rotateTextures)
				{
					if (textures.Length > 0)
					{
						texture_t = (texture_t + delta) % 1f;
						int texture_index = Mathf.FloorToInt(texture_t * textures.Length);
						GetComponent<Renderer>().material.mainTexture = textures[texture_index];
					}
				}
				else
				{
					Vector3 angle = transform.localEulerAngles;
					angle.z += delta;
					transform.localEulerAngles = angle;
				}
			}
			else
			{
				ReactionEnded = true;
				is_reacting = false;
			}
		}
	}

	public void TriggerReaction()
	{
		// start_time begins at negative infinity, so the first trigger always passes. Later
		// triggers need RefractoryTime × Duration seconds since the last start.
		if (Time.time - start_time <= RefractoryTime * Duration)
			return;
		is_reacting = true;
		start_time = Time.time;
	}
}
