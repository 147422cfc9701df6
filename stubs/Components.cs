// Headless stand-in for the Unity engine API: renderers, camera, canvas, animator, audio and screen, holding their values without drawing or sound.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_Material;
		[NonSerialized] bool instanced;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		/// <summary>
		/// Here a renderer counts as visible whenever it is enabled and its object is active. Unity
		/// also requires that some camera actually sees it.
		/// </summary>
		public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
		public Material material
		{
			get
			{
				if (!instanced) { m_Material = m_Material != null ? new Material(m_Material) : new Material(); instanced = true; }
				return m_Material;
			}
			set { m_Material = value; instanced = true; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public sealed class Camera : Behaviour
	{
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
		public float orthographicSize { get; set; } = 5;
		public static Camera main
		{
			get
			{
				var cams = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
				// Falls back to the first enabled camera when none is tagged MainCamera. Unity
				// returns null in that case.
				return cams.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
			}
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var d = transform.InverseTransformPoint(p);
			float h = Screen.height / 2f, s = h / orthographicSize;
			return new Vector3(Screen.width / 2f + d.x * s, h + d.y * s, d.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = Screen.height / 2f, s = orthographicSize / h;
			return transform.TransformPoint(new Vector3((p.x - Screen.width / 2f) * s, (p.y - h) * s, p.z));
		}
	}

	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint));
			return true;
		}
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime { get; internal set; }
	}

	public sealed class Animator : Behaviour
	{
		internal static readonly System.Collections.Generic.List<Animator> all = new System.Collections.Generic.List<Animator>();
		[NonSerialized] int state;
		[NonSerialized] float start, fired;
		[NonSerialized] double since = Host.now;
		float m_Speed = 1;
		public Animator() => all.Add(this);
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get => m_Speed; set { start = Normalized; since = Host.now; m_Speed = value; } }
		AnimationClip Clip => runtimeAnimatorController?.animationClips.FirstOrDefault(c => StringToHash(c.name) == state);
		float Normalized => start + (float)(Host.now - since) * m_Speed / (Clip?.length ?? 1);
		static int StringToHash(string name) => name == null ? 0 : name.Aggregate(5381, (h, c) => h * 33 + c);
		public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
		public void Play(string stateName, int layer, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
		/// <summary>
		/// The layer is ignored, and only one state is kept per animator. Unity tracks a state for
		/// each layer.
		/// </summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (float.IsNegativeInfinity(normalizedTime)) { if (stateNameHash == state) return; normalizedTime = 0; }
			state = stateNameHash; start = normalizedTime; since = Host.now; fired = normalizedTime - 1e-4f;
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = Normalized };

		/// <summary>Once a frame (after the coroutines): sends the events of the playing clip that its time passed, as Unity does.</summary>
		internal static void TickAll()
		{
			all.RemoveAll(a => a.destroyed);
			foreach (var a in all.ToArray()) if (!a.gameObject.prefab && a.isActiveAndEnabled) a.Tick();
		}

		void Tick()
		{
			var clip = Clip;
			if (clip == null) return;
			int s = state;
			float from = fired, to = fired = clip.isLooping ? Normalized : Math.Min(Normalized, 1);
			for (int k = Math.Max(0, (int)Math.Floor(from)); k <= (clip.isLooping ? (int)Math.Floor(to) : 0); k++)
				foreach (var e in clip.events.OrderBy(e => e.time))
				{
					float t = k + e.time / clip.length;
					if (t <= from || t > to) continue;
					foreach (var b in gameObject.GetComponents<MonoBehaviour>())
					{
						var m = b.GetType().GetMethod(e.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
						// A function that no behaviour defines is skipped silently here. Unity
						// logs an error for an animation event that has no receiver.
						try { m?.Invoke(b, m.GetParameters().Length == 1 ? new object[] { e.intParameter } : null); }
						catch (System.Reflection.TargetInvocationException x) { Debug.LogException(x.InnerException); }
					}
					if (state != s) return;
				}
		}
	}

	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] double playingUntil = -1;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public float panStereo { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool isPlaying => Host.now < playingUntil;
		public void Play() => playingUntil = clip == null || clip.length <= 0 ? -1 : loop ? double.MaxValue : Host.now + clip.length / Math.Abs(pitch);
		/// <summary>
		/// volumeScale is ignored. Only the end time of playback is tracked.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1)
		{
			if (clip != null && clip.length > 0) playingUntil = Math.Max(playingUntil, Host.now + clip.length / Math.Abs(pitch));
		}
		public void Stop() => playingUntil = -1;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public static class Screen
	{
		static int w, h;
		public static bool fullScreen { get; set; }
		static Resolution Display
		{
			get
			{
				var s = (Environment.GetEnvironmentVariable("FRIENDS_DISPLAY") ?? "").Split('x');
				return s.Length == 2 && int.TryParse(s[0], out var a) && int.TryParse(s[1], out var b)
					? new Resolution { width = a, height = b, refreshRate = 60 } : new Resolution { width = 1920, height = 1080, refreshRate = 60 };
			}
		}
		public static Resolution[] resolutions
		{
			get
			{
				var d = Display;
				var modes = new[] { (640, 480), (800, 600), (1024, 768), (1152, 864), (1280, 720), (1280, 800), (1280, 960), (1280, 1024), (1366, 768),
					(1440, 900), (1600, 900), (1600, 1200), (1680, 1050), (1920, 1080), (1920, 1200), (2560, 1440), (2560, 1600), (3840, 2160) };
				return modes.Where(m => m.Item1 <= d.width && m.Item2 <= d.height && (m.Item1 != d.width || m.Item2 != d.height))
					.Select(m => new Resolution { width = m.Item1, height = m.Item2, refreshRate = 60 }).Append(d).ToArray();
			}
		}
		public static int width => w > 0 ? w : Display.width;
		public static int height => h > 0 ? h : Display.height;
		/// <summary>
		/// Width and height change at once here, while Unity applies a resolution switch after the
		/// current frame. preferredRefreshRate is ignored.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			w = width; h = height; fullScreen = fullscreen;
		}
		internal static void Reset() { w = h = 0; fullScreen = false; }
	}
}
