// Stand-in for the Soomla store plug-in's store, catalogue and inventory (outside code, namespace Soomla.Store):
// SoomlaStore, StoreInfo, StoreInventory. The virtual economy is real: balances and owned rewards are kept in a
// small file under Application.persistentDataPath. Market (real money) purchases go to a billing stand-in that
// answers unpaid unless a test sets SoomlaStore.billingAnswersPaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Soomla.Store {
	public static class SoomlaStore {
		/// <summary>Stand-in only, for tests: when true the billing stand-in pays market purchases. False after a reset.</summary>
		public static bool billingAnswersPaid;
		/// <summary>Stand-in only: how long an offline market refresh waits before it fails, in game seconds.</summary>
		public const float refreshTimeoutSec = 5f;

		static SoomlaStore() {
			StoreData.HookReset();
		}

		public static void Initialize(IStoreAssets storeAssets) {
			StoreInfo.SetStoreAssets(storeAssets);
			if (StoreEvents.OnSoomlaStoreInitialized != null) StoreEvents.OnSoomlaStoreInitialized();
		}

		/// <summary>The billing stand-in needs no service.</summary>
		public static void StartIabServiceInBg() {
		}

		/// <summary>
		/// Answers with market items built from the assets' own PurchaseWithMarket definitions (prices in yen).
		/// Offline it fails after refreshTimeoutSec, like a network timeout.
		/// </summary>
		public static void RefreshMarketItemsDetails() {
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				Later(refreshTimeoutSec, () => {
					if (StoreEvents.OnMarketItemsRefreshFailed != null) StoreEvents.OnMarketItemsRefreshFailed("network not reachable");
				});
				return;
			}
			var marketItems = new List<MarketItem>();
			foreach (var pvi in StoreInfo.Purchasables()) {
				var pm = pvi.PurchaseType as PurchaseWithMarket;
				if (pm == null) continue;
				double price = pm.MarketItem.Price;
				marketItems.Add(new MarketItem(pm.MarketItem.ProductId, price) {
					MarketPriceMicros = (long)Math.Round(price * 1000000),
					MarketCurrencyCode = "JPY",
					MarketPriceAndCurrency = "¥" + price.ToString("#,0", CultureInfo.InvariantCulture),
					MarketDescription = pvi.Description,
				});
			}
			if (StoreEvents.OnMarketItemsRefreshFinished != null) StoreEvents.OnMarketItemsRefreshFinished(marketItems);
		}

		/// <summary>The billing stand-in: the purchase starts, then is cancelled (unpaid) or, in tests, paid.</summary>
		internal static void BuyWithMarket(PurchasableVirtualItem pvi) {
			if (StoreEvents.OnMarketPurchaseStarted != null) StoreEvents.OnMarketPurchaseStarted(pvi);
			if (!billingAnswersPaid) {
				Debug.Log("Billing stand-in: purchase of " + pvi.ItemId + " not paid (cancelled)");
				if (StoreEvents.OnMarketPurchaseCancelled != null) StoreEvents.OnMarketPurchaseCancelled(pvi);
				return;
			}
			Debug.Log("Billing stand-in: purchase of " + pvi.ItemId + " paid");
			var pack = (VirtualCurrencyPack)pvi;
			StoreInventory.GiveItem(pack.CurrencyItemId, pack.CurrencyAmount);
			if (StoreEvents.OnMarketPurchase != null) StoreEvents.OnMarketPurchase(pvi, "", new Dictionary<string, string>());
		}

		class Runner : MonoBehaviour {
		}

		static void Later(float sec, Action action) {
			var go = new GameObject("SoomlaStore");
			go.AddComponent<Runner>().StartCoroutine(Wait(sec, action, go));
		}

		static IEnumerator Wait(float sec, Action action, GameObject go) {
			yield return new WaitForSeconds(sec);
			UnityEngine.Object.Destroy(go);
			action();
		}
	}

	public static class StoreInfo {
		public static List<VirtualCurrency> Currencies = new List<VirtualCurrency>();
		public static List<VirtualGood> Goods = new List<VirtualGood>();
		static List<VirtualCurrencyPack> packs = new List<VirtualCurrencyPack>();
		static Dictionary<string, VirtualItem> items = new Dictionary<string, VirtualItem>();

		internal static void SetStoreAssets(IStoreAssets assets) {
			Clear();
			Currencies.AddRange(assets.GetCurrencies());
			Goods.AddRange(assets.GetGoods());
			packs.AddRange(assets.GetCurrencyPacks());
			foreach (var c in Currencies) items[c.ItemId] = c;
			foreach (var g in Goods) items[g.ItemId] = g;
			foreach (var p in packs) items[p.ItemId] = p;
		}

		internal static void Clear() {
			Currencies.Clear();
			Goods.Clear();
			packs.Clear();
			items.Clear();
		}

		internal static VirtualItem Get(string itemId) {
			VirtualItem item;
			if (!items.TryGetValue(itemId, out item)) throw new VirtualItemNotFoundException("itemId", itemId);
			return item;
		}

		internal static IEnumerable<PurchasableVirtualItem> Purchasables() {
			foreach (var g in Goods) yield return g;
			foreach (var p in packs) yield return p;
		}
	}

	public static class StoreInventory {
		public static int GetItemBalance(string itemId) {
			StoreInfo.Get(itemId);
			return StoreData.GetBalance(itemId);
		}

		public static void GiveItem(string itemId, int amount) {
			var item = StoreInfo.Get(itemId);
			int balance = StoreData.GetBalance(itemId) + amount;
			StoreData.SetBalance(itemId, balance);
			RaiseBalanceChanged(item, balance, amount);
		}

		public static void TakeItem(string itemId, int amount) {
			var item = StoreInfo.Get(itemId);
			int balance = Math.Max(0, StoreData.GetBalance(itemId) - amount);
			StoreData.SetBalance(itemId, balance);
			RaiseBalanceChanged(item, balance, -amount);
		}

		/// <summary>True when the item's coin price is covered; market items are always affordable.</summary>
		public static bool CanAfford(string itemId) {
			var pvi = (PurchasableVirtualItem)StoreInfo.Get(itemId);
			var pwvi = pvi.PurchaseType as PurchaseWithVirtualItem;
			return pwvi == null || StoreData.GetBalance(pwvi.TargetItemId) >= pwvi.Amount;
		}

		/// <summary>
		/// A good priced in coins is bought here (an unaffordable one only logs "insufficient funds");
		/// a market item goes to the billing stand-in.
		/// </summary>
		public static void BuyItem(string itemId) {
			var pvi = (PurchasableVirtualItem)StoreInfo.Get(itemId);
			if (pvi.PurchaseType is PurchaseWithMarket) {
				SoomlaStore.BuyWithMarket(pvi);
				return;
			}
			var pwvi = (PurchaseWithVirtualItem)pvi.PurchaseType;
			if (StoreData.GetBalance(pwvi.TargetItemId) < pwvi.Amount) {
				Debug.Log("StoreInventory: insufficient funds to buy " + itemId);
				return;
			}
			if (StoreEvents.OnItemPurchaseStarted != null) StoreEvents.OnItemPurchaseStarted(pvi);
			TakeItem(pwvi.TargetItemId, pwvi.Amount);
			GiveItem(itemId, 1);
			if (StoreEvents.OnItemPurchased != null) StoreEvents.OnItemPurchased(pvi, "");
		}

		static void RaiseBalanceChanged(VirtualItem item, int balance, int amountAdded) {
			if (item is VirtualCurrency && StoreEvents.OnCurrencyBalanceChanged != null) {
				StoreEvents.OnCurrencyBalanceChanged((VirtualCurrency)item, balance, amountAdded);
			} else if (item is VirtualGood && StoreEvents.OnGoodBalanceChanged != null) {
				StoreEvents.OnGoodBalanceChanged((VirtualGood)item, balance, amountAdded);
			}
		}
	}

	/// <summary>Balances and owned rewards, in one file under Application.persistentDataPath (read again when that path changes).</summary>
	internal static class StoreData {
		static Dictionary<string, int> balances;
		static HashSet<string> rewards;
		static string loadedDir;
		static bool hooked;

		/// <summary>A reset stands for a new launch: events, catalogue, billing switch and loaded data are cleared.</summary>
		internal static void HookReset() {
			if (hooked) return;
			hooked = true;
			PlayerLoop.onReset += () => {
				StoreEvents.Clear();
				StoreInfo.Clear();
				SoomlaStore.billingAnswersPaid = false;
				balances = null;
			};
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "store.txt"); } }

		static void Load() {
			HookReset();
			if (balances != null && loadedDir == Application.persistentDataPath) return;
			loadedDir = Application.persistentDataPath;
			balances = new Dictionary<string, int>();
			rewards = new HashSet<string>();
			if (!File.Exists(FilePath)) return;
			foreach (var line in File.ReadAllLines(FilePath)) {
				var p = line.Split('\t');
				if (p[0] == "b") balances[p[1]] = int.Parse(p[2], CultureInfo.InvariantCulture);
				else if (p[0] == "r") rewards.Add(p[1]);
			}
		}

		static void Save() {
			var lines = new List<string>();
			foreach (var kv in balances) lines.Add("b\t" + kv.Key + "\t" + kv.Value.ToString(CultureInfo.InvariantCulture));
			foreach (var r in rewards) lines.Add("r\t" + r);
			File.WriteAllLines(FilePath, lines);
		}

		internal static int GetBalance(string itemId) {
			Load();
			int b;
			return balances.TryGetValue(itemId, out b) ? b : 0;
		}
		internal static void SetBalance(string itemId, int balance) {
			Load();
			balances[itemId] = balance;
			Save();
		}
		internal static bool IsRewardOwned(string rewardId) {
			Load();
			return rewards.Contains(rewardId);
		}
		internal static void SetRewardOwned(string rewardId) {
			Load();
			rewards.Add(rewardId);
			Save();
		}
	}
}
