using UnityEngine;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// The i18n sample scene: objects "Image", "Text" and "Text2", and one with MainScript, which fills them in.
	/// </summary>
	public static class I18nScene {
		public static MainScript Build(SceneOptions o) {
			PlayerLoop.Reset();
			Application.systemLanguage = o.language;
			PlayerLoop.BeginScene();
			new GameObject("Image", typeof(Image));
			new GameObject("Text", typeof(Text));
			new GameObject("Text2", typeof(Text));
			var main = new GameObject("Main", typeof(MainScript)).GetComponent<MainScript>();
			PlayerLoop.EndScene();
			return main;
		}

		/// <summary>What MainScript set, once it has set the texts; null before.</summary>
		public static string Result() {
			var text = GameObject.Find("Text").GetComponent<Text>().text;
			if (text == "") return null;
			var sprite = GameObject.Find("Image").GetComponent<Image>().sprite;
			return "Image.sprite=" + (sprite == null ? "-" : sprite.name) + " Text=\"" + text
				+ "\" Text2=\"" + GameObject.Find("Text2").GetComponent<Text>().text + "\"";
		}
	}
}
