/*
 * Serializable holder of one string id that Unity saves with its owner. GUID returns that id. As
 * written, both setters discard their value and the Asset getter returns null.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable CS0184 // warning CS0184: "The given expression is never of the provided (...) type"

[System.Serializable]
public class AssetWeakref
{
    [SerializeField]
    string guid; // project or local asset id

    public AssetWeakref ()
    {
    }

    public string GUID {
        get {
            return this.guid;
        }

        set {
        }
    }

    public UnityEngine.Object Asset {
        get {
            return null; // Editor.

        }
        set {
        }
    }

}
