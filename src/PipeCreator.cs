/*
 * Builds one Keypoint for each child transform whose name starts with an underscore, in child
 * order, giving a widened cross-section of the pipe in the pipe's own local space. For each child,
 * the left and right edges sit half of Thickness to each side of it. Both edges are then pushed
 * outward by an inflation amount, and the ratio of that amount to the new edge distance is kept in
 * kL and kR. The neighbouring children set dropDir. Each keypoint also gets a running distance
 * along the child positions, a bone flag and an optional weight parsed from the child's name.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;

public class PipeCreator : MonoBehaviour
{
	/// <summary>
	/// Value type filled in full by GatherKeypoints. Entries are read out of the list, edited and
	/// stored back.
	/// </summary>
	public struct Keypoint
	{
		public Transform child;

		public bool isFirst;
		public bool isLast;
		public bool isBone;

		public Vector3 pL;
		public Vector3 pR;

		public float kL; // ratio of Inflation/length.pL for path interpolation between pL and pC
		public float kR; // ratio of Inflation/length.pR for path interpolation between pR and pC

		public float dropScale;
		public float dropScaleK;
		public float dropSize;
		public Vector3 dropDir;
		public float distance;
		public float weight;
	};

	public float Thickness = 10.0f;
	public float Inflation;
	public bool isBallon;

	public bool isLinear;

	public List<Keypoint> GatherKeypoints()
	{
		var halfThickness = this.Thickness * 0.5f;

		var pipeTransform = base.transform;
		var keypoints = new List<Keypoint>();

		// Collect all pipe-keypoints (i.e transform-childrens, which names starts with '_')
		for (int child_i = 0; child_i < pipeTransform.childCount; ++child_i)
		{
			var child = pipeTransform.GetChild(child_i);
			if (!child.name.StartsWith("_"))
				continue;

			var kp = new Keypoint();
			kp.child = child;

			keypoints.Add(kp);
		}

		float prevDist = 0f;

		for (int keypoint_i = 0; keypoint_i < keypoints.Count; ++keypoint_i)
		{
			var kp = keypoints[keypoint_i];
			var child = kp.child;

			// Transform child.localcoord. space into pipeTransform localcoord. space
			var keypointL = pipeTransform.InverseTransformPoint(child.TransformPoint(Vector3.left * halfThickness));
			var keypointR = pipeTransform.InverseTransformPoint(child.TransformPoint(Vector3.right * halfThickness));

			// The inflation is kept at 0.01 or more, so kL and kR stay above zero even when
			// Inflation or the z scale is zero. Example: Thickness 10, unscaled child, Inflation 2
			// gives dL of length 5 before and 7 after inflating, so kL = 2/7.
			var inflationSize = Mathf.Max(this.Inflation * child.localScale.z, 0.01f);
			var cpCenter = (keypointL + keypointR) * 0.5f;
			var dL = keypointL - cpCenter;
			var dR = keypointR - cpCenter;

			dL = dL.normalized * (dL.magnitude + inflationSize);
			dR = dR.normalized * (dR.magnitude + inflationSize);

			keypointL = cpCenter + dL;
			keypointR = cpCenter + dR;

			var kL = inflationSize / dL.magnitude;
			var kR = inflationSize / dR.magnitude;

			var isFirst = keypoint_i == 0;
			var isLast = keypoint_i == keypoints.Count - 1;

			kp.isFirst = isFirst;
			kp.isLast = isLast;
			kp.isBone = isFirst || isLast || child.name.EndsWith("!");
			kp.pL = keypointL;
			kp.pR = keypointR;
			kp.kL = kL;
			kp.kR = kR;
			kp.dropScale = Mathf.Clamp01(child.localScale.y);
			// Averages the non-inflated shares of both sides. With kL = kR = 2/7 and dropScale 1
			// this gives 5/7, and dropSize = (7 + 7) * 5/7 = 10, the width before inflation.
			kp.dropScaleK = kp.dropScale * ((1f - kL + (1f - kR)) * 0.5f);
			kp.dropSize = (dL.magnitude + dR.magnitude) * kp.dropScaleK;

			// Indices are clamped at the ends, so the first keypoint's prevDir and the last one's
			// nextDir are zero vectors.
			var prev_kp = keypoints[Mathf.Max(keypoint_i - 1, 0)];
			var cur_kp = kp;
			var next_kp = keypoints[Mathf.Min(keypoint_i + 1, keypoints.Count - 1)];

			var curPos = cur_kp.child.localPosition;
			var prevDir = prev_kp.child.localPosition - curPos;
			var nextDir = next_kp.child.localPosition - curPos;

			// With a single keypoint, dropDir keeps its default zero value.
			if (keypoints.Count > 1)
			{
				if (this.isBallon)
				{
					// For a balloon, dropDir is the chord from the previous to the next child. Its
					// cross product with forward gives the perpendicular in the XY plane, and both
					// edges are re-placed along it at their inflated lengths.
					kp.dropDir = nextDir - prevDir;
					var r = Vector3.Cross(kp.dropDir, Vector3.forward);
					var d = r.normalized;

					kp.pL = cpCenter + d * dL.magnitude;
					kp.pR = cpCenter - d * dR.magnitude;
				}
				else
				{
					if (isFirst)
					{
						// By the vector triple product, Cross(Cross(a, b), b) = (a·b)b − |b|²a.
						// The result therefore points against the part of the neighbour direction
						// that is perpendicular to the edge: outward, away from the next child.
						var l = Vector3.Cross(Vector3.Cross(nextDir, dR), dR);
						kp.dropDir = l.normalized;
					}
					else if (isLast)
					{
						var f = Vector3.Cross(Vector3.Cross(prevDir, dR), dR);
						kp.dropDir = f.normalized;
					}
					else
					{
						kp.dropDir = Vector3.zero;
					}
				}
			}

			// Distance is measured between child positions, not edges, so the first keypoint gets
			// 0 and each later one gets the polyline length up to it.
			prevDist += prevDir.magnitude;
			kp.distance = prevDist;

			// retrieve weight from parsing name like "_0.5" or "_-1" (negative values are counted from 1)
			// if weight is not parsed - it is marked as uninitialized by -1
			var namePlain = child.name.Replace("_", string.Empty).Replace("!", string.Empty).Replace(" ", string.Empty);

			float parseResult;
			// The invariant culture makes "0.5" parse the same way whatever the device locale.
			if (float.TryParse(namePlain, NumberStyles.Float, CultureInfo.InvariantCulture, out parseResult))
			{
				if (parseResult < 0f)
					parseResult += 1f;
				kp.weight = Mathf.Clamp01(parseResult);
			}
			else
				kp.weight = -1f;

			// Keypoint is a struct, so without this write-back every field set above would be
			// lost.
			keypoints[keypoint_i] = kp;
		}

		return keypoints;
	}
}
