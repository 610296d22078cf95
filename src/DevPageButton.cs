/*
 * Gives BaseOpenUrlButton the developer-page address returned by MgCommonUtils.GetAppsDevUri.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Объект социальной кнопки. Переходит по ссылке 
/// </summary>
public class DevPageButton : BaseOpenUrlButton 
{

    public override string GetUri()
    {
        return MgCommonUtils.GetAppsDevUri();
    }
}
