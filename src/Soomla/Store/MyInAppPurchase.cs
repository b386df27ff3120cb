/*
 * Connects the game to the Soomla store. The constructor attaches handlers to StoreEvents, defines
 * a first-launch coin reward, initializes SoomlaStore with MyStoreAssets and starts the billing
 * service in the background. Initialization then proceeds through events: the market details are
 * refreshed, the refreshed items are copied into the coin packs, and the first-launch reward is
 * granted when due. An affordability map for the goods is built before inited is set and
 * onInitComplete runs. The other events either log or forward to optional actions registered
 * through the chainable Set methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Store;

namespace Soomla.Store
{
	public class MyInAppPurchase{
		Action onInitComplete;
		Action<string> onInitError;

		public MyStoreAssets storeAssets;
		MainController mc;
		public bool inited = false;
		/// <summary>
		/// Maps each good's ID to whether the current coins can buy it; it is null until
		/// setupItemsAffordability runs and is refreshed on every currency balance change.
		/// </summary>
		public Dictionary<string, bool> itemsAffordability;
		Reward firstLaunchReward;
		int marketItemRetryCount = 3;
		Action<int> onUnexpectedStoreErrorAction;
		Action<int> onCurrencyBalanceChangedAction;
		Action<PurchasableVirtualItem, string, Dictionary<string, string>> onMarketPurchaseAction;
		Action<PurchasableVirtualItem> onMarketPurchaseStartedAction;
		Action<PurchasableVirtualItem> onMarketPurchaseCancelledAction;
		Action onGoodBalanceChangedAction;
		public MyInAppPurchase(MainController mainController, int firstLaunchRewardCoin, Action onInitComplete = null, Action<string> onInitError = null){
			mc = mainController;
			if (onInitComplete != null) {
				this.onInitComplete = onInitComplete;
			}
			if (onInitError != null) {
				this.onInitError = onInitError;
			}

			// Handlers are attached before SoomlaStore.Initialize is called, so events raised from
			// initialization onward reach this object.
			StoreEvents.OnSoomlaStoreInitialized             += onSoomlaStoreInitialized;
			StoreEvents.OnCurrencyBalanceChanged             += onCurrencyBalanceChanged;
			StoreEvents.OnUnexpectedStoreError               += onUnexpectedStoreError;
			StoreEvents.OnMarketPurchase            += onMarketPurchase;
			StoreEvents.OnMarketRefund              += onMarketRefund;
			StoreEvents.OnItemPurchased                      += onItemPurchased;
			StoreEvents.OnGoodEquipped                       += onGoodEquipped;
			StoreEvents.OnGoodUnEquipped                     += onGoodUnequipped;
			StoreEvents.OnGoodUpgrade                        += onGoodUpgrade;
			StoreEvents.OnBillingSupported                   += onBillingSupported;
			StoreEvents.OnBillingNotSupported                += onBillingNotSupported;
			StoreEvents.OnMarketPurchaseStarted     += onMarketPurchaseStarted;
			StoreEvents.OnItemPurchaseStarted                += onItemPurchaseStarted;
			StoreEvents.OnGoodBalanceChanged                 += onGoodBalanceChanged;
			StoreEvents.OnMarketPurchaseCancelled   += onMarketPurchaseCancelled;
			StoreEvents.OnRestoreTransactionsStarted         += onRestoreTransactionsStarted;
			StoreEvents.OnRestoreTransactionsFinished        += onRestoreTransactionsFinished;
			StoreEvents.OnMarketItemsRefreshFinished += onMarketItemsRefreshFinished;
			StoreEvents.OnMarketItemsRefreshFailed   += onMarketItemsRefreshFailed;
			StoreEvents.OnIabServiceStarted 				 += onIabServiceStarted;
			StoreEvents.OnIabServiceStopped                  += onIabServiceStopped;

			// Grants firstLaunchRewardCoin of the currency_my_coin currency; its Owned flag keeps
			// it from being given twice.
			firstLaunchReward = new VirtualItemReward ("first-launch", "Give Money at first launch", "currency_my_coin", firstLaunchRewardCoin);

			storeAssets = new MyStoreAssets ();
			SoomlaStore.Initialize (storeAssets);
			SoomlaStore.StartIabServiceInBg ();

		}

		void LOG(string str){
			Debug.Log("myIAP : " + str);
		}

		public int coin{
			get{
				// MyStoreAssets defines a single currency, so index 0 is the coin.
				VirtualItem coinVC = StoreInfo.Currencies [0];
				return StoreInventory.GetItemBalance (coinVC.ItemId);
			}
		}

		/// <summary>
		/// Nothing is returned; outcomes reach this class through the event handlers below.
		/// </summary>
		public void Buy (string itemID){
			StoreInventory.BuyItem (itemID);
		}

		public void onUnexpectedStoreError(int errorCode){
			if (onUnexpectedStoreErrorAction != null) {
				onUnexpectedStoreErrorAction (errorCode);
			}
		}
		/// <summary>
		/// Like the other Set methods, this stores one action, replacing any earlier one, and
		/// returns this for chaining.
		/// </summary>
		public MyInAppPurchase SetOnUnexpectedStoreErrorAction(Action<int> act){
			onUnexpectedStoreErrorAction = act;
			return this;
		}

		/// <summary>
		/// Starts the market refresh, whose result arrives in onMarketItemsRefreshFinished or
		/// onMarketItemsRefreshFailed.
		/// </summary>
		public void onSoomlaStoreInitialized(){
			marketItemRetryCount = 3;
			SoomlaStore.RefreshMarketItemsDetails();
		}

		/// <summary>
		/// When the counter is above zero, a failure requests another refresh through
		/// onSoomlaStoreInitialized; onInitError receives the message on every failure.
		/// </summary>
		public void onMarketItemsRefreshFailed(string str){
			if (marketItemRetryCount > 0) {
				marketItemRetryCount--;
				onSoomlaStoreInitialized ();
			}
			if (onInitError != null) {
				onInitError ("エラー箇所 : onMarketItemsRefreshFailed() : " + str);
			}
		}

		public void onMarketItemsRefreshFinished(List<MarketItem> marketItems){
			// Replaces the MarketItem of each coin pack whose product ID matches a refreshed item.
			// GetCurrencyPacks builds a new array on each call, but its elements are the static
			// pack objects, so the assignment persists. The as cast relies on every pack being
			// bought through PurchaseWithMarket, which holds for all four.
			foreach (MarketItem item in marketItems) {
				foreach (VirtualCurrencyPack pack in storeAssets.GetCurrencyPacks()) {
					PurchaseWithMarket pm = pack.PurchaseType as PurchaseWithMarket;
					if (pm.MarketItem.ProductId == item.ProductId) {
						pm.MarketItem = item;
					}
				}
			}

			try {
				// The reward is given only when launchCount is exactly 1 and the reward is not
				// already owned. A VirtualItemNotFoundException here or in the affordability setup
				// is reported through onInitError and leaves inited false.
				if (mc.saveData.launchCount == 1 && !firstLaunchReward.Owned) {
					firstLaunchReward.Give ();
				}		
				setupItemsAffordability ();
			} catch (VirtualItemNotFoundException e) {
				if (onInitError != null) {
					onInitError ("エラー箇所 : onSoomlaStoreInitialized() try-catch" + e);
				}
			}
		}
		public void setupItemsAffordability(){
			// Rebuilds the map from StoreInfo.Goods; inited turns true and onInitComplete runs
			// only after the map is filled.
			itemsAffordability = new Dictionary<string, bool> ();
			foreach (VirtualGood vg in StoreInfo.Goods) {
				itemsAffordability.Add (vg.ID, StoreInventory.CanAfford (vg.ID));
			}
			inited = true;
			if (onInitComplete != null) {
				onInitComplete ();
			}
		}

		/// <summary>
		/// Rechecks every good, since any balance change can make an item affordable or
		/// unaffordable, then passes only the new balance to the registered action.
		/// </summary>
		public void onCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded){
			if (itemsAffordability != null) {
				// itemsAffordabilityのキーのリスト作成 (キーの集合に変更を加えるだけでまずいのでキーのリスト経由でやる)
				List<string> ids = new List<string> (itemsAffordability.Keys);
				foreach (string key in ids) {
					itemsAffordability [key] = StoreInventory.CanAfford(key);
				}
			}
			if (onCurrencyBalanceChangedAction != null) {
				onCurrencyBalanceChangedAction (balance);
			}
		}
		public MyInAppPurchase SetOnCurrencyBalanceChangedAction(Action<int> act){
			onCurrencyBalanceChangedAction = act;
			return this;
		}
		public void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
		{
			if (onMarketPurchaseAction != null) {
				onMarketPurchaseAction (pvi, payload, extra);
			}
		}
		public MyInAppPurchase SetOnMarketPurchaseAction(Action<PurchasableVirtualItem,string, Dictionary<string,string>> act){
			onMarketPurchaseAction = act;
			return this;
		}
		public void onMarketRefund(PurchasableVirtualItem pvi)
		{
			LOG ("onMarketRefund()");
		}
		public void onItemPurchased(PurchasableVirtualItem pvi, string payload)
		{
			LOG ("onItemPurchased() payload=" + payload);
		}
		public void onGoodEquipped(EquippableVG good)
		{
			LOG ("onGoodEquipped()");
		}
		public void onGoodUnequipped(EquippableVG good)
		{
			LOG ("onGoodUnequipped()");
		}
		public void onGoodUpgrade(VirtualGood good, UpgradeVG currentUpgrade)
		{
			LOG ("onGoodUpgrade()");
		}
		public void onBillingSupported()
		{
			LOG ("onBillingSupported()");
		}
		public void onBillingNotSupported()
		{
			LOG ("onBillingNotSupported()");
			// Reported as an initialization error; this handler leaves inited unchanged.
			if (onInitError != null) {
				onInitError ("エラー箇所 : onBillingNotSupported()に到達");
			}
		}
		public void onMarketPurchaseStarted(PurchasableVirtualItem pvi)
		{
			if (onMarketPurchaseStartedAction != null) {
				onMarketPurchaseStartedAction (pvi);
			}
		}
		public MyInAppPurchase SetOnMarketPurchaseStartedAction(Action<PurchasableVirtualItem> act){
			onMarketPurchaseStartedAction = act;
			return this;
		}
		public void onItemPurchaseStarted(PurchasableVirtualItem pvi)
		{
			LOG ("onItemPurchaseStarted()");
		}
		public void onMarketPurchaseCancelled(PurchasableVirtualItem pvi)
		{
			if (onMarketPurchaseCancelledAction != null) {
				onMarketPurchaseCancelledAction (pvi);
			}
		}
		public MyInAppPurchase SetOnMarketPurchaseCancelledAction(Action<PurchasableVirtualItem> act){
			onMarketPurchaseCancelledAction = act;
			return this;
		}
		public void onGoodBalanceChanged(VirtualGood good, int balance, int amountAdded)
		{
			if (onGoodBalanceChangedAction != null) {
				onGoodBalanceChangedAction ();
			}
		}
		public MyInAppPurchase SetOnGoodBalanceChangedAction(Action act){
			onGoodBalanceChangedAction = act;
			return this;
		}
		public void onRestoreTransactionsStarted() 
		{
			LOG ("onRestoreTransactionsStarted()");
		}
		public void onRestoreTransactionsFinished(bool success)
		{
			LOG ("onRestoreTransactionsFinished()");
		}
		public void onIabServiceStarted()
		{
			LOG ("onIabServiceStarted()");
		}
		public void onIabServiceStopped()
		{
			LOG ("onIabServiceStopped()");
		}

		/// <summary>
		/// Static catalog handed to SoomlaStore.Initialize: one coin currency, four coin packs
		/// bought with real money, three single-use boosts bought with coins, and one category that
		/// holds the boosts.
		/// </summary>
		public class MyStoreAssets : IStoreAssets {
			public MyStoreAssets() {}

			public static VirtualCurrency MYCOIN_CURRENCY = new VirtualCurrency(
				"Coin",
				"デフォルトの通貨定義です。",
				"currency_my_coin"
			);

			/// <summary>
			/// The pack's item ID equals its market product ID, which onMarketItemsRefreshFinished
			/// matches to swap in the refreshed market details; the MyIAPItem cost applies until
			/// that refresh.
			/// </summary>
			public static VirtualCurrencyPack COIN_100 = new VirtualCurrencyPack(
				"100coin",
				"100コインです。",
				"koumonsama_item001",		// id 課金用
				100,						// バンドル数
				MYCOIN_CURRENCY.ItemId,						// 通貨 id
				new PurchaseWithMarket("koumonsama_item001", MyIAPItem.DEFAULT_COST_COIN100)		// 課金パック。
			);

			public static VirtualCurrencyPack COIN_300 = new VirtualCurrencyPack(
				"300coin",
				"300コインです。",
				"koumonsama_item002",		// id 課金用
				300,						// バンドル数
				MYCOIN_CURRENCY.ItemId,						// 通貨 id
				new PurchaseWithMarket("koumonsama_item002", MyIAPItem.DEFAULT_COST_COIN300)		// 課金パック。
			);

			public static VirtualCurrencyPack COIN_500 = new VirtualCurrencyPack(
				"500coin",
				"500コインです。",
				"koumonsama_item003",		// id 課金用
				500,						// バンドル数
				MYCOIN_CURRENCY.ItemId,						// 通貨 id
				new PurchaseWithMarket("koumonsama_item003", MyIAPItem.DEFAULT_COST_COIN500)		// 課金パック。
			);

			public static VirtualCurrencyPack COIN_1000 = new VirtualCurrencyPack(
				"1000coin",
				"1000コインです。",
				"koumonsama_item004",		// id 課金用
				1000,						// バンドル数
				MYCOIN_CURRENCY.ItemId,						// 通貨 id
				new PurchaseWithMarket("koumonsama_item004", MyIAPItem.DEFAULT_COST_COIN1000)		// 課金パック。
			);

			/// <summary>
			/// Each boost is paid for with coins at its MyIAPItem cost, so its entry in
			/// itemsAffordability follows the coin balance.
			/// </summary>
			public static VirtualGood BOOST1 = new SingleUseVG(
				"boost1",
				"ブーストタイプ1",
				"boost1",
				new PurchaseWithVirtualItem(						// 課金
					MYCOIN_CURRENCY.ItemId,
					MyIAPItem.ITEMCOST_BOOST1
				)
			);

			public static VirtualGood BOOST2 = new SingleUseVG(
				"boost2",
				"ブーストタイプ2",
				"boost2",
				new PurchaseWithVirtualItem(						// 課金
					MYCOIN_CURRENCY.ItemId,
					MyIAPItem.ITEMCOST_BOOST2
				)
			);

			public static VirtualGood BOOST3 = new SingleUseVG(
				"boost3",
				"ブーストタイプ3",
				"boost3",
				new PurchaseWithVirtualItem(						// 課金
					MYCOIN_CURRENCY.ItemId,
					MyIAPItem.ITEMCOST_BOOST3
				)
			);

			public static VirtualCategory GENERAL_CATEGORY = new VirtualCategory 
			(
				"General", new List<string> { BOOST1.ItemId, BOOST2.ItemId, BOOST3.ItemId }
				);


			public int GetVersion() {
				return 2;
			}

			public VirtualCurrency[] GetCurrencies() {
				return new VirtualCurrency[]{MYCOIN_CURRENCY};
			}

			public VirtualGood[] GetGoods() {
				return new VirtualGood[]{BOOST1, BOOST2, BOOST3};
			}

			public VirtualCurrencyPack[] GetCurrencyPacks() {
				return new VirtualCurrencyPack[] {
					COIN_100,
					COIN_300,
					COIN_500,
					COIN_1000
				};
			}

			public VirtualCategory[] GetCategories() {
				return new VirtualCategory[] {
					GENERAL_CATEGORY
				};
			}



		}
   }
}
