/*
 * Adds a content hash string and a CRC to bundle info and caches hash codes for all four fields
 * the same way. Equals compares all four values and accepts any object that casts to
 * BundleVersion. GetHashCode XORs the four cached codes. ReCalkHashes hides the base method rather
 * than overriding it, so the static type of the variable decides which one runs. ToDebugStr() is a
 * separate parameterless overload, so ToDebugStr(bool) is still inherited.
 */
using System;
using System.Text;
using UnityEngine;

namespace RENNOVIA.FileStorage
{
    [Serializable]
    public class BundleVersion : BundleInfo
    {
        [SerializeField]
        protected string hash = string.Empty;
        protected int hash_hash;

        [SerializeField]
        protected uint crc;
        protected int crc_hash;

        public BundleVersion(
            string name,
            string subpath,
            string hash,
            uint crc) : base(name, subpath)
        {
            this.name = (name == null) ? string.Empty : name;
            this.subpath = (subpath == null) ? string.Empty : subpath;
            this.hash = (hash == null) ? string.Empty : hash;
            this.crc = crc;

            name_hash = this.name.GetHashCode();
            subpath_hash = this.subpath.GetHashCode();
            hash_hash = this.hash.GetHashCode();
            // uint.GetHashCode of CRC 0 is 0, so an entry with CRC 0 makes GetHashCode recompute
            // on every call; the result is unchanged.
            crc_hash = this.crc.GetHashCode();
        }

        public string Hash
        {
            get
            {
                return hash;
            }
            set
            {
                hash = (value == null) ? string.Empty : value;
                hash_hash = hash.GetHashCode();
            }
        }

        public uint CRC
        {
            get
            {
                return crc;
            }
            set
            {
                crc = value;
                crc_hash = crc.GetHashCode();
            }
        }

        /// <summary>
        /// A plain BundleInfo fails the cast and compares unequal. BundleVersions.Find and
        /// Contain(BundleInfo) rely on this method.
        /// </summary>
        public override bool Equals(object obj)
        {
            BundleVersion bV = obj as BundleVersion;
            if (bV == null)
            {
                return false;
            }
            return name == bV.name && subpath == bV.subpath && hash == bV.hash && crc == bV.crc;
        }

        /// <summary>
        /// Delegates to the object overload, so both overloads give the same answer.
        /// </summary>
        public bool Equals(BundleVersion obj)
        {
            if (obj == null)
            {
                return false;
            }
            return Equals((object)obj);
        }

        public override int GetHashCode()
        {
            // The product is zero if any cached code is zero, such as for a deserialized instance,
            // or if the product wraps to zero.
            if ((name_hash * subpath_hash * hash_hash * crc_hash) == 0)
            {
                ReCalkHashes();
            }
            return name_hash ^ subpath_hash ^ crc_hash ^ hash_hash;
        }

        public void ReCalkHashes()
        {
            name_hash = name.GetHashCode();
            subpath_hash = subpath.GetHashCode();
            hash_hash = hash.GetHashCode();
            crc_hash = crc.GetHashCode();
        }

        /// <summary>
        /// For name "a", subpath "b", hash "h" and CRC 5, this yields "a" "b" "h" "5" with each
        /// value wrapped in double quotes.
        /// </summary>
        public string ToDebugStr()
        {
            // This is only an initial capacity; the builder grows if the subpath or the CRC text
            // exceeds it.
            StringBuilder strBuilder = new StringBuilder(name.Length + hash.Length + 20);
            strBuilder.Append('"');
            strBuilder.Append(name);
            strBuilder.Append("\" \"");
            strBuilder.Append(subpath);
            strBuilder.Append("\" \"");
            strBuilder.Append(hash);
            strBuilder.Append("\" \"");
            strBuilder.Append(crc.ToString());
            strBuilder.Append('"');
            return strBuilder.ToString();
        }
    }
}
