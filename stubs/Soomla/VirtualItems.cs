// Stand-in for the Soomla store plug-in's economy model (outside code, namespace Soomla.Store): the store assets
// interface, virtual items, purchase types, market items, rewards and the not-found exception.
using System;
using System.Collections.Generic;

namespace Soomla.Store {
	public interface IStoreAssets {
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
	}

	public abstract class VirtualItem {
		public string Description;
		public string ItemId;
		public string ID { get { return ItemId; } }

		/// <summary>
		/// The name argument is dropped in this stub, unlike Soomla, whose items keep it as Name.
		/// </summary>
		protected VirtualItem(string name, string description, string itemId) {
			Description = description;
			ItemId = itemId;
		}
	}

	public class VirtualCurrency : VirtualItem {
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) {
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem {
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId) {
			PurchaseType = purchaseType;
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem {
		public int CurrencyAmount;
		public string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) {
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem {
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) {
		}
	}

	public class SingleUseVG : VirtualGood {
		public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) {
		}
	}

	public class EquippableVG : VirtualGood {
		public EquippableVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) {
		}
	}

	public class UpgradeVG : VirtualGood {
		public UpgradeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) {
		}
	}

	public class VirtualCategory {
		/// <summary>
		/// Both arguments are ignored in this stub, unlike Soomla, where a category keeps its name
		/// and good IDs.
		/// </summary>
		public VirtualCategory(string name, List<string> goodItemIds) {
		}
	}

	public abstract class PurchaseType {
	}

	/// <summary>Bought with real money through the billing stand-in (SoomlaStore.billingAnswersPaid).</summary>
	public class PurchaseWithMarket : PurchaseType {
		public MarketItem MarketItem;

		public PurchaseWithMarket(string productId, double price) {
			MarketItem = new MarketItem(productId, price);
		}
	}

	/// <summary>Bought with an amount of another virtual item (the coins).</summary>
	public class PurchaseWithVirtualItem : PurchaseType {
		public string TargetItemId;
		public int Amount;

		public PurchaseWithVirtualItem(string targetItemId, int amount) {
			TargetItemId = targetItemId;
			Amount = amount;
		}

		public int GetPrice() {
			return Amount;
		}
	}

	/// <summary>A product as the market describes it; until a refresh only ProductId and Price are known.</summary>
	public class MarketItem {
		public string ProductId;
		public double Price;
		public long MarketPriceMicros;
		public string MarketCurrencyCode;
		public string MarketPriceAndCurrency;
		public string MarketDescription;

		public MarketItem(string productId, double price) {
			ProductId = productId;
			Price = price;
		}
	}

	public abstract class Reward {
		public string ID;

		/// <summary>
		/// The name argument is dropped here, unlike Soomla's Reward, which keeps a Name.
		/// </summary>
		protected Reward(string id, string name) {
			ID = id;
		}

		/// <summary>Given once: kept in the store's saved data.</summary>
		public bool Owned { get { return StoreData.IsRewardOwned(ID); } }

		public bool Give() {
			if (Owned) return false;
			GiveReward();
			StoreData.SetRewardOwned(ID);
			return true;
		}

		protected abstract void GiveReward();
	}

	public class VirtualItemReward : Reward {
		public string AssociatedItemId;
		public int Amount;

		public VirtualItemReward(string id, string name, string associatedItemId, int amount) : base(id, name) {
			AssociatedItemId = associatedItemId;
			Amount = amount;
		}

		protected override void GiveReward() {
			StoreInventory.GiveItem(AssociatedItemId, Amount);
		}
	}

	public class VirtualItemNotFoundException : Exception {
		public VirtualItemNotFoundException(string lookupBy, string lookupVal)
			: base("Virtual item was not found when searching with " + lookupBy + "=" + lookupVal) {
		}
	}
}
