// Stand-in for the Unity engine: the base of every engine object, with Instantiate, Destroy and the Find calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		internal string m_Name = "";

		public string name
		{
			get { return this is Component ? ((Component)this).gameObject.m_Name : m_Name; }
			set
			{
				if (this is Component)
				{
					((Component)this).gameObject.m_Name = value;
				}
				else
				{
					m_Name = value;
				}
			}
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aLive = a, bLive = b;
			return !aLive || !bLive ? aLive == bLive : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object ? this == (Object)other : other == null && !this;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj)
		{
			if (obj)
			{
				Engine.Destroy(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (g != null)
			{
				g.transform.root.gameObject.keep = true;
			}
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			// Only components are searched in this stub, so asking for GameObject gives an empty
			// array, unlike Unity, which also returns active GameObjects.
			List<Component> found = Engine.components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed && c.gameObject.activeInHierarchy);
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original);
		}

		static Object Clone(Object original)
		{
			GameObject srcRoot = original is Component ? ((Component)original).gameObject : original as GameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> sources = Engine.Tree(srcRoot);
			List<Component> added = new List<Component>();
			Engine.building++;
			foreach (GameObject src in sources)
			{
				GameObject copy = new GameObject(src.name);
				copy.tag = src.tag;
				copy.layer = src.layer;
				copy.activeSelfValue = src.activeSelf;
				if (src.transform.GetType() != typeof(Transform))
				{
					copy.AddComponentQuiet(src.transform.GetType());
				}
				map[src] = copy;
				map[src.transform] = copy.transform;
				foreach (Component c in src.components)
				{
					if (!(c is Transform))
					{
						Component cc = copy.AddComponentQuiet(c.GetType());
						map[c] = cc;
						added.Add(cc);
					}
				}
			}
			foreach (GameObject src in sources)
			{
				GameObject copy = (GameObject)map[src];
				if (src != srcRoot)
				{
					copy.transform.SetParent((Transform)map[src.transform.parent], false);
				}
				foreach (Component c in src.components)
				{
					CopyFields(c, map[c], map);
				}
			}
			GameObject root = (GameObject)map[srcRoot];
			root.name = srcRoot.name + "(Clone)";
			root.transform.localPosition = srcRoot.transform.position;
			root.transform.localRotation = srcRoot.transform.rotation;
			Engine.building--;
			Engine.Activate(added);
			return (Object)map[original];
		}

		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (!fieldCache.TryGetValue(type, out list))
			{
				list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serialisable(f.FieldType))
						{
							list.Add(f);
						}
					}
				}
				fieldCache[type] = list;
			}
			return list;
		}

		static bool Serialisable(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serialisable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serialisable(t.GetGenericArguments()[0]);
			}
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || (t.Namespace != null && t.Namespace.StartsWith("System")))
			{
				return false;
			}
			return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			// A null field value stays null in the copy in this stub, unlike Unity, whose
			// serializer fills a null field of a serializable class, array or list with a new
			// empty value.
			if (v == null || v is string || v.GetType().IsValueType)
			{
				return v;
			}
			object mapped;
			if (v is Object)
			{
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			if (v is Array)
			{
				Array a = (Array)v;
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					copy.SetValue(CopyValue(a.GetValue(i), map), i);
				}
				return copy;
			}
			// The copy takes the value's runtime type in this stub, while Unity's serializer
			// (without SerializeReference) rebuilds a field's value as the field's declared type,
			// dropping a derived class.
			object result = Activator.CreateInstance(v.GetType(), true);
			if (v is IList)
			{
				foreach (object item in (IList)v)
				{
					((IList)result).Add(CopyValue(item, map));
				}
			}
			else
			{
				CopyFields(v, result, map);
			}
			return result;
		}
	}
}
