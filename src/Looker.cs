/*
 * Moves this object's local position toward a target, which is the pressed mouse (real or
 * emulated) or, failing that, lookObject. The pull is limited by reactionRange, shaped by a curve
 * and skewed axes, and smoothed by a lag average. When nothing has been observed for residualTime,
 * it drifts back to where it started. Start sets the positions and matrices that Update relies on.
 */
using System;
using Beldero;
using Beldero.Utils;
using UnityEngine;

public class Looker : MonoBehaviour
{
	public AnimationCurve offsetDependency;

	public enum LookModes
	{
		Mouse,
		Object,
		MouseAndObject
	}

	public LookModes lookMode = LookModes.MouseAndObject;
	public Transform lookObject;
	public float reactionRange = 100;
	public Vector2 initialOffset = Vector2.zero;
	public Vector2 axisX = Vector2.right;
	public Vector2 axisY = Vector2.up;
	public Vector3 lookPosition = Vector3.zero;
	public float lookLag = 5;

	public bool UseMouseEmulator = true;
	public float residualTime = 2;

	MouseEmulator mouse_emulator;

	Vector3 last_target_pos;
	Vector3 starting_pos;
	Vector3 zero_pos;
	/// <summary>
	/// A negative value means nothing has been seen yet, so the target falls back to starting_pos
	/// at once.
	/// </summary>
	float last_observation_time = -1;

	Matrix4x4 axes_matrix, axes_matrix_inv;

	Vector3 prev_p;

	/// <summary>
	/// Set by CurrentTargetPos each frame and read right after in Update.
	/// </summary>
	bool ShouldReturnToStartingPos;

	bool considerMouse { get { return lookMode != LookModes.Object; } }
	bool considerObject { get { return lookMode != LookModes.Mouse; } }

	void Start()
	{
		starting_pos = this.transform.localPosition;
		zero_pos = starting_pos + new Vector3(initialOffset.x, initialOffset.y, 0);
		last_target_pos = starting_pos;

		prev_p = starting_pos;

		EnsureOffsetDependency();
		CalcMatrices();
	}

	void EnsureOffsetDependency()
	{
		if (offsetDependency == null || offsetDependency.length == 0) {
			// Default linear curve from (0,0) to (1,1), so the shaped strength equals the raw
			// ratio.
			offsetDependency = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));
		}
	}

	/// <summary>
	/// A null transform counts as identity, so with no parent the world coordinates are used
	/// directly.
	/// </summary>
	static Vector3 TransformPoint(Transform tfm, Vector3 v)
	{
		return tfm != null ? tfm.localToWorldMatrix.MultiplyPoint3x4(v) : v;
	}
	static Vector3 TransformDirection(Transform tfm, Vector3 v)
	{
		return tfm != null ? tfm.localToWorldMatrix.MultiplyVector(v) : v;
	}
	static Vector3 InverseTransformPoint(Transform tfm, Vector3 v)
	{
		return tfm != null ? tfm.worldToLocalMatrix.MultiplyPoint3x4(v) : v;
	}
	static Vector3 InverseTransformDirection(Transform tfm, Vector3 v)
	{
		return tfm != null ? tfm.worldToLocalMatrix.MultiplyVector(v) : v;
	}

	Vector3 CurrentTargetPos()
	{
		bool mouse_pressed = false;
		bool obj_present = false;
		Vector3 v_mouse = Vector3.zero;
		Vector3 v_obj = Vector3.zero;

		Vector3 pos;

		ShouldReturnToStartingPos = false;

		if (considerObject) {
			obj_present = lookObject != null;
			v_obj = TransformPoint(lookObject, lookPosition);
		}

		if (considerMouse) {
			if (UseMouseEmulator) {
				if (mouse_emulator == null) {
					mouse_emulator = Beldero.Utils.MonoBehaviourSingleton<MouseEmulator>.Instance;
				}
				mouse_pressed = mouse_emulator.GetButton(0);
				v_mouse = mouse_emulator.transform.position;
			} else {
				mouse_pressed = Input.GetMouseButton(0);
				v_mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			}
		}

		// A pressed mouse beats the object, and either one refreshes the observation time.
		if (mouse_pressed) {
			pos = InverseTransformPoint(this.transform.parent, v_mouse);
			last_observation_time = Time.time;
		} else if (obj_present) {
			pos = InverseTransformPoint(this.transform.parent, v_obj);
			last_observation_time = Time.time;
		} else if (Time.time > last_observation_time + residualTime || last_observation_time < 0) {
			pos = starting_pos;
			ShouldReturnToStartingPos = true;
		} else {
			pos = last_target_pos;
		}

		last_target_pos = pos;
		return pos;
	}

	void Update()
	{
		// In the editor the matrices are rebuilt each frame, so changes to the axes show
		// immediately.
		if (Application.isEditor) {
			CalcMatrices();
		}

		var tfm = this.transform;
		var parent = tfm.parent;
		var offs = CurrentTargetPos() - zero_pos;
		offs.z = 0;

		// When returning, the raw offset is starting_pos minus zero_pos, so v lands on
		// starting_pos unchanged.
		if (!ShouldReturnToStartingPos) {
			var rd = TransformDirection(parent, offs);
			// With a world distance of 50 and a reactionRange of 100, d is 0.5. Distances beyond
			// the range clamp to 1.
			var d = Mathf.Clamp01(rd.magnitude / reactionRange);

			var e = offsetDependency.Evaluate(d);

			// Offset direction is taken in axis coordinates and scaled by d, then mapped back with
			// length e. With the default axes this is just the direction times e.
			offs = axes_matrix_inv.MultiplyVector(offs.normalized * d);
			offs = axes_matrix.MultiplyVector(offs.normalized * e);
		}

		var v = zero_pos + offs;
		// Weighted average: with lookLag 5, each frame keeps 5/6 of the previous position and adds
		// 1/6 of the new one, and 0 snaps at once.
		v = (prev_p * lookLag + v) / (1 + lookLag);
		prev_p = v;

		tfm.localPosition = v;
	}

	void CalcMatrices()
	{
		// Starting from identity keeps the z column, so only the xy plane is skewed by axisX and
		// axisY.
		axes_matrix = Matrix4x4.identity;
		axes_matrix.SetColumn(0, new Vector4(axisX.x, axisX.y, 0, 0));
		axes_matrix.SetColumn(1, new Vector4(axisY.x, axisY.y, 0, 0));

		axes_matrix_inv = axes_matrix.inverse;
	}
}
