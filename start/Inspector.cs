using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The part of Unity's inspector and hierarchy that the editor tools need, for the objects of the editor scene:
/// "Component.Menu item" calls that [ContextMenu] method, "Component.field = value" sets a serialized
/// field (a path such as dungeon.levels[0].env reaches inside), "inspect Component" prints the fields.
/// "Component" is one of the tools, or "path.Component" one on the object at that hierarchy path
/// (EditorField/tiles/tile_2_3.EditorFieldTile); "inspect path" prints the object's children and components.
/// "create path Component" makes the object at the path when it is missing and adds the component.
/// </summary>
public static class Inspector
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly List<Component> shown = new List<Component>();

	public static void RegisterEditorScene()
	{
		Host.RegisterScene("EditorScene", () => { shown.Clear(); EditorScene.Build(); });
	}

	/// <summary>Lists a component of the scene being built in the inspector.</summary>
	public static T Show<T>(T c) where T : Component
	{
		shown.Add(c);
		return c;
	}

	public static Component Find(string name)
	{
		return shown.LastOrDefault(c => c != null && c.GetType().Name == name);
	}

	public static bool Handle(string line)
	{
		line = line.Trim();
		if (line.StartsWith("create ")) return Create(line.Substring(7).Trim());
		bool inspect = line.StartsWith("inspect ");
		if (inspect) line = line.Substring(8).Trim();
		int eq = line.IndexOf('=');
		var c = Target(eq < 0 ? line : line.Substring(0, eq).Trim(), out var go, out string rest);
		if (c == null && go == null) return false;
		try
		{
			if (c == null && inspect && rest.Length == 0) Print(go);
			else if (c == null) Console.WriteLine("No such component: " + rest.Split('.')[0]);
			else if (inspect) Print(c);
			else if (eq >= 0)
			{
				if (!Set(c, rest.Split('.'), 0, line.Substring(eq + 1).Trim())) Console.WriteLine("No such field: " + line.Substring(0, eq).Trim());
			}
			else
			{
				var m = Methods(c.GetType()).FirstOrDefault(x => MenuItem(x) == rest);
				if (m == null) Console.WriteLine("No context menu item: " + rest);
				else m.Invoke(c, null);
			}
		}
		catch (Exception e)
		{
			if (e is TargetInvocationException) e = e.InnerException;
			Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
		}
		return true;
	}

	/// <summary>
	/// The component that "path.Component.rest" or "Component.rest" names, or null with the object at the path.
	/// A name without '/' is a tool first, unless a component of that root object follows it ("/EditorField" is the object).
	/// </summary>
	static Component Target(string spec, out GameObject go, out string rest)
	{
		int dot = spec.IndexOf('.', spec.LastIndexOf('/') + 1);
		string head = dot < 0 ? spec : spec.Substring(0, dot);
		rest = dot < 0 ? "" : spec.Substring(dot + 1);
		go = Object(head);
		if (go != null)
		{
			int next = rest.IndexOf('.');
			string name = next < 0 ? rest : rest.Substring(0, next);
			var c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == name);
			if (c != null)
			{
				rest = next < 0 ? "" : rest.Substring(next + 1);
				return c;
			}
			if (head.Contains('/') || Find(head) == null) return null;
		}
		go = null;
		return Find(head);
	}

	/// <summary>The object at a path of the hierarchy ("EditorField/traps/Goal") in the loaded scenes.</summary>
	static GameObject Object(string path)
	{
		var names = path.Trim('/').Split('/');
		var found = Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
			.Select(g => g.transform).Where(t => t.name == names[0]);
		foreach (var name in names.Skip(1)) found = found.SelectMany(t => t.Cast<Transform>()).Where(t => t != null && t.name == name);
		return found.FirstOrDefault()?.gameObject;
	}

	/// <summary>
	/// The hierarchy's create and Add Component: "path Component" makes the object at the path under its parent
	/// when it is missing, then adds the component; as Unity does, a serializable class field gets a new instance.
	/// </summary>
	static bool Create(string line)
	{
		int cut = line.LastIndexOf(' ');
		if (cut < 0) return false;
		string path = line.Substring(0, cut).Trim().Trim('/'), name = line.Substring(cut + 1);
		int slash = path.LastIndexOf('/');
		var parent = slash < 0 ? null : Object(path.Substring(0, slash));
		var type = typeof(EditorField).Assembly.GetType(name) ?? typeof(Component).Assembly.GetType("UnityEngine." + name);
		if (type == null || !typeof(Component).IsAssignableFrom(type)) Console.WriteLine("No such component: " + name);
		else if (slash >= 0 && parent == null) Console.WriteLine("No such object: " + path.Substring(0, slash));
		else
		{
			var go = Object(path);
			if (go == null)
			{
				go = new GameObject(path.Substring(slash + 1));
				if (parent != null) go.transform.SetParent(parent.transform, false);
			}
			var c = go.AddComponent(type);
			foreach (var f in Fields(type).Where(x => x.GetValue(c) == null && x.FieldType.IsClass && x.FieldType.IsDefined(typeof(SerializableAttribute), false) && x.FieldType.GetConstructor(Type.EmptyTypes) != null))
				f.SetValue(c, Activator.CreateInstance(f.FieldType));
		}
		return true;
	}

	static IEnumerable<Type> Types(Type t)
	{
		for (; t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType) yield return t;
	}

	static IEnumerable<MethodInfo> Methods(Type t) => Types(t).SelectMany(x => x.GetMethods(Members));

	static string MenuItem(MethodInfo m) => m.GetCustomAttributesData().FirstOrDefault(d => d.AttributeType == typeof(ContextMenu))?.ConstructorArguments[0].Value as string;

	// Unity serializes public fields and [SerializeField] ones, never static, const, readonly or [NonSerialized] ones.
	static IEnumerable<FieldInfo> Fields(Type t) => Types(t).Reverse().SelectMany(x => x.GetFields(Members))
		.Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))));

	static void Print(GameObject go)
	{
		Console.WriteLine(go.name + " [" + string.Join(", ", go.transform.Cast<Transform>().Where(t => t != null).Select(t => t.name)) + "]");
		foreach (var c in go.GetComponents<Component>()) Print(c);
	}

	static void Print(Component c)
	{
		Console.WriteLine(c.GetType().Name + " (" + string.Join(", ", Methods(c.GetType()).Select(MenuItem).Where(s => s != null)) + ")");
		foreach (var f in Fields(c.GetType())) Console.WriteLine("  " + f.Name + " = " + Text(f.GetValue(c)));
	}

	static string Text(object v)
	{
		if (v == null || v is UnityEngine.Object) return v is UnityEngine.Object o && o != null ? o.name : "None";
		if (v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return Convert.ToString(v, CultureInfo.InvariantCulture);
		if (v is IList l) return string.Join(",", l.Cast<object>().Select(Text));
		return JsonUtility.ToJson(v);
	}

	// Sets the field at names[i..] inside o; a struct on the way (EditorFieldEnemy.id.family) is written back into its owner.
	static bool Set(object o, string[] names, int i, string text)
	{
		string name = names[i];
		int b = name.IndexOf('['), index = b < 0 ? -1 : int.Parse(name.Substring(b + 1).TrimEnd(']'));
		var f = Fields(o.GetType()).FirstOrDefault(x => x.Name == (b < 0 ? name : name.Substring(0, b)));
		if (f == null) return false;
		bool last = i == names.Length - 1;
		if (last && index < 0)
		{
			f.SetValue(o, Clamp(f, Parse(f.FieldType, text)));
			return true;
		}
		var v = f.GetValue(o);
		if (index < 0)
		{
			if (!Set(v, names, i + 1, text)) return false;
			f.SetValue(o, v);
			return true;
		}
		var list = (IList)v;
		var e = last ? Parse(ElementType(f.FieldType), text) : list[index];
		if (!last && !Set(e, names, i + 1, text)) return false;
		list[index] = e;
		return true;
	}

	// The inspector holds a [Range] field inside its range.
	static object Clamp(FieldInfo f, object v)
	{
		var r = f.GetCustomAttributesData().FirstOrDefault(d => d.AttributeType == typeof(RangeAttribute));
		if (r == null) return v;
		float x = Math.Clamp(Convert.ToSingle(v), Convert.ToSingle(r.ConstructorArguments[0].Value), Convert.ToSingle(r.ConstructorArguments[1].Value));
		return Convert.ChangeType(x, f.FieldType, CultureInfo.InvariantCulture);
	}

	static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

	// Strings, numbers, bools and enum names as typed; arrays and lists of those as comma lists; anything else as JSON.
	static object Parse(Type t, string s)
	{
		if (t == typeof(string)) return s;
		if (t.IsEnum) return Enum.Parse(t, s, true);
		if (t.IsPrimitive) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		var e = ElementType(t);
		if (e != null && (e == typeof(string) || e.IsEnum || e.IsPrimitive))
		{
			var p = s.Length == 0 ? new string[0] : s.Split(',');
			var a = Array.CreateInstance(e, p.Length);
			for (int i = 0; i < p.Length; i++) a.SetValue(Parse(e, p[i].Trim()), i);
			return t.IsArray ? a : Activator.CreateInstance(t, a);
		}
		return JsonUtility.FromJson(s, t);
	}
}
