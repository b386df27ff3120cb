/*
 * While mainScreen is active, asks CharaManager to respawn one disabled chara at most once per
 * respawnIntervalSec. It keeps no saved state and reports -1 as the time until all charas are
 * present.
 */
using UnityEngine;

public class RespawnLogicVer0_1_0_firstTest : RespawnLogic {
  [Header("開発用参照")]
  public CharaManager charaManager;
  public GameObject mainScreen;
  [Header("設定")]
  public float respawnIntervalSec = 2;

  private float latestCheckSec = -1;

  public override void RespawnCheck() {
    if ( mainScreen.activeInHierarchy ) {
      if ( Utils.IsTimeOver( latestCheckSec, respawnIntervalSec ) ) {
        charaManager.SearchDisableCharaAndRespawn();
        latestCheckSec = Time.time;
      }
    }
  }
  public override void UpdateWhenUpdate() {
  }
  public override float GetNextFullCharaSec() {
    return -1;
  }

  public override void Save(SaveDataManager.MyStore store) {
  }
  public override void Load(SaveDataManager.MyStore store) {
  }
}
