/*
 * Keeps a process-wide string-to-string store in memory and persists it as one file under
 * Application.persistentDataPath, holding the container's text as UTF-8 bytes encoded in Base64.
 * The single instance is created lazily and loads the file once, in its constructor. The indexer,
 * the typed setters and DeleteKey change only memory and clear _unchange. Nothing reaches disk
 * until Save runs. Typed getters parse the stored text with the invariant culture and leave the
 * caller's variable untouched when the key is missing or parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using UnityEngine;
using System.Globalization;

/// <summary>
/// Класс отвечает за локальная хранилище пары ключ/значение.
/// Пары могут использоваться для хранения настроек
/// </summary>
public sealed class MgLocalPrefs
{
    /// <summary>
    /// Each value equals its identifier's text. Changing a value makes entries already saved under
    /// the old text unreachable through that constant.
    /// </summary>
    public static class Key
    {
        public const string firstRunApp = "firstRunApp";
        public const string firstRunCurVer = "firstRunCurVer";
        public const string firstVer = "firstVer";
        public const string curVer = "curVer";

        public const string totalGameTime = "totalGameTime";
        public const string totalCurVerGameTime = "totalCurVerGameTime";
    }
    private static readonly System.Object syncRoot = new System.Object();
    private static volatile MgLocalPrefs _instance;

    private MgStrDictionaryData _container;
    /// <summary>
    /// True while memory matches what was last loaded or saved. Save writes only when it is false
    /// and sets it back to true on success.
    /// </summary>
    private bool _unchange = true;

    private MgLocalPrefs()
    {
        Load();
    }

    public static MgLocalPrefs instance
    {
        get
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from constructing twice.
            if (_instance == null)
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new MgLocalPrefs();
                }
            }

            return _instance;
        }
    }

    private static string _localUri = null;
    private static string localUri
    {
        get
        {
            // Built once and cached for every later Load and Save.
            if (_localUri == null)
                _localUri =
                    Application.persistentDataPath + "/" + typeof(MgLocalPrefs).FullName.ToLower() + ".bytes ";

            return _localUri;
        }
    }

    /// <summary>
    /// Загружает настройки из локального хранилища
    /// </summary>
    public bool Load()
    {
        // Loading discards unsaved edits, so the store counts as clean afterwards.
        _unchange = true;

        if(File.Exists(localUri))
        {
            try
            {
                // Reverses Save: file text, then Base64 to bytes, then UTF-8 to a string, then
                // parsed into a container. Malformed Base64 throws and is caught below.
                _container = MgStrDictionaryData.CreateFromString(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(localUri))));
            }
            catch
            {
                _container = null;
            }

            // Что-то пошло не так
            if(_container == null)
            {
                // An unreadable file yields an empty store and false. The file stays on disk until
                // a Save with pending changes overwrites it.
                _container = new MgStrDictionaryData();
                return false;
            }
        }
        else
        {
            _container = new MgStrDictionaryData();
        }
        return true;
    }

    /// <summary>
    /// Сброс всех настроек
    /// </summary>
    public void Reset()
    {
        _container = new MgStrDictionaryData();
        // Marking the store dirty forces Save to write, so the empty store replaces the file at
        // once.
        _unchange = false;
        Save(true);
    }

    public bool Save(bool noBackupFlag = true)
    {
        if(_unchange)
        {
            return true;
        }

        string packageDir = Application.persistentDataPath;
        if (!System.IO.Directory.Exists(packageDir))
        {
            System.IO.Directory.CreateDirectory(packageDir);
        }

        try
        {
            byte[] bytesToEncode = Encoding.UTF8.GetBytes(_container.SaveToString());

            // Writes the whole store each time. A failure is caught and leaves _unchange false, so
            // a later Save tries again.
            File.WriteAllText(localUri, Convert.ToBase64String(bytesToEncode));
            _unchange = true;
        }
        catch
        {
            _unchange = false;
        }

        return _unchange;
    }
    
    #region Public access
    /// <summary>
    /// A null or empty key reads as null, and writes to it are ignored. For other keys,
    /// string.Empty is passed to SafeGet as the fallback.
    /// </summary>
    public string this[string key]
    {
        get 
        {
            if (string.IsNullOrEmpty(key))
                return null;

            return MgUnityExtension.SafeGet<string, string>(_container.data, key, string.Empty);
        }
        set 
        {
            if (string.IsNullOrEmpty(key))
                return;

            string val;
            if (_container.data.TryGetValue(key, out val))
            {
                // While the store is clean, assigning an identical value is skipped. For example,
                // with "a"="3", assigning "3" writes nothing, while assigning "4" marks the store
                // dirty and stores it. Once any change is pending, every assignment is stored.
                _unchange = _unchange && val == value;
            }
            else
            {
                _unchange = false;
            }

            if(!_unchange)
                MgUnityExtension.SafeSet<string, string>(_container.data, key, value);
        }
    }

    /// <summary>
    /// Получить числовое значение. Обязательно должны поддерживать интерфейс конвертирования в строку (IConvertible)
    /// </summary>
    /// <typeparam name="T">Тип параметра</typeparam>
    /// <param name="key">Ключ</param>
    /// <param name="val">Параметр которому присваиваем результат. В случае ошибки возвращает переданное значение</param>  
    /// <returns></returns>
    public bool GetValue<T>(string key, ref T val)//Пример использования: float t=0f; ...GetValue(key, ref t); 
        where T : IConvertible
    {
        string tmp;
        if (!_container.data.TryGetValue(key, out tmp))
        {
            return false;
        }
        try
        {
            // Uses the invariant culture, so "1.5" becomes 1.5f for T=float on any device. For
            // T=int the same text throws, is logged, and val keeps the caller's value.
            T res = (T)System.Convert.ChangeType(tmp, typeof(T), CultureInfo.InvariantCulture);
            val = res;
            return true;
        }
        catch
        {
            Debug.LogError(this.GetType().Name + " invalid cast GetValue " + tmp);
            return false;
        }
    }

    /// <summary>
    /// Сохранить числовое значение. Обязательно должны поддерживать интерфейс конвертирования в строку (IConvertible)
    /// </summary>
    /// <typeparam name="T">Тип параметра</typeparam>
    /// <param name="key">Ключ</param>  
    /// <param name="val">Передаваемый параметр</param>
    public void SetValue<T>(string key, T val) //Пример использования: float t = 0f; ...GetValue(key, ref t); t+=1f; ...SetValue(key, t); ...
        where T : IConvertible
    {
        // Clearing _unchange first makes the indexer store the value even if it is unchanged, so
        // the next Save always writes.
        _unchange = false;
        // Invariant formatting matches the invariant parsing in the getters, so a value written
        // under a decimal-comma culture still reads back.
        string s = val.ToString(CultureInfo.InvariantCulture);
        this[key] = s;
    }

    /// <summary>
    /// Получить параметр типа float 
    /// </summary>
    /// <param name="key">Ключ</param>
    /// <param name="floatVal">Параметр которому присваиваем результат. В случае ошибки возвращает переданное значение</param>  
    /// <returns></returns>
    public bool GetFloat(string key, ref float floatVal)
    {
        string temp;
        if (!_container.data.TryGetValue(key, out temp))
        {
            return false;
        }
        float value;
        // NumberStyles.Float accepts a sign and an exponent, so "-2.5" and "1e3" (1000) both
        // parse. On failure floatVal is untouched.
        if (float.TryParse(temp, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            floatVal = value;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Сохранить параметр типа float 
    /// </summary>
    /// <param name="key">Ключ</param>
    /// <param name="floatVal">Передаваемый параметр</param>
    public void SetFloat(string key, float floatVal)
    {
        string s = floatVal.ToString(CultureInfo.InvariantCulture);
        this[key] = s;
    }

    /// <summary>
    /// Получить параметр типа int 
    /// </summary>
    /// <param name="key">Ключ</param>
    /// <param name="intVal">Параметр которому присваиваем результат. В случае ошибки возвращает переданное значение</param>  
    /// <returns></returns>
    public bool GetInt(string key, ref int intVal)
    {
        string temp;
        if (!_container.data.TryGetValue(key, out temp))
        {
            return false;
        }
        int value;
        // NumberStyles.Integer allows surrounding whitespace and a sign but no decimal point. So
        // "1.5" written by SetFloat fails and leaves intVal unchanged, as does text beyond the int
        // range.
        if (int.TryParse(temp, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            intVal = value;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Сохранить параметр типа int 
    /// </summary>
    /// <param name="key">Ключ</param>
    /// <param name="intVal">Передаваемый параметр</param>
    public void SetInt(string key, int intVal)
    {
        string s = intVal.ToString(CultureInfo.InvariantCulture);
        this[key] = s;
    }

    /// <summary>
    /// Проверка существования ключа
    /// </summary>
    public bool HasKey(string key)
    {
        return _container.data.ContainsKey(key);
    }

    /// <summary>
    /// Возвращает все ключи
    /// </summary>
    public string[] GetKeys()
    {
        // Returns a copy, so callers may delete keys while looping over the result.
        string[] keys = new string[_container.data.Count];
        _container.data.Keys.CopyTo(keys, 0);
        return keys;
    }

    /// <summary>
    /// Удалить ключ
    /// </summary>
    public void DeleteKey(string key)
    {
        // Removing an absent key leaves the store clean.
        if (_container.data.ContainsKey(key))
        {
            _container.data.Remove(key);
            _unchange = false;
        }
    }
    #endregion
}
