/*
 * Respawns charas in two phases. While charaManager.respawnCount is at most maxCharactor, one
 * disabled chara returns every firstRespawnIntervalSec of game time, shortened by the boost ratio.
 * After that, each disabled chara returns respawnSec of Unix time after its latestDeflateUnixtime,
 * and those times are saved per chara index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

//リスポーン：charaの数n体につき、t秒に1体ずつ再出現ルール
public class RespawnLogicVer1_0_0 : RespawnLogic {
  [Header("開発用参照")]
  public CharaManager charaManager;
  public MainController mainController;

  [Header("設定")]
  public float respawnSec = 60;
  public float firstRespawnIntervalSec = 2;

  private float latestFirstRespawnsSec = -1;

  [Conditional("LOCAL_DEBUG")]
  public static void LOG( string str, string prefix="PL1.0.0: " ) {
    Debug.Log( prefix + str );
  }

  //毎回呼ぶ必要はない
  public override void RespawnCheck() {
    //全員出現中じゃない場合、最初のリスポーン処理
    if ( charaManager.respawnCount <= charaManager.maxCharactor ) {
      float current = Time.time;

      // Seconds until the next first-phase spawn. For example, a last spawn at 10.0 with interval
      // 2 and boost ratio 2 makes the spawn due at 11.0; it fires once d reaches zero.
      float d = latestFirstRespawnsSec + ( firstRespawnIntervalSec / mainController.currentBoostRatio ) - current;
      if ( d <= 0 ) {
        charaManager.SearchDisableCharaAndRespawn();
        latestFirstRespawnsSec = current;
      }
    } else {
      //全員出現中の場合、通常のリスポーン処理
      long currentUnix = Utils.GetUnixTime();
      foreach ( Chara chara in charaManager.charas ) {
        if ( chara.state == Chara.State.disable ) {
          // Both respawnSec and the boost ratio are cast to long before dividing. So 60 with ratio
          // 2 gives 30 seconds, and a ratio of 1.5 counts as 1.
          long d = chara.latestDeflateUnixtime + ( (long)( respawnSec ) / (long)( mainController.currentBoostRatio ) ) - currentUnix;
          if ( d <= 0 ) {
            chara.state = Chara.State.respawn;
            charaManager.respawnCount++;
          }
        }
      }
    }
  }

  //毎フレーム呼ばれる！
  public override void UpdateWhenUpdate() {
  }

  public override float GetNextFullCharaSec() {
    return GetNextFullCharaSec( charaManager.charas, charaManager.respawnCount, charaManager.maxCharactor, respawnSec, firstRespawnIntervalSec );
  }

  public static float GetNextFullCharaSec( List<Chara> charas, int respawnCount, int maxCharactor, float respawnSec, float firstRespawnIntervalSec ) {
    bool firstPhase = ( respawnCount <= maxCharactor );
    if ( firstPhase ) {
      // The first-phase estimate ignores the boost. For example, max 10, respawnCount 7 and
      // interval 2 give 6 seconds.
      int missingCount = maxCharactor - respawnCount;
      return( missingCount * firstRespawnIntervalSec );
    } else {
      long latestDeflateUnixtime = -1;

      foreach ( Chara chara in charas ) {
        if ( chara.isRespawnWait ) {
          if ( chara.latestDeflateUnixtime > latestDeflateUnixtime ) {
            latestDeflateUnixtime = chara.latestDeflateUnixtime;
          }
        }
      }
      // If no chara is waiting to respawn, 0 is returned. Otherwise the estimate below uses the
      // latest deflate time among waiting charas, without boost, clamped at 0.
      if ( latestDeflateUnixtime == -1 ) {
        // これ以上リスポーンしない
        return 0; 
      }

      float d = ( latestDeflateUnixtime + (long)respawnSec ) - Utils.GetUnixTime();
      if ( d < 0 ) {
        d = 0;
      }
      return d;
    }
  }

  /// <summary>
  /// Keys are "deflateUnixtime" plus the chara index, for indices 0 to maxCharactor - 1, so charas
  /// must hold at least that many entries.
  /// </summary>
  public override void Save(SaveDataManager.MyStore store) {
    for ( int i=0; i < charaManager.maxCharactor; i++ ) {
      store.Set( "deflateUnixtime" + i, charaManager.charas[ i ].latestDeflateUnixtime );
    }
  }
  public override void Load(SaveDataManager.MyStore store) {
    for ( int i=0; i < charaManager.maxCharactor; i++ ) {
      charaManager.charas[ i ].latestDeflateUnixtime = store.GetLong( "deflateUnixtime" + i );
    }
  }
}
