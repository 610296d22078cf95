/*
 * Holds a bundle's name and subpath as non-null strings, with a cached hash code for each. The
 * constructor and both setters update the cache. Equals compares both strings and requires the
 * exact same runtime type. GetHashCode XORs the two cached codes. The cache fields are not
 * serialized, so an instance filled in by Unity deserialization has them at zero; GetHashCode
 * recomputes them when it sees a zero.
 */
using System;
using UnityEngine;

namespace RENNOVIA.FileStorage
{
    [Serializable]
    public class BundleInfo
    {
        [SerializeField]
        protected string name = string.Empty;
        protected int name_hash;

        [SerializeField]
        protected string subpath = string.Empty;
        protected int subpath_hash;

        public BundleInfo(
            string name,
            string subpath)
        {
            // Null becomes empty, so the GetHashCode calls below and in ReCalkHashes never see
            // null.
            this.name = (name == null) ? string.Empty : name;
            this.subpath = (subpath == null) ? String.Empty : subpath;
            name_hash = this.name.GetHashCode();
            subpath_hash = this.subpath.GetHashCode();
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = (value == null) ? string.Empty : value;
                name_hash = name.GetHashCode();
            }
        }

        public string Subpath
        {
            get
            {
                return subpath;
            }
            set
            {
                subpath = (value == null) ? String.Empty : value;
                subpath_hash = subpath.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            BundleInfo bI = obj as BundleInfo;
            // Because of the exact type check, a BundleVersion passed to a plain BundleInfo's
            // Equals returns false even when name and subpath match.
            if (bI == null || bI.GetType() != GetType())
            {
                return false;
            }
            return string.Equals(this.name, bI.name) && string.Equals(this.subpath, bI.subpath);
        }

        public override int GetHashCode()
        {
            // The product is zero when either code is zero. It can also wrap to zero, as with
            // 65536 * 65536, which only costs a recompute.
            if ((name_hash * subpath_hash) == 0)
            {
                ReCalkHashes();
            }
            // XOR is symmetric, so name "a" with subpath "b" hashes the same as name "b" with
            // subpath "a".
            return name_hash ^ subpath_hash;
        }

        public void ReCalkHashes()
        {
            name_hash = name.GetHashCode();
            subpath_hash = subpath.GetHashCode();
        }

        public string ToDebugStr(bool addFieldNames = false)
        {
            if (!addFieldNames)
            {
                return Name + " " + Subpath;
            }
            return "Name: \"" + Name + "\" Subpath: \"" + Subpath + "\"";
        }

    }
}
