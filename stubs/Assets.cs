// Headless stand-in for the Unity engine API: Resources, JsonUtility, the asset types (blank placeholders) and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

		static string Root
		{
			get
			{
				var env = Environment.GetEnvironmentVariable("FRIENDS_RESOURCES");
				if (!string.IsNullOrEmpty(env)) return env;
				foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
					for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) return Path.Combine(d.FullName, "Assets", "Resources");
				return Path.Combine("Assets", "Resources");
			}
		}

		static TextAsset Text(string path)
		{
			foreach (var ext in new[] { ".txt", ".json", ".bytes" })
			{
				var f = Path.Combine(Root, path + ext);
				if (File.Exists(f)) return new TextAsset(File.ReadAllBytes(f)) { m_Name = Path.GetFileName(path) };
			}
			return null;
		}

		static GameObject Prefab(string path)
		{
			if (Host.prefabCache.TryGetValue(path, out var go) && go != null) return go;
			if (!Host.prefabs.TryGetValue(path, out var build)) return null;
			bool was = Host.prefabMode;
			Host.prefabMode = true;
			try { go = build(); } finally { Host.prefabMode = was; }
			return Host.prefabCache[path] = go;
		}

		/// <summary>
		/// The untyped Load never gives null in this stub: if no prefab or text is found, it ends
		/// in a blank AudioClip from the typed Load. Unity returns null for a path that does not
		/// exist.
		/// </summary>
		public static Object Load(string path) => Prefab(path) ?? (Object)Text(path) ?? Load(path, typeof(AudioClip));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			var t = systemTypeInstance;
			if (t == typeof(GameObject)) return Prefab(path);
			if (typeof(Component).IsAssignableFrom(t)) return Prefab(path)?.GetComponent(t);
			if (t == typeof(TextAsset) || t == typeof(Object)) return Text(path) ?? (t == typeof(Object) ? Load(path) : null);
			if (t == typeof(Texture)) t = typeof(Texture2D);
			if (cache.TryGetValue((path, t), out var o) && o != null) return o;
			// Any other asset type is made blank, named after the last part of the path, and
			// cached per path and type. A missing asset therefore still loads in this stub, where
			// Unity would return null.
			o = (Object)Activator.CreateInstance(t, true);
			o.m_Name = Path.GetFileName(path);
			return cache[(path, t)] = o;
		}
		public static ResourceRequest LoadAsync(string path)
		{
			var r = new ResourceRequest();
			return (ResourceRequest)AsyncOperation.Queue(r, () => r.asset = Load(path));
		}
		/// <summary>
		/// Returns an operation that is already done and frees nothing, not even the cache. Unity
		/// runs this as a real asynchronous unload.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class JsonUtility
	{
		class Resolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type) => Cloner.Fields(type, false).Cast<MemberInfo>().ToList();
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
			{
				var p = base.CreateProperty(member, ms);
				p.Readable = p.Writable = true;
				var t = p.PropertyType;
				if (t == typeof(string) || t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) p.ValueProvider = new Empty(p.ValueProvider, t);
				return p;
			}
			protected override JsonObjectContract CreateObjectContract(Type type)
			{
				var c = base.CreateObjectContract(type);
				if (c.DefaultCreator == null && !type.IsAbstract) c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(type);
				return c;
			}
		}
		class Empty : IValueProvider
		{
			readonly IValueProvider inner;
			readonly Type type;
			public Empty(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
			public void SetValue(object target, object value) => inner.SetValue(target, value);
			public object GetValue(object target) => inner.GetValue(target)
				?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
		}
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new Resolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sw = new StringWriter();
			using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
				JsonSerializer.Create(settings).Serialize(w, obj);
			return sw.ToString();
		}
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);
		public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text => System.Text.Encoding.UTF8.GetString(data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? data.Skip(3).ToArray() : data);
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public enum SpriteMeshType { FullRect, Tight }

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public float pixelsPerUnit { get; private set; } = 100;
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
		/// <summary>
		/// The pivot is ignored, so bounds stay centred on zero. A Unity sprite keeps its pivot,
		/// and its bounds shift with it.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, m_Name = "" };
		/// <summary>
		/// The extrude and meshType arguments are also ignored.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
			Create(texture, rect, pivot, pixelsPerUnit);
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	/// <summary>The clips of a controller; a clip plays as the state of its name and sends its events to the animator's object.</summary>
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1;
		public bool isLooping { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public int intParameter { get; set; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Every name gives a new Shader in this stub. Unity's Shader.Find returns null for a
		/// shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { m_Name = name };
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		internal Material() { }
		public Material(Shader shader) { m_Name = shader?.m_Name; }
		public Material(Material source) { m_Name = source.m_Name; props = new Dictionary<string, object>(source.props); }
		public void SetFloat(string name, float value) => props[name] = value;
		public void SetInt(string name, int value) => props[name] = value;
		public void SetTexture(string name, Texture value) => props[name] = value;
		public void SetVector(string name, Vector4 value) => props[name] = value;
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) { menuItem = itemName; } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeLoadType loadType { get; }
		public RuntimeInitializeOnLoadMethodAttribute() { }
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>
	/// This Assert has no members. Unity's version offers checks such as IsTrue and AreEqual.
	/// </summary>
	public static class Assert
	{
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
