/*
 * Opens the home URI stored in the app's UI settings.
 */
using UnityEngine;


public class UrlHomeButton : BaseOpenUrlButton {

	public UrlHomeButton() 
	{
		
	}	
	
	public override string GetUri()
	{
		return AppSettings.instance.ui.uriHome;
	}
}
