/*
 * A serializable list of bundle versions plus the config file's version number. It offers lookup,
 * insert-or-update by name, and validation. ErrorCheck runs the checks in a fixed order (names,
 * subpaths, duplicate entries, hashes, CRCs) and returns the first message found, or an empty
 * string. Insertion grows the array by copying it into one a slot longer. isEmpty, ErrorCheck,
 * CheckHash and CheckCRC test VersionsInfo for null; the other methods iterate it directly and
 * need it non-null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using RENNOVIA.FileStorage;

namespace RENNOVIA.Services.Shell
{
[Serializable]
public class BundleVersions
{
    /// <summary>
    /// ConfigManager compares this with the config version from remote settings, and a mismatch
    /// triggers a new download.
    /// </summary>
    [Tooltip("Versin of this config file")]
    public int VersionOfFile;
    public BundleVersion[] VersionsInfo;

    public BundleVersions() { }

    public bool isEmpty()
    {
        // Only a missing array counts as empty; an array of length zero returns false.
        if(this == null || VersionsInfo == null)
        {
            return true;
        }
        return false;
    }

    public void AddOrUpdate(BundleVersion newBundleVersion, bool rewriteSubpath = true, bool rewriteCRC = true, bool rewriteHash = true)
    {
        if (newBundleVersion == null)
        {
            return;
        }
        foreach (BundleVersion version in VersionsInfo)
        {
            // Matching is by name alone, using culture-sensitive String.Compare, and only the
            // first match is updated. The name itself is never rewritten. For example, rewriteHash
            // false keeps the stored hash. The setters keep the cached hash codes in step.
            if (String.Compare(version.Name, newBundleVersion.Name) == 0)
            {
                if (rewriteSubpath)
                {
                    version.Subpath = newBundleVersion.Subpath;
                }
                if (rewriteCRC)
                {
                    version.CRC = newBundleVersion.CRC;
                }
                if (rewriteHash)
                {
                    version.Hash = newBundleVersion.Hash;
                }
                return;
            }
        }
        // For example, with 3 entries the new array has length 4 and the passed object itself goes
        // at index 3.
        BundleVersion[] newVersionsInfo = new BundleVersion[VersionsInfo.Length + 1];
        VersionsInfo.CopyTo(newVersionsInfo, 0);
        newVersionsInfo[newVersionsInfo.Length - 1] = newBundleVersion;
        VersionsInfo = newVersionsInfo;
        return;
    }

    public BundleVersion Find(BundleInfo bundleInfo)
    {
        if (bundleInfo == null || String.IsNullOrEmpty(bundleInfo.Name))
        {
            return null;
        }

        foreach (BundleVersion bundleVersion in VersionsInfo)
        {
            // BundleVersion.Equals(object) returns true only for a BundleVersion with the same
            // name, subpath, hash and CRC, so a plain BundleInfo never finds anything.
            if (bundleVersion.Equals((object)bundleInfo))
            {
                return bundleVersion;
            }
        }
        return null;
    }

    public bool Contain(BundleInfo bundleInfo)
    {

        if (bundleInfo == null || String.IsNullOrEmpty(bundleInfo.Name))
        {
            return false;
        }

        foreach (BundleVersion version in VersionsInfo)
        {

            // Overload resolution picks Equals(object) because BundleInfo does not convert to
            // BundleVersion, so the rule described in Find applies here as well.
            if (version.Equals(bundleInfo))
            {
                return true;
            }
        }
        return false;
    }

    public bool Contain(BundleVersion bundleVersion)
    {

        if (bundleVersion == null || String.IsNullOrEmpty(bundleVersion.Name))
        {
            return false;
        }

        foreach (BundleVersion version in VersionsInfo)
        {
            // This uses Equals(BundleVersion), which compares all four fields.
            if (version.Equals(bundleVersion))
            {
                return true;
            }
        }
        return false;
    }

    public string ErrorCheck()
    {
        // A zero-length array reports "Empty." rather than passing.
        if (VersionsInfo == null || VersionsInfo.Length < 1)
        {
            return "Empty.";
        }
        string result = string.Empty;
        result = CheckBundleNames();
        if (!string.IsNullOrEmpty(result))
        {
            return result;
        }

        result = CheckBundleSubpath();
        if (!string.IsNullOrEmpty(result))
        {
            return result;
        }

        // This check returns null on success, which the IsNullOrEmpty test treats the same as an
        // empty string.
        result = CheckForNameAndPathCopys();
        if (!String.IsNullOrEmpty(result))
        {
            return result;
        }

        result = CheckHash();
        if (!String.IsNullOrEmpty(result))
        {
            return result;
        }

        result = CheckCRC();
        if (!String.IsNullOrEmpty(result))
        {
            return result;
        }
        return String.Empty;
    }

    public string CheckHash()
    {
        if (VersionsInfo == null)
        {
            return string.Empty;
        }
        for (int i = 0; i < VersionsInfo.Length; i++)
        {
            string hash = VersionsInfo[i].Hash;
            if (string.IsNullOrEmpty(hash))
            {
                return "Empty hash field!";
            }
            // The length is exactly 32, and the regex allows any lowercase letter or digit; an
            // uppercase letter fails.
            if (hash.Length != 32)
            {
                return "Hash \"" + hash + "\" length must be 32 symbols!";
            }
            if (!Regex.IsMatch(hash, @"^[a-z0-9]+$"))
            {
                return "Hash \"" + hash + "\" must contain only a-z and 0-9!";
            }
        }
        for(int i = 0; i < VersionsInfo.Length; i++)
        {
            // Each entry is compared with every later one, and the first entry with a later
            // duplicate is reported. The last index is skipped because nothing follows it.
            if(i < VersionsInfo.Length - 1 && CheckForHashCopy(VersionsInfo[i].Hash, i+1))
            {
                return "Hash '" + VersionsInfo[i].Hash + "' has copy!";
            }
        }
        return string.Empty;
    }

    bool CheckForHashCopy(string hash, int start_index)
    {
        for (int i = start_index; i < VersionsInfo.Length; i++)
        {
            if (hash == VersionsInfo[i].Hash)
            {
                return true;
            }
        }
        return false;
    }

    

    public string CheckCRC()
    {
        if (VersionsInfo == null)
        {
            return string.Empty;
        }
        for (int i = 0; i < VersionsInfo.Length; i++)
        {
            uint crc = VersionsInfo[i].CRC;
            // A CRC of 0 is treated as missing.
            if (crc == 0)
            {
                return "Empty CRC field!";
            }
        }
        for (int i = 0; i < VersionsInfo.Length; i++)
        {
            if (i < VersionsInfo.Length - 1 && CheckForCRCCopy(VersionsInfo[i].CRC, i+1))
            {
                return "CRC '" + VersionsInfo[i].CRC + "' has copy!";
            }
        }
        return string.Empty;
    }

    bool CheckForCRCCopy(uint crc, int start_index)
    {
        for (int i = start_index; i < VersionsInfo.Length; i++)
        {
            if (crc == VersionsInfo[i].CRC)
            {
                return true;
            }
        }
        return false;
    }

    public string CheckBundleNames()
    {
        string RegExResult = string.Empty;
        for (int i = 0; i < VersionsInfo.Length; i++)
        {

            if (string.IsNullOrEmpty(VersionsInfo[i].Name))
            {
                return "Empty bundle name!";
            }
            // For example, "my_bundle2" passes, while "my-bundle" fails because of the '-'.
            RegExResult = CheckCharsInName(VersionsInfo[i].Name);
            if (!String.IsNullOrEmpty(RegExResult))
            {
                return RegExResult;
            }
        }
        return String.Empty;
    }

    string CheckCharsInName(string str)
    {
        if (Regex.IsMatch(str, @"^[a-zA-Z0-9_]+$"))
        {
            return String.Empty;
        }
        return "\"" + str + "\" Name must contain only letters, numbers and '_'";
    }

    string CheckForNameAndPathCopys()
    {
        for (int i = 0; i < VersionsInfo.Length; i++)
        {
            // This compares BundleVersion.GetHashCode values, which mix name, subpath, hash and
            // CRC. An error is reported whenever two entries' combined codes are equal.
            int bundleHashCode = VersionsInfo[i].GetHashCode();
            for (int j = i + 1; j < VersionsInfo.Length; j++)
            {
                if (bundleHashCode == VersionsInfo[j].GetHashCode())
                {
                    return "Bundle " + VersionsInfo[i].Name + " has copy!";
                }
            }
        }
        return null;
    }

    public string CheckBundleSubpath()
    {

        string regExResult = string.Empty;
        for (int i = 0; i < VersionsInfo.Length; i++)
        {
            if (string.IsNullOrEmpty(VersionsInfo[i].Subpath))
            {
                return "Empty bundle subpath! \"" + VersionsInfo[i].Name + "\"";
            }
            regExResult = CheckCharsInPath(VersionsInfo[i].Subpath);
            if (!String.IsNullOrEmpty(regExResult))
            {
                return regExResult;
            }
        }
        return String.Empty;
    }

    string CheckCharsInPath(string str)
    {
        // For example, "ui/icons" passes both tests, "/ui" fails the slash test, and "ui.icons"
        // fails the character test.
        if (!Regex.IsMatch(str, @"^[a-zA-Z0-9_/]+$"))
        {
            return "\"" + str + "\" Subpath must contain only letters, numbers and '_' '/' ";
        }
        if (str.StartsWith("/") || str.EndsWith("/"))
        {
            return "\"" + str + "\" Subpath must not contain '/' at start or end.";
        }
        return String.Empty;
    }
}
}
