using System;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Interface to implement to get the parameters from another class to use during the translation
    /// </summary>
    public interface ILocalizationParamsManager
    {
        /// <summary>
        /// Called automatically by the localization system to query for the parameter value of the given Param
        /// </summary>
        string  GetParameterValue ( string Param );
    }

    public interface IResourceManager_Bundles
    {
        T    LoadFromBundle<T> ( string path ) where T : UnityEngine.Object;
    }
}
