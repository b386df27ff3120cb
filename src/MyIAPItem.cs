/// <summary>
/// Holds the store's item ids and prices. MYCOIN_ITEM_ID and the three boost ids are the ids passed
/// to Soomla's StoreInventory.GiveItem when login bonuses and share rewards are granted. The
/// PRODUCT_ID strings name coin packs, each with a float default cost, and the ITEMCOST ints give
/// each boost's price.
/// </summary>
public static class MyIAPItem {
  public const string MYCOIN_ITEM_ID = "currency_my_coin"; // EconomyScene.cs の id に指定した文字列と同じにすること
  public const string PRODUCT_ID_COIN100 = "koumonsama_item001";
  public const string PRODUCT_ID_COIN300 = "koumonsama_item002";
  public const string PRODUCT_ID_COIN500 = "koumonsama_item003";
  public const string PRODUCT_ID_COIN1000 = "koumonsama_item004";
  public const float DEFAULT_COST_COIN100 = 100.0f;
  public const float DEFAULT_COST_COIN300 = 200.0f;
  public const float DEFAULT_COST_COIN500 = 300.0f;
  public const float DEFAULT_COST_COIN1000 = 1000.0f;
  public const string ITEM_ID_BOOST1 = "boost1"; // EconomyScene.cs の id に指定した文字列と同じにすること
  public const string ITEM_ID_BOOST2 = "boost2"; // EconomyScene.cs の id に指定した文字列と同じにすること
  public const string ITEM_ID_BOOST3 = "boost3"; // EconomyScene.cs の id に指定した文字列と同じにすること
  public const int ITEMCOST_BOOST1 = 100;
  public const int ITEMCOST_BOOST2 = 200;
  public const int ITEMCOST_BOOST3 = 300;
}
