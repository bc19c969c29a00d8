/*
 * Lets typed lines reach live components by reflection. Active collects the components of active
 * scene objects whose type, or any base type, matches a name, and Find picks one of them by an
 * index after '#', so Orb#2 is the third match. Call, Set and the Show methods then invoke, assign
 * or print public members. They turn text into values with Convert, and values into text with
 * Format, which prints floats with at most three decimals in the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The host's inspector: finds active components by type, calls, sets and shows their members.
public static class Inspector
{
	static bool Is(Type t, string name)
	{
		// Walks up the base types, so MonoBehaviour matches every script; the comparison ignores
		// case.
		for (; t != null; t = t.BaseType)
		{
			if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	public static List<Component> Active(string type)
	{
		return Engine.SceneObjects().Where(g => g && g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>()).Where(c => c && Is(c.GetType(), type)).ToList();
	}

	public static Component Find(string spec)
	{
		string[] p = spec.Split('#');
		List<Component> all = Active(p[0]);
		// Without '#' the first match is used; an index at or past the number of matches throws.
		int n = p.Length > 1 ? int.Parse(p[1]) : 0;
		if (n >= all.Count)
		{
			throw new Exception("no active " + spec);
		}
		return all[n];
	}

	static object Convert(string s, Type t)
	{
		if (t.IsEnum)
		{
			return Enum.Parse(t, s, true);
		}
		if (t == typeof(string) || t == typeof(object))
		{
			return s;
		}
		// Other types go through ChangeType with the invariant culture, so "0.5" parses as a half
		// whatever the machine's locale.
		return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
	}

	public static void Call(Component c, string name, string arg)
	{
		foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name))
		{
			ParameterInfo[] ps = m.GetParameters();
			int need = arg == null ? 0 : 1;
			// An overload fits if it has at least as many parameters as supplied arguments and
			// every parameter after those is optional. With one argument, Foo(int, bool b = true)
			// fits but Foo(int, bool) does not.
			if (ps.Length < need || ps.Skip(need).Any(p => !p.IsOptional))
			{
				continue;
			}
			// Every slot starts at its declared default; the single argument, if given, then
			// overwrites the first slot.
			object[] a = ps.Select(p => p.DefaultValue).ToArray();
			if (arg != null)
			{
				try
				{
					a[0] = Convert(arg, ps[0].ParameterType);
				}
				catch
				{
					// A failed conversion moves on to the next overload, so the first overload
					// whose first parameter accepts the text wins.
					continue;
				}
			}
			try
			{
				object r = m.Invoke(c, a);
				if (m.ReturnType != typeof(void))
				{
					Console.WriteLine(name + " returned " + Format(r));
				}
			}
			catch (TargetInvocationException e)
			{
				// An exception thrown inside the method is logged through the engine instead of
				// rethrown, so the host prints no error line for it.
				Debug.LogException(e.InnerException);
			}
			return;
		}
		throw new Exception("no public method " + name + " taking " + (arg == null ? "no argument" : arg));
	}

	public static void Set(Component c, string name, string value)
	{
		FieldInfo f = c.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
		if (f != null)
		{
			f.SetValue(c, Convert(value, f.FieldType));
			return;
		}
		PropertyInfo p = c.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
		p.SetValue(c, Convert(value, p.PropertyType));
	}

	static string Path(Transform t)
	{
		return t.parent ? Path(t.parent) + "/" + t.name : t.name;
	}

	public static void ShowTexts()
	{
		foreach (GameObject g in Engine.SceneObjects())
		{
			// Objects under a disabled Canvas, on themselves or any ancestor, are left out because
			// they are not drawn.
			if (!g || !g.activeInHierarchy || HiddenByCanvas(g.transform))
			{
				continue;
			}
			UnityEngine.UI.Text text = g.GetComponent<UnityEngine.UI.Text>();
			if (text && text.enabled && !string.IsNullOrEmpty(text.text))
			{
				Console.WriteLine(Path(g.transform) + ": " + text.text);
			}
			TextMesh mesh = g.GetComponent<TextMesh>();
			if (mesh && !string.IsNullOrEmpty(mesh.text))
			{
				Console.WriteLine(Path(g.transform) + ": " + mesh.text);
			}
		}
	}

	static bool HiddenByCanvas(Transform t)
	{
		for (; t; t = t.parent)
		{
			Canvas c = t.GetComponent<Canvas>();
			if (c && !c.enabled)
			{
				return true;
			}
		}
		return false;
	}

	static bool Simple(Type t)
	{
		return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color) || t == typeof(Quaternion) || t == typeof(Rect);
	}

	static readonly Type[] Bases = { typeof(UnityEngine.Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

	public static void ShowAll(string type)
	{
		List<Component> all = Active(type);
		for (int i = 0; i < all.Count; i++)
		{
			Component c = all[i];
			Type t = c.GetType();
			List<string> parts = new List<string> { type + "#" + i, Path(c.transform), "position=" + Format(c.transform.position) };
			foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => Simple(f.FieldType)))
			{
				parts.Add(f.Name + "=" + Format(f.GetValue(c)));
			}
			foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				// Reads only readable, non-indexed properties of simple types, and leaves out
				// those declared on the engine base classes or Transform; a getter that throws is
				// skipped silently.
				if (Simple(p.PropertyType) && p.GetIndexParameters().Length == 0 && p.CanRead && !Bases.Contains(p.DeclaringType) && p.DeclaringType != typeof(Transform))
				{
					try
					{
						parts.Add(p.Name + "=" + Format(p.GetValue(c)));
					}
					catch
					{
					}
				}
			}
			if (c is Behaviour)
			{
				parts.Add("enabled=" + ((Behaviour)c).enabled);
			}
			if (c is Renderer && ((Renderer)c).sharedMaterial)
			{
				parts.Add("material.color=" + Format(((Renderer)c).sharedMaterial.color));
			}
			Console.WriteLine(string.Join(" ", parts));
		}
	}

	public static void ShowField(Component c, string name)
	{
		Type t = c.GetType();
		FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.Instance);
		PropertyInfo p = f == null ? t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance) : null;
		if (f == null && p == null)
		{
			throw new Exception("no public field " + name);
		}
		Dump(name, f != null ? f.GetValue(c) : p.GetValue(c), 0);
	}

	static void Dump(string label, object v, int depth)
	{
		// Nulls, simple values, engine objects and anything nested deeper than four levels print
		// on one line; the depth limit also stops self-referencing objects from recursing without
		// end.
		if (v == null || Simple(v.GetType()) || v is UnityEngine.Object || depth > 4)
		{
			Console.WriteLine(label + " = " + Format(v));
		}
		else if (v is IDictionary)
		{
			foreach (DictionaryEntry e in (IDictionary)v)
			{
				Dump(label + "[" + e.Key + "]", e.Value, depth + 1);
			}
		}
		else if (v is IEnumerable)
		{
			int i = 0;
			foreach (object o in (IEnumerable)v)
			{
				Dump(label + "[" + i++ + "]", o, depth + 1);
			}
			// An empty collection prints an explicit marker, so it still shows up in the output.
			if (i == 0)
			{
				Console.WriteLine(label + " = (empty)");
			}
		}
		else
		{
			foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Dump(label + "." + f.Name, f.GetValue(v), depth + 1);
			}
		}
	}

	static string Format(object v)
	{
		if (v is UnityEngine.Object)
		{
			UnityEngine.Object o = (UnityEngine.Object)v;
			return o ? o.name : "null";
		}
		if (v == null)
		{
			return "null";
		}
		if (v is float)
		{
			return ((float)v).ToString("0.###", CultureInfo.InvariantCulture);
		}
		if (v is Vector2)
		{
			Vector2 a = (Vector2)v;
			return "(" + Format(a.x) + ", " + Format(a.y) + ")";
		}
		if (v is Vector3)
		{
			Vector3 a = (Vector3)v;
			return "(" + Format(a.x) + ", " + Format(a.y) + ", " + Format(a.z) + ")";
		}
		if (v is Color)
		{
			Color a = (Color)v;
			return "RGBA(" + Format(a.r) + ", " + Format(a.g) + ", " + Format(a.b) + ", " + Format(a.a) + ")";
		}
		return System.Convert.ToString(v, CultureInfo.InvariantCulture);
	}
}
