using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

// The wrapper is necessary to make a root node (node with no name, like { "": [...the list...] }) which also supports serialization of c# classes
[Serializable]
public class Serialization<T> 
{
    [SerializeField] 
    private List<T> items;

    public Serialization(List<T> items) 
	{
       this.items = items;
    }
    
    public List<T> ToList() { return items; }
}

[Serializable]
public class Serialization<TKey, TValue> : ISerializationCallbackReceiver 
{
    [SerializeField] 
    private List<TKey> keys;

    [SerializeField] 
    private List<TValue> values;
    
    // needed for reserializing after unity does its thing 
    Dictionary<TKey, TValue> items;
    
    public Serialization(Dictionary<TKey, TValue> target) 
	{
        this.items = target;
    }
    
    public Dictionary<TKey, TValue> ToDictionary() { return items; }
    /// <summary>
    /// The dictionary is flattened into parallel key and value lists, which JsonUtility can write.
    /// </summary>
    public void OnBeforeSerialize() 
	{
        keys = new List<TKey>(items.Keys);
        values = new List<TValue>(items.Values);
    }
    
    public void OnAfterDeserialize() 
	{
        // Pairs only up to the shorter list. A duplicate key makes Add throw.
        var count = Math.Min(keys.Count, values.Count); 
        items = new Dictionary<TKey, TValue>(count);
        for (var i = 0; i < count; ++i) 
		{
            items.Add(keys[i], values[i]);
        }
    }
}
