/*
 * Parses JSON through JsonUtility by reading it as the Serialization list wrapper. It then returns
 * the list, its first element, a dictionary keyed by a named field, or an object whose fields are
 * set from key/value pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class WTJson
{
	public static T FromJson<T>(string json)
	{
		return JsonUtility.FromJson<Serialization<T>>(json).ToList()[0];
	}

    public static List<T> FromJsonList<T>(string json)
    {
        return JsonUtility.FromJson<Serialization<T>>(json).ToList();
    }

	//<key, value>
    public static Dictionary<TKey, TValue> FromJsonDic<TKey, TValue>(string json, string keyFieldName)
	{
		List<TValue> list = FromJsonList<TValue>(json);
		Dictionary<TKey, TValue> dicKeyValue = new Dictionary<TKey, TValue>();
		foreach(TValue obj in list)
		{
			// Dictionary.Add throws on a repeated key value, so each entry needs a distinct key
			// field.
			TKey key = (TKey)util.GetFieldValue(obj, keyFieldName);
			dicKeyValue.Add(key, obj);
		}
		list.Clear();
		return dicKeyValue;
	}

	[Serializable]
	public class KeyValueData
	{
		public string key;
		public string value;
	}

	public static T FromJsonKeyValue<T>(string json)
	where T : new()
	{
		List<KeyValueData> list = FromJsonList<KeyValueData>(json);
		T obj = new T();

		foreach(KeyValueData kvData in list)
		{
			util.SetFieldValue(obj, kvData.key, kvData.value);
		}

		return obj;
	}
}
