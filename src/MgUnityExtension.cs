/*
 * Extension methods that convert between Unity's runtime platform and system language enums and
 * the app's own platform, UI-language and store enums, and that format language codes. The file
 * also has hierarchy helpers for GameObjects, string helpers for time stamps, paths and parsing,
 * dictionary helpers that add missing keys, and enum/string conversion. ToNameLocalization and
 * ToISO639_1 both fall back to ConvertToString, so most language codes are simply the enum
 * member's name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public static class MgUnityExtension
{
    public const string LangCodeToUniAssets = "uni";

    /// <summary>
    /// The three WSA architectures collapse to one value. Every unlisted platform, desktop players
    /// included, reports as unityeditor.
    /// </summary>
    public static MageAppPlatform ToMageAppPlatform(this RuntimePlatform value)
    {
        switch (value)
        {
            case RuntimePlatform.IPhonePlayer:
                return MageAppPlatform.ios;
            case RuntimePlatform.Android:
                return MageAppPlatform.android;
            case RuntimePlatform.WSAPlayerARM:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerX86:
                return MageAppPlatform.wsa;
            case RuntimePlatform.tvOS:
                return MageAppPlatform.tvos;
            default:
                return MageAppPlatform.unityeditor;
        }
    }

    /// <summary>
    /// Unlisted languages give none, not English. Belarusian maps to ru, and both Chinese and
    /// ChineseSimplified map to zh. The mapping is not the exact inverse of ToSystemLanguage: for
    /// example, zh converts back to Chinese, and id converts to Indonesian although Indonesian
    /// comes back as none.
    /// </summary>
    public static MageAppUILang ToMageAppUILang(this SystemLanguage value)
    {
        switch (value)
        {
            case SystemLanguage.Italian:
                return MageAppUILang.it;
            case SystemLanguage.Portuguese:
                return MageAppUILang.pt;
            case SystemLanguage.Spanish:
                return MageAppUILang.es;
            case SystemLanguage.Russian:
                return MageAppUILang.ru;
            case SystemLanguage.Ukrainian:
                return MageAppUILang.uk;
            case SystemLanguage.Turkish:
                return MageAppUILang.tr;
            case SystemLanguage.Japanese:
                return MageAppUILang.ja;
            case SystemLanguage.Korean:
                return MageAppUILang.ko;
            case SystemLanguage.ChineseSimplified:
                return MageAppUILang.zh;
            case SystemLanguage.ChineseTraditional:
                return MageAppUILang.zh_tw;

            case SystemLanguage.German:
                return MageAppUILang.de;
            case SystemLanguage.French:
                return MageAppUILang.fr;
            case SystemLanguage.Belarusian:
                return MageAppUILang.ru;
            case SystemLanguage.Chinese:
                return MageAppUILang.zh;
            case SystemLanguage.English:
                return MageAppUILang.en;
        }
        return MageAppUILang.none;
    }

    /// <summary>
    /// Regional variants fold onto their base language, and any value without a case, none
    /// included, becomes English.
    /// </summary>
    public static SystemLanguage ToSystemLanguage(this MageAppUILang value)
    {
        switch (value)
        {
            case MageAppUILang.en:
            case MageAppUILang.enGB:
            case MageAppUILang.enAU:
                return SystemLanguage.English;
            case MageAppUILang.de:
            case MageAppUILang.deAT:
                return SystemLanguage.German;
            case MageAppUILang.fr:
                return SystemLanguage.French;
            case MageAppUILang.it:
                return SystemLanguage.Italian;
            case MageAppUILang.pt:
            case MageAppUILang.ptBR:
                return SystemLanguage.Portuguese;
            case MageAppUILang.es:
            case MageAppUILang.esMX:
                return SystemLanguage.Spanish;
            case MageAppUILang.ru:
                return SystemLanguage.Russian;
            case MageAppUILang.uk:
                return SystemLanguage.Ukrainian;
            case MageAppUILang.tr:
                return SystemLanguage.Turkish;
            case MageAppUILang.ja:
                return SystemLanguage.Japanese;
            case MageAppUILang.ko:
                return SystemLanguage.Korean;
            case MageAppUILang.zh:
                return SystemLanguage.Chinese;
            case MageAppUILang.zh_tw:
                return SystemLanguage.ChineseTraditional;
            case MageAppUILang.id:
                return SystemLanguage.Indonesian;
            default:
                return SystemLanguage.English;
        }
    }

    /// <summary>
    ///  Формат данной функции строго обозначен для использования справочника вида ISO 639-1
    /// </summary>
    public static string ToNameLocalization(this MageAppUILang value)
    {
        // Only regional values get an underscore form. For example, zh gives zh_CN, deAT gives
        // de_AT, and both ms and msMY give ms_MY. Other members such as ru return their own name,
        // "ru".
        switch (value)
        {
            case MageAppUILang.none:
                return "en";
            case MageAppUILang.enGB:
                return "en_GB";
            case MageAppUILang.enAU:
                return "en_AU";
            case MageAppUILang.zh:
                return "zh_CN";
            case MageAppUILang.zh_tw:
                return "zh_TW";
            case MageAppUILang.esMX:
                return "es_MX";
            case MageAppUILang.ptBR:
                return "pt_BR";
            case MageAppUILang.deAT:
                return "de_AT";
            case MageAppUILang.ms:
            case MageAppUILang.msMY:
                return "ms_MY";
            default:
                return value.ConvertToString();
        }
    }

    /// <summary>
    /// Unlike ToNameLocalization, none maps to "uni" here, and regional members keep their raw
    /// names, so enGB yields "enGB" and zh_tw yields "zh_tw".
    /// </summary>
    public static string ToISO639_1(this MageAppUILang value)
    {
        return value switch
        {
            MageAppUILang.none => LangCodeToUniAssets,
            _ => value.ConvertToString()
        };
    }

    public static void ForComponentsInChildren<T>(this GameObject gameObject, Action<T> callback)
    {
        // The true argument includes inactive children. GetComponentsInChildren also searches the
        // object itself.
        var cpnts = gameObject.GetComponentsInChildren<T>(true);
        foreach (var component in cpnts)
        {
            callback(component);
        }
    }

    /// <summary>
    /// Depth-first, pre-order search that tests the root's own name before its children. It returns
    /// the first match found, or null if no object in the subtree has that name.
    /// </summary>
    public static GameObject FindChild(this GameObject rootObject, string nameObject)
    {
        var objectName = rootObject.name;
        if (nameObject == objectName)
        {
            return rootObject;
        }
        foreach (Transform child in rootObject.transform)
        {
            if (child != null)
            {
                var obj = FindChild(child.gameObject, nameObject);
                if (obj != null)
                {
                    return obj;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Prepends each ancestor's name, so a button under Panel under Root gives "Root/Panel/Button".
    /// </summary>
    public static string GetFullName(this GameObject gameObject)
    {
        var sb = new StringBuilder(gameObject.name);
        var par = gameObject.transform.parent;
        while (par != null)
        {
            sb.Insert(0, par.name + "/");
            par = par.parent;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Returns the name of the topmost ancestor, or the object's own name when it has no parent.
    /// </summary>
    public static string GetRootName(this GameObject gameObject)
    {
        string name = gameObject.name;
        var par = gameObject.transform.parent;
        while (par != null)
        {
            name = par.name;
            par = par.parent;
        }
        return name;
    }

    /// <summary>
    /// Same walk as GetRootName, but returns the topmost GameObject instead of its name.
    /// </summary>
    public static GameObject GetRootInstance(this GameObject gameObject)
    {
        GameObject r = gameObject;
        var par = gameObject.transform.parent;
        while (par != null)
        {
            r = par.gameObject;
            par = par.parent;
        }
        return r;
    }

    public static string AddTime(this string message)
    {
        // Uses local time with unpadded fields, so 9 h 5 min 3 s 7 ms gives "9:5:3.7: message".
        var time = DateTime.Now;
        return string.Format("{0}:{1}:{2}.{3}: {4}", time.Hour, time.Minute, time.Second, time.Millisecond,
            message);
    }

    /// <summary>
    /// The parsed value is taken as UTC (offset zero). Any string that does not match the exact
    /// format, null included, silently yields the current UTC time rather than an error.
    /// </summary>
    public static DateTimeOffset ToUtcDateTime(this string strDateTime)
    {
        DateTimeOffset dateTime;
        if (DateTime.TryParseExact(strDateTime, "yyyy.MM.dd HH:mm:ss.fff",
            CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out DateTime dt))
        {
            dateTime = new DateTimeOffset(dt, TimeSpan.Zero);
        }
        else
        {
            dateTime = DateTimeOffset.UtcNow;
        }
        return dateTime;
    }

    /// <summary>
    /// Convert local path to unity style path: c\install\mage\graphics\image.jpg => c/install/mage/graphics/image.jpg
    /// </summary>
    public static string GetUnityStylePath(this string path)
    {
        // On platforms whose main separator is already '/', the replacement leaves the path
        // unchanged.
        return path.Replace(Convert.ToString(Path.DirectorySeparatorChar),
            Convert.ToString(Path.AltDirectorySeparatorChar));
    }

    /// <summary>
    /// Конвертация значения идентификатора для проекта в Unity Analytics
    /// </summary>
    public static string ToUnityAnalytics(this string value)
    {
        // Null or empty input is reported as the literal "none".
        return string.IsNullOrEmpty(value) ? "none" : value;
    }

    /// <summary>
    /// Adds the key or overwrites its value, so it never throws on a duplicate key.
    /// </summary>
    public static void SafeSet<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TValue val = default)
    {
        if (dic.ContainsKey(key))
        {
            dic[key] = val;
        }
        else
        {
            dic.Add(key, val);
        }
    }

    /// <summary>
    /// A missing key is inserted with defVal before it is returned, so this lookup changes the
    /// dictionary.
    /// </summary>
    public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> dic,
        TKey key, TValue defVal = default)
    {
        if (dic.TryGetValue(key, out var val))
        {
            return val;
        }
        dic.Add(key, defVal);
        return defVal;
    }

    /// <summary>
    /// Tries key, then defKey. If both are absent, it logs an error and returns default(TValue),
    /// because TryGetValue leaves retVal at its default on failure.
    /// </summary>
    public static TValue SafeGetByDefKey<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TKey defKey)
    {
        TValue retVal = default;
        if (!dic.TryGetValue(key, out retVal)
            && !dic.TryGetValue(defKey, out retVal))
        {
            Debug.LogError($"{"Unexpected error: instance ".AddTime()}{dic.GetType().Name} not contain default key: {defKey}");
        }
        return retVal;
    }

    /// <summary>
    /// Adds one entry per enum member through Add, which throws if the dictionary already holds one
    /// of these keys. An enum with aliased members also throws, because Enum.GetValues returns the
    /// shared value once per name. With createInstance, each key gets its own new TValue from a
    /// parameterless constructor, and defVal is ignored.
    /// </summary>
    public static Dictionary<EnumKey, TValue> DefValueForEnumKey<EnumKey, TValue>(this Dictionary<EnumKey, TValue> dic,
        TValue defVal = default, bool createInstance = false)
    {
        if (typeof(EnumKey).IsEnum)
        {
            foreach (EnumKey key in Enum.GetValues(typeof(EnumKey)))
            {
                if (createInstance)
                {
                    dic.Add(key, Activator.CreateInstance<TValue>());
                }
                else
                {
                    dic.Add(key, defVal);
                }
            }
        }
        else
        {
            Debug.LogError("Bad EnumKey: " + typeof(EnumKey).Name);
        }
        return dic;
    }
    
    public static string ConvertToString(this System.Enum enumValue)
    {
        // Enum.GetName returns null for a value that has no named member, such as a combination of
        // flags.
        return Enum.GetName(enumValue.GetType(), enumValue);
    }
    
    public static TEnum ConvertToEnum<TEnum>(this string enumValue)  
    {
        // Enum.Parse is case-sensitive and throws for unknown names. It also accepts numeric
        // strings, even those naming no member.
        return (TEnum) Enum.Parse(typeof(TEnum), enumValue);
    }

    
    /// <summary>
    /// Null or empty input, and any parse exception (which is logged), give defaultValue instead of
    /// throwing.
    /// </summary>
    public static TEnum ConvertToEnum<TEnum>(this string enumValue, TEnum defaultValue)
    {
        if (string.IsNullOrEmpty(enumValue))
            return defaultValue;
            
        try
        {
            TEnum myStatus = (TEnum) Enum.Parse(typeof(TEnum), enumValue);
            return myStatus;
        }
        catch (Exception e)
        {
            Debug.Log("Can not convert '" + enumValue + "' to " + typeof(TEnum) + " Message:" + e.Message);
        }

        return defaultValue;
    }

    /// <summary>
    /// Определить Unity Целевое устройство (start, google, huawei...)
    /// </summary>
    public static MageAppStore AutoDetect (this MageAppStore enumValue)
    {
        // Only std is rewritten, to google. Every other store passes through unchanged.
        var targetStore = enumValue;
        if (targetStore == MageAppStore.std)
            targetStore = MageAppStore.google;
        return targetStore;
    }

}
