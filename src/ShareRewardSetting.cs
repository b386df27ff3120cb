/*
 * Asset holding the reward toggle, coin amount and cooldown in seconds.
 */
using UnityEngine;

public class ShareRewardSetting : ScriptableObject {
  public bool enableSocialConnectorReward = true;
  public int socialConnectReward = 30;
  public int socialConnectRewardInterval = 60 * 60 * 24; // 24時間
}
