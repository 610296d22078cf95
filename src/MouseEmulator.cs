/*
 * Mirrors InputMT's three mouse buttons into public fields once per frame, turning the change
 * since the last read into a per-button delta (+1 pressed, -1 released, 0 unchanged). While button
 * 0 or 1 is held, it also moves its own transform to the world-space pointer position. Each getter
 * runs Update first and reads the result. With UserInput off, Update returns at once, so values
 * written through the setters stay as set.
 */
using UnityEngine;
using System;
using Beldero.Utils;

[MonoBehaviourSingleton(false, false, false, OnlyActive = false, AutoCreate = true)]
public class MouseEmulator : MonoBehaviourSingleton<MouseEmulator>
{
	public bool Button0, Button1, Button2;
	public int Button0_Delta, Button1_Delta, Button2_Delta;
	public bool UserInput = true;

	/// <summary>
	/// Starts at -1 so the first Update always runs, because Time.time is never negative.
	/// </summary>
	float update_time = -1.0f;

	void Update()
	{
		if (UserInput == false) { return; }

		// Getters call Update many times in a frame. Without this guard a second call would
		// compare against the values just stored, reset the delta to 0 and lose the press or
		// release edge.
		if (Time.time == this.update_time) { return; }

		this.update_time = Time.time;

		int b0 = Button0 ? 1 : 0;
		int b1 = Button1 ? 1 : 0;
		int b2 = Button2 ? 1 : 0;

		int _b0 = InputMT.GetMouseButton(0) ? 1 : 0;
		int _b1 = InputMT.GetMouseButton(1) ? 1 : 0;
		int _b2 = InputMT.GetMouseButton(2) ? 1 : 0;

		// For example, stored false and now held gives 1-0 = 1 (down), stored true and now
		// released gives 0-1 = -1 (up), and unchanged gives 0.
		Button0_Delta = _b0 - b0;
		Button1_Delta = _b1 - b1;
		Button2_Delta = _b2 - b2;

		Button0 = _b0 != 0;
		Button1 = _b1 != 0;
		Button2 = _b2 != 0;

		if (Button0 || Button1)
		{
			transform.position = ActualMousePos3D;
		}
	}

	public bool GetButton(int id)
	{
		this.Update();
		if (id == 0) { return Button0; }
		if (id == 1) { return Button1; }
		if (id == 2) { return Button2; }
		return false;
	}

	public void SetButton(int id, bool v)
	{
		if (id == 0) { Button0 = v; }
		if (id == 1) { Button1 = v; }
		if (id == 2) { Button2 = v; }
	}

	public bool GetButtonDown(int id)
	{
		this.Update();
		if (id == 0) { return Button0_Delta > 0; }
		if (id == 1) { return Button1_Delta > 0; }
		if (id == 2) { return Button2_Delta > 0; }
		return false;
	}

	public bool GetButtonUp(int id)
	{
		this.Update();
		if (id == 0) { return Button0_Delta < 0; }
		if (id == 1) { return Button1_Delta < 0; }
		if (id == 2) { return Button2_Delta < 0; }
		return false;
	}

	public void SetButtonDelta(int id, int v)
	{
		// Only the sign is kept, so 5 becomes 1, -3 becomes -1 and 0 stays 0.
		if (id == 0) { Button0_Delta = Math.Sign(v); }
		if (id == 1) { Button1_Delta = Math.Sign(v); }
		if (id == 2) { Button2_Delta = Math.Sign(v); }
	}

	public Vector3 GetPos()
	{
		this.Update();
		return transform.position;
	}

	public void SetPos(Vector3 p)
	{
		transform.position = p;
	}

	public static Vector3 ActualMousePos3D
	{
		get
		{
			return Camera.main.ScreenToWorldPoint(InputMT.mousePosition);
		}
	}

	/// <summary>
	/// Sets only the held flag and leaves the matching delta unchanged.
	/// </summary>
	void ButtonOn(int id)
	{
		if (id == 0) { Button0 = true; }
		if (id == 1) { Button1 = true; }
		if (id == 2) { Button2 = true; }
	}

	void ButtonOff(int id)
	{
		if (id == 0) { Button0 = false; }
		if (id == 1) { Button1 = false; }
		if (id == 2) { Button2 = false; }
	}
}
