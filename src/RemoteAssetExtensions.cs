using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RENNOVIA.RemoteAssets.Utils;

#region BundleAssetExtensions
#region DLCLoader
#pragma warning disable 0436
/// <summary>Базовый лоадер</summary>
public abstract class DLCLoader : MonoBehaviour
{
  [Serializable]
  public enum ActionState { None, BeforeBreak, BeforeDone, BeforeFailure, AfterBreak, AfterDone, AfterFailure, }
  [Serializable]
  public enum LoadingState { None, Init, Ready, Run, Wait, Finalize, Stop }
  protected Dictionary<string, string> _loaderParams;
  protected bool _isBreakPackRequest;
  protected bool _isRetryLoad;
  private int _maxRetryLoadCount = 1;
  private int _retryLoadCount;
  private float _waitAfterWWWerror = 5.0f;
  private float _waitAfterComplete = 0.2f;
  private float _waitBeforeComplete = 0.0f;
  private float _waitBetweenRequest = 0.0f;
  protected DLCLoader() { }
  /// <summary>Универсальный запуск лоадера: параметры/адреса забора данных, задержки и число повторов</summary>
  public static void RunLoader<T>(Dictionary<string, string> loaderParams, float waitAfterComplete = 0.2f,
      int maxRetryLoadCount = 5, float waitAfterWWWerror = 5.0f, float waitBeforeComplete = 0.0f, float waitBetweenRequest = 0.0f) where T : DLCLoader
  {
    DLCParams param = new GameObject("_auto_" + typeof(T).Name, typeof(DLCParams)).GetComponent<DLCParams>();
    if (param)
    {
      DontDestroyOnLoad(param.gameObject);
      param.loaderParams = loaderParams;
      param.waitAfterComplete = waitAfterComplete;
      param.maxRetryLoadCount = maxRetryLoadCount;
      param.waitAfterWWWerror = waitAfterWWWerror;
      param.waitBeforeComplete = waitBeforeComplete;
      param.waitBetweenRequest = waitBetweenRequest;
      param.gameObject.AddComponent<T>();
    }
  }
  /// <summary>Выполнение общих действий сборки</summary>
  private IEnumerator MakeRequest(string key, string uri)
  {
    WWW www = new WWW(uri);
    www.threadPriority = ThreadPriority.Low;
    yield return www;
    DoAfterLoadingItem(key, www);
    bool isOk = string.IsNullOrEmpty(www.error);
    www.Dispose();
    if (isOk)
      if (_waitBetweenRequest >= 0.05f) yield return new WaitForSeconds(_waitBetweenRequest);
    yield break;
  }
  #region Список виртуальных процедур выполнения в ходе работы
  protected virtual void DoBeforeLoadingPackage() { }
  protected virtual void DoBeforeRetryLoadingPackage() { }
  protected virtual void DoAfterLoadingItem(string key, WWW www) { }
  protected virtual void DoAfterLoadingPackage() { }
  #endregion

  private IEnumerator Start()
  {
    bool isReach = !(Application.internetReachability == NetworkReachability.NotReachable);
    if (!isReach)
    {
      Destroy(gameObject);
      yield break;
    }
    // инициализация
    DLCParams cmp = gameObject.GetComponent<DLCParams>();
    if (cmp)
    {
      _loaderParams = cmp.loaderParams;
      _waitBeforeComplete = cmp.waitBeforeComplete;
      _maxRetryLoadCount = cmp.maxRetryLoadCount;
      _waitAfterWWWerror = cmp.waitAfterWWWerror;
      _waitAfterComplete = cmp.waitAfterComplete;
      _waitBetweenRequest = cmp.waitBetweenRequest;
    }
    _retryLoadCount = 0;
    DoBeforeLoadingPackage();
    bool isRetry = false;
    do
    {
      _isRetryLoad = false;
      _isBreakPackRequest = false;
      _retryLoadCount++;

      if (_loaderParams == null) break;
      /// цикл загрузки
      foreach (KeyValuePair<string, string> item in _loaderParams)
      {
        // вызываем выполнение загрузки
        IEnumerator request = MakeRequest(item.Key, item.Value);
        while (request.MoveNext()) yield return request.Current;
        if (_isBreakPackRequest || _isRetryLoad) break;
      }
      yield return new WaitForEndOfFrame();
      /// если был сбой и повтор менше максимально пределу
      isRetry = _isRetryLoad && _retryLoadCount < _maxRetryLoadCount;
      if (isRetry)
      {
        DoBeforeRetryLoadingPackage();
        yield return new WaitForSeconds(_waitAfterWWWerror);
      }
    } while (isRetry);
    /// завершение выгрузки
    if (_waitBeforeComplete > 0.0f)
      yield return new WaitForSeconds(_waitBeforeComplete);
    DoAfterLoadingPackage();
    /// Закрывем родителя 
    if (_waitAfterComplete > 0.0f) Destroy(gameObject, _waitAfterComplete);
    else Destroy(gameObject);
    yield break;
  }
}
#pragma warning restore 0436
#endregion DLCLoader
#endregion BundleAssetExtensions

#region DLCParams
#pragma warning disable 0436
public class DLCParams : MonoBehaviour
{
  public Dictionary<string, string> loaderParams = new Dictionary<string, string>();
  public float waitAfterWWWerror = 5.0f;
  public int maxRetryLoadCount = 5;
  public float waitBeforeComplete;
  public float waitAfterComplete;
  public float waitBetweenRequest;
}
#pragma warning restore 0436
#endregion DLCParams

#region DLCUtils
#pragma warning disable 0436
/// <summary>Методы вспомогательная работа с локальными данными</summary>
public class DLCUtils
{
  const int headerSizeMipMap = 52;
  const int headerSize = 67;
  /// <summary>Получить данные PNG текстуры из файла</summary>
  public static Texture2D LocalLoadPNGTexture(string uri, bool makeNoLongerReadable = true)
  {
    try
    {
      Texture2D texture = null;
      byte[] data = File.ReadAllBytes(uri);
      if (data != null)
      {
        texture = new Texture2D(1, 1);
        if (!texture.LoadImage(data))
        {
          UnityEngine.Object.Destroy(texture);
          texture = Texture2D.blackTexture;
        }
        /// NOTE: если текстура уже под блокировкой, то мы не сможем выполнить Apply. В этом случае, текстура будет оставаться заблокированной
        else texture.Apply(false, makeNoLongerReadable);
      }
      return texture;
    }
    catch { return Texture2D.blackTexture; }
  }
  /// <summary>Получить данные PVR текстуры из файла (без Header)</summary>
  public static Texture2D LocalLoadPVRTexture(string uri, int textureSize = 256, TextureFormat textureFormat = TextureFormat.PVRTC_RGBA4, bool mipmap = false, bool makeNoLongerReadable = true)
  {
    try
    {
      byte[] headerData;
      byte[] data = File.ReadAllBytes(uri);
      if (data == null)
        return Texture2D.blackTexture;
      int header = !mipmap ? headerSize : headerSizeMipMap;
      headerData = data.Skip(header).ToArray();
      Texture2D texture = new Texture2D(textureSize, textureSize, textureFormat, mipmap);
      texture.LoadRawTextureData(headerData);
      /// NOTE: если текстура уже под блокировкой, то мы не сможем выполнить Apply. В этом случае, текстура будет оставаться заблокированной
      texture.Apply(mipmap, makeNoLongerReadable);
      return texture;
    }
    catch { return Texture2D.blackTexture; }
  }
  /// <summary>Получить данные PVR текстуры из файла ( с учетом Header ). TextureSize считается автоматически, формат TextureFormat.PVRTC_RGBA4 </summary>
  public static Texture2D LocalLoadPVR4Texture(string uri, bool makeNoLongerReadable = true)
  {
    try
    {
      byte[] headerData;
      byte[] data = File.ReadAllBytes(uri);
      if (data == null) return Texture2D.blackTexture;
      int texSize = (int)Mathf.Sqrt(2 * (data.GetLength(0) - headerSize));
      if (!Mathf.IsPowerOfTwo(texSize))
        texSize = 256; // NOTE: размер по умолчанию
      headerData = data.Skip(headerSize).ToArray();
      Texture2D texture = new Texture2D(texSize, texSize, TextureFormat.PVRTC_RGBA4, false);
      texture.LoadRawTextureData(headerData);
      /// NOTE: если текстура уже под блокировкой, то мы не сможем выполнить Apply. В этом случае, текстура будет оставаться заблокированной ...
      texture.Apply(false, makeNoLongerReadable);
      return texture;
    }
    catch { return Texture2D.blackTexture; }
  }
  /// <summary>Получить данные строки UTF8 из файла</summary>
  public static string LocalLoadStringData(string uri)
  {
    try
    {
      byte[] data = File.ReadAllBytes(uri);
      if (data == null)
        return string.Empty;
      return Encoding.UTF8.GetString(data);
    }
    catch { return string.Empty; }
  }
  /// <summary>Сохранить данные sring UTF8 в файл</summary>
  public static bool LocalSaveStringData(string uri, string stringData)
  {
    bool result = false;
    try
    {
      byte[] data = Encoding.UTF8.GetBytes(stringData);
      File.WriteAllBytes(uri, data);
      result = true;
    }
    catch { result = false; }
    return result;
  }
}
#pragma warning restore 0436
#endregion DLCUtils

#region ReviewRequestProxy
#pragma warning disable 0436
/// <summary>Обертка фиксации запроса выполнения обзора</summary>
public static class ReviewRequestProxy
{
  /// <summary>Ключ фиксации факта выполнения запроса обзора ( PlayerPrefs )</summary>
  public const string keyReviewPlayerPrefs = "rennovia_Review";
  private const string urlReview = "market://details?id={0}&reviewId=0";
  private static bool _iosOldMode = false;
  public static int countOpenReview { get { return PlayerPrefs.GetInt(keyReviewPlayerPrefs, 0); } }
  /// <summary>Установка режима открытия страницы запроса</summary>
  public static void SetOldMode(bool iosOldMode = true) { _iosOldMode = iosOldMode; }
  /// <summary>Можно ли открыть страницу запроса на обзор</summary>
  public static bool CanRequestReview()
  {
#if UNITY_EDITOR
    return false;
#endif
    return (PlayerPrefs.GetInt(keyReviewPlayerPrefs, 0) <= 0);
  }
  /// <summary>Выполняет открытие страницы запроса на обзор</summary>
  public static void RequestReview()
  {
    if (!CanRequestReview())
      return;
    MgCommonUtils.OpenUriWithAudit(keyReviewPlayerPrefs, "market://details?id=com.example.app");
  }
  public static void OpenReview()
  {
    MgCommonUtils.OpenUriWithAudit(keyReviewPlayerPrefs, "market://details?id=com.example.app");
  }
}
#pragma warning restore 0436
#endregion ReviewRequestProxy
