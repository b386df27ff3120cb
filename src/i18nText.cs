/*
 * Keeps one string per language, set in the inspector; Set chooses the language and writes the
 * matching text into a Text on the same object, if there is one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// シーン上のテキストを言語ごとに持つコンポーネント。
/// Set(言語) で言語を選び、Text があれば書き込む。
/// </summary>
public class i18nText : MonoBehaviour {
	[Serializable()]
	public class LangTextTable : InspectableDictionaryBase<SystemLanguage, string, LangText> {
	}
	[Serializable()]
	public class LangText : InspectableKeyAndValue<SystemLanguage, string> {
		public LangText(SystemLanguage key, string value) : base(key, value) {
		}
	}

	// 現在の言語のテキストが無い時に使う言語
	public SystemLanguage defaultLanguage = SystemLanguage.English;
	public LangTextTable texts = new LangTextTable();

	private bool langSet = false;
	private SystemLanguage currentLang;

	public void Set(SystemLanguage lang) {
		currentLang = lang;
		langSet = true;
		Text text = GetComponent<Text>();
		if(text != null) {
			text.text = GetCurrentLangDefaultText();
		}
	}

	/// <summary>
	/// 現在の言語（Set前は端末の言語）のテキスト。無ければデフォルト言語のテキスト。
	/// </summary>
	public string GetCurrentLangDefaultText() {
		Dictionary<SystemLanguage, string> table = texts.GetTable();
		// Before any Set, this follows the device language.
		SystemLanguage lang = langSet ? currentLang : Application.systemLanguage;
		string str;
		if(table.TryGetValue(lang, out str)) {
			return str;
		}
		// No entry for the chosen language falls back to defaultLanguage; if that has none either,
		// the indexer throws KeyNotFoundException.
		return table[defaultLanguage];
	}
}
