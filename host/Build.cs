/*
 * Creates GameObjects and components for scenes built in code, and fills a component's empty
 * public fields with what a scene file would supply. Go makes a positioned object, Get reuses or
 * adds a component, and Add and Make combine the two. Make also runs Fill on types from the game's
 * assembly, and Fill calls Make back for each component field, so one fill can build a whole tree
 * of child objects beneath a component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// Scene-building helpers: objects, components, and the inspector's defaults for unset fields.
public static class Build
{
	/// <summary>
	/// Make fills only component types from this assembly recursively; types from the engine or
	/// other libraries are created bare.
	/// </summary>
	static readonly Assembly GameCode = typeof(Orb).Assembly;

	public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0)
	{
		GameObject g = new GameObject(name);
		if (parent)
		{
			g.transform.parent = parent;
		}
		g.transform.localPosition = new Vector3(x, y, 0);
		return g;
	}

	public static T Get<T>(GameObject g) where T : Component
	{
		T c = g.GetComponent<T>();
		// Returns a component the object already carries, so asking twice for the same type never
		// adds a second one.
		return c ? c : g.AddComponent<T>();
	}

	public static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component
	{
		return Get<T>(Go(name, parent, x, y));
	}

	public static T Make<T>(string name, Transform parent = null) where T : Component
	{
		return (T)Make(typeof(T), name, parent, null);
	}

	public static GameObject Prefab(Component c)
	{
		return Engine.MakePrefab(c.gameObject);
	}

	public static void Flip(Animator a)
	{
		a.AddEvent("Up", true, 0.5f, "OnFlipUpComplete");
		a.AddEvent("Up", false, 0.5f, "OnFlipDownComplete");
	}

	public static void Buttons(UIButtonGroup group, params string[] names)
	{
		group.Buttons = names.Select((n, i) =>
		{
			// Buttons sit 200 units apart along x in name order, so the third sits at x 400, and
			// only the first starts selected.
			Button b = Add<Button>(n, group.transform, i * 200);
			return new ButtonSelection { Button = b, ButtonImage = Get<Image>(b.gameObject), StartSelected = i == 0 };
		}).ToArray();
	}

	static Component Make(Type t, string name, Transform parent, Component owner)
	{
		// A field whose name ends in TransformRef gets the owner's own RectTransform, added if
		// absent, rather than a new child.
		if (owner && name.EndsWith("TransformRef"))
		{
			return Get<RectTransform>(owner.gameObject);
		}
		// An owner that already carries the requested type supplies it. Transform types are
		// excluded because every object has one, and such a field should get a child instead.
		if (owner && t != typeof(Transform) && t != typeof(RectTransform) && owner.GetComponent(t))
		{
			return owner.GetComponent(t);
		}
		GameObject g = Go(name, parent);
		if (typeof(AbilityCard).IsAssignableFrom(t))
		{
			Flip(g.AddComponent<Animator>());
		}
		Component c = g.GetComponent(t);
		c = c ? c : g.AddComponent(t);
		if (t.Assembly == GameCode)
		{
			Fill(c);
		}
		return c;
	}

	static bool Part(Type t)
	{
		return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
	}

	// Gives each unset field what a scene would: component and object fields a child holding one,
	// other arrays, lists, strings and serialisable classes an empty value.
	public static void Fill(Component c, Transform under = null, params string[] only)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (only.Length > 0 && !only.Contains(f.Name))
			{
				continue;
			}
			Type t = f.FieldType;
			object v = f.GetValue(c);
			bool hidden = f.IsDefined(typeof(HideInInspector), true);
			Transform parent = under ? under : c.transform;
			// Skips fields that already hold a live engine object or any non-null value. The
			// exception is an empty array of component or GameObject elements, which falls through
			// and is rebuilt below.
			if (v is UnityEngine.Object ? (bool)(UnityEngine.Object)v : v != null && !(v is Array && ((Array)v).Length == 0 && Part(t.GetElementType())))
			{
				continue;
			}
			if (Part(t) && !hidden)
			{
				f.SetValue(c, t == typeof(GameObject) ? Go(f.Name, parent) : Make(t, f.Name, parent, c));
			}
			else if (t.IsArray && Part(t.GetElementType()) && !hidden)
			{
				Type e = t.GetElementType();
				// Arrays of parts get three elements named after the field with an index suffix,
				// from Name0 to Name2; no owner is passed, so each element is a new child.
				Array a = Array.CreateInstance(e, 3);
				for (int i = 0; i < 3; i++)
				{
					a.SetValue(e == typeof(GameObject) ? Go(f.Name + i, parent) : Make(e, f.Name + i, parent, null), i);
				}
				f.SetValue(c, a);
			}
			else if (v != null || typeof(Delegate).IsAssignableFrom(t) || typeof(UnityEngine.Object).IsAssignableFrom(t))
			{
				// Hidden part fields, delegates and unassigned engine references are left as they
				// are; only the remaining null arrays, strings and serialisable classes get empty
				// values.
				continue;
			}
			else if (t.IsArray)
			{
				f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
			}
			else if (t == typeof(string))
			{
				f.SetValue(c, string.Empty);
			}
			else if (t.IsClass && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null)
			{
				f.SetValue(c, Activator.CreateInstance(t));
			}
		}
	}
}
