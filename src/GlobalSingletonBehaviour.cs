using UnityEngine;

/// <summary>
/// Экземпляр и его компонент будут уничтожены, при перезагрузке сцен (при смене типа рабочей сцены).
/// </summary>
public class GlobalSingletonBehaviour<T> : MonoBehaviour where T : GlobalSingletonBehaviour<T>
{
    protected static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null && !_destroyed)
            {
                return Load();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }
    protected static bool _destroyed = false;

    [System.NonSerialized]
    private bool _awaken = false;

    /// <summary>
    /// Проверяет и создает/активирует компонент при необходимости.. 
    /// Будет создан объект "_autoGlobal_имякомпонента" помещенный в объект "_autoGlobal_Singleton".
    /// Если объект "_autoGlobal_Singleton" не был создан ранее, то будет создан с параметром .DontDestroyOnLoad.
    /// </summary>
    /// <param name="forceActivateObject">Принудительно создает объект, если таковой не существует.</param>
    /// <returns>Создан или нет экземпляр Объекта/Компонента.</returns>
    public static bool Run(bool forceActivateObject = false)
    {
        var inst = GlobalSingletonBehaviour<T>.instance;
        if (forceActivateObject && !inst.gameObject.activeSelf)
        {
            inst.gameObject.SetActive(true);
        }
        return inst != null;
    }

    /// <summary>
    /// Удаляет компонент, с возможностью уничтожить только компонент без удаления объекта-носителя (justComponent = true).
    /// </summary>
    public static void Release(bool justComponent = false)
    {
        if (_instance != null && !_destroyed)
        {
            if (justComponent)
            {
                Destroy(_instance);
            }
            else
            {
                Destroy(_instance.gameObject);
            }
        }
    }

    private static T Load()
    {
        var inst = FindObjectOfType<T>();
        if (inst == null)
        {
            var gobj = new GameObject("_autoGlobal_" + typeof(T).Name);
            inst = gobj.AddComponent<T>();
            var singletonRoot = GameObject.Find("_autoGlobal_Singleton");
            if (singletonRoot == null)
            {
                singletonRoot = new GameObject("_autoGlobal_Singleton");
                UnityEngine.Object.DontDestroyOnLoad(singletonRoot);
            }
            gobj.transform.parent = singletonRoot.transform;
        }
        inst.Awake();
        return inst;
    }

    protected virtual void DoAwake()
    {
    }

    protected virtual void DoDestroy()
    {
    }

    void Awake()
    {
        if (_awaken)
        {
            return;
        }
        _awaken = true;
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = (T)this;
        DoAwake();
    }

    void OnDestroy()
    {
        if (_destroyed)
        {
            return;
        }
        if (_instance == this)
        {
            _destroyed = true;
            DoDestroy();
            _instance = null;
            _destroyed = false;
        }
    }
}
