// Part of the Unity engine stand-in: Unity's render step of the frame (camera messages, image effects, OnGUI) without drawing, and the graphics part's hooks.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class RenderLoop
    {
        static readonly Dictionary<Type, MethodInfo> renderImage = new Dictionary<Type, MethodInfo>();

        [ModuleInitializer]
        internal static void Init()
        {
            Frame.AfterLateUpdate += RenderFrame;
            Frame.BeforeUpdate += MouseEvents.Process;
            Frame.ResetState += () =>
            {
                Camera.ResetAll();
                MouseEvents.Reset();
                GL.Reset();
                Collider.all.Clear();
                Collider2D.all.Clear();
                GUI.color = Gizmos.color = Color.white;
                GUI.depth = 0;
                Gizmos.matrix = Matrix4x4.identity;
            };
            Texture2D.RegisterLoaders();
        }

        // After LateUpdate: every enabled camera by depth, then OnGUI (Unity's Layout and Repaint passes).
        static void RenderFrame()
        {
            var cameras = Camera.Enabled();
            var order = new List<KeyValuePair<float, Camera>>();
            foreach (var c in cameras)
            {
                order.Add(new KeyValuePair<float, Camera>(c.depth, c));
            }
            order.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (var pair in order)
            {
                if (pair.Value.isActiveAndEnabled)
                {
                    RenderCamera(pair.Value);
                }
            }
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var b in Lifecycle.behaviours.ToArray())
                {
                    if (b is MonoBehaviour && b.started && b.isActiveAndEnabled)
                    {
                        Messages.SendNoArg(b, "OnGUI");
                    }
                }
            }
        }

        // OnPreCull, OnWillRenderObject (scripts beside visible renderers), OnPreRender, OnPostRender, OnRenderImage.
        internal static void RenderCamera(Camera cam)
        {
            if (cam.destroyed)
            {
                return;
            }
            var previousCamera = Camera.current;
            var previousTarget = RenderTexture.active;
            Camera.SetCurrent(cam);
            RenderTexture.active = cam.targetTexture;
            try
            {
                SendToCamera(cam, "OnPreCull");
                SendWillRenderObject(cam);
                SendToCamera(cam, "OnPreRender");
                // Nothing is drawn between OnPreRender and OnPostRender, unlike Unity, which
                // renders the scene there, so the camera's target texture still holds whatever
                // pixels it had before this camera ran.
                SendToCamera(cam, "OnPostRender");
                ImageEffects(cam);
            }
            finally
            {
                Camera.SetCurrent(previousCamera);
                RenderTexture.active = previousTarget;
            }
        }

        static void SendToCamera(Camera cam, string message)
        {
            if (cam.destroyed)
            {
                return;
            }
            foreach (var c in cam.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled)
                {
                    Messages.SendNoArg(mb, message);
                }
            }
        }

        static void SendWillRenderObject(Camera cam)
        {
            Plane[] planes = null;
            foreach (var b in Lifecycle.behaviours.ToArray())
            {
                if (!(b is MonoBehaviour) || !b.isActiveAndEnabled || Messages.FindNoArg(b.GetType(), "OnWillRenderObject") == null)
                {
                    continue;
                }
                var r = b.gameObject.GetComponent<Renderer>();
                if (!r || !r.enabled || (cam.cullingMask & (1 << b.gameObject.layer)) == 0)
                {
                    continue;
                }
                planes = planes ?? cam.FrustumPlanes();
                if (Visible(planes, r.bounds))
                {
                    Messages.SendNoArg(b, "OnWillRenderObject");
                }
            }
        }

        static bool Visible(Plane[] planes, Bounds b)
        {
            var c = b.center;
            var e = b.extents;
            foreach (var p in planes)
            {
                var n = p.normal;
                float r = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (Vector3.Dot(n, c) + p.distance + r < 0f)
                {
                    return false;
                }
            }
            return true;
        }

        // Each enabled OnRenderImage(source, destination) on the camera, chained through temporaries;
        // the first source holds what the camera rendered (its target's pixels; blank for the screen).
        static void ImageEffects(Camera cam)
        {
            if (cam.destroyed)
            {
                return;
            }
            var effects = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
            foreach (var c in cam.gameObject.components)
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled)
                {
                    var m = FindRenderImage(mb.GetType());
                    if (m != null)
                    {
                        effects.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(mb, m));
                    }
                }
            }
            if (effects.Count == 0)
            {
                return;
            }
            var target = cam.targetTexture;
            int w = Math.Max(1, cam.pixelWidth), h = Math.Max(1, cam.pixelHeight);
            var source = RenderTexture.GetTemporary(w, h, 24, RenderTextureFormat.Default);
            if (target)
            {
                Texture.CopyScaled(target, source);
            }
            else
            {
                source.Pixels.Clear();
            }
            for (int i = 0; i < effects.Count; i++)
            {
                var dest = i == effects.Count - 1 ? target : RenderTexture.GetTemporary(w, h, 24, RenderTextureFormat.Default);
                try
                {
                    effects[i].Value.Invoke(effects[i].Key, new object[] { source, dest });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, effects[i].Key);
                }
                RenderTexture.ReleaseTemporary(source);
                source = dest;
            }
        }

        static MethodInfo FindRenderImage(Type type)
        {
            lock (renderImage)
            {
                MethodInfo found;
                if (renderImage.TryGetValue(type, out found))
                {
                    return found;
                }
                const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(flags))
                    {
                        var ps = m.GetParameters();
                        if (m.Name == "OnRenderImage" && ps.Length == 2 && ps[0].ParameterType == typeof(RenderTexture) && ps[1].ParameterType == typeof(RenderTexture))
                        {
                            found = m;
                        }
                    }
                }
                renderImage[type] = found;
                return found;
            }
        }
    }
}
