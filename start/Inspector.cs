using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The part of Unity's inspector that the editor tools need, for the components of the editor scene:
/// "Component.Menu item" calls that [ContextMenu] method, "Component.field = value" sets a serialized
/// field (a path such as dungeon.levels[0].env reaches inside), "inspect Component" prints the fields.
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
		bool inspect = line.StartsWith("inspect ");
		if (inspect) line = line.Substring(8).Trim();
		int dot = line.IndexOf('.');
		var c = Find(inspect || dot < 0 ? line : line.Substring(0, dot));
		if (c == null) return false;
		try
		{
			if (inspect) Print(c);
			else if (line.Contains('='))
			{
				int eq = line.IndexOf('=');
				if (!Set(c, line.Substring(dot + 1, eq - dot - 1).Trim(), line.Substring(eq + 1).Trim())) Console.WriteLine("No such field: " + line.Substring(0, eq).Trim());
			}
			else
			{
				string item = line.Substring(dot + 1).Trim();
				var m = Methods(c.GetType()).FirstOrDefault(x => MenuItem(x) == item);
				if (m == null) Console.WriteLine("No context menu item: " + item);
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

	static IEnumerable<Type> Types(Type t)
	{
		for (; t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType) yield return t;
	}

	static IEnumerable<MethodInfo> Methods(Type t) => Types(t).SelectMany(x => x.GetMethods(Members));

	static string MenuItem(MethodInfo m) => m.GetCustomAttributesData().FirstOrDefault(d => d.AttributeType == typeof(ContextMenu))?.ConstructorArguments[0].Value as string;

	// Unity serializes public fields and [SerializeField] ones, never static, const, readonly or [NonSerialized] ones.
	static IEnumerable<FieldInfo> Fields(Type t) => Types(t).Reverse().SelectMany(x => x.GetFields(Members))
		.Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))));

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

	static bool Set(object o, string path, string text)
	{
		var names = path.Split('.');
		for (int i = 0; ; i++)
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
			o = f.GetValue(o);
			if (index >= 0)
			{
				var list = (IList)o;
				if (last)
				{
					list[index] = Parse(ElementType(f.FieldType), text);
					return true;
				}
				o = list[index];
			}
		}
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
