/*
 * Stores a string-to-string dictionary through the JSON save and load of MgBaseJSONData. Saving
 * and loading go through the serialized parallel arrays _rawKey and _rawVal. Every save copies the
 * dictionary into them first, every load rebuilds the dictionary from them, and both arrays are
 * set back to null afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// 字串字典格式，只支援字串
/// </summary>
[Serializable]
public class MgStrDictionaryData : MgBaseJSONData<MgStrDictionaryData>
{
	/// <summary>
	/// 資料字典
	/// </summary>
	public Dictionary<string, string> data = new Dictionary<string, string> ();

	/// <summary>
	/// 使用來源檔案建立實體
	/// </summary>
	/// <param name="uriFile">來源檔名路徑</param>
	/// <returns>傳回建立好的實體，失敗則傳回null</returns>
	public static MgStrDictionaryData CreateFromFile (string uriFile)
	{
		var _newInstance = new MgStrDictionaryData ();
		return ((_newInstance.LoadFromFile (uriFile))) ? _newInstance : null;
	}

	/// <summary>
	/// 使用JSON字串建立實體
	/// </summary>
	/// <param name="jsonString">JSON字串</param>
	/// <returns>傳回建立好的實體，失敗則傳回null</returns>
	public static MgStrDictionaryData CreateFromString (string jsonString)
	{
		var _newInstance = new MgStrDictionaryData ();
		return ((_newInstance.LoadFromString (jsonString))) ? _newInstance : null;
	}

	/// <summary>
	/// 存成檔案
	/// </summary>
	/// <param name="uriFile">目標檔案名稱</param>
	/// <returns>成功存檔則傳回true，否則傳回false</returns>
	public override bool SaveToFile (string uriFile, bool noBackupFlag = true)
	{
		// Keys and Values of one Dictionary enumerate in matching order, so index i of both arrays
		// holds one pair.
		this._rawKey = new string[this.data.Count];
		this._rawVal = new string[this.data.Count];
		this.data.Keys.CopyTo (this._rawKey, 0);
		this.data.Values.CopyTo (this._rawVal, 0);

		bool _retFlag = base.SaveToFile (uriFile, noBackupFlag);

		// Released after the call, so the arrays hold data only while the base class serializes
		// them.
		this._rawKey = null;
		this._rawVal = null;

		return _retFlag;
	}

	/// <summary>
	/// 存成JSON字串
	/// </summary>
	/// <returns>傳回JSON內容字串</returns>
	public override string SaveToString ()
	{
		this._rawKey = new string[this.data.Count];
		this._rawVal = new string[this.data.Count];
		this.data.Keys.CopyTo (this._rawKey, 0);
		this.data.Values.CopyTo (this._rawVal, 0);

		string _content = base.SaveToString ();

		this._rawKey = null;
		this._rawVal = null;

		return _content;
	}

	/// <summary>
	/// 載入檔案內容 
	/// </summary>
	/// <param name="uriFile">來源檔案名稱</param>
	/// <returns>成功載入則傳回true，否則傳回false</returns>
	public override bool LoadFromFile (string uriFile)
	{
		// Cleared first, so a failed load leaves the dictionary empty rather than holding old
		// entries.
		this.data.Clear ();
		bool _retFlag = base.LoadFromFile (uriFile);
		if (_retFlag) {
			// Pairs are rebuilt by index, and a key that occurs twice in the loaded data makes Add
			// throw.
			for (int i = 0; i < this._rawKey.Length; i++) {
				this.data.Add (this._rawKey [i], this._rawVal [i]);
			}
		}

		this._rawKey = null;
		this._rawVal = null;
		return _retFlag;
	}

	/// <summary>
	/// 載入JSON字串
	/// </summary>
	/// <param name="jsonString">來源JSON字串</param>
	/// <returns>成功載入則傳回true，否則傳回false</returns>
	public override bool LoadFromString (string jsonString)
	{
		this.data.Clear ();
		bool _retFlag = base.LoadFromString (jsonString);
		if (_retFlag) {
			for (int i = 0; i < this._rawKey.Length; i++) {
				this.data.Add (this._rawKey [i], this._rawVal [i]);
			}
		}
		this._rawKey = null;
		this._rawVal = null;
		return _retFlag;
	}

	#region private member

	/// <summary>
	/// 資料鍵陣列
	/// </summary>
	[SerializeField]
	private string[] _rawKey;

	/// <summary>
	/// Values parallel to _rawKey, index for index.
	/// </summary>
	[SerializeField]
	private string[] _rawVal;

	#endregion
}
