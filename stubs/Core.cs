// Headless stand-in for the Unity engine API: Object, GameObject, Component, Behaviour, Transform, RectTransform, Instantiate.
using System;
#pragma warning disable SYSLIB0050
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] internal string m_Name;

		static bool Alive(Object o) => (object)o != null && !o.destroyed;
		public static bool operator ==(Object x, Object y) => Alive(x) ? Alive(y) && ReferenceEquals(x, y) : !Alive(y);
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => Alive(exists);
		public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => $"{name} ({GetType().FullName})";

		public string name
		{
			get => this is Component c ? c.gameObject.m_Name : m_Name;
			set { if (this is Component c) c.gameObject.m_Name = value; else m_Name = value; }
		}

		public static void Destroy(Object obj) { if (Alive(obj) && !Host.toDestroy.Contains(obj)) Host.toDestroy.Add(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go = go.transform.root.gameObject;
			go.m_Scene = Host.DdolScene;
		}

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static Object[] FindObjectsOfType(Type type)
		{
			var live = Host.objects.Where(g => !g.destroyed && g.activeInHierarchy);
			if (type == typeof(GameObject)) return live.ToArray();
			return live.SelectMany(g => g.comps).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool m_Active = true, prefab;
		internal SceneData m_Scene;
		/// <summary>
		/// Any string is accepted as a tag here. Unity throws when a tag that is not defined is
		/// assigned.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			m_Name = name;
			prefab = Host.prefabMode;
			if (!prefab) { m_Scene = Host.building ?? Host.ActiveOrDefault; Host.objects.Add(this); }
			comps.Add(new Transform { m_GameObject = this });
			foreach (var t in components) AddComponent(t);
		}

		public Transform transform => (Transform)comps[0];
		public GameObject gameObject => this;
		public bool activeSelf => m_Active;
		public bool activeInHierarchy => m_Active && !destroyed && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);
		internal SceneData SceneData => transform.m_Parent != null ? transform.m_Parent.gameObject.SceneData : m_Scene;
		public Scene scene => new Scene(SceneData);

		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			bool was = activeInHierarchy;
			m_Active = value;
			Host.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			return AddRaw(type);
		}
		internal Component AddRaw(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return type.IsInstanceOfType(transform) ? transform : transform.ToRect();
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			comps.Add(c);
			if (c is MonoBehaviour mb && !prefab)
			{
				Host.behaviours.Add(mb);
				if (activeInHierarchy) Host.Activate(this, mb);
			}
			return c;
		}

		public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(Transform t, bool inactive, List<T> list)
		{
			if (!inactive && !t.gameObject.activeInHierarchy) return;
			list.AddRange(t.gameObject.GetComponents<T>());
			foreach (var c in t.m_Children.ToArray()) Collect(c, inactive, list);
		}
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.m_Parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T c && c != null) return c;
			return default;
		}
		public bool CompareTag(string t) => tag == t;
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.transform;
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled != value) { m_Enabled = value; if (this is MonoBehaviour mb) Host.EnabledChanged(mb); } }
		}
		public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 position
		{
			get => m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition;
			set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
		}
		public Quaternion rotation
		{
			get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
			set => m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
		}
		public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;
		public Vector3 TransformPoint(Vector3 v)
		{
			v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, v);
			return m_Parent != null ? m_Parent.TransformPoint(v) : v;
		}
		public Vector3 InverseTransformPoint(Vector3 v)
		{
			if (m_Parent != null) v = m_Parent.InverseTransformPoint(v);
			v = Quaternion.Inverse(m_LocalRotation) * (v - localPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;
		public void Rotate(Vector3 axis, float angle) => m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);

		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public Transform root => m_Parent != null ? m_Parent.root : this;
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, m_Parent)) return;
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			bool was = gameObject.activeInHierarchy;
			var scene = gameObject.SceneData;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (p == null) gameObject.m_Scene = scene;
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				m_LocalScale = p == null ? ws : new Vector3(Div(ws.x, p.lossyScale.x), Div(ws.y, p.lossyScale.y), Div(ws.z, p.lossyScale.z));
			}
			Host.ActiveChanged(gameObject, was);
		}
		public int childCount => m_Children.Count;
		public Transform GetChild(int index) => m_Children[index];
		/// <summary>
		/// In this stub a root object is left as it is. Unity also reorders root objects within
		/// their scene.
		/// </summary>
		public void SetAsLastSibling() { if (m_Parent == null) return; m_Parent.m_Children.Remove(this); m_Parent.m_Children.Add(this); }
		public bool IsChildOf(Transform parent)
		{
			for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
			return false;
		}
		public IEnumerator GetEnumerator() { for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i]; }

		internal RectTransform ToRect()
		{
			var rt = new RectTransform { m_GameObject = m_GameObject, m_Parent = m_Parent, m_Children = m_Children, m_LocalPosition = m_LocalPosition, m_LocalRotation = m_LocalRotation, m_LocalScale = m_LocalScale };
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rt;
			foreach (var c in m_Children) c.m_Parent = rt;
			m_GameObject.comps[0] = rt;
			destroyed = true;
			return rt;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta;

		Rect ParentRect => m_Parent is RectTransform p ? p.rect : Rect.zero;
		Vector2 AnchorRef
		{
			get
			{
				var pr = ParentRect;
				var f = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
				return pr.min + Vector2.Scale(pr.size, f);
			}
		}
		public Vector2 anchoredPosition
		{
			get => (Vector2)m_LocalPosition - AnchorRef;
			set { var p = value + AnchorRef; m_LocalPosition = new Vector3(p.x, p.y, m_LocalPosition.z); }
		}
		public Vector3 anchoredPosition3D
		{
			get => new Vector3(anchoredPosition.x, anchoredPosition.y, m_LocalPosition.z);
			set { anchoredPosition = value; m_LocalPosition.z = value.z; }
		}
		public Vector2 anchorMin { get => m_AnchorMin; set { var a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; } }
		public Vector2 anchorMax { get => m_AnchorMax; set { var a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; } }
		public Vector2 pivot { get => m_Pivot; set { var a = anchoredPosition; m_Pivot = value; anchoredPosition = a; } }
		public Rect rect
		{
			get
			{
				var size = sizeDelta + Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin);
				return new Rect(-Vector2.Scale(m_Pivot, size), size);
			}
		}
		public Vector2 offsetMin => anchoredPosition - Vector2.Scale(sizeDelta, m_Pivot);
		public Vector2 offsetMax => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - m_Pivot);

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			var d = sizeDelta;
			float parent = i == 0 ? ParentRect.width : ParentRect.height, span = i == 0 ? m_AnchorMax.x - m_AnchorMin.x : m_AnchorMax.y - m_AnchorMin.y;
			if (i == 0) d.x = size - parent * span; else d.y = size - parent * span;
			sizeDelta = d;
		}
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			bool vertical = edge == Edge.Top || edge == Edge.Bottom, end = edge == Edge.Top || edge == Edge.Right;
			float a = end ? 1 : 0;
			Vector2 min = m_AnchorMin, max = m_AnchorMax, pos = anchoredPosition, d = sizeDelta;
			if (vertical) { min.y = max.y = a; d.y = size; } else { min.x = max.x = a; d.x = size; }
			m_AnchorMin = min; m_AnchorMax = max; sizeDelta = d;
			float pv = vertical ? m_Pivot.y : m_Pivot.x;
			float p = end ? -inset - size * (1 - pv) : inset + size * pv;
			if (vertical) pos.y = p; else pos.x = p;
			anchoredPosition = pos;
		}
	}

	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (original is Component oc) return ((GameObject)Clone(oc.gameObject, parent, worldStays, pos, rot)).comps[oc.gameObject.comps.IndexOf(oc)];
			if (!(original is GameObject go))
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				foreach (var f in Fields(copy.GetType(), true)) f.SetValue(copy, f.GetValue(original));
				copy.m_Name = original.m_Name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			bool was = Host.quiet;
			Host.quiet = true;
			var root = Copy(go, map);
			root.m_Name = go.m_Name + "(Clone)";
			foreach (var kv in map)
				if (kv.Key is Component c)
					foreach (var f in Fields(c.GetType(), true)) f.SetValue(kv.Value, Value(f.GetValue(c), map));
			var t = root.transform;
			if (parent != null) t.SetParent(parent, worldStays);
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
			Host.quiet = was;
			if (root.activeInHierarchy) Host.Activate(root, null);
			return root;
		}

		static GameObject Copy(GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.m_Name) { m_Active = src.m_Active, tag = src.tag };
			map[src] = dst;
			foreach (var c in src.comps)
				if (!c.destroyed) map[c] = dst.AddRaw(c.GetType());
			foreach (var ch in src.transform.m_Children) Copy(ch.gameObject, map).transform.SetParent(dst.transform, false);
			return dst;
		}

		static readonly Dictionary<(Type, bool), FieldInfo[]> cache = new Dictionary<(Type, bool), FieldInfo[]>();
		internal static FieldInfo[] Fields(Type type, bool refs)
		{
			if (cache.TryGetValue((type, refs), out var r)) return r;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && (t.Assembly == typeof(Object).Assembly ? refs || !typeof(Object).IsAssignableFrom(f.FieldType)
						: !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType, refs)))
						list.Add(f);
			return cache[(type, refs)] = list.ToArray();
		}

		internal static bool Serializable(Type t, bool refs)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), refs);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], refs);
			if (typeof(Object).IsAssignableFrom(t)) return refs;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType && t.Assembly == typeof(Object).Assembly
				|| (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;
		}

		static object Value(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var n) ? n : o;
				case string _: return v;
				case Delegate d: return d.Target is Object t && map.TryGetValue(t, out var nt) ? Delegate.CreateDelegate(d.GetType(), nt, d.Method) : d;
				case Array a:
					var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(Value(a.GetValue(i), map), i);
					return arr;
				case IList l when v.GetType().IsGenericType:
					var list = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l) list.Add(Value(e, map));
					return list;
			}
			var type = v.GetType();
			if (type.IsPrimitive || type.IsEnum || !type.IsValueType && ((type.Attributes & TypeAttributes.Serializable) == 0 || type.Namespace?.StartsWith("System") == true)) return v;
			var copy = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
				? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
			foreach (var f in type.IsValueType ? type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : Fields(type, true))
				f.SetValue(copy, Value(f.GetValue(v), map));
			return copy;
		}
	}
}
