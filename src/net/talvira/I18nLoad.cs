/*
 * Builds the lookup tables from an XML text resource. Each Entry becomes a value: a loaded Sprite
 * or AudioClip for those types, the raw string otherwise. The entries are then grouped into dict
 * by language and key, and defaultLang comes from the root. All the work happens on the first
 * step; onFinish runs a frame later when this runs as a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace net.talvira {
public partial class I18n {
    /// <summary>
    /// Resources/net.talvira.i18nOutput.xml を読み込み、言語ごとの dict と defaultLang を作る。
    /// 形式: &lt;Dataset defaultLanguage editorViewLanguage entryIndex&gt; の下に
    /// &lt;Entry entryIndex language key type value /&gt; が並ぶ。
    /// SpriteType / SoundType の value は Resources のパスとして読み込む。
    /// </summary>
    public IEnumerator Load(System.Action onFinish) {
        TextAsset asset = Resources.Load<TextAsset>(resourceName);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(asset.text);
        XmlElement root = doc.DocumentElement;

        Dataset dataset = new Dataset();
        dataset.entryIndex = int.Parse(root.GetAttribute("entryIndex"));
        dataset.defaultLanguage = ParseEnum<SystemLanguage>(root.GetAttribute("defaultLanguage"));
        dataset.editorViewLanguage = ParseEnum<SystemLanguage>(root.GetAttribute("editorViewLanguage"));
        // GetElementsByTagName finds Entry elements at any depth under the root, in document
        // order.
        foreach(XmlElement el in root.GetElementsByTagName("Entry")) {
            Entry entry = new Entry();
            entry.entryIndex = int.Parse(el.GetAttribute("entryIndex"));
            entry.language = ParseEnum<SystemLanguage>(el.GetAttribute("language"));
            entry.key = el.GetAttribute("key");
            entry.type = ParseEnum<DataType>(el.GetAttribute("type"));
            string value = el.GetAttribute("value");
            switch(entry.type) {
                case DataType.SpriteType:
                    // Resources.Load returns null for a path it cannot find, so such an entry
                    // stores null.
                    entry.value = Resources.Load<Sprite>(value);
                    break;
                case DataType.SoundType:
                    entry.value = Resources.Load<AudioClip>(value);
                    break;
                default:
                    entry.value = value;
                    break;
            }
            dataset.list.Add(entry);
        }

        defaultLang = dataset.defaultLanguage;
        dict = new Dictionary<SystemLanguage, Dictionary<string, object>>();
        foreach(Entry entry in dataset.list) {
            if(!dict.ContainsKey(entry.language)) {
                dict.Add(entry.language, new Dictionary<string, object>());
            }
            // For a repeated key in one language, the later entry in document order wins.
            dict[entry.language][entry.key] = entry.value;
        }
        log("Load : entries=" + dataset.list.Count);

        yield return null;

        if(onFinish != null) {
            onFinish();
        }
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws ArgumentException for a name the enum lacks.
    /// </summary>
    private static T ParseEnum<T>(string str) {
        return (T)System.Enum.Parse(typeof(T), str);
    }
}
}
