// Headless stand-in for the Unity engine API: scenes built by the host's registered builders.
using System.Linq;

namespace UnityEngine
{
	internal sealed class SceneData
	{
		public readonly string name;
		public bool loaded = true, unloading;
		public SceneData(string name) { this.name = name; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal readonly SceneData d;
		internal Scene(SceneData d) { this.d = d; }
		public string name => d?.name;
		public bool isLoaded => d != null && d.loaded;
		public GameObject[] GetRootGameObjects()
		{
			var s = d;
			return Host.objects.Where(g => !g.destroyed && g.transform.m_Parent == null && g.m_Scene == s).ToArray();
		}
		public static bool operator ==(Scene a, Scene b) => a.d == b.d;
		public static bool operator !=(Scene a, Scene b) => a.d != b.d;
		public override bool Equals(object o) => o is Scene s && s.d == d;
		public override int GetHashCode() => d?.GetHashCode() ?? 0;
	}

	public static class SceneManager
	{
		public static int sceneCount => Host.loaded.Count;
		public static Scene GetSceneAt(int index) => new Scene(Host.loaded[index]);
		public static Scene GetActiveScene() => new Scene(Host.active);
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			Host.active = scene.d;
			return true;
		}
		public static Scene GetSceneByName(string name) => new Scene(Host.loaded.FirstOrDefault(s => s.name == name));

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (sceneName == null || !Host.scenes.ContainsKey(sceneName))
			{
				Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			return AsyncOperation.Queue(new AsyncOperation(), () => Host.LoadNow(sceneName, mode));
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var s = scene.d;
			if (s == null || !s.loaded || s.unloading) return null;
			if (Host.loaded.Count(x => !x.unloading) <= 1)
			{
				Debug.LogError("Unloading the last loaded scene is not supported");
				return null;
			}
			s.unloading = true;
			return AsyncOperation.Queue(new AsyncOperation(), () => Host.UnloadNow(s));
		}
	}
}
