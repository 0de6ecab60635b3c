/*
 * Turns GameObjects into Hashtables holding name, position, rotation, resource path and nested
 * children, and rebuilds them from JSON. Components can add their own fields through OnEncode and
 * OnDecode messages. Save and Encode write the data, SaveChildren collects direct ResourceRef
 * children, Load applies a JSON string to an existing object, and Decode instantiates the prefab
 * at the stored path and recurses into its children. The decode methods cast numbers through
 * double and arrays to ArrayList, so they read parsed JSON rather than a Hashtable that Encode has
 * just filled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Coder2
{
	readonly Hashtable hash;

	public Coder2()
	{
		hash = new Hashtable();
	}

	public Coder2(Hashtable hash)
	{
		this.hash = hash;
	}

	/// <summary>
	/// Name, position and rotation are written before OnEncode is sent, so any receiver on obj can
	/// add keys or overwrite these ones.
	/// </summary>
	public static Coder2 Save(GameObject obj)
	{
		Coder2 coder = new Coder2();

		coder.Encode("name", obj.gameObject.name);
		coder.Encode("position", obj.transform.position);
		coder.Encode("rotation", obj.transform.rotation);

		obj.SendMessage("OnEncode", coder, SendMessageOptions.DontRequireReceiver);

		return coder;
	}

	/// <summary>
	/// GetComponentsInChildren also finds obj's own and deeper ResourceRefs, and the parent check
	/// keeps direct children only. If none match, no "children" key is written, and decoding then
	/// falls back to an empty array.
	/// </summary>
	public static void SaveChildren(GameObject obj, Coder2 coder)
	{
		List<Hashtable> list = new List<Hashtable>();
		foreach (ResourceRef res in obj.GetComponentsInChildren<ResourceRef>())
		{
			if (res.transform.parent == obj.transform)
				list.Add( Encode(res).hash );
		}
		if(list.Count > 0)
			coder.EncodeArray("children", list.ToArray());
	}

	/// <summary>
	/// Unlike Decode, this instantiates nothing and does not set obj's name or transform; only
	/// OnDecode receivers and the rebuilt children touch obj.
	/// </summary>
	public static void Load(GameObject obj, string data)
	{
		Coder2 coder = new Coder2((Hashtable)MiniJSON.JsonDecode(data));
		obj.SendMessage("OnDecode", coder, SendMessageOptions.DontRequireReceiver);

		foreach (Hashtable hach in coder.DecodeArray<Hashtable>("children", new Hashtable[0]))
		{
			Coder2 childcoder = new Coder2(hach);
			GameObject childobj = childcoder.Decode();
			childobj.transform.parent = obj.transform;
		}
	}

	public static Coder2 Encode(ResourceRef res)
	{
		Coder2 coder = Save(res.gameObject);
		coder.Encode("resource-path", res.path);
		return coder;
	}

	public Hashtable Hash { get { return hash; } }

    public GameObject Decode()
    {
        string pat = DecodeString("resource-path");
        // Strips that entity text and the right single quote from the path before it is passed to
        // Resources.Load.
        pat = pat.Replace("&#x2019;", string.Empty).Replace("’", string.Empty);

        Debug.Log(pat);

		GameObject obj = (GameObject)Object.Instantiate(Resources.Load(pat, typeof(GameObject)));
		obj.name = DecodeString("name");
		obj.transform.position = DecodeVector3("position");
		obj.transform.rotation = DecodeQuaternion("rotation");

		obj.SendMessage("OnDecode", this, SendMessageOptions.DontRequireReceiver);

		foreach (Hashtable hach in DecodeArray<Hashtable>("children", new Hashtable[0]))
		{
			Coder2 childcoder = new Coder2(hach);
			GameObject childobj = childcoder.Decode();
			childobj.transform.parent = obj.transform;
		}

		return obj;
	}

	public void Encode(string key, int value)
	{
		hash[key] = value;
	}
	public void Encode(string key, string value)
	{
		hash[key] = value;
	}
	public void Encode(string key, bool value)
	{
		hash[key] = value;
	}
	public void Encode(string key, float value)
	{
		hash[key] = value;
	}
	public void Encode(string key, Coder2 coder)
	{
		hash[key] = coder.hash;
	}
	public void EncodeArray<T>(string key, T[] array)
	{
		hash[key] = array;
	}

	public void Encode(string key, Vector3 value)
	{
		hash[key] = new float[] { value.x, value.y, value.z };
	}

	public void Encode(string key, Quaternion value)
	{
		hash[key] = new float[] { value.x, value.y, value.z, value.w };
	}

	/// <summary>
	/// The double is truncated, so 2.9 becomes 2, and a missing key gives 0.
	/// </summary>
	public int DecodeInt(string key)
	{
		object obj = hash[key];
		if (obj != null) return (int)(double)obj;
		return default(int);
	}
	public string DecodeString(string key)
	{
		return (string)hash[key];
	}
	public bool DecodeBool(string key)
	{
		object obj = hash[key];
		if (obj != null) return (bool)obj;
		return default(bool);
	}
	public float DecodeFloat(string key)
	{
		object obj = hash[key];
		if (obj != null) return (float)(double)obj;
		return default(float);
	}
	/// <summary>
	/// A missing key returns def unchanged; otherwise each element is converted to T.
	/// </summary>
	public T[] DecodeArray<T>(string key, T[] def)
	{
		ArrayList list = (ArrayList)hash[key];
		if (list != null)
		{
			List<T> _list = new List<T>();
			foreach (object value in list)
			{
				_list.Add((T)System.Convert.ChangeType(value, typeof(T)));
			}
			return _list.ToArray();
		}
		return def;
	}

	/// <summary>
	/// Returns null for a missing key, unlike the other decoders, which return defaults.
	/// </summary>
	public Coder2 DecodeCoder(string key)
	{
		object value = hash[key];
		if (value != null)
			return new Coder2((Hashtable)value);
		return null;
	}

	/// <summary>
	/// A missing key gives Vector3.zero here and Quaternion.identity in DecodeQuaternion.
	/// </summary>
	public Vector3 DecodeVector3(string key)
	{
		ArrayList list = (ArrayList)hash[key];
		if (list != null)
		{
			return new Vector3((float)(double)list[0], (float)(double)list[1], (float)(double)list[2]);
		}
		return Vector3.zero;
	}

	public Quaternion DecodeQuaternion(string key)
	{
		ArrayList list = (ArrayList)hash[key];
		if (list != null)
		{
			return new Quaternion((float)(double)list[0], (float)(double)list[1], (float)(double)list[2], (float)(double)list[3]);
		}
		return Quaternion.identity;
	}
}
