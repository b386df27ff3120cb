/*
 * Respawns charas on a schedule of per-slot delays. Start expands respawnSecLeftCounts to
 * maxCharactor entries and builds their running sums. RespawnCheck compares the seconds since
 * respawnBaseTime, plus any boost credit, with those sums to find how many charas should exist,
 * then respawns the shortfall. UpdateWhenUpdate keeps moving respawnBaseTime to match the current
 * count, and only that base time is saved.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class RespawnLogicVer2_0_0 : RespawnLogic {
  [Header("開発用参照")]
  public CharaManager charaManager;
  public MainController mainController;
  private List<int> respawnSecLeftCountsFilled;
  private List<int> elapseSums;

  [Header("設定")]
  public List<int> respawnSecLeftCounts = new List<int>();
  private long respawnBaseTime = -1;
  private long boostStartUnixtime = -1;

  [Conditional("LOCAL_DEBUG")]
  public static void LOG( string str, string prefix="PL2.0.0: " ) {
    Debug.Log( prefix + str );
  }

  public List<int> TEST_respawnSecLeftCountsFilled {
    get { return respawnSecLeftCountsFilled; }
  }
  public List<int> TEST_elapseSums {
    get { return elapseSums; }
  }

  public void Start() {
    respawnSecLeftCountsFilled = GetRespawnSecLeftCountsFilled( charaManager.maxCharactor, respawnSecLeftCounts );
    elapseSums = GetElapsedSums( charaManager.maxCharactor, respawnSecLeftCountsFilled );
  }

  /// <summary>
  /// A zero or missing entry repeats the previous positive delay; for example, max 4 and [10, 0,
  /// 20] give [10, 10, 20, 20]. Leading zeros stay 0.
  /// </summary>
  private List<int> GetRespawnSecLeftCountsFilled( int max, List<int> secs ) {
    List<int> result = new List<int>();
    int prevSec = 0;
    for ( int i = 0; i < max; i++ ) {
      if ( ( secs.Count > i ) && ( secs[ i ] > 0 ) ) {
        prevSec = secs[ i ];
      }
      result.Add( prevSec );
    }
    return result;
  }

  /// <summary>
  /// Running totals; for example, [10, 10, 20, 20] gives [10, 20, 40, 60]. secs needs at least max
  /// entries.
  /// </summary>
  public static List<int> GetElapsedSums( int max, List<int> secs ) {
    List<int> result = new List<int>();
    int sum = 0;
    for ( int i = 0; i < max; i++ ) {
      sum += secs[ i ];
      result.Add( sum );
    }
    return result;
  }

  /// <summary>
  /// Adds the delays of the slots from existCount to the end. For example, [10, 10, 20, 20] with 2
  /// existing gives 40 seconds until full.
  /// </summary>
  public static int SumFillByBack( List<int> secs, int existCount ) {
    int fillSec = 0;
    for ( int i = secs.Count - 1; i >= existCount; i-- ) {
      fillSec += secs[ i ];
    }
    return fillSec;
  }

  public override float GetNextFullCharaSec() {
    return GetNextFullCharaSec( respawnSecLeftCountsFilled, charaManager.CountExistChara());
  }

  public static float GetNextFullCharaSec( List<int> secs, int existCount ) {
    return SumFillByBack( secs, existCount );
  }

  private int GetCurrentExistCountByBaseTime() {
    int boostSec = 0;
    if ( boostStartUnixtime != -1 ) {
      // Boost credit is the time since the boost began multiplied by the ratio truncated to int.
      // For example, 10 seconds at ratio 2 adds 20.
      boostSec = (int)( Utils.GetUnixTime() - boostStartUnixtime ) * (int)mainController.currentBoostRatio;
    }
    return GetCurrentExistCountByElapsedTime( elapseSums, (int)( Utils.GetUnixTime() - respawnBaseTime ) + boostSec );
  }

  /// <summary>
  /// Returns one more than the highest index whose sum is strictly below elapsed, or 0 when there
  /// is none. For example, sums [10, 20, 40, 60] give 2 for an elapsed of 25 and 1 for an elapsed
  /// of 20.
  /// </summary>
  public static int GetCurrentExistCountByElapsedTime( List<int> secs, int elapsed ) {
    for ( int i = secs.Count - 1; i >= 0; i-- ) {
      if ( secs[ i ] < elapsed ) {
        return ( i + 1 );
      }
    }
    return 0;
  }

  private int GetNextCharaSec( int count = -1 ) {
    if ( count == -1 ) {
      count = charaManager.CountExistChara();
    }
    if ( count >= charaManager.maxCharactor ) {
      return 0;
    }
    int elapsed = (int)( Utils.GetUnixTime() - respawnBaseTime );
    return ( elapseSums[ count ] - elapsed );
  }

  // 毎秒チェック：出現ロジックのためにリスポーン基準時間を計りなおす
  public override void UpdateWhenUpdate() {
    int existCount = charaManager.CountExistChara();
    if ( existCount < 2 ) {
      respawnBaseTime = Utils.GetUnixTime();
      return;
    }
    
    // With three charas existing and sums [10, 20, 40, 60], the base becomes now minus 20 seconds.
    respawnBaseTime = Utils.GetUnixTime() - elapseSums[ existCount - 2 ];
  }

  public override void RespawnCheck() {
    if ( respawnBaseTime == -1 ) {
      respawnBaseTime = Utils.GetUnixTime();
    }
    int existCount = charaManager.CountExistChara();
    if ( boostStartUnixtime == -1 ) {
      if ( (int)mainController.currentBoostRatio != 1 ) {
        boostStartUnixtime = Utils.GetUnixTime();
      }
    } else {
      if ( (int)mainController.currentBoostRatio == 1 ) {
        boostStartUnixtime = -1;
      }
    }
    if ( existCount == charaManager.maxCharactor ) {
      return;
    }
    // 現在出現人数を知る
    int endCount = GetCurrentExistCountByBaseTime();
    // When more charas exist than the schedule calls for, the difference is negative and nothing
    // respawns.
    int respawnCount = endCount - existCount;
    for ( int i = 0; i < respawnCount; i++ ) {
      charaManager.SearchDisableCharaAndRespawn();
    }
  }

  public override void Save(SaveDataManager.MyStore store) {
    store.Set( "respawnlogicver200_respawnBaseTime", respawnBaseTime );
  }

  public override void Load(SaveDataManager.MyStore store) {
    respawnBaseTime = store.GetLong( "respawnlogicver200_respawnBaseTime" );

    // A saved base time later than the current clock is pulled back to now.
    if ( respawnBaseTime > Utils.GetUnixTime() ) { // 未来チェック
      respawnBaseTime = Utils.GetUnixTime();
    }
  }
}
