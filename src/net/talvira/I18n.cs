/*
 * Looks up localized values by key in a static dictionary that maps language to key to value, with
 * the DataType enum listing string, sprite and sound kinds. The two constructors that take a
 * MonoBehaviour set currentLang, either from the system language or from an argument, and start
 * the Load coroutine on that behaviour. The parameterless constructor does neither, so dict must
 * be filled by other code. Because dict is static, every instance reads the same data and only
 * picks a language through currentLang and defaultLang. Entry and Dataset are serializable records
 * of language, key, type and value.
 */
using UnityEngine;
using System.Collections.Generic;	// ディクショナリ（ハッシュ配列）用
using System.Xml;			// XML用


namespace net.talvira {
public partial class I18n {
    public const string datapath = "Resources/";
    public const string resourceName = "net.talvira.i18nOutput";
    public const string filename = resourceName + ".xml";

    public SystemLanguage currentLang;
    // inspectorの言語リストで、この言語が連携されるとデフォルト表示に使われる
    public SystemLanguage defaultLang;
    public enum DataType {StringType, SpriteType, SoundType};

    [System.Serializable]
    public class Entry {
        public int entryIndex;
        public SystemLanguage language;
        public string key;
        public DataType type;
        public object value;
    }

    [System.Serializable]
    public class Dataset {
        public int entryIndex;
        public SystemLanguage defaultLanguage = SystemLanguage.English;
        public SystemLanguage editorViewLanguage = SystemLanguage.English;
        public List<Entry> list = new List<Entry>();
    }

    public I18n(){
    }
    public I18n(MonoBehaviour parent, System.Action onFinish = null){
        currentLang = Application.systemLanguage;
        parent.StartCoroutine(this.Load(onFinish));
    }
    public I18n(MonoBehaviour parent, SystemLanguage currentLanguage, System.Action onFinish = null){
        currentLang = currentLanguage;
        parent.StartCoroutine(this.Load(onFinish));
    }

    // static members
    // ロード後のデータ格納用ディクショナリ定義
    public static Dictionary<SystemLanguage, Dictionary<string, object>> dict = new Dictionary<SystemLanguage, Dictionary<string, object>>();
    public static bool ExistSettingFile(){
        // The result is Application.dataPath plus "/Resources/net.talvira.i18nOutput.xml", checked
        // on the file system.
        string path = Application.dataPath + "/" + "Resources/" + I18n.filename;
        var exists =  System.IO.File.Exists(path);
        log("I18n.ExistSettingFile() : ファイルの有無=" + exists + " path=" + path);
        return exists;
    }
    // Coroutine開始用
    private void Load(MonoBehaviour parent, System.Action onFinish = null){
        parent.StartCoroutine(Load(onFinish));
    }

    /// <summary>
    /// Returns the current language's value when that language exists, holds the key and the value
    /// is non-null and non-empty. Otherwise it reads dict[defaultLang][key] without checks, so the
    /// key must exist there. For example, with Japanese current and "test2" present only in
    /// English, the English value is returned. A T that does not match the stored object makes the
    /// cast throw.
    /// </summary>
    public T Get<T>(string key){
        log("Get : key=" + key);

        // キーが実在して、実在するキーの値が空"じゃない"なら
        if(dict.ContainsKey(currentLang) && dict[currentLang].ContainsKey(key) && hasValue(dict[currentLang][key])){
            return (T)dict[currentLang][key];       // 実在するかつ空じゃない値を代入
        } else {
            return (T)dict[defaultLang][key];       // 無ければ無条件でdefault言語の値
        }
    }

    /// <summary>
    /// Only null and zero-length strings count as empty, so "" triggers fallback while any Sprite
    /// or other object does not.
    /// </summary>
    private bool hasValue(object obj){
        if(obj == null){
            return false;
        }
        if(obj.GetType() == typeof(string)){
            return (((string)obj).Length > 0);
        }
        return true;
    }
    /// <summary>
    /// The body is empty, so log calls build their string but output nothing.
    /// </summary>
    private static void log(string str){
    }
}
}
