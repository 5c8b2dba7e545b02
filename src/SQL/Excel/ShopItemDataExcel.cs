/*
 * Turns a loaded Sheet into a dictionary of ShopItemData keyed by row key, so each row's price
 * type, price, reward and purchase limit can be looked up. init must run before either getter,
 * because the dictionary is created only there.
 */
using Server.Git;
using System.Collections.Generic;
using System.Linq;

namespace Server.SQL.Excel
{
    public class ShopItemDataExcel
    {
        Dictionary<long, ShopItemData> shopItemData;

        public ShopItemData getShopItemData(long key)
        {
            // An unknown key throws KeyNotFoundException instead of returning null.
            return shopItemData[key];
        }

        public List<ShopItemData> getShopItemData()
        {
            return shopItemData.Values.ToList();
        }

        public void init(Sheet data)
        {
            shopItemData = new Dictionary<long, ShopItemData>();
            foreach (KeyValuePair<long, Dictionary<string, object>> item in data.dicViewer)
            {
                ShopItemData shopItem = new ShopItemData();
                shopItem.index = (int)item.Key;
                // Cells are unboxed with direct casts, so a cell boxed as another numeric type
                // throws InvalidCastException.
                shopItem.buy_type = (eBuyType)item.Value["buy_type"];
                shopItem.buy = (int)item.Value["buy"];
                shopItem.reward = (int)item.Value["reward"];
                shopItem.buy_count = (int)item.Value["buy_count"];
                shopItemData.Add(item.Key, shopItem);
            }
        }
        public string sheetName = "ShopItemData";
    }
}
