// Stand-in for the iTween package: value, scale, move, fade and shake tweens run on the engine's frames; points on paths of nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInOutQuad, easeOutCirc, easeOutExpo, easeInBounce, easeOutBounce, easeOutElastic }
	public enum LoopType { none, loop, pingPong }

	private enum Kind { Value, Scale, Move, Fade, Shake }

	private Kind kind;
	private Hashtable args;
	private float[] from;
	private float[] to;
	private float time;
	private float delay;
	private float elapsed;
	private bool begun;
	private bool forward = true;
	private bool local;
	private EaseType ease = EaseType.easeOutExpo;
	private LoopType loop = LoopType.none;
	private Vector3 shakeStart;

	public static Hashtable Hash(params object[] pairs)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			table[pairs[i]] = pairs[i + 1];
		}
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Value, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Scale, args);
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args);
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Fade, args);
	}

	public static void ShakePosition(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Shake, args);
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.args = null;
			tween.enabled = false;
			Destroy(tween);
		}
	}

	public static void PutOnPath(GameObject target, Vector3[] path, float percent)
	{
		target.transform.position = PointOnPath(path, percent);
	}

	/// <summary>
	/// Points move along straight segments between nodes, weighted by segment length, whereas
	/// iTween's PointOnPath follows a Catmull-Rom curve through them.
	/// </summary>
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		float total = 0;
		for (int i = 0; i + 1 < path.Length; i++)
		{
			total += Vector3.Distance(path[i], path[i + 1]);
		}
		float left = Mathf.Clamp01(percent) * total;
		for (int i = 0; i + 1 < path.Length; i++)
		{
			float length = Vector3.Distance(path[i], path[i + 1]);
			if (left <= length || i + 2 == path.Length)
			{
				return length > 0 ? Vector3.Lerp(path[i], path[i + 1], left / length) : path[i + 1];
			}
			left -= length;
		}
		return path[0];
	}

	private static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tween.local = args.Contains("islocal") && (bool)args["islocal"];
		if (args.Contains("easetype"))
		{
			tween.ease = (EaseType)args["easetype"];
		}
		if (args.Contains("looptype"))
		{
			tween.loop = (LoopType)args["looptype"];
		}
	}

	private void Begin()
	{
		begun = true;
		switch (kind)
		{
			case Kind.Value:
				from = Parts(args["from"]);
				to = Parts(args["to"]);
				break;
			case Kind.Scale:
				from = Parts(transform.localScale);
				to = Parts(args["scale"]);
				break;
			case Kind.Move:
				from = Parts(local ? transform.localPosition : transform.position);
				to = Parts(args["position"]);
				break;
			case Kind.Fade:
				Renderer renderer = GetComponent<Renderer>();
				from = new float[] { renderer != null ? renderer.material.color.a : 1f };
				to = Parts(args["alpha"]);
				break;
			case Kind.Shake:
				shakeStart = transform.localPosition;
				break;
		}
	}

	private void Update()
	{
		if (args == null)
		{
			enabled = false;
			Destroy(this);
			return;
		}
		if (delay > 0)
		{
			delay -= Time.deltaTime;
			if (delay > 0)
			{
				return;
			}
		}
		if (!begun)
		{
			Begin();
		}
		elapsed += Time.deltaTime;
		float t = time > 0 ? Mathf.Clamp01(elapsed / time) : 1f;
		Apply(forward ? t : 1f - t);
		if (t < 1f)
		{
			return;
		}
		if (loop == LoopType.none)
		{
			Hashtable done = args;
			args = null;
			enabled = false;
			Destroy(this);
			Complete(done);
			return;
		}
		elapsed = 0;
		if (loop == LoopType.pingPong)
		{
			forward = !forward;
		}
	}

	private void Apply(float t)
	{
		if (kind == Kind.Shake)
		{
			Vector3 amount = (Vector3)args["amount"];
			float left = 1f - t;
			transform.localPosition = shakeStart + new Vector3(amount.x * UnityEngine.Random.Range(-1f, 1f), amount.y * UnityEngine.Random.Range(-1f, 1f), amount.z * UnityEngine.Random.Range(-1f, 1f)) * left;
			if (t >= 1f)
			{
				transform.localPosition = shakeStart;
			}
			return;
		}
		float e = Ease(ease, t);
		float[] now = new float[to.Length];
		for (int i = 0; i < now.Length; i++)
		{
			now[i] = from[i] + (to[i] - from[i]) * e;
		}
		switch (kind)
		{
			case Kind.Value:
				object value = Make(now);
				object update = args["onupdate"];
				if (update is Action<object>)
				{
					((Action<object>)update)(value);
				}
				else if (update is string)
				{
					// The update message always goes to this object and any onupdatetarget entry
					// is ignored, while iTween sends it to that target.
					gameObject.SendMessage((string)update, value, SendMessageOptions.DontRequireReceiver);
				}
				break;
			case Kind.Scale:
				transform.localScale = (Vector3)Make(now);
				break;
			case Kind.Move:
				if (local)
				{
					transform.localPosition = (Vector3)Make(now);
				}
				else
				{
					transform.position = (Vector3)Make(now);
				}
				break;
			case Kind.Fade:
				// Only this object's own renderer fades here; iTween also fades child objects
				// unless includechildren is false.
				Renderer renderer = GetComponent<Renderer>();
				if (renderer != null)
				{
					Color color = renderer.material.color;
					color.a = now[0];
					renderer.material.color = color;
				}
				break;
		}
	}

	private void Complete(Hashtable done)
	{
		string method = done["oncomplete"] as string;
		if (!string.IsNullOrEmpty(method))
		{
			// The completion message carries no argument because oncompleteparams is ignored here,
			// where iTween passes it to the method.
			Target("oncompletetarget", done).SendMessage(method, null, SendMessageOptions.DontRequireReceiver);
		}
	}

	private GameObject Target(string key, Hashtable table)
	{
		GameObject target = table[key] as GameObject;
		return target != null ? target : gameObject;
	}

	private static float[] Parts(object value)
	{
		if (value is Color)
		{
			Color c = (Color)value;
			return new float[] { c.r, c.g, c.b, c.a };
		}
		if (value is Vector3)
		{
			Vector3 v = (Vector3)value;
			return new float[] { v.x, v.y, v.z };
		}
		return new float[] { Convert.ToSingle(value) };
	}

	private static object Make(float[] p)
	{
		if (p.Length == 4)
		{
			return new Color(p[0], p[1], p[2], p[3]);
		}
		if (p.Length == 3)
		{
			return new Vector3(p[0], p[1], p[2]);
		}
		return p[0];
	}

	private static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.easeInOutQuad:
				return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
			case EaseType.easeOutCirc:
				return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case EaseType.easeOutExpo:
				return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInBounce:
				return 1f - Bounce(1f - t);
			case EaseType.easeOutBounce:
				return Bounce(t);
			case EaseType.easeOutElastic:
				return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
		}
		return t;
	}

	private static float Bounce(float t)
	{
		const float n = 7.5625f;
		if (t < 1f / 2.75f)
		{
			return n * t * t;
		}
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return n * t * t + 0.75f;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return n * t * t + 0.9375f;
		}
		t -= 2.625f / 2.75f;
		return n * t * t + 0.984375f;
	}
}

public class iTweenPath : MonoBehaviour
{
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();
}
