/*
 * Loads and saves player progress through a MyStore using the Load and Save overrides, storing
 * each value under a fixed key. Experience, points and the two daily-bonus values live in XorInt
 * objects that are created on first access with value 0 and a per-field seed, and only their
 * encvalue is written. Used serials are spread over numbered keys. Reset clears part of this
 * progress together with two counters held by the MainController's charaManager.
 */
#define LOCAL_DEBUG

using System;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Store;
using static SaveDataManager;

[RequireComponent(typeof(MainController))]
public class MainSaveData : PartialStore {
	MainController _mainController;
	[HideInInspector] public int launchCount;
	[HideInInspector] public int exp_encvalue = 0;
	[HideInInspector] public int point_encvalue = 0;
	[HideInInspector] public List<string> usedSerials = new List<string> ();
	[HideInInspector] public bool lastAlternativeMutantSelected;
	[HideInInspector] public int interstitialExp;

	/// <summary>
	/// Each seed is read only when the matching XorInt getter first creates its object.
	/// </summary>
	int experienceSeed = 1234;
	int pointSeed = 2345;
	int dailyBonusSeed = 3456;
	int dailyBonusLastRewardedYmdIntSeed = 4567;



	/// <summary>
	/// Because of the Conditional attribute, calls to LOG are dropped at compile time unless
	/// LOCAL_DEBUG is defined, which the first line of this file does.
	/// </summary>
	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	public static void LOG(string str, string prefix = "MainSaveData: "){
		Debug.Log(prefix + str);
	}

	/// <summary>
	/// Looks up the MainController once and caches it; RequireComponent ensures one exists on the
	/// same GameObject.
	/// </summary>
	MainController mainController {
		get { 
			if(_mainController == null){
				_mainController = GetComponent<MainController>();
			}
			return _mainController;
		}
	}

	/// <summary>
	/// Created on first access with value 0, so reading it before Load, or when nothing was saved,
	/// still yields an object.
	/// </summary>
	XorInt _experience;
	public XorInt experience {
		get { 
			if(_experience == null) _experience = new XorInt(experienceSeed, 0);
			return _experience;
		}
		set { _experience = value;}
	}

	XorInt _point;
	public XorInt point {
		get { 
			if(_point == null) _point = new XorInt(pointSeed, 0);
			return _point;
		}
		set { _point = value;}
	}

	XorInt _dailyBonusContinuousDays;
	public XorInt dailyBonusContinuousDays {
		get { 
			if(_dailyBonusContinuousDays == null) _dailyBonusContinuousDays = new XorInt(dailyBonusSeed, 0);
			return _dailyBonusContinuousDays;
		}
		set { _dailyBonusContinuousDays = value;}
	}

	XorInt _dailyBonusLastRewardedYmdInt;
	public XorInt dailyBonusLastRewardedYmdInt {
		get { 
			if(_dailyBonusLastRewardedYmdInt == null) _dailyBonusLastRewardedYmdInt = new XorInt(dailyBonusLastRewardedYmdIntSeed, 0);
			return _dailyBonusLastRewardedYmdInt;
		}
		set { _dailyBonusLastRewardedYmdInt = value;}
	}

	public string uuid;


	public override void Load(MyStore store){
		uuid = store.GetString("uuid");
		if(string.IsNullOrEmpty(uuid)){
			uuid = System.Guid.NewGuid().ToString();
		}
		launchCount = store.GetInt("launchCount");
		int encValue = store.GetInt("experience_encvalue");
		// A stored 0 is treated as absent and leaves the freshly created XorInt untouched; the
		// same rule applies to the three values below.
		if(encValue != 0){
			experience.encvalue = encValue;
		}
		encValue = store.GetInt("point_encvalue");
		if(encValue != 0){
			point.encvalue = encValue;
		}
		encValue = store.GetInt("dailyBonusContinuousDays_encvalue");
		if(encValue != 0){
			dailyBonusContinuousDays.encvalue = encValue;
		}
		encValue = store.GetInt("dailyBonusLastRewardedYmdInt_encvalue");
		if(encValue != 0){
			dailyBonusLastRewardedYmdInt.encvalue = encValue;
		}
		// The stored interstitialExp goes to the ad manager rather than to this class's own
		// interstitialExp field, and Save reads it back from there.
		mainController.adManager.interstitialExp = store.GetInt("interstitialExp");
		usedSerials = new List<string> ();
		// Reads usedSerial0, usedSerial1 and so on until the first missing key, so a list saved
		// with three entries stops at usedSerial3.
		for (int i = 0; i < 99999; i++) {
			if (!store.HasKey ("usedSerial" + i)) {
				break;
			}
			usedSerials.Add (store.GetString ("usedSerial" + i));
		}
		lastAlternativeMutantSelected = store.GetBool ("lastAlternativeMutantSelected");
	}

	public override void Save(MyStore store){
		store.Set("uuid", uuid);
		store.Set("launchCount", launchCount);
		store.Set("experience_encvalue", experience.encvalue);
		store.Set("point_encvalue", point.encvalue);
		store.Set("dailyBonusContinuousDays_encvalue", dailyBonusContinuousDays.encvalue);
		store.Set("dailyBonusLastRewardedYmdInt_encvalue", dailyBonusLastRewardedYmdInt.encvalue);
		for (int i = 0; i < usedSerials.Count; i++) {
			store.Set ("usedSerial" + i, usedSerials [i]);
		}
		store.Set ("lastAlternativeMutantSelected", lastAlternativeMutantSelected);
		store.Set ("interstitialExp", mainController.adManager.interstitialExp);
	}

	/// <summary>
	/// Clears only experience, the alternative-mutant flag and the character manager's deflate and
	/// respawn counts; points, daily bonus, serials and uuid are kept.
	/// </summary>
	public void Reset(){
		lastAlternativeMutantSelected = false;
		experience.intvalue = 0;
		mainController.charaManager.deflateCount = 0;
		mainController.charaManager.respawnCount = 0;
	}
}
