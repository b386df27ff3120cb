/*
 * Saves and loads game data by having each registered PartialStore write its values to, and read
 * them from, a MyStore. There are two backends: PLStore, over PreviewLabs.PlayerPrefs with
 * encryption enabled, and NormalStore, over UnityEngine.PlayerPrefs. InitComponent builds both
 * once; if the PreviewLabs store fails to initialize, it wipes that store and refills it from the
 * Unity prefs. Init then loads at most once when autoLoad is set and starts the AutoSave
 * coroutine. Load reads from PLStore and falls back to NormalStore on an exception; Save writes
 * every component to both stores, but only after a load has happened.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PreviewLabs;

/**
 * 簡易なセーブデータ管理をするためのユーティリティクラス
 *  - このクラスを使用する可能性のあるコンポーネント側のコードに、こいつを追加したしゅんかん、
 *    PartialStoreインタフェースを実装して、そのクラス内でのデータの保存先を指定してもらう必要があります。
 *     ++++++ PartialStore実装クラス内Load()絶対例 ++++++
 *     bool hoge = store.GetBool("HOGEKEY");
 *     ++++++ PartialStore実装クラス内Save()絶対例 ++++++
 *     store.Set("HOGEKEY", true);
 */
public class SaveDataManager : MonoBehaviour {

	private bool componentInited = false;	// コンポーネント初期化
	/// <summary>
	/// Non-null once the AutoSave coroutine has started, so that Init does not start a second one.
	/// </summary>
	public IEnumerator autoSaver = null;		// 自動セーブ作動用のコルーチン参照

	public bool autoInit = false;				// これがあると、DontDestroyOnLoadで二重になるので削除の必要アリ

    public bool autoSaving = true;
    /// <summary>
    /// With the default of 10, the AutoSave coroutine calls Save every 10 seconds.
    /// </summary>
    public float autoSaveIntervalSec = 10;

    public bool autoLoad = false;
    private bool autoLoaded = false; // これ以上ロードさせないためのフラグ

    /// <summary>
    /// Save does nothing until this is set, either by Load or by the failover path in
    /// InitComponent.
    /// </summary>
    private bool firstLoaded = false;

	/// <summary>
	/// Load and Save visit the components in list order.
	/// </summary>
	public List<PartialStore> partialStores = new List<PartialStore>();


	private PLStore plStore = null;
	private NormalStore normalStore = null;
	/// <summary>
	/// Holds PLStore first and NormalStore second, which is the order Save writes them in.
	/// </summary>
	private List<MyStore> stores = null;


	/*
	 * デバッグログ
	 */
	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	public static void LOG(string str, string prefix = "SDManager: ") {
		// Because of the Conditional attribute, calls to LOG are removed at compile time unless
		// LOCAL_DEBUG is defined.
		Debug.Log(prefix + str);
	}


	/**
	 * Awake時に呼ばれるコンポーネント初期化処理
	 * ※注意：Initより先に他のインスタンスに使われる可能性がある箇所なので、Initはここに追加してはならない。
	 */
	private void InitComponent() {
		if(! componentInited) {
			
			normalStore = new NormalStore();
			stores = new List<MyStore>();
			
			PreviewLabs.PlayerPrefs.EnableEncryption(true);	// 暗号化オン

			try {
				PreviewLabs.PlayerPrefs.Init();
				plStore = new PLStore();
				
			} catch (System.Exception e) {
				// 古いプラグインから update した場合に繰り返し失敗するので、落ちるときは自動ロギング+データ削除で回避する。

				// 来たらアナリティクスに送る
				Dictionary<string, object> extra = new Dictionary<string, object>();
				extra.Add("functionName", "SaveDataManager.cs::InitComponent() PLStore FailOver!");
				extra.Add("exception", e.ToString());
				Utils.SendCustomEventToAnalytics("ERROR", extra);

				Debug.LogWarning("warning: pls failover start. ");

				// きたらストアデータ削除（PlayerPrefs削除）して、
				// パーシャルストアからデータを読み込んでプラグインストアに全部突っ込む。
				PreviewLabs.PlayerPrefs.DeleteAll();
				// Failover: after the PreviewLabs data is deleted and the store reinitialized,
				// every component reloads from the Unity prefs, and those values are written into
				// the new encrypted store and flushed.
				PreviewLabs.PlayerPrefs.Flush();
				PreviewLabs.PlayerPrefs.Init();
				plStore = new PLStore();

				// 1. normalStore（ＯＳ直結）にデータがあった場合は反映させてから、
				foreach(PartialStore p in partialStores) {
					// Every component loads before any of them saves, so the values written below
					// are the ones read from NormalStore.
					p.Load(normalStore);
				}

				// 2. plStoreにデータを反映。暗号化は即座に反映
				// データ入手→保存
				foreach(PartialStore p in partialStores) {
					p.Save(plStore);
				}
				// 保存
				plStore.Finish();

				Debug.LogWarning("warning: pls failover finish. ");

				// シーンが始まるとSaveが呼ばれそうなので、1ロード終わらせておく
				this.firstLoaded = true;
			}

			// plを優先
			stores.Add(plStore);
			stores.Add(normalStore);
				
			componentInited = true;
		}
	}


	/**
	 * ほかの初期化関数と同等扱い
	 */
	public void Init() {
		// コンポーネント重複共有の場合失敗する
		
		InitComponent();

		if(autoLoad && ! autoLoaded) {
			// Marked before loading, so autoLoad runs at most once per instance even if Init is
			// called again.
			autoLoaded = true;
			Load();
		}
		
		if(autoSaving && autoSaver == null) {
			autoSaver = AutoSave();
			StartCoroutine(autoSaver);
		}
	}
	
	/**
	 * 自動保存機能
	 */
	public IEnumerator AutoSave() {
		// Runs until the coroutine is stopped or the object stops running coroutines.
		while(true) {
			yield return new WaitForSeconds(autoSaveIntervalSec);
			Save();
		}
	}
	
	/**
	 * ロードを呼ぶ
	 */
	public void Load() {
		try {				
			foreach(PartialStore p in partialStores) {
				// If any component throws here, every component, including those already loaded,
				// reloads from NormalStore.
				p.Load(plStore);
			}
		}
		catch(System.Exception) {
			foreach(PartialStore p in partialStores) {
				p.Load(normalStore);
			}
		}
		firstLoaded = true;
	}
	
	/**
	 * 保存を呼ぶ
	 */
	public void Save() {
		if(! firstLoaded) {
			// ロードさせる前に暗号化データが抹消される可能性を予防する
			return;
		}

		// plを優先（index昇順
		foreach(MyStore store in stores) { 
			// Each store receives every component's values and then its Finish: PLStore flushes to
			// disk, and NormalStore's Finish does nothing.
			foreach(PartialStore p in partialStores) {
				p.Save(store);
			}
			store.Finish();
		}
	}




	/*
	 * データ保存場所の機能を共通化
	 */
	// これを使うクラスが持っているのでよい
	public interface IPartialStore {
		void Save(MyStore store);
		void Load(MyStore store);
	}

	// 継承用
	public abstract class PartialStore : MonoBehaviour, IPartialStore
	{
		public abstract void Save(MyStore store);
		public abstract void Load(MyStore store);
	}



	public abstract class MyStoreBase {
		
		/// <summary>
		/// Returns -1 and logs an error when the string is not a valid long; for example, "abc"
		/// gives -1.
		/// </summary>
		public long ParseLongPrefByString(string valStr) {
			long result = -1;
			
			try {
				result = long.Parse(valStr);
			}
			catch(System.Exception e) {
				Debug.LogError("SaveData.ParseLongPrefByStringKey() : パース失敗 : " + valStr + " : " + e.ToString());
			}
			
			return result;
		}
	}

	
	// これを使うクラスが持っているのでよい
	public interface MyStore {
		bool HasKey(string key);
		bool GetBool(string key);
		int GetInt(string key);
		long GetLong(string key);
		string GetString(string key);
		void Set(string key, bool val);
		void Set(string key, int val);
		void Set(string key, long val);
		void Set(string key, string val);
		void Finish();
	}
	

	// 通常のストア
	public class NormalStore : MyStoreBase, MyStore {

		public bool HasKey(string key) {
			return UnityEngine.PlayerPrefs.HasKey(key);
		}
		
		public bool GetBool(string key) {
			// Only a stored 1 reads as true; Set(bool) writes 1 or 0.
			return (GetInt(key) == 1) ? true : false;
		}
		public int GetInt(string key) {
			return UnityEngine.PlayerPrefs.GetInt(key);
		}
		public long GetLong(string key) {
			// Longs are stored as decimal strings; a missing key defaults to "-1", which parses to
			// -1.
			return ParseLongPrefByString(UnityEngine.PlayerPrefs.GetString(key, "-1"));
		}
		public string GetString(string key) {
			return UnityEngine.PlayerPrefs.GetString(key);
		}
		
		public void Set(string key, bool val) {
			UnityEngine.PlayerPrefs.SetInt(key, val ? 1 : 0);
		}
		public void Set(string key, int val) {
			UnityEngine.PlayerPrefs.SetInt(key, val);
		}
		public void Set(string key, long val) {
			// Unity's PlayerPrefs has no long setter, so the value is written as text and GetLong
			// parses it back.
			UnityEngine.PlayerPrefs.SetString(key, val.ToString());
		}
		public void Set(string key, string val) {
			UnityEngine.PlayerPrefs.SetString(key, val);
		}
		
		public void Finish() {
			// Noting to do.
		}
	}


	// plのストア
	public class PLStore : MyStoreBase, MyStore {
		
		public bool HasKey(string key) {
			return PreviewLabs.PlayerPrefs.HasKey(key);
		}
		
		public bool GetBool(string key) {
			return (GetInt(key) == 1) ? true : false;
		}
		public int GetInt(string key) {
			return PreviewLabs.PlayerPrefs.GetInt(key);
		}
		public long GetLong(string key) {
			return ParseLongPrefByString(PreviewLabs.PlayerPrefs.GetString(key, "-1"));
		}
		public string GetString(string key) {
			return PreviewLabs.PlayerPrefs.GetString(key);
		}

		public void Set(string key, bool val) {
			PreviewLabs.PlayerPrefs.SetInt(key, val ? 1 : 0);
		}
		public void Set(string key, int val) {
			PreviewLabs.PlayerPrefs.SetInt(key, val);
		}
		public void Set(string key, long val) {
			PreviewLabs.PlayerPrefs.SetString(key, val.ToString());
		}
		public void Set(string key, string val) {
			PreviewLabs.PlayerPrefs.SetString(key, val);
		}
		
		public void Finish() {
			// きちんと保存
			PreviewLabs.PlayerPrefs.Flush();
		}
	}
}
