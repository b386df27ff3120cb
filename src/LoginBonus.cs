/*
 * Decides which login rewards to grant today from the last reward date, stored as a yyyyMMdd
 * integer, and the current streak count, using the settings in def. GetRewards returns early when
 * the stored date is in the future or is today. Otherwise it resets the streak after a missed day,
 * wraps it over the length of the daily list, and adds the daily reward plus any reward set for
 * the weekday.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoginBonus : MonoBehaviour {

	public LoginBonusDef def;

	public enum ResultType {
		Undefined,
		AlreadyRewarded,
		Backdated,
		RewardingNow
	}
	public class ResultSet {
		public ResultType resultType;
		public int nextContinuousDays;
		public List<LoginBonusDef.Reward> rewards = new List<LoginBonusDef.Reward> ();
		public string Dump() {
			return "resultType=" + resultType + " / rewards.Count=" + rewards.Count + " / nextContinuousDays=" + nextContinuousDays;
		}
	}

	// Use this for initialization
	void Start () {
		if (def == null) {
			throw new UnityException ("ログインボーナス定義が設定されていません！");
		}
	}

	public static int GetTodayYmdInt() {
		// A later day always gives a larger yyyyMMdd integer, so plain integer comparison orders
		// these dates.
		return int.Parse (DateTime.Now.ToString ("yyyyMMdd"));
	}
	public static int GetYesterdayYmdInt() {
		return int.Parse (DateTime.Now.AddDays(-1).ToString ("yyyyMMdd"));
	}
	public ResultSet GetRewards(int continuousDays, int latestRewardingYmdint) {
		return GetRewards (def, continuousDays, latestRewardingYmdint);
	}

	public static ResultSet GetRewards(LoginBonusDef def, int continuousDays, int latestRewardingYmdint, int dayOfWeekIntForTest = -1) {
		// One moment for today, yesterday and the weekday: midnight cannot pass between them.
		DateTime now = DateTime.Now;
		int today = int.Parse (now.ToString ("yyyyMMdd"));
		System.DayOfWeek dayOfWeek = now.DayOfWeek;
		// -1 means use the real weekday; any other value is cast straight to DayOfWeek, where 0 is
		// Sunday.
		if (dayOfWeekIntForTest != -1) {
			dayOfWeek = (System.DayOfWeek)dayOfWeekIntForTest;
		}

		//前回受取日 = 今日は何もしない
		if (latestRewardingYmdint > today) { //前回受取日 = future = そんな可能性はない
			return new ResultSet () {
				resultType = ResultType.Backdated,
			};
		}
		if(latestRewardingYmdint == today) { //前回受取日 = 今日 = もうもらってある
			return new ResultSet() {
				resultType = ResultType.AlreadyRewarded
			};
		}
		// A stored date of 0 means nothing was ever rewarded, so the streak passed in is kept.
		if (latestRewardingYmdint != 0 && def.resetWithDateInterval) { //初回でなく,インターバルによる途切れが有効かつ;
			if (latestRewardingYmdint != int.Parse (now.AddDays(-1).ToString ("yyyyMMdd"))) { //最終日 = 今日ではなくて昨日でもない = 途切れていてほしい時;
				continuousDays = 0; //日数を初日に戻す
			}
		}
		// With 7 daily entries, a count of 7 gives index 0 and 9 gives index 2. The daily list
		// must hold at least one entry for the modulo and the indexing below.
		if (continuousDays >= def.continuousRewardItems.Count) { //日数のカウントが日数設定の最大より大きい
			continuousDays %= def.continuousRewardItems.Count; //最初からにする
		}
		ResultSet result = new ResultSet ();
		result.rewards = new List<LoginBonusDef.Reward> (); //受取報酬一覧
		result.resultType = ResultType.RewardingNow;
		// The caller saves this as the next streak count; after a wrap it continues from the
		// wrapped index plus one.
		result.nextContinuousDays = continuousDays + 1;
		if (def.continuousRewardItems [continuousDays].itemType != LoginBonusDef.ItemType.NoItem) {
			result.rewards.Add (new LoginBonusDef.Reward () {
				rewardType = LoginBonusDef.RewardType.ContinuousDaily,
				itemType = def.continuousRewardItems [continuousDays].itemType,
				amount = def.continuousRewardItems [continuousDays].amount
			});

		};
		Dictionary<DayOfWeek, LoginBonusDef.Reward> rewards = def.dayOfWeekRewardItems.GetTable ();
		if (rewards.ContainsKey (dayOfWeek)) {
			result.rewards.Add (new LoginBonusDef.Reward () {
				rewardType = LoginBonusDef.RewardType.DayOfWeek,
				itemType = rewards [dayOfWeek].itemType,
				amount = rewards [dayOfWeek].amount
			});
		}
		return result;
	}

}
