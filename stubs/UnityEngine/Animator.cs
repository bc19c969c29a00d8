// Stand-in for the Unity engine: Animator; the host gives it the controller's events (a message sent to the object a set time after a bool parameter takes a value).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		[Serializable]
		public class ControllerEvent
		{
			public string parameter;
			public bool value;
			public float delay;
			public string message;
		}

		[SerializeField] List<ControllerEvent> m_Events = new List<ControllerEvent>();
		List<KeyValuePair<float, string>> _pending = new List<KeyValuePair<float, string>>();

		public void AddEvent(string parameter, bool value, float delay, string message)
		{
			m_Events.Add(new ControllerEvent { parameter = parameter, value = value, delay = delay, message = message });
		}

		public void SetBool(string name, bool value)
		{
			foreach (ControllerEvent e in m_Events)
			{
				if (e.parameter == name && e.value == value)
				{
					_pending.Add(new KeyValuePair<float, string>(Time.time + e.delay, e.message));
				}
			}
		}

		private void Update()
		{
			List<KeyValuePair<float, string>> due = _pending.FindAll(p => p.Key <= Time.time);
			_pending.RemoveAll(p => p.Key <= Time.time);
			foreach (KeyValuePair<float, string> p in due)
			{
				gameObject.SendMessage(p.Value);
			}
		}
	}
}
