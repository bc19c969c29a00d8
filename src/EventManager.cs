using System.Collections.Generic;
using UnityEngine;

// Plain object, not a component, so it is there before any Awake dispatches through it.
public class EventManager
{
	private class Listener
	{
		public GameObject target;
		public string method;
	}

	public static readonly EventManager instance = new EventManager();

	private Dictionary<string, List<Listener>> _listeners = new Dictionary<string, List<Listener>>();

	public void addEventListener(string type, GameObject listener, string method)
	{
		if(!_listeners.ContainsKey(type))
		{
			_listeners[type] = new List<Listener>();
		}
		_listeners[type].Add(new Listener { target = listener, method = method });
	}

	public void removeAllEventListeners(GameObject listener)
	{
		foreach(List<Listener> list in _listeners.Values)
		{
			list.RemoveAll(l => l.target == listener);
		}
	}

	// Works on a copy, so listeners may be added or removed by the methods it calls.
	public void dispatchEvent(GameEvent evt)
	{
		List<Listener> list;
		if(!_listeners.TryGetValue(evt.type, out list))
		{
			return;
		}
		foreach(Listener l in list.ToArray())
		{
			if(l.target && list.Contains(l))
			{
				l.target.SendMessage(l.method, evt);
			}
		}
	}
}
