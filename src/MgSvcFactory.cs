/*
 * Lazily creates and caches one instance of the class last registered for interface I. Registering
 * a new class drops the cached instance, so the next read of instance builds the new type through
 * its parameterless constructor.
 */
using System;

public class MgSvcFactory<I> where I : class
{
    private static I _instance;
    private static Type _type;

    public static I instance
    {
        get
        {
            if (_instance == null)
                _instance = (I)Activator.CreateInstance(_type);
            return _instance;
        }
    }

    public static void RegisterClass<T>() where T : I, new()
    {
        _type = typeof(T);
        _instance = null; // reset the instance if a new registration is made
    }
}
