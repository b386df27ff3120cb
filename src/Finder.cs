/*
 * Looks up child objects by path under one root Transform and throws a UnityException when a path
 * or component is missing. Typed lookups keep the found component per path, so repeated calls skip
 * the hierarchy search.
 */
using System.Collections.Generic;
using UnityEngine;

public class Finder {

	private Transform transform;
	private Dictionary<string, Component> componentCaches = new Dictionary<string, Component>();

	public Finder( Transform transform) {
		this.transform = transform;
	}
	
	public Finder( string tPath) {
		this.transform = GameObject.Find(tPath).transform;
	}
	
	public GameObject Find(string path) {
		Transform tf = this.transform.Find (path);
		if (tf == null) {
			throw new UnityException("Find 失敗 : path=" + path);
		}
		else {
			return tf.gameObject;
		}
	}
	public T Find<T>(string path) where T : Component {
		if (!componentCaches.ContainsKey (path)) {
			componentCaches [path] = Find (path).GetComponent<T> ();
			if (componentCaches[path] == null) {
				componentCaches.Remove (path);
				throw new UnityException("Find<" + typeof(T) + ">失敗：path=" + path);
			}
		}
		// The cache key is the path alone, so a path first cached for another component type ends
		// up here and is looked up again without replacing the cached entry.
		if (componentCaches [path] is T) {
			return (T)componentCaches [path];
		}
		else {
			return Find (path).GetComponent<T> ();
		}
	}
}
