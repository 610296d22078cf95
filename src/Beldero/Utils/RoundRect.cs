/*
 * UpdateMaterial derives or refreshes the material and enlarges size, UpdateShadowMaterial turns a
 * copy of it into the shadow variant, UpdateRect computes the blur-expanded quad and reports
 * whether it moved, and PopulateMesh fills a UI VertexHelper or a Mesh with that quad;
 * UpdateShadowMatrix keeps a shadow object aligned with its source.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Beldero.Utils {
	// Geometry and material of a rounded rectangle drawn by a shader from _BorderRadius/_BorderBlur:
	// the quad is expanded by the blur so the soft edge fits, uv 0..1 spans the rect itself.
	// Materials it derives (the instance and the shadow's) are "dependent"; the owner of one is a shadow.
	[Serializable]
	public class RoundRect {
		public float radius = 16f;
		public float blur = 1f;
		public Color shadowColor = new Color(0f, 0f, 0f, 0.5f);
		public float shadowBlur = 8f;
		public bool fitToChildren = false;
		public Vector2 fitMargin = Vector2.zero;

		/// <summary>
		/// Keys are held weakly, so a derived material's entry lasts only as long as the material
		/// does.
		/// </summary>
		static readonly ConditionalWeakTable<Material, object> derived = new ConditionalWeakTable<Material, object>();

		public static bool Dependent(Material mat) {
			object o;
			return mat != null && derived.TryGetValue(mat, out o);
		}

		static Material Derive(Material src) {
			var m = src != null ? new Material(src) : new Material(Shader.Find("UI/Default"));
			derived.Add(m, null);
			return m;
		}

		public void UpdateMaterial(ref Material mat, Material src, ref Vector2 size) {
			if (!mat || (src != null && mat.shader != src.shader)) mat = Derive(src);
			// size comes back enlarged to at least the rounding's diameter, e.g. radius 16 turns
			// (20, 50) into (32, 50).
			size = Vector2.Max(size, Vector2.one * (2f * radius));
			mat.SetFloat("_BorderRadius", Mathf.Min(radius, Mathf.Min(size.x, size.y) * 0.5f));
			mat.SetFloat("_BorderBlur", blur);
			mat.SetColor("_ShadowColor", shadowColor);
			mat.SetFloat("_ShadowBlur", shadowBlur);
		}

		public static void UpdateShadowMaterial(ref Material shadow, Material mat) {
			if (!shadow) shadow = Derive(mat);
			else shadow.CopyPropertiesFromMaterial(mat);
			// The shadow keeps every property of the source except blur and colour, which take the
			// shadow values.
			shadow.SetFloat("_BorderBlur", mat.GetFloat("_ShadowBlur"));
			shadow.color = mat.GetColor("_ShadowColor");
		}

		public static bool UpdateRect(Vector2 center, Vector2 size, Material mat, Color c, ref Vector2 expand, ref Rect total, UnityEngine.Object shadow) {
			float edge = mat.GetFloat("_BorderBlur");
			// With a shadow the quad must fit the wider of the two soft edges.
			if (shadow) edge = Mathf.Max(edge, mat.GetFloat("_ShadowBlur"));
			// E.g. size (100, 40) and edge 8 give a (116, 56) quad centred on center; the return
			// tells the caller whether to rebuild.
			var e = size + Vector2.one * (2f * edge);
			var t = new Rect(center - e * 0.5f, e);
			bool changed = e != expand || t != total;
			expand = e;
			total = t;
			return changed;
		}

		static void Corners(Vector2 pivot, Vector2 size, Vector2 expand, Vector3[] pos, Vector2[] uv) {
			var e = Vector2.Max(expand, size);
			var center = (new Vector2(0.5f, 0.5f) - pivot);
			center.Scale(size);
			for (int i = 0; i < 4; i++) {
				// Corners run bottom-left, bottom-right, top-right, top-left.
				var d = new Vector2((i == 1 || i == 2) ? 0.5f : -0.5f, i >= 2 ? 0.5f : -0.5f);
				d.Scale(e);
				pos[i] = center + d;
				// uv is 0..1 across the rect and runs past it in the blur margin, e.g. a
				// half-width of 58 on a 100-wide rect gives u 1.08; the 1e-5 floor avoids division
				// by zero.
				uv[i] = new Vector2(0.5f + d.x / Mathf.Max(size.x, 1e-5f), 0.5f + d.y / Mathf.Max(size.y, 1e-5f));
			}
		}

		public static void PopulateMesh(VertexHelper vh, Vector2 pivot, Vector2 size, Vector2 expand, Rect total, Color c) {
			var pos = new Vector3[4];
			var uv = new Vector2[4];
			Corners(pivot, size, expand, pos, uv);
			vh.Clear();
			for (int i = 0; i < 4; i++) vh.AddVert(pos[i], c, uv[i]);
			vh.AddTriangle(0, 2, 1);
			vh.AddTriangle(0, 3, 2);
		}

		public static void PopulateMesh(ref Mesh mesh, Vector2 pivot, Vector2 size, Vector2 expand, Rect total, Color c) {
			if (!mesh) mesh = RuntimeAssets.MarkGC(new Mesh());
			var pos = new Vector3[4];
			var uv = new Vector2[4];
			Corners(pivot, size, expand, pos, uv);
			mesh.Clear();
			mesh.vertices = pos;
			mesh.uv = uv;
			mesh.colors = new[] { c, c, c, c };
			mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
			mesh.RecalculateBounds();
		}

		public static void UpdateShadowMatrix(Transform src, Transform dst) {
			// The shadow is pushed 0.01 along the source's forward axis so it does not share the
			// source's plane.
			dst.position = src.position + src.forward * 0.01f;
			dst.rotation = src.rotation;
			var ps = dst.parent ? dst.parent.lossyScale : Vector3.one;
			var s = src.lossyScale;
			// Dividing by the parent's lossy scale makes the shadow's world scale equal the
			// source's.
			dst.localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
		}
	}
}
