using System;
using System.Collections;
using UnityEngine;

namespace Vellatix.Json
{
	public partial class JsonHash
	{
		/// <summary>
		/// Vector3型取得。Set(key, Vector3) writes [x, y, z]; after JSON the items are doubles.
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="defaultValue">見つからなかった場合のデフォルト値</param>
		public bool TryGet(string key, out Vector3 value, Vector3 defaultValue)
		{
			IList list;
			if (!TryGet(key, out list) || list == null || list.Count < 3) {
				value = defaultValue;
				return false;
			}
			value = new Vector3(Convert.ToSingle(list[0]), Convert.ToSingle(list[1]), Convert.ToSingle(list[2]));
			return true;
		}
	}
}
