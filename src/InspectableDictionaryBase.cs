/*
 * Stores key/value pairs in a serialized list so Unity can show and save them in the Inspector. On
 * the first GetTable call it builds a Dictionary from that list and reuses it afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable()]
public class InspectableDictionaryBase<TKey, TValue, Type> where Type : InspectableKeyAndValue<TKey, TValue> {
	[SerializeField()]
	private List<Type> list;
	private Dictionary<TKey,TValue> table;

	public InspectableDictionaryBase() {
	}

	public Dictionary<TKey, TValue> GetTable() {
		if (table == null) {
			// Built only once, so later changes to the list, including through SetListForTest, do
			// not reach an already returned dictionary.
			table = InspectableDictionaryBase<TKey, TValue, Type>.ConvertListToDictionary (list);
		}
		return table;
	}
	public List<Type> GetList() {
		return list;
	}

	private static Dictionary<TKey,TValue> ConvertListToDictionary(List<Type> list) {
		Dictionary<TKey, TValue> table = new Dictionary<TKey, TValue> ();
		foreach(InspectableKeyAndValue<TKey,TValue> pair in list) {
			// Dictionary.Add throws ArgumentException on a repeated key, so duplicate keys in the
			// list make GetTable fail.
			table.Add (pair.Key, pair.Value);
		};
		return table;
	}
	public void SetListForTest(List<Type> list) {
		this.list = list;
	}
}

[Serializable()]
public class InspectableKeyAndValue<TKey,TValue> {
	public TKey Key;
	public TValue Value;
	public InspectableKeyAndValue(TKey key, TValue value) {
		this.Key = key;
		this.Value = value;
	}
	public InspectableKeyAndValue(KeyValuePair<TKey,TValue> pair) {
		this.Key = pair.Key;
		this.Value = pair.Value;
	}
}
