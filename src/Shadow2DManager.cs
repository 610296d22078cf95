/*
 * Renders 2D shadow layers for the main camera in each LateUpdate. Registered planes are sorted
 * far to near along z, and those whose UpdatePlane call succeeds each get their own camera. That
 * camera is set up as an orthographic shadow pass, with a depth ordered below the main camera. In
 * filter mode the main camera's depth range is also split into slices. A slice camera draws the
 * scene between one plane and the next farther one, its plane's shadow pass draws after it, and
 * the main camera is clipped to what lies in front of the nearest plane. The main camera's clear
 * flags and far clip are saved when filter mode starts and put back when it ends.
 */
using Beldero.Utils;
using UnityEngine;
using System;
using System.Collections.Generic;

[MonoBehaviourSingleton(OnlyActive = false, AutoCreate = true)]
public class Shadow2DManager : MonoBehaviourSingleton<Shadow2DManager>
{
  [HideInInspector]
  public List<Shadow2DPlane>  Planes = new List<Shadow2DPlane>();
  public float                ShadowSpaceDepth = 0.01f;
  public float                ShadowFading;
  public Vector2              ShadowShifting = Vector2.one;
  public LayerMask            ShadowLayers = -1;

  public Transform            LightObject;

  float                       farClipDistance = -1;
  CameraClearFlags            clear_flags = CameraClearFlags.Color;
  /// <summary>
  /// AsFilter as it was on the previous frame, used to detect filter mode being switched on or off.
  /// </summary>
  bool                        WasFilter;

  public bool                 AsFilter;

  public Shader               FilterShader;
  public Shader               AlphaClearShader;
  public Shader               PlaneShader;
  public Shader               CasterShader;
  public string               CasterShaderTag;

  Material                    AlphaClearMaterial;
  /// <summary>
  /// Reused across frames; entries beyond the current plane count keep their slice cameras,
  /// disabled, for later frames.
  /// </summary>
  List<PlaneSlice>            PlaneSlices = new List<PlaneSlice>();
  bool                        shaders_checked;

  class PlaneSlice
  {
    public Shadow2DPlane plane;
    public Camera slice_cam;
  }

  public void AddPlane(Shadow2DPlane plane)
  {
    Planes.Add(plane);
  }

  public void RemovePlane(Shadow2DPlane plane)
  {
    Planes.Remove(plane);
  }

  Camera CreateSliceCamera()
  {
    GameObject go = new GameObject("SliceCamera");
    go.transform.ResetToParent(transform);
    return go.AddComponent<Camera>();
  }

  /// <summary>
  /// Looks up only the shaders not already assigned, by name, and only once.
  /// </summary>
  public void CheckShaders()
  {
    if(shaders_checked)
      return;
    if(!FilterShader)
      FilterShader = Shader.Find("Shadow2D/Filter");
    if(!AlphaClearShader)
      AlphaClearShader = Shader.Find("Shadow2D/AlphaClear");
    if(!PlaneShader)
      PlaneShader = Shader.Find("Shadow2D/Plane");
    if(!CasterShader)
      CasterShader = Shader.Find("Shadow2D/Caster");
    shaders_checked = true;
  }

  void LateUpdate()
  {
    CheckShaders();

    if(AlphaClearMaterial == null)
    {
      // Created once and shared by the alpha clearer of every slice camera.
      AlphaClearMaterial = new Material(AlphaClearShader);
    }

    Camera cam = Camera.main;
    Vector3 camPos = cam.transform.position;
    Quaternion camRot = cam.transform.rotation;

    float near;
    float far;
    if(AsFilter)
    {
      // Save state
      if(!WasFilter)
      {
        // Saved only on the first filter frame, because later frames overwrite these camera
        // values.
        clear_flags = cam.clearFlags;
        farClipDistance = cam.farClipPlane;
      }

      near = camPos.z + cam.nearClipPlane;
      // Uses the saved distance, since cam.farClipPlane now holds the clipped value from the
      // previous frame.
      far = camPos.z + farClipDistance;
    }
    else
    {
      // Recover state
      if(WasFilter)
      {
        // Restored once, on the first frame after filter mode is turned off.
        cam.clearFlags = clear_flags;
        cam.farClipPlane = farClipDistance;
      }

      near = camPos.z + cam.nearClipPlane;
      far = camPos.z + cam.farClipPlane;
    }
    WasFilter = AsFilter;
    
    // Sort planes
    Planes.Sort(delegate(Shadow2DPlane p0, Shadow2DPlane p1) {
      // Larger z sorts first, so planes at z 5, 1, 3 end up ordered 5, 3, 1.
      Vector3 tmp = p0.transform.position;
      return -tmp.z.CompareTo(p1.transform.position.z);
    });

    // Setup planes (position, size etc) && planes slices
    int n = 0;
    for(int i = 0; i < Planes.Count; i++)
    {
      Shadow2DPlane plane = Planes[i];
      // Rejected planes take no slice, so accepted planes are packed into slices 0 to n-1.
      if(!plane.UpdatePlane(this, near, far))
        continue;
      if(PlaneSlices.Count <= n)
        PlaneSlices.Add(new PlaneSlice());
      PlaneSlice ps = PlaneSlices[n];
      ps.plane = plane;
      n++;
    }
    
    // Clean unused slices
    for(int i = n; i < PlaneSlices.Count; i++)
    {
      PlaneSlice ps = PlaneSlices[i];
      ps.plane = null;
      if(ps.slice_cam != null)
        ps.slice_cam.enabled = false;
    }
    
    // Render shadows (with alpha clear; no final shifting)
    float cur_near = near;
    float cur_far = far;
    for(int i = 0; i < n; i++)
    {
      // Prepare
      int depth_n = n - (i + 1);
      PlaneSlice ps = PlaneSlices[i];
      Camera cur = ps.plane.cam;
      cur.backgroundColor = Color.clear;
      cur.clearFlags = AsFilter ? CameraClearFlags.Nothing : CameraClearFlags.Color;
      cur.cullingMask = ShadowLayers;
      cur.nearClipPlane = 0;
      cur.farClipPlane = ShadowSpaceDepth;
      cur.orthographic = true;
      cur.orthographicSize = cam.orthographicSize;
      cur.aspect = cam.aspect;
      if(AsFilter)
        cur.rect = cam.rect;
      // With n = 3, planes 0, 1 and 2 get cam.depth minus 0.75, 0.5 and 0.25, so the farthest
      // shadow renders first and all render before the main camera.
      cur.depth = cam.depth - (depth_n + 1) / (n + 1f);
      Shader caster = ps.plane.CasterShader;
      if(caster == null)
        caster = CasterShader;
      string caster_tag = ps.plane.CasterShaderTag;
      if(string.IsNullOrEmpty(caster_tag))
        caster_tag = CasterShaderTag;
      // A plane's own caster shader or tag overrides the manager's; with neither, replacement is
      // cleared.
      if(caster != null || !string.IsNullOrEmpty(caster_tag))
        cur.SetReplacementShader(caster, caster_tag);
      else
        cur.ResetReplacementShader();
      // This plane camera's z becomes the near border of the current slice.
      cur_near = cur.transform.position.z;
      
      // Slice render
      Camera slice = ps.slice_cam;
      if(AsFilter)
      {
        if(slice == null)
        {
          slice = CreateSliceCamera();
          ps.slice_cam = slice;

          Shadow2DAlphaClearer clearer = slice.gameObject.AddComponent<Shadow2DAlphaClearer>();
          clearer.AlphaClearMaterial = AlphaClearMaterial;
        }
        slice.transform.position = camPos;
        slice.transform.rotation = camRot;
        slice.enabled = true;
        slice.backgroundColor = cam.backgroundColor;
        // Only the first, farthest slice clears with the main camera's saved flags; later slices
        // draw over it.
        if(i == 0)
          slice.clearFlags = clear_flags;
        else
          slice.clearFlags = CameraClearFlags.Nothing;
        slice.cullingMask = cam.cullingMask;
        // Clip planes are distances from the main camera's z, so this slice covers only the range
        // from this plane to the previous, farther plane, or to the far limit for the first slice.
        slice.nearClipPlane = cur_near - camPos.z;
        slice.farClipPlane = cur_far - camPos.z;
        slice.orthographic = true;
        slice.orthographicSize = cam.orthographicSize;
        slice.aspect = cam.aspect;
        slice.rect = cam.rect;
        // The extra 0.5 renders each slice just before its plane's shadow pass; with n = 3 the
        // first slice gets minus 0.875 against minus 0.75.
        slice.depth = cam.depth - (depth_n + 1.5f) / (n + 1f);
      }
      else
      {
        if(slice != null)
          slice.enabled = false;
      }
      
      // Update borders
      cur_far = cur_near;
    }
    
    if(AsFilter)
    {
      cam.clearFlags = CameraClearFlags.Nothing;
      // The main camera then draws only what lies in front of the nearest plane, over the slices
      // and without clearing them.
      cam.farClipPlane = cur_near - camPos.z;
    }
  }
}
