// Base of data classes kept as JSON text in a file or a string, with Unity's JsonUtility field rules
// (public and [SerializeField] fields; loading overwrites the fields of the instance).
using System;
using System.IO;
using UnityEngine;

[Serializable]
public abstract class MgBaseJSONData<T> where T : MgBaseJSONData<T>, new()
{
    public static T CreateFromFile(string uriFile)
    {
        var data = new T();
        return data.LoadFromFile(uriFile) ? data : null;
    }

    public static T CreateFromString(string jsonString)
    {
        var data = new T();
        return data.LoadFromString(jsonString) ? data : null;
    }

    // noBackupFlag asks iOS to keep the file out of device backups; other platforms have no such flag.
    public virtual bool SaveToFile(string uriFile, bool noBackupFlag = true)
    {
        try
        {
            File.WriteAllText(uriFile, JsonUtility.ToJson(this));
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(GetType().Name + ": cannot save " + uriFile + ": " + e.Message);
            return false;
        }
    }

    public virtual string SaveToString()
    {
        return JsonUtility.ToJson(this);
    }

    public virtual bool LoadFromFile(string uriFile)
    {
        if (string.IsNullOrEmpty(uriFile) || !File.Exists(uriFile))
        {
            return false;
        }
        try
        {
            return Overwrite(File.ReadAllText(uriFile));
        }
        catch (IOException e)
        {
            Debug.LogError(GetType().Name + ": cannot load " + uriFile + ": " + e.Message);
            return false;
        }
    }

    public virtual bool LoadFromString(string jsonString)
    {
        return Overwrite(jsonString);
    }

    // Not virtual: a subclass's LoadFromFile and LoadFromString each post-process once what this loads.
    bool Overwrite(string jsonString)
    {
        if (string.IsNullOrEmpty(jsonString))
        {
            return false;
        }
        try
        {
            JsonUtility.FromJsonOverwrite(jsonString, this);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(GetType().Name + ": invalid JSON: " + e.Message);
            return false;
        }
    }
}
