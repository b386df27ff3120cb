// Stand-in for the Soomla store plug-in's event hub (outside code, Soomla.Store.StoreEvents): the static events
// the store raises. They are cleared on PlayerLoop.onReset, with the rest of the store's state.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Soomla.Store {
	public static class StoreEvents {
		public static Action OnSoomlaStoreInitialized;
		public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
		public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
		public static Action<int> OnUnexpectedStoreError;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static Action<PurchasableVirtualItem> OnMarketRefund;
		public static Action<PurchasableVirtualItem> OnItemPurchaseStarted;
		public static Action<PurchasableVirtualItem, string> OnItemPurchased;
		public static Action<EquippableVG> OnGoodEquipped;
		public static Action<EquippableVG> OnGoodUnEquipped;
		public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade;
		public static Action OnBillingSupported;
		public static Action OnBillingNotSupported;
		public static Action OnRestoreTransactionsStarted;
		public static Action<bool> OnRestoreTransactionsFinished;
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;
		public static Action<string> OnMarketItemsRefreshFailed;
		public static Action OnIabServiceStarted;
		public static Action OnIabServiceStopped;

		static StoreEvents() {
			StoreData.HookReset();
		}

		internal static void Clear() {
			foreach (var f in typeof(StoreEvents).GetFields(BindingFlags.Public | BindingFlags.Static)) f.SetValue(null, null);
		}
	}
}
