/*
 * Builds a mailto URI for a support e-mail. The subject names the app and its version. The body
 * lists bundle, OS, device, CPU, GPU, memory and engine details under a Russian or English heading
 * chosen by the current UI language. Subject and body are built once, percent-escaped and cached.
 * A language-change message clears the cached body, so the next GetUri call rebuilds it in the new
 * language.
 */
using UnityEngine;
using System.Text;

[DisallowMultipleComponent]
public class SupportButton : BaseOpenUrlButton {

	private string _subject = string.Empty;
	private string _body = string.Empty;

	public SupportButton() 
	{
		
	}

	protected void OnChangeLangUI(MageAppUILang newLang)
	{
		_body = string.Empty;
	}
	
	protected override void DoAwake() 
	{
		base.DoAwake ();
		// Pairs with the removal in DoDestroy, so a destroyed button stops receiving language
		// changes.
		Messenger.AddListener<MageAppUILang>("MageAppUIViewEvent.LangUI", OnChangeLangUI);
	}
	
	protected override void DoDestroy()
	{
		if(Messenger.eventTable.ContainsKey("MageAppUIViewEvent.LangUI")) {
			Messenger.RemoveListener<MageAppUILang>("MageAppUIViewEvent.LangUI", OnChangeLangUI);
		}
		base.DoDestroy();
	}
	
	public override string GetUri()
	{
		// The subject is never reset, so it keeps the name and version read on first use.
		if(string.IsNullOrEmpty(_subject)) {
			_subject = "Support for : " + BundleInfoBindings.bundleProductName + " (" + AppSettings.instance.appInfo.bundleVersion + ")";
			_subject = System.Uri.EscapeDataString(_subject);
		}
		
		if(string.IsNullOrEmpty(_body)) 
		{
			string n = System.Environment.NewLine;
			string t = ";" + n;
			string line = "--------------------------------------";
			
			AppSettings.AppInformation appInfo = AppSettings.instance.appInfo;
			
			StringBuilder sb = new StringBuilder();
			sb.Append(line + n);
			if(GlobalSingletonBehaviour<AppState>.instance.currentLang == MageAppUILang.ru) 
			{
				sb.Append("ТЕХНИЧЕСКАЯ ИНФОРМАЦИЯ ДЛЯ СЛУЖБЫ ПОДДЕРЖКИ:" + n);
			} 
			else 
			{
				sb.Append("TECHNICAL INFORMATION FOR SUPPORT:" + n);
			}
			
			sb.Append(" - BUNDLE: " + BundleInfoBindings.bundleIdentifier + t);
			sb.Append(" - INTERNAL_NAME: " + appInfo.bundleIdentifier + " (" + appInfo.bundleVersion + ")" + t);
			sb.Append(" - OS: " + SystemInfo.operatingSystem); sb.Append("; " + SystemInfo.deviceModel + t);
			sb.Append(" - CPU: " + SystemInfo.processorType + t);
			sb.Append(" - GPU: " + SystemInfo.graphicsDeviceName); sb.Append("; GPU_VER: " + SystemInfo.graphicsDeviceVersion + t);
			sb.Append(" - RAM: " + SystemInfo.systemMemorySize); sb.Append("; GPU_RAM: " + SystemInfo.graphicsMemorySize + t);
			sb.Append(" - UNITY_VER: " + Application.unityVersion + t);
			sb.Append(line);
			
			if(GlobalSingletonBehaviour<AppState>.instance.currentLang == MageAppUILang.ru) 
			{
				sb.Append(n + "ТЕКСТ СООБЩЕНИЯ:" + n + n);
			} 
			else 
			{
				sb.Append(n + "ENTER YOUR MESSAGE:" + n + n);
			}
			
			_body = sb.ToString();
			// Escaping turns line breaks, spaces, semicolons and the Cyrillic text into percent
			// codes, so they stay inside the body query value.
			_body = System.Uri.EscapeDataString(_body);
		}
		
		return "mailto:support@app-support.example?subject=" + _subject + "&body=" + _body;
	}
}
