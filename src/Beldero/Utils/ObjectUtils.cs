using UnityEngine;
using System.Collections.Generic;

namespace Beldero.Utils
{
	public static class ObjectUtils
	{

		#region Transforms

		// transform local space to parent space:
		public static Matrix4x4 LocalToParentMatrix (this Transform tfm)
		{
			return Matrix4x4.TRS (tfm.localPosition, tfm.localRotation, tfm.localScale);
		}

		// parent space to transform local space:
		public static Matrix4x4 ParentToLocalMatrix (this Transform tfm)
		{
			return tfm.LocalToParentMatrix ().inverse;
		}

		// transform local space to another object's local space:
		public static Matrix4x4 LocalToObjectMatrix (this Transform tfm, Transform other)
		{
			if (!other) {
				return tfm.localToWorldMatrix;			// to world space in this case
			}
			return other.worldToLocalMatrix * tfm.localToWorldMatrix;
		}

		// another object's local space to this transform's local space:
		public static Matrix4x4 ObjectToLocalMatrix (this Transform tfm, Transform other)
		{
			if (!other) {
				return tfm.worldToLocalMatrix;			// from world space in this case
			}
			return tfm.worldToLocalMatrix * other.localToWorldMatrix;
		}
		public static int UpdateBounds (this Transform tfm, ref Bounds bounds, bool use_verts = true, bool include_self = true)
		{
			int count = 0;
			tfm.UpdateBounds (tfm.worldToLocalMatrix, ref bounds, ref count, use_verts, include_self);
			return count;
		}
		public static int UpdateBounds (this Transform tfm, Matrix4x4 matrix, ref Bounds bounds, bool use_verts = true, bool include_self = true)
		{
			int count = 0;
			tfm.UpdateBounds (matrix, ref bounds, ref count, use_verts, include_self);
			return count;
		}
		public static void UpdateBounds (this Transform tfm, Matrix4x4 matrix, ref Bounds bounds, ref int count, bool use_verts = true, bool include_self = true)
		{
			if (include_self) {
				Renderer renderer = tfm.GetComponent<Renderer> ();

				MeshRenderer mr = renderer as MeshRenderer;							// mesh
				if (mr) {
					MeshFilter filter = tfm.GetComponent<MeshFilter> ();
					if (filter) {
						MeshUtils.UpdateBounds (filter, matrix, ref bounds, ref count, use_verts);
					}
				} else {															// skinned mesh
					SkinnedMeshRenderer smr = renderer as SkinnedMeshRenderer;
					if (smr) {
						MeshUtils.UpdateBounds (smr, matrix, ref bounds, ref count, use_verts, -1);
					} else {														// sprite
						SpriteRenderer sr = renderer as SpriteRenderer;
						if (sr) {
							MeshUtils.UpdateBounds (sr, matrix, ref bounds, ref count, use_verts);
						} else {
							// non-renderer:
							RectTransform rtfm = tfm.GetComponent<RectTransform> ();		// canvas element
							if (rtfm) {
								MeshUtils.UpdateBounds (rtfm, matrix, ref bounds, ref count);
							}
						}
					}
				}
			}
			for (int i = 0; i < tfm.childCount; ++i) {
				Transform child = tfm.GetChild (i);
				child.UpdateBounds (matrix, ref bounds, ref count, use_verts);
			}
		}

		// object utilities:
		public static void EnableAllComponents (this GameObject obj, bool state, bool recursive = false, bool nonbehaviors = true, bool behaviors = true)
		{
			if (nonbehaviors) {
				Renderer renderer = obj.GetComponent<Renderer> ();							// graphics
				if (renderer) {
					renderer.enabled = state;
				}
				Collider collider = obj.GetComponent<Collider> ();							// colliders
				if (collider) {
					collider.enabled = state;
				}
				ParticleSystem particles = obj.GetComponent<ParticleSystem> ();				// particl systems
				if (particles) {
					var emission = particles.emission;
					emission.enabled = state;
				}
			}
			if (behaviors) {
				Behaviour[] behaviours = obj.GetComponents<Behaviour> ();					// behaviours
				foreach (Behaviour beh in behaviours) {
					if (beh) {
						beh.enabled = state;
					}
				}
			}

			// don't bother walking hierarchy if not needed
			if (!recursive) {
				return;			// quick out
			}

			Transform objt = obj.transform;													// hierarchy
			for (int i = 0, imax = objt.childCount; i < imax; ++i) {
				EnableAllComponents (objt.GetChild (i).gameObject, state, recursive, nonbehaviors, behaviors);
			}
		}

		// objects add to the hierarchy disconnected from their "natural" position in the scene.
		// this call fixes their place in the hierarchy
		public static void ResetToParent (this Transform tfm, Transform parent)
		{
			if (tfm.parent != parent) {
				tfm.parent = parent;		// fix parent first
			}							
			tfm.localPosition = Vector3.zero;
			tfm.localRotation = Quaternion.identity;
			tfm.localScale = Vector3.one;
		}
		public static Transform WalkHierarchy<T> (this Transform tfm, System.Func<T, bool> action, bool depth_first = true, bool all_components = false)
			where T : Component
		{
			return tfm.WalkHierarchy (delegate (Transform _tfm) {
				if (all_components) {
					T[] list = _tfm.GetComponents<T> ();												// get all components
					int jmax = list == null ? 0 : list.Length;
					for (int j = 0; j < jmax; ++j) {
						T comp = list [j];
						if (comp && action.Invoke (comp)) {												// will stop walk if true is returned
							return true;
						}
					}
				} else {
					T comp = _tfm.GetComponent<T> ();													// get first component
					if (comp && action.Invoke (comp)) {													// will stop walk if true is returned
						return true;
					}
				}
				return false;
			}, depth_first);
		}

		public static Transform WalkHierarchy (this Transform tfm, System.Func<Transform, bool> action, bool depth_first = true)
		{
			if (depth_first) {																		// use depth first ?
				Stack<Transform> stack = new Stack<Transform> ();									// allocating collections is evil
				stack.Push (tfm);

				while (stack.Count > 0) {
					tfm = stack.Pop ();

					if (action.Invoke (tfm)) {
						return tfm;																	// quick out
					}

					for (int i = tfm.childCount - 1; i != -1; --i) {								// walk backwards to keep order Hierarchy
						stack.Push (tfm.GetChild (i));
					}
				}
			} else {
				Queue<Transform> queue = new Queue<Transform> ();										// allocating collections is evil
				queue.Enqueue (tfm);

				while (queue.Count > 0) {
					tfm = queue.Dequeue ();

					if (action.Invoke (tfm)) {
						return tfm;
					}

					for (int i = 0, imax = tfm.childCount; i < imax; ++i) {								// walk forwards
						queue.Enqueue (tfm.GetChild (i));
					}
				}
			}

			return null;
		}

		// non-returning variants:
		public static void WalkHierarchy<T> (this Transform tfm, System.Action<T> action, bool depth_first = true, bool all_components = false)
			where T : Component
		{
			tfm.WalkHierarchy (delegate (Transform _tfm) {
				if (all_components) {
					T[] list = _tfm.GetComponents<T> ();												// get all components
					if (list == null) {
						return;
					}
					for (int j = 0; j < list.Length; ++j) {
						T comp = list [j];
						if (comp) {
							action.Invoke (comp);
						}
					}
				} else {
					T comp = _tfm.GetComponent<T> ();													// get first component
					if (comp) {
						action.Invoke (comp);
					}
				}
			}, depth_first);
		}

		public static void WalkHierarchy (this Transform tfm, System.Action<Transform> action, bool depth_first = true)
		{
			if (depth_first) {																		// use depth first ?
				Stack<Transform> stack = new Stack<Transform> ();									// allocating collections is evil
				stack.Push (tfm);

				while (stack.Count > 0) {
					tfm = stack.Pop ();
					action.Invoke (tfm);
					for (int i = tfm.childCount - 1; i != -1; --i) {								// walk backwards to keep order Hierarchy
						stack.Push (tfm.GetChild (i));
					}
				}
			} else {
				Queue<Transform> queue = new Queue<Transform> ();										// allocating collections is evil
				queue.Enqueue (tfm);
				while (queue.Count > 0) {
					tfm = queue.Dequeue ();
					action.Invoke (tfm);
					for (int i = 0, imax = tfm.childCount; i < imax; ++i) {								// walk forwards
						queue.Enqueue (tfm.GetChild (i));
					}
				}
			}
		}

		public static void RecursiveSetLayer (this Transform tfm, string layer_name)
		{
			tfm.RecursiveSetLayer (LayerMask.NameToLayer (layer_name));
		}

		public static void RecursiveSetLayer (this Transform tfm, int layer)
		{
			tfm.gameObject.layer = layer;
			for (int i = 0, imax = tfm.childCount; i < imax; ++i) {
				tfm.GetChild (i).RecursiveSetLayer (layer);
			}
		}

		public static void RecursiveSetTag (this Transform tfm, string tag)
		{
			tfm.tag = tag;
			for (int i = 0, imax = tfm.childCount; i < imax; ++i) {
				tfm.GetChild (i).RecursiveSetTag (tag);
			}
		}

		public static string HierarchyPath (this Transform tfm, Transform root = null)
		{
			if (tfm == root) {
				return string.Empty;
			}
			string path = tfm.name;
			for (;;) {
				tfm = tfm.parent;					// move down hierarchy
				if (tfm == root) {
					break;
				}
				if (!tfm) {							// hit the bottom or can't find it
					return null;
				}
				path = tfm.name + "/" + path;		// add parts, top-down
			}
			return path;
		}

		public static Transform FindPartial (this Transform tfm, string part, bool depth_first = false)
		{
			bool is_path = part.Contains ("/");
			return tfm.WalkHierarchy (delegate (Transform _tfm) {
				if (_tfm == tfm) {
					return false;
				}
				string name = is_path ? HierarchyPath (_tfm, tfm.parent) + "/" : _tfm.name;
				return name.Contains (part);
			}, depth_first);
		}

		public static bool HasParent (this Transform tfm, Transform parent, bool checkSelf = false)
		{
			if (checkSelf && tfm == parent) {
				return true;
			}
			for (;;) {
				tfm = tfm.parent;
				if (tfm == parent) {
					return true;
				}
				if (!tfm) {
					break;
				}
			}
			return false;
		}

		public static bool IsSelectedHierarchy (this Transform tfm, bool checkSelf = true)
		{
			return false;
		}

		#endregion

		#region Components

		// convenient funcs:
		public static T EnsureComponent<T> (this Component c) where T : Component
		{
			return c.gameObject.EnsureComponent<T> ();
		}

		public static T EnsureComponent<T> (this GameObject gameObj) where T : Component
		{
			T ret = gameObj.GetComponent<T> ();
			if (!ret) {
				ret = gameObj.AddComponent<T> ();
			}
			return ret;
		}

		// duplicate mesh renderer and filter components (inc. skinned mesh):
		public static void CloneMeshAndRenderer (GameObject src, GameObject dst)
		{
			SkinnedMeshRenderer smr1 = src.GetComponent<SkinnedMeshRenderer> ();					// skinned mesh?
			SkinnedMeshRenderer smr2;
			MeshFilter mf2;

			if (smr1) {
				smr2 = dst.AddComponent<SkinnedMeshRenderer> ();
				smr2.rootBone = smr1.rootBone;
				smr2.bones = smr1.bones;
				smr2.quality = smr1.quality;
				smr2.updateWhenOffscreen = smr1.updateWhenOffscreen;
				smr2.sharedMesh = smr1.sharedMesh;
			} else {																				// regular mesh?
				MeshFilter mf1 = src.GetComponent<MeshFilter> ();
				mf2 = dst.AddComponent<MeshFilter> ();
				mf2.sharedMesh = mf1.sharedMesh;
				dst.AddComponent<MeshRenderer> ();
			}

			Renderer r1 = src.GetComponent<Renderer> ();
			Renderer r2 = dst.GetComponent<Renderer> ();
			r2.shadowCastingMode = r1.shadowCastingMode;
			r2.receiveShadows = r1.receiveShadows;
			r2.lightProbeUsage = r1.lightProbeUsage;
			r2.sharedMaterial = r1.sharedMaterial;
		}

		public static Material CopyMaterial (Material src, Material dst = null)
		{
			if (!dst) {
				dst = new Material (src);
			}
			dst.shader = src.shader;
			dst.CopyPropertiesFromMaterial (src);
			if (src.renderQueue > 0) {
				dst.renderQueue = src.renderQueue;
			}
			string[] skw = dst.shaderKeywords;
			foreach (string keyword in skw) {
				dst.DisableKeyword (keyword);
			}
			skw = src.shaderKeywords;
			foreach (string keyword in skw) {
				dst.EnableKeyword (keyword);
			}
			return dst;
		}

		public static Mesh GetMesh (GameObject gameObj)
		{
			SkinnedMeshRenderer smr = gameObj.GetComponent<SkinnedMeshRenderer> ();
			if (smr) {
				return smr.sharedMesh;
			}
			MeshFilter mf = gameObj.GetComponent<MeshFilter> ();
			if (mf) {
				return mf.sharedMesh;
			}
			return null;
		}

		public static void SetMesh (GameObject gameObj, Mesh mesh)
		{
			SkinnedMeshRenderer smr = gameObj.GetComponent<SkinnedMeshRenderer> ();
			if (smr) {
				smr.sharedMesh = mesh;
				return;
			}
			MeshFilter mf = gameObj.GetComponent<MeshFilter> ();
			if (!mf) {
				return;
			}
			mf.sharedMesh = mesh;
		}

		#endregion

		#region Object UnityObject Utilities

		// destroy an object by unity's standards but only if possible:
		public static void TryDestroy (UnityEngine.Object obj)
		{
			try {
				if (obj) {						// in case already destroyed
					Object.Destroy (obj);
				}
			} catch {							// example: can't destroy objects created in editor
			}
		}

		public static Transform Dispose (this Transform tfm)
		{
			if (!tfm) {
				return null;
			}
			TryDestroy (tfm.gameObject);
			return null;
		}

		public static GameObject Dispose (this GameObject gameObj)
		{
			TryDestroy (gameObj);
			return null;
		}

		public static Mesh Dispose (this Mesh mesh)
		{
			TryDestroy (mesh);
			return null;
		}

		public static RenderTexture Dispose (this RenderTexture tex)
		{
			if (tex) {
				tex.Release ();
			}
			TryDestroy (tex);
			return null;
		}

		public static Texture2D Dispose (this Texture2D tex)
		{
			TryDestroy (tex);
			return null;
		}

		public static Texture Dispose (this Texture tex)
		{
			TryDestroy (tex);
			return null;
		}

		public static Material Dispose (this Material mat)
		{
			TryDestroy (mat);
			return null;
		}

		public static bool IsComponentEnabled (this Component component, bool checkGameObj = false)
		{
			if (!component) {
				return false;
			}
			if (checkGameObj && !component.gameObject.activeInHierarchy) {
				return false;
			}
			Behaviour behaviour = component as Behaviour;
			if (behaviour) {
				return behaviour.enabled;
			}
			Renderer r = component as Renderer;
			if (r) {
				return r.enabled;
			}
			Collider c = component as Collider;
			if (c) {
				return c.enabled;
			}
			ParticleSystem p = component as ParticleSystem;
			if (p) {
				var ps = p.emission;
				return ps.enabled;
			}
			Cloth cloth = component as Cloth;
			if (cloth) {
				return cloth.enabled;
			}
			LODGroup lodgroup = component as LODGroup;
			if (lodgroup) {
				return lodgroup.enabled;
			}
			return true;
		}

		public static void SetComponentEnabled (Component component, bool enabled)
		{
			if (!component) {
				return;
			}
			Behaviour behaviour = component as Behaviour;
			if (behaviour) {
				behaviour.enabled = enabled;
				return;
			}
			Renderer r = component as Renderer;
			if (r) {
				r.enabled = enabled;
				return;
			}
			Collider c = component as Collider;
			if (c) {
				c.enabled = enabled;
				return;
			}
			ParticleSystem p = component as ParticleSystem;
			if (p) {
				var ps = p.emission;
				ps.enabled = enabled;
				return;
			}
			Cloth cloth = component as Cloth;
			if (cloth) {
				cloth.enabled = enabled;
				return;
			}
			LODGroup lodgroup = component as LODGroup;
			if (lodgroup) {
				lodgroup.enabled = enabled;
				return;
			}
		}

		#endregion

		#region Advanced Collision Detection

		/// <summary>
		/// Detects the collision with a sprite renderer, with some considerations.
		/// This func also automatically scales our mouse/touch point to the rects.
		/// </summary>
		public static bool DetectSpriteCollision (Transform transform, float alpha, Camera cam = null)
		{
			return DetectSpriteCollision (transform, alpha, Input.mousePosition, cam);
		}

		// 2D or 3D collision at an arbitrary screen point
		// it uses the mesh bounds if it has one, otherwise the renderer's or collider's bounds
		// if it has texture data, it uses that to determine hit surface opacity
		public static bool DetectSpriteCollision (Transform transform, float alpha, Vector3 screen_pos, Camera cam = null)
		{
			if (!cam) {
				cam = Camera.main;
			}

			Ray ray = cam.ScreenPointToRay (screen_pos);
			float distance = cam.farClipPlane - cam.nearClipPlane;

			// default flow here:
			Bounds bounds = new Bounds ();
			return DetectSpriteCollision (transform, alpha, ray, distance, bounds, true);
		}

		// a raycast collision:
		// if you want non-standard bounds, set get_bounds to false and use the bounds originating
		// from this object
		public static bool DetectSpriteCollision (Transform transform, float alpha, Ray ray, float distance, Bounds bounds, bool get_bounds = false)
		{
			GameObject gameObj = transform.gameObject;
			if (!gameObj.activeInHierarchy) {
				return false;
			}

			Ray wRay = ray;										// ray in world space
			Ray lRay = ray;										// ray in obj local space
			Matrix4x4 matrix = transform.worldToLocalMatrix;
			lRay.origin = matrix.MultiplyPoint (lRay.origin);
			lRay.direction = matrix.MultiplyVector (lRay.direction);

			Collider collider = transform.GetComponent<Collider> ();
			Renderer renderer = transform.GetComponent<Renderer> ();

			Vector2 texXY;

			if (get_bounds) {
				Mesh mesh = GetMesh (transform.gameObject);		// mesh has the best bounds
				if (mesh) {
					bounds = mesh.bounds;
					ray = lRay;
				} else {
					if (renderer) {								// renderer next idea
						bounds = renderer.bounds;
						ray = wRay;
					} else {
						if (collider) {							// and finally a collider
							bounds = collider.bounds;
							ray = wRay;
						}
					}
				}
			} else {
				ray = lRay;
			}

			// detect if we even fit the bounds:
			Vector3 pos = ray.origin;
			texXY.x = (pos.x - bounds.min.x) / bounds.size.x;
			texXY.y = (pos.y - bounds.min.y) / bounds.size.y;
			if (texXY.x < 0 || texXY.x > 1 || texXY.y < 0 || texXY.y > 1) {
				return false;
			}

			if (collider is MeshCollider) {
				// do a mesh collision... better for irregular shapes
				RaycastHit hit;
				if (!collider.Raycast (wRay, out hit, distance)) {
					return false;
				}
				texXY = hit.textureCoord;
			}

			if (alpha >= 0) {
				// looking up texture alpha:
				if (!renderer) {
					return false;
				}
				if (!renderer.enabled) {
					return false;
				}
				Material mat = renderer.sharedMaterial;
				Texture2D tex = !mat || !mat.HasProperty ("_MainTex") ? null : mat.mainTexture as Texture2D;

				// check the texture
				if (tex) {
					Color c;
					try {
						if (tex.filterMode == FilterMode.Point) {													// point filter:
							int px = (int)(texXY.x * tex.width);
							int py = (int)(texXY.y * tex.height);
							c = tex.GetPixel (px, py);
						} else {																					// bilinear filter:
							c = tex.GetPixelBilinear (texXY.x, texXY.y);												// slow
						}
						// alpha > 0 will compare greater OR EQUAL
						if (alpha > 0) {
							if (c.a < alpha) {																		// not opaque enough
								return false;
							}
						} else 
						if (c.a <= alpha) {																			// fully transparent
							return false;
						}
					} catch (UnityException) {																		// unreadable texture
						if (Debug.isDebugBuild) {
							Debug.LogError (string.Format ("Collision detection warning: {0} has unreadable texture {1}", transform.name, tex.name));
						}
					}
				}
			}
			return true;
		}

		#endregion

		// world units covered by one screen pixel of a given camera, along w and h
		public static Vector2 PixelSize (this Camera cam, Transform tfm = null)
		{
			Vector3 forwardPoint = cam.ViewportToWorldPoint (new Vector3 (0, 0, 0));
			Vector3 rightPoint = cam.ViewportToWorldPoint (new Vector3 (1f / cam.pixelWidth, 0, 0));
			Vector3 upPoint = cam.ViewportToWorldPoint (new Vector3 (0, 1f / cam.pixelHeight, 0));

			if (tfm) {
				// conversion to local space gives units-per-pixel for that object (within that camera):
				Matrix4x4 matrix = tfm.worldToLocalMatrix;
				forwardPoint = matrix.MultiplyPoint3x4 (forwardPoint);
				rightPoint = matrix.MultiplyPoint3x4 (rightPoint);
				upPoint = matrix.MultiplyPoint3x4 (upPoint);
			}

			var rt = rightPoint - forwardPoint;
			var ut = upPoint - forwardPoint;

			return new Vector2 (rt.magnitude, ut.magnitude);
		}

		public static Vector2 PixelSize (this Canvas canvas, RectTransform rtfm = null)
		{
			if (!canvas) {
				return Vector2.zero;
			}

			// convert points to local space of the canvas
			// (and then go for nearly the same calculation as the camera pixel size)
			if (canvas.renderMode == RenderMode.WorldSpace) {									// NOT screen space!
				// uses camera setup (which we need for this to work):
				Camera cam = Camera.main;
				if (!cam) {
					return Vector2.zero;
				}

				return PixelSize (cam, rtfm ? rtfm.transform : null);
			}
			Vector3 forwardPoint = new Vector3 (0, 0, 0);
			Vector3 rightPoint = new Vector3 (1, 0, 0);
			Vector3 upPoint = new Vector3 (0, 1, 0);
			if (rtfm) {
				Matrix4x4 matrix = rtfm.worldToLocalMatrix;
				forwardPoint = matrix.MultiplyPoint3x4 (forwardPoint);
				rightPoint = matrix.MultiplyPoint3x4 (rightPoint);
				upPoint = matrix.MultiplyPoint3x4 (upPoint);
			}

			var rt = rightPoint - forwardPoint; ;
			var ut = upPoint - forwardPoint;
			return new Vector2 (rt.magnitude, ut.magnitude);
		}
	}
}
