/*
 * Paint positions from a stroke are collected as dots, and at stroke end one dynamic mesh is built
 * with a brush-sized quad for each dot. UpdateTile hands this painter to the tile's TexturePainter
 * and enables it. That camera's post-render then calls OnRender, which draws the mesh with the
 * erase or paint material in the tile's space and then calls the tile's GrabFront.
 */
using System.Collections.Generic;
using Beldero.Utils;
using UnityEngine;

public class CanvasPainter_GPU : CanvasPainter
{
	public Material PaintMaterial;

	public Material EraseMaterial;

	private List<Vector3> dots = new List<Vector3>();

	private Mesh marker_mesh;

	/// <summary>
	/// Both materials are built from named shaders only when the fields are null.
	/// </summary>
	public CanvasPainter_GPU()
	{
		if (PaintMaterial == null)
		{
			PaintMaterial = new Material(Shader.Find("Painter/PaintShader")).MarkGC();
		}
		if (EraseMaterial == null)
		{
			EraseMaterial = new Material(Shader.Find("Painter/EraseShader")).MarkGC();
		}
		marker_mesh = new Mesh().MarkGC();
		marker_mesh.MarkDynamic();
	}

	protected override void OnBegin()
	{
		marker_mesh.Clear();
	}

	protected override void OnPaint(float x, float y)
	{
		dots.Add(new Vector3(x, y));
	}

	protected override void OnPaintTile(float x, float y, TextureTile tile)
	{
	}

	protected override void UpdateTile(TextureTile tile)
	{
		tile.tex_painter.painter_gpu = this;
		tile.tex_painter.SetEnabled(true);
	}

	/// <summary>
	/// The mesh must be built before the dots are cleared, since UpdateMesh reads them.
	/// </summary>
	protected override void OnEnd()
	{
		UpdateMesh();
		dots.Clear();
	}

	public void OnRender(TextureTile tile)
	{
		// Colour and texture are set on every render, so brush changes apply to the next draw.
		Material material = EraserMode ? EraseMaterial : PaintMaterial;
		material.color = Brush.BrushColor;
		material.mainTexture = Brush.CachedTexture;
		material.SetPass(0);
		Graphics.DrawMeshNow(marker_mesh, tile.tfm.localToWorldMatrix);
		tile.GrabFront();
	}

	protected override void OnDispose()
	{
		marker_mesh = marker_mesh.Dispose();
		PaintMaterial = PaintMaterial.Dispose();
		EraseMaterial = EraseMaterial.Dispose();
	}

	/// <summary>
	/// Each dot adds 4 vertices and 6 indices; dot 2 uses vertices 8–11 and triangles (8,9,10) and
	/// (8,10,11), with UVs running from (0,0) at the bottom-left corner clockwise.
	/// </summary>
	private void UpdateMesh()
	{
		marker_mesh.Clear();
		int count = dots.Count;
		int num = count * 4;
		int num2 = count * 6;
		Vector3[] array = new Vector3[num];
		Vector2[] array2 = new Vector2[num];
		int[] array3 = new int[num2];
		// Half sizes, so each quad is centred on its dot.
		float num3 = Brush.Width * 0.5f;
		float num4 = Brush.Height * 0.5f;
		Vector3 vector = Vector3.right * num3;
		Vector3 vector2 = Vector3.up * num4;
		Vector2 vector3 = new Vector2(0f, 0f);
		Vector2 vector4 = new Vector2(0f, 1f);
		Vector2 vector5 = new Vector2(1f, 1f);
		Vector2 vector6 = new Vector2(1f, 0f);
		int num5 = 0;
		foreach (Vector3 dot in dots)
		{
			int num6 = num5 * 4;
			int num7 = num6 + 1;
			int num8 = num7 + 1;
			int num9 = num8 + 1;
			array[num6] = dot - vector - vector2;
			array[num7] = dot - vector + vector2;
			array[num8] = dot + vector + vector2;
			array[num9] = dot + vector - vector2;
			array2[num6] = vector3;
			array2[num7] = vector4;
			array2[num8] = vector5;
			array2[num9] = vector6;
			int num10 = num5 * 6;
			int num11 = num10 + 3;
			array3[num10] = num6;
			array3[num10 + 1] = num7;
			array3[num10 + 2] = num8;
			array3[num11] = num6;
			array3[num11 + 1] = num8;
			array3[num11 + 2] = num9;
			num5++;
		}
		marker_mesh.vertices = array;
		marker_mesh.uv = array2;
		marker_mesh.triangles = array3;
		marker_mesh.RecalculateBounds();
	}
}
