// Stand-in for the TouchScript package: a touch manager fed by the engine's touches, and press, release and tap gestures hit against collider bounds.
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;

namespace TouchScript
{
	public class TouchPoint
	{
		public Vector2 Position;
	}

	public class TouchEventArgs : EventArgs
	{
		public IList<TouchPoint> Touches;
	}

	public class TouchManager : MonoBehaviour
	{
		/// <summary>
		/// Tap limits are fixed here at 0.5 seconds and 40 screen units between press and release,
		/// with no per-gesture setting like the time and distance limits of TouchScript's
		/// TapGesture.
		/// </summary>
		private const float TapTime = 0.5f;
		private const float TapDistance = 40f;

		private static TouchManager instance;

		public event EventHandler<TouchEventArgs> TouchesBegan;

		private readonly Dictionary<int, Press> presses = new Dictionary<int, Press>();

		private class Press
		{
			public float Time;
			public Vector2 Start;
			public List<Gesture> Gestures;
		}

		public static TouchManager Instance
		{
			get
			{
				if (instance == null)
				{
					TouchManager[] found = (TouchManager[])FindObjectsOfType(typeof(TouchManager));
					instance = found.Length > 0 ? found[0] : null;
				}
				return instance;
			}
		}

		private void OnEnable()
		{
			instance = this;
		}

		private void OnDisable()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		private void Update()
		{
			List<TouchPoint> began = new List<TouchPoint>();
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Began)
				{
					began.Add(new TouchPoint { Position = touch.position });
					Press press = new Press { Time = Time.time, Start = touch.position, Gestures = Hit(touch.position) };
					presses[touch.fingerId] = press;
					foreach (Gesture gesture in press.Gestures)
					{
						if (gesture is PressGesture)
						{
							gesture.Fire();
						}
					}
				}
				else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && presses.ContainsKey(touch.fingerId))
				{
					Press press = presses[touch.fingerId];
					presses.Remove(touch.fingerId);
					bool tap = Time.time - press.Time <= TapTime && Vector2.Distance(press.Start, touch.position) <= TapDistance;
					foreach (Gesture gesture in press.Gestures)
					{
						if (gesture is ReleaseGesture && Gesture.Live.Contains(gesture))
						{
							gesture.Fire();
						}
					}
					foreach (Gesture gesture in press.Gestures)
					{
						if (tap && gesture is TapGesture && Gesture.Live.Contains(gesture))
						{
							gesture.Fire();
						}
					}
				}
			}
			if (began.Count > 0 && TouchesBegan != null)
			{
				TouchesBegan(this, new TouchEventArgs { Touches = began });
			}
		}

		/// <summary>
		/// Hit tests use the axis-aligned bounds of a Collider or Collider2D, not a physics raycast
		/// against the collider's shape as in TouchScript. A gesture on an object without a
		/// collider gets every touch, and of the bounds struck only those at the nearest entry
		/// distance receive it.
		/// </summary>
		private static List<Gesture> Hit(Vector2 screen)
		{
			Camera camera = Camera.main;
			List<Gesture> hit = new List<Gesture>();
			Dictionary<Gesture, float> struck = new Dictionary<Gesture, float>();
			float nearest = float.MaxValue;
			foreach (Gesture gesture in Gesture.Live)
			{
				Bounds bounds;
				float distance;
				if (!gesture.Bounds(out bounds))
				{
					hit.Add(gesture);
				}
				else if (camera != null && RayHits(camera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)), camera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 1)), bounds, out distance))
				{
					struck[gesture] = distance;
					nearest = Mathf.Min(nearest, distance);
				}
			}
			foreach (KeyValuePair<Gesture, float> pair in struck)
			{
				if (pair.Value == nearest)
				{
					hit.Add(pair.Key);
				}
			}
			return hit;
		}

		private static bool RayHits(Vector3 from, Vector3 through, Bounds bounds, out float distance)
		{
			float[] o = { from.x, from.y, from.z };
			float[] d = { through.x - from.x, through.y - from.y, through.z - from.z };
			float[] lo = { bounds.min.x, bounds.min.y, bounds.min.z };
			float[] hi = { bounds.max.x, bounds.max.y, bounds.max.z };
			float near = 0, far = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0)
				{
					far = o[i] < lo[i] || o[i] > hi[i] ? -1 : far;
					continue;
				}
				float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(a, b));
				far = Mathf.Min(far, Mathf.Max(a, b));
			}
			distance = near;
			return near <= far;
		}
	}
}

namespace TouchScript.Gestures
{
	public abstract class Gesture : MonoBehaviour
	{
		internal static readonly List<Gesture> Live = new List<Gesture>();

		protected virtual void OnEnable()
		{
			Live.Add(this);
		}

		protected virtual void OnDisable()
		{
			Live.Remove(this);
		}

		internal bool Bounds(out Bounds bounds)
		{
			Collider collider = GetComponent<Collider>();
			Collider2D collider2D = GetComponent<Collider2D>();
			bounds = collider != null ? collider.bounds : collider2D != null ? collider2D.bounds : new Bounds();
			return collider != null || collider2D != null;
		}

		internal abstract void Fire();
	}

	public class PressGesture : Gesture
	{
		public event EventHandler<EventArgs> Pressed;

		internal override void Fire()
		{
			if (Pressed != null)
			{
				Pressed(this, EventArgs.Empty);
			}
		}
	}

	public class ReleaseGesture : Gesture
	{
		public event EventHandler<EventArgs> Released;

		internal override void Fire()
		{
			if (Released != null)
			{
				Released(this, EventArgs.Empty);
			}
		}
	}

	public class TapGesture : Gesture
	{
		public event EventHandler<EventArgs> Tapped;

		internal override void Fire()
		{
			if (Tapped != null)
			{
				Tapped(this, EventArgs.Empty);
			}
		}
	}
}
