using Vellatix.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Vellatix.Json
{

	/// <summary>
	/// jsonを一つのハッシュテーブルとして扱うクラス。
	/// </summary>
	public partial class JsonHash : Dictionary<string, object>
	{
		public event EventHandler ValueChanged;

		/// <summary>
		/// 文字列からJsonHashを作成する。
		/// </summary>
		/// <param name="str">json文字列</param>
		public static JsonHash FromString(string str)
		{
			// Returns null when the decoded root is not a JsonHash, for instance for a JSON array.
			return MiniJSON.jsonDecode(str) as JsonHash;
		}
		
		/// <summary>
		/// 文字列に変換する。
		/// </summary>
		public override string ToString()
		{
			return MiniJSON.jsonEncode(this);
		}

		/// <summary>
		/// 値をセットする。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		public void Set(string key, object value)
		{
			this[key] = value;
			if (ValueChanged != null) {
				ValueChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// 一次配列をセットする。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="bytes">一次配列</param>
		public void Set(string key, byte[] bytes)
		{
			// Bytes are stored as Base64 text so they survive JSON; GetBytes reverses this.
			Set(key, Convert.ToBase64String(bytes));
		}

		/// <summary>
		/// Vector3型の値をセットする。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="vector3">Vector3型の値</param>
		public void Set(string key, Vector3 vector3)
		{
			// Stored as a three-item list [x, y, z].
			List<float> list = new List<float>() {vector3.x, vector3.y, vector3.z};
			Set(key, list);
		}
		
		/// <summary>
		/// (でーたーベース用)
		/// coding を json化して key に詰める
		/// 
		/// 使い方:
		/// 
		///	clazu c = new clazu();
		///	json.Set("key", c);
		///	
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="coding">ICoding を実装しているクラス</param>
		public void Set(string key, ICoding coding)
		{
			// The object writes its fields into a new child hash, which is then stored under key.
			JsonHash json = new JsonHash();
			coding.Encode(json);
			Set(key, json);
		}

		/// <summary>
		/// 文字列取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out string value, string defaultValue = null)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				value = defaultValue;
				return false;
			}
			// A present key holding null gives an empty string and returns true.
			value = Convert.ToString(this[key]);
			return true;
		}
		
		/// <summary>
		/// 文字列取得。(見つからなかった場合はnullが返る)
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public string GetString(string key, string defaultValue = null)
		{
			string value;
			TryGet(key, out value, defaultValue);
			return value;
		}

		/// <summary>
		/// double取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out double value, double defaultValue = 0)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				value = defaultValue;
				return false;
			}
			// A present key whose value cannot be converted throws instead of falling back to the
			// default; the same holds for the other converting getters.
			value = Convert.ToDouble(obj);
			return true;
		}
		
		/// <summary>
		/// double取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public double GetDouble(string key, double defaultValue = 0)
		{
			double value;
			TryGet(key, out value, defaultValue);
			return value;
		}
		
		/// <summary>
		/// float取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out float value, float defaultValue = 0)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				value = defaultValue;
				return false;
			}
			value = Convert.ToSingle(obj);
			return true;
		}
		
		/// <summary>
		/// float取得。(見つからなかった場合は0が返る)
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public float GetSingle(string key, float defaultValue = 0)
		{
			float value;
			TryGet(key, out value, defaultValue);
			return value;
		}

		/// <summary>
		/// int取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out int value, int defaultValue = 0)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				value = defaultValue;
				return false;
			}
			value = Convert.ToInt32(obj);
			return true;
		}
		
		/// <summary>
		/// int取得。(見つからなかった場合は0が返る)
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public int GetInt(string key, int defaultValue = 0)
		{
			int value;
			TryGet(key, out value, defaultValue);
			return value;
		}
		
		/// <summary>
		/// bool取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out bool value, bool defaultValue = false)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				value = defaultValue;
				return false;
			}
			value = Convert.ToBoolean(obj);
			return true;
		}
		
		/// <summary>
		/// bool取得。(見つからなかった場合はfalseが返る)
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool GetBool(string key, bool defaultValue = false)
		{
			bool value;
			TryGet(key, out value, defaultValue);
			return value;
		}
		
		/// <summary>
		/// 一次配列取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="bytes">一次配列</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out byte[] bytes, byte[] defaultValue = null)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				bytes = defaultValue;
				return false;
			}
			// Throws when the stored text is not valid Base64.
			bytes = Convert.FromBase64String(Convert.ToString(obj));
			return true;
		}
		
		/// <summary>
		/// 一次配列取得。(見つからなかった場合はnullが返る)
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public byte[] GetBytes(string key, byte[] defaultValue = null)
		{
			byte[] bytes;
			TryGet(key, out bytes, defaultValue);
			return bytes;
		}
		
		/// <summary>
		/// 配列取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="list">配列</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out IList list, IList defaultValue = null)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				list = defaultValue;
				return false;
			}
			// A present value that is not a list gives null yet still returns true, so callers
			// must check for null.
			list = obj as IList;
			return true;
		}

		/// <summary>
		/// (でーたーべーす用)
		/// </summary>
		/// <returns>obj</returns>
		/// <param name="key">Key.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public IEnumerable<T> GetEnum<T>(string key)
		{
			IList il;
			if(TryGet(key, out il)){
				return ClrUnityUtils.Cast<T>(il);
			}else{
				// A missing key gives an empty sequence instead of null.
				return (new T[0]);
			}
		}
		
		/// <summary>
		/// JsonHash取得。
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out JsonHash value, JsonHash defaultValue = null)
		{
			object obj;
			if (!TryGetValue(key, out obj)) {
				value = defaultValue;
				return false;
			}
			// Like the list getter, a non-hash value gives null with a true result.
			value = obj as JsonHash;
			return true;
		}
		
		/// <summary>
		/// JsonHash取得。(見つからなかった場合はnullが返る)
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public JsonHash GetObject(string key, JsonHash defaultValue = null)
		{
			JsonHash value;
			TryGet(key, out value, defaultValue);
			return value;
		}

		/// <summary>
		/// Vector3型取得。(見つからなかった場合はVector3.zeroが返る)
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public Vector3 GetVector3(string key, Vector3 defaultValue = default(Vector3))
		{
			Vector3 vector3;
			TryGet(key, out vector3, defaultValue);
			return vector3;
		}
		
		/// <summary>
		/// JsonHash取得。(見つからなかった場合は生成する)
		/// </summary>
		public JsonHash GetChild(string key, bool create = false)
		{
			JsonHash value;
			TryGet(key, out value);
			// A key holding a non-hash value is also overwritten with a new child when create is
			// true.
			if (value == null && create) {
				value = new JsonHash();
				this[key] = value;
			}
			return value;
		}

		/// <summary>
		/// 配列取得。(各要素からTを生成する)
		/// </summary>
		public IList<T> GetList<T>(string key)
		{
			List<T> list = new List<T>();
			// Each element must be a JsonHash and T must have a public constructor taking one; a
			// missing key passes null into Cast.
			foreach (JsonHash jsonHash in ClrUnityUtils.Cast<JsonHash>(GetList(key))) {
				list.Add((T) Activator.CreateInstance(typeof(T), jsonHash));
			}
			return list;
		}
		
		/// <summary>
		/// 配列取得。(見つからなかった場合は生成する)
		/// </summary>
		public IList GetList(string key, bool create = false)
		{
			IList value;
			TryGet(key, out value);
			if (value == null && create) {
				// The new list is stored at once, so later additions to it are kept in this hash.
				value = new List<object>(4);
				this[key] = value;
			}
			return value;
		}
	}
}
