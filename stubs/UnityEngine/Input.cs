// Stand-in for the Unity engine: Input (one finger that also drives mouse button 0, keys, axes held at the host's value), Touch and KeyCode, fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
	}

	public static class Input
	{
		struct Event
		{
			public int kind;
			public Vector2 at;
		}

		static List<Event> events = new List<Event>();
		static List<KeyCode> queuedKeys = new List<KeyCode>();
		static List<KeyCode> keys = new List<KeyCode>();
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		static bool touching, down, up;
		static Touch touch;

		public static Vector3 mousePosition { get; private set; }

		internal static void Reset()
		{
			events.Clear();
			queuedKeys.Clear();
			keys.Clear();
			touching = down = up = false;
		}

		internal static void Queue(int kind, float x, float y)
		{
			Event e = new Event();
			e.kind = kind;
			e.at = new Vector2(x, y);
			events.Add(e);
		}

		internal static void QueueKey(KeyCode key)
		{
			queuedKeys.Add(key);
		}

		internal static void BeginFrame()
		{
			keys = queuedKeys;
			queuedKeys = new List<KeyCode>();
			down = up = false;
			if (touching && touch.phase == TouchPhase.Ended)
			{
				touching = false;
			}
			else if (touching)
			{
				touch.phase = TouchPhase.Stationary;
			}
			while (events.Count > 0)
			{
				Event e = events[0];
				if (touching && e.kind != 2 && touch.phase == TouchPhase.Began)
				{
					break;
				}
				if (e.kind == 0 && !touching)
				{
					touching = down = true;
					touch = new Touch();
					touch.position = e.at;
					touch.phase = TouchPhase.Began;
					mousePosition = e.at;
				}
				else if (e.kind == 1)
				{
					if (touching)
					{
						touch.position = e.at;
						touch.phase = TouchPhase.Moved;
					}
					mousePosition = e.at;
				}
				else if (e.kind == 2 && touching)
				{
					if (touch.phase == TouchPhase.Began)
					{
						break;
					}
					touch.phase = TouchPhase.Ended;
					up = true;
				}
				events.RemoveAt(0);
				if (e.kind != 1)
				{
					break;
				}
			}
		}

		public static int touchCount
		{
			get { return touching ? 1 : 0; }
		}

		public static Touch[] touches
		{
			get { return touching ? new Touch[] { touch } : new Touch[0]; }
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keys.Contains(key) || (key == KeyCode.Mouse0 && down);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			// A queued key counts as both pressed and released in the same frame in this stub,
			// unlike Unity, where GetKeyDown and GetKeyUp for one press come in different frames.
			return keys.Contains(key) || (key == KeyCode.Mouse0 && up);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}
	}
}
