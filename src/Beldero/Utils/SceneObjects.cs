using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils 
{
    /// <summary>
    /// SceneObjects
    /// SceneObjects gives the convenient syntax to loop through objects in the scene.
    /// It offers several methods that conventiently get components of certain types in the scene.
    /// 
    /// Check the methods provided:
    /// Transforms, Objects, Roots, Components, ByName, ByTag
    /// 
    /// Basic Usage:
    /// foreach(Transform t in SceneObjects.Transforms(include_inactive_objects))
    /// { ... }
    /// 
    /// </summary>
    public static class SceneObjects
    {
        private static HideFlags NonSceneHideFlags = HideFlags.NotEditable | HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor | HideFlags.HideAndDontSave;
        
        /// <summary>
        /// Finds all components that are in the scene. Every component accounted by this method belongs to
        /// a GameObject that lives in the scene.
        /// </summary>
        public static IEnumerable<T> Components<T>(bool include_inactive = true) where T : Component
        {
            if (include_inactive)
            {
                foreach (T obj in Resources.FindObjectsOfTypeAll<T>())
                {
                    if (obj == null)
                        continue;
                    if ((obj.hideFlags & NonSceneHideFlags) != 0 || !obj.gameObject.scene.IsValid())
                        continue;
                    yield return obj;
                }
            }
            else
            {
                foreach (T obj in Object.FindObjectsOfType<T>())
                {
                    if (obj == null)
                        continue;
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Returns GameObjects that are in the scene
        /// </summary>
        public static IEnumerable<GameObject> Objects(bool include_inactive = true)
        {
            if (include_inactive)
            {
                foreach (GameObject obj in Resources.FindObjectsOfTypeAll<GameObject>())
                {
                    if ((obj.hideFlags & NonSceneHideFlags) != 0 || !obj.scene.IsValid())
                        continue;
                    yield return obj;
                }
            }
            else
            {
                foreach (GameObject obj in Object.FindObjectsOfType<GameObject>())
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Returns GameObjects that are in the scene, with specified name.
        /// </summary>
        public static IEnumerable<GameObject> ByName(string name, bool include_inactive = true)
        {
            foreach (GameObject obj in Objects(include_inactive))
            {
                if (obj.name == name)
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Returns GameObjects that are in the scene, with specified tag.
        /// </summary>
        public static IEnumerable<GameObject> ByTag(string tag, bool include_inactive = true)
        {
            foreach (GameObject obj in Objects(include_inactive))
            {
                if (obj.tag == tag)
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Returns all transforms in the scene.
        /// </summary>
        public static IEnumerable<Transform> Transforms(bool include_inactive = true)
        {
            return Components<Transform>(include_inactive);
        }

        /// <summary>
        /// Returns the root transforms of all objects in the scene
        /// </summary>
        public static IEnumerable<Transform> Roots(bool include_inactive = true)
        {
            HashSet<Transform> all = new HashSet<Transform>();
            foreach (Transform transform in Components<Transform>(include_inactive))
            {
                all.Add(transform.root);
            }
            return all;
        }

        public static T FirstComponent<T>(bool include_inactive = true, bool checkOnlyGameObj=true)
            where T : Component
        {
            if (checkOnlyGameObj)
            {
                if (!include_inactive)
                {
                    return Object.FindObjectOfType<T>();
                }
                else
                {
                    T last = null;
                    foreach (T t in Components<T>(include_inactive))
                    {
                        if (t.gameObject.activeInHierarchy)
                        {
                            return t;
                        }
                        else if (last == null)
                        {
                            last = t;
                        }
                    }
                    return last;
                }
            }
            else
            {
                T last = null;
                foreach (T t in Components<T>(include_inactive))
                {
                    if (t.IsComponentEnabled())
                    {
                        return t;
                    }
                    else if (last == null)
                    {
                        last = t;
                    }
                }
                return last;
            }
        }
    }
}
