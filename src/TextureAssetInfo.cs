/*
 * Serializable snapshot of a texture reference: an AssetWeakref plus the id and pixel size copied
 * at construction. Equality compares the weakref's current GUID, the stored id and the stored
 * size. HasChanged rebuilds a snapshot from the current tex and compares it with this one.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class TextureAssetInfo
{
    [SerializeField]
    AssetWeakref _tex; // to Unity asset

    [SerializeField]
    string _texID;

    [SerializeField]
    Vector2 _size;

    [SerializeField]
    string _last_modified;

    public TextureAssetInfo (Texture tex = null)
    {
        // A null texture leaves _tex null and the stored id and size at their defaults; the tex
        // property creates the weakref on first use.
        if (tex == null)
        {
            return;
        }

        // tex is assigned first because texID and size read through it.
        this.tex = tex;
        this._texID = texID;
        this._size = size;
    }

    public Texture tex {
        get {
            if (_tex == null)
            {
                _tex = new AssetWeakref();
            }
            return _tex.Asset as Texture;
        }

        set {
            if (_tex == null)
            {
                _tex = new AssetWeakref();
            }
            _tex.Asset = value;
        }
    }

    string texID {
        get {

            if (_tex == null)
            {
                return null;
            }

            return _tex.GUID;
        }
    }


    /// <summary>
    /// Reads the live texture dimensions, unlike _size, which keeps the value from construction.
    /// </summary>
    public Vector2 size {
        get {
            if (tex == null)
            {
                return Vector2.zero;
            }

            return new Vector2(tex.width, tex.height);
        }

    }

    public bool HasChanged {
        get {
            return !Equals((TextureAssetInfo)tex);
        }
    }

    public static implicit operator TextureAssetInfo (Texture tex)
    {
        return new TextureAssetInfo(tex);
    }

    public bool Equals (TextureAssetInfo other)
    {
        return (this == other);
    }

    public override bool Equals (object other)
    {
        return this == (other as TextureAssetInfo);
    }

    public static bool operator == (TextureAssetInfo a, TextureAssetInfo b)
    {

        // This check also covers both operands being null.
        if (System.Object.ReferenceEquals(a, b))
        {
            return true;
        }

        if (System.Object.ReferenceEquals(a, null) ||
            System.Object.ReferenceEquals(b, null))
        {
            return false;
        }

        bool _equals =
            
                (a.texID == b.texID) &&
                (a._texID == b._texID) &&
                (a._size == b._size);

        return _equals;
    }

    public static bool operator != (TextureAssetInfo a, TextureAssetInfo b)
    {
        return !(a == b);
    }

    public override int GetHashCode ()
    {
        int hash = 0;

        // + binds tighter than ^, so each step is hash*33 xor the field hash, over the same three
        // values that == compares, wrapping on overflow in the default unchecked context.
        hash = (hash << 5) + hash ^ (texID != null ? texID.GetHashCode() : 0);
        hash = (hash << 5) + hash ^ (_texID != null ? _texID.GetHashCode() : 0);
        
        hash = (hash << 5) + hash ^ _size.GetHashCode();

        return hash;
    }

}
