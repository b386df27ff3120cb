/*
 * Holds the Inspector-edited login bonus settings: whether a missed day resets the streak, the
 * ordered daily reward list, and a weekday-to-reward table stored as a serialized list of pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoginBonusDef : MonoBehaviour {

	public bool resetWithDateInterval;

	public enum ItemType {
		NoItem,
		Coin,
		Boost1,
		Boost2,
		Boost3
	}
	public enum RewardType {
		Undefined,
		ContinuousDaily,
		DayOfWeek,
	}

	[Serializable()]
	public class Reward {
		public ItemType itemType;
		public int amount;
		/// <summary>
		/// Hidden because GetRewards sets it on the new Reward objects it returns, not on the
		/// configured entries.
		/// </summary>
		[HideInInspector()]
		public RewardType rewardType;
		public string Dump() {
			return "ItemType=" + itemType + "\namount="  + amount + "\nrewardType=" + rewardType;
		}
	}

	[Header("連続ログインボーナス")]
	public List<Reward> continuousRewardItems;


	[Header("曜日別ログインボーナス")]
	public RewardItemDOWPairTable dayOfWeekRewardItems;
	[Serializable()]
	public class RewardItemDOWPairTable : InspectableDictionaryBase<DayOfWeek, Reward, RewardItemDOWPair> {
	}
	[Serializable()]
	public class RewardItemDOWPair : InspectableKeyAndValue<DayOfWeek, Reward> {
		public RewardItemDOWPair(DayOfWeek key, Reward value) : base(key, value) {
		}
	}
}
