/*
 * Owns a fixed pool of characters and hands respawn timing to a RespawnLogic. The pool is created
 * on first access to charas from the current level's prefab. MyUpdate calls logic.RespawnCheck at
 * most once per interval, and SearchDisableCharaAndRespawn brings back the first hidden character.
 * The counters and the logic's own data are saved and loaded together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャラ復活ロジック
/// </summary>
public abstract class RespawnLogic : SaveDataManager.PartialStore
{
	/// <summary>
	/// ループにて一定間隔で呼ばれる。
	/// また、キャラ復活スピード変更などの際にも呼ばれる
	/// </summary>
	abstract public void RespawnCheck();

	/// <summary>
	/// バックグラウンドアプリ立ち上げのエサ化チェックもしたいので、
	/// 毎Update呼びたいメソッドも。
	/// </summary>
	public abstract void UpdateWhenUpdate();

	/// <summary>
	/// 次のチャージが満タンになるまで何秒かを返す。
	/// RespawnLogicで既にいい感じ計算済みなので、
	/// CharaManager系はこのメソッドを使うだけでOK
	/// </summary>
	abstract public float GetNextFullCharaSec();
}
public class CharaManager : SaveDataManager.PartialStore
{
	public RespawnLogic logic;
	public MainController mc;

	private List<Chara> _charas;
	public int maxCharactor = 10;
	/// <summary>
	/// リスポーンチェックの間隔
	/// </summary>
	public float respawnCheckIntervalSec = 1;
	/// <summary>
	/// 最後にリスポーンチェックした時刻
	/// </summary>
	float latestRespawnCheckSec = -1;

	#region エサ化
	[HideInInspector]
	public int deflateCount = 0;
	#endregion

	#region リスポーン
	/// <summary>
	/// リスポーン（エサ化以外でディセーブルから再表示）する度にアップする
	/// </summary>
	[HideInInspector]
	public int respawnCount=0;
	#endregion

	/// <summary>
	/// Builds maxCharactor instances once, from materialCharaLevels at index level - 1, so level 1
	/// uses index 0. Later changes to maxCharactor do not resize the pool.
	/// </summary>
	public List<Chara> charas
	{
		get
		{
			if (_charas == null)
			{
				this._charas = new List<Chara>();

				for (int i = 0; i < maxCharactor; i++)
				{
					var currentLevelMaterialCharaPrefab = mc.materialCharaLevels[mc.level - 1];
					var chara = Utils.CreateRTF2DInstance<Chara>(
						currentLevelMaterialCharaPrefab.gameObject,
						Utils.FindByCanvas("MainCanvas/MainScreen/gameRect/charactors"));

					// サイズは流石にMainで設定する
					// MainControllerの方でもサイズ設定してるからいいよね。多分・・・。
					chara.gameObject.transform.localScale = new Vector3(chara.size.x, chara.size.y, 1);

					chara.Name = "素材" + i;
					chara.mc = this.mc;
					_charas.Add(chara);
				}
			}
			return this._charas;
		}
	}

	/// <summary>
	/// level is 1-based like mc.level. Every character gets the new looks and is sent to wait.
	/// </summary>
	public void SetLevel(int level)
	{
		var prefabOfChara = mc.materialCharaLevels[level - 1];
		foreach (var chara in this.charas)
		{
			chara.SetupByPrefab(prefabOfChara);
			chara.SetWait();
		}
	}

	/// <summary>
	/// latestRespawnCheckSec is set to Time.time after each check, so checks are spaced by
	/// respawnCheckIntervalSec.
	/// </summary>
	public void MyUpdate()
	{
		if (Utils.IsTimeOver(latestRespawnCheckSec, respawnCheckIntervalSec))
		{
			this.logic.RespawnCheck();
			latestRespawnCheckSec = Time.time;
		}
	}

	public float GetNextFullCharaSec()
	{
		return logic.GetNextFullCharaSec();
	}

	/// <summary>
	/// Counts every state except disable, so initwait and dead characters are included.
	/// </summary>
	public int CountExistChara()
	{
		int count = 0;
		foreach (Chara chara in this.charas)
		{
			if (chara.state != Chara.State.disable)
				count++;
		}
		return count;
	}

	/// <summary>
	/// Returns the first disable character in pool order, or null if there is none.
	/// </summary>
	public Chara SearchDisableChara()
	{
		foreach (var chara in this.charas)
			if (chara.state == Chara.State.disable)
				return chara;

		return null;
	}

	/// <summary>
	/// 復活ウェイト状態のキャラを見つけたら復活させる。
	/// 見つからなければ何もしない。
	/// </summary>
	public void SearchDisableCharaAndRespawn()
	{
		Chara c = SearchDisableChara();
		if (c != null)
		{
			Chara.LOG("復活させました。name=" + c.gameObject.name);
			c.state = Chara.State.respawn;

			// リスポーンしたらカウントを上げる
			respawnCount++;
		}
	}

	/// <summary>
	/// ほぼ常に一定間隔で呼ばれる Mainthreadでキャラを蘇らせ/エサ化する場合に使用
	/// サブスレッドで復活/エサ化 処理を導入した際には、無ければ作るでOK
	/// </summary>
	public void UpdateWhenUpdate()
	{
		logic.UpdateWhenUpdate();
	}

	#region セーブ・ロード

	/// <summary>
	/// These keys must match Load. The logic writes its own data to the same store after them.
	/// </summary>
	public override void Save(SaveDataManager.MyStore store)
	{
		store.Set("deflateCount", deflateCount);
		store.Set("respawnCount", respawnCount);

		logic.Save(store);
	}

	public override void Load(SaveDataManager.MyStore store)
	{
		deflateCount = store.GetInt("deflateCount");
		respawnCount = store.GetInt("respawnCount");

		logic.Load(store);
	}
	#endregion

	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	public static void LOG(string str, string prefix = "CHARA: ")
	{
		UnityEngine.Debug.Log(prefix + str);
	}
}
