// Stand-in for the Unity engine's services and assets (UnityEngine): PlayerPrefs, Application, QualitySettings,
// Screen, Resources, TextAsset, Sprite, AudioClip, Font, Material, ScriptableObject, WWW, GUI / GUISkin /
// GUIStyle, and UnityEngine.Analytics. Art and sound are not rebuilt: sprites and clips are named placeholders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	/// <summary>Kept in one file under Application.persistentDataPath, written on every change.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, object> store;
		static string loadedDir;

		static PlayerPrefs() {
			// A reset stands for a new launch: read the file again.
			PlayerLoop.onReset += () => store = null;
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Store() {
			if (store != null && loadedDir == Application.persistentDataPath) {
				return store;
			}
			loadedDir = Application.persistentDataPath;
			store = new Dictionary<string, object>();
			if (File.Exists(FilePath)) {
				foreach (var line in File.ReadAllLines(FilePath)) {
					var p = line.Split('\t');
					store[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? (object)int.Parse(p[2], CultureInfo.InvariantCulture) : Uri.UnescapeDataString(p[2]);
				}
			}
			return store;
		}

		static void Set(string key, object value) {
			Store()[key] = value;
			File.WriteAllLines(FilePath, store.Select(kv => kv.Value is int
				? "i\t" + Uri.EscapeDataString(kv.Key) + "\t" + ((int)kv.Value).ToString(CultureInfo.InvariantCulture)
				: "s\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString((string)kv.Value)));
		}

		public static bool HasKey(string key) { return Store().ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { object v; return Store().TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return Store().TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }

	}

	public static class Application {
		// Stand-in only: settable (read-only in Unity).
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static RuntimePlatform platform = RuntimePlatform.Android;
		static string _persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "save");

		/// <summary>Exists whenever it is read, as on a device.</summary>
		public static string persistentDataPath {
			get { Directory.CreateDirectory(_persistentDataPath); return _persistentDataPath; }
			set { _persistentDataPath = value; }
		}
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static int targetFrameRate = -1;

		/// <summary>No screen is rendered: writes a blank 1x1 PNG at persistentDataPath/filename.</summary>
		public static void CaptureScreenshot(string filename) {
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename),
				Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
		}
	}

	public static class QualitySettings {
		public static int vSyncCount = 1;
	}

	public static class Screen {
		public static int width = 800;
		public static int height = 1200;
	}

	public static class Resources {
		/// <summary>A TextAsset from Application.dataPath/Resources/path.*, or null.</summary>
		public static Object Load(string path) {
			var dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
			if (!Directory.Exists(dir)) {
				return null;
			}
			var file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
			return file == null ? null : new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
		}

		/// <summary>Sprites and AudioClips are blank placeholders named path; anything else is a TextAsset load.</summary>
		public static T Load<T>(string path) where T : Object {
			if (typeof(T) == typeof(Sprite)) {
				return (T)(Object)new Sprite(path);
			}
			if (typeof(T) == typeof(AudioClip)) {
				return (T)(Object)new AudioClip(path);
			}
			return Load(path) as T;
		}
	}

	public class TextAsset : Object {
		byte[] data;

		internal TextAsset(string name, byte[] data) {
			this.name = name;
			this.data = data;
		}

		public string text { get { return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); } }
	}

	public class Sprite : Object {
		public Sprite(string name) { this.name = name; }
	}

	public class AudioClip : Object {
		public AudioClip(string name) { this.name = name; }
	}

	public class Font : Object {
	}

	public class Material : Object {
		public Color color = Color.white;
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		/// <summary>The renderer this instance belongs to (Renderer.material makes its own copy).</summary>
		internal Renderer owner;

		public Material(string name) { this.name = name; }
		public Material(Material source) {
			name = source.name;
			color = source.color;
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject { return Activator.CreateInstance<T>(); }
	}

	/// <summary>A real fetch: http(s) in the background (poll isDone), file:// URLs and plain paths at once.</summary>
	public class WWW {
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		byte[] data;

		public bool isDone { get { return done; } }
		public string text { get { return data == null ? "" : new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); } }

		public WWW(string url) {
			if (url.StartsWith("http://") || url.StartsWith("https://")) {
				Task.Run(async () => {
					try {
						using (var res = await client.GetAsync(url)) {
							data = await res.Content.ReadAsByteArrayAsync();
						}
					} catch (Exception) {
					}
					done = true;
				});
				return;
			}
			try {
				data = File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
			} catch (Exception) {
			}
			done = true;
		}
	}

	public class GUIStyle {
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public float lineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.25f; } }
	}

	public class GUISkin {
		Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string styleName) {
			GUIStyle s;
			if (!styles.TryGetValue(styleName, out s)) {
				styles[styleName] = s = new GUIStyle();
			}
			return s;
		}
	}

	public static class GUI {
		public static GUISkin skin = new GUISkin();
		/// <summary>Stand-in only: the label texts drawn since this frame's OnGUI started.</summary>
		public static List<string> drawn = new List<string>();

		/// <summary>Stand-in only: called by PlayerLoop before the frame's OnGUI calls.</summary>
		public static void BeginFrame() { drawn.Clear(); }

		public static void Label(Rect position, string text) { drawn.Add(text); }
		public static void Label(Rect position, string text, GUIStyle style) { drawn.Add(text); }
	}
}

namespace UnityEngine.Analytics {
	/// <summary>Nothing is sent: each call is logged on one line.</summary>
	public static class Analytics {
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			Debug.Log("Analytics.CustomEvent(" + customEventName + ", {"
				+ string.Join(", ", eventData.Select(kv => kv.Key + "=" + (kv.Value + "").Replace("\n", "\\n"))) + "})");
		}

		public static void SetUserId(string userId) {
			Debug.Log("Analytics.SetUserId(" + userId + ")");
		}
	}
}
