using System;
using System.IO;
using UnityEngine;

namespace Host {
	/// <summary>
	/// The settings the game's scene leaves to the scene (the inspector values a start chooses).
	/// </summary>
	public class SceneOptions {
		public enum RespawnLogicType { Ver0_1_0_firstTest, Ver1_0_0, Ver2_0_0 }

		/// <summary>Application.persistentDataPath (the save folder); null keeps the stand-in's default.</summary>
		public string saveDir;
		/// <summary>Application.systemLanguage and MainController.debugLanguage.</summary>
		public SystemLanguage language = SystemLanguage.English;
		public bool debugMode;
		/// <summary>MainController.debugLanguage; null: the language above.</summary>
		public SystemLanguage? debugLanguage;
		/// <summary>MainController.instantLevelupMode (debug mode: one meal levels up).</summary>
		public bool instantLevelupMode;
		/// <summary>MainController.lastForceReset (the ending chains with the level-0 scene and level 1).</summary>
		public bool lastForceReset;
		public AdManager.AdMode adMode = AdManager.AdMode.AdMob;
		/// <summary>The AdMode's test mode (AdManager.imobileTestAdMode and nendTestAdMode).</summary>
		public bool adTestMode;
		public RespawnLogicType respawnLogic = RespawnLogicType.Ver1_0_0;
		/// <summary>All four ServerSideDefsURL_* fields; null: serverdefs.txt beside the binaries.</summary>
		public string defsURL;
		/// <summary>MainController.newsURL; null: a local news page beside the binaries.</summary>
		public string newsURL;

		public static string LocalFileURL(string fileName) {
			return new Uri(Path.Combine(AppContext.BaseDirectory, fileName)).AbsoluteUri;
		}
	}
}
