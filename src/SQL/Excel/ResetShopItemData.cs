/*
 * Caches the resettable-shop sheet. init reads each Sheet row into a ResetShopItemData keyed by
 * the row key, and the getters return one row or all rows. ResetShopItem carries the same columns
 * per user.
 */
using Server.Git;
using Server.System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Server.SQL.Excel
{
    public class ResetShopItemData
    {
        [Key] public int index { get; set; }
        public string name { get; set; }
        public int shop_index { get; set; }
        public eBuyType buy_type { get; set; }
        public int buy { get; set; }
        public int reward { get; set; }
        public int buy_count { get; set; }
    }

    public class ResetShopItemDataExcel
    {
        public string sheetName = "ResetShopItemData";

        private Dictionary<long, ResetShopItemData> resetShopItemData;

        public ResetShopItemData getResetShopItemData(long key)
        {
            // Throws KeyNotFoundException when the key was never loaded.
            return resetShopItemData[key];
        }

        public List<ResetShopItemData> getResetShopItemData()
        {
            // Each call builds a new list, but its elements are the cached objects, so editing one
            // changes the cache.
            return resetShopItemData.Values.ToList();
        }

        public void init(Sheet data)
        {
            // Rebuilt from scratch on every init, so no earlier rows survive.
            resetShopItemData = new Dictionary<long, ResetShopItemData>();
            foreach (KeyValuePair<long, Dictionary<string, object>> viewer in data.dicViewer)
            {

                ResetShopItemData addResetShopItemData = new ResetShopItemData();


                // The row is keyed by the full long key, while index keeps the key narrowed to
                // int.
                addResetShopItemData.index = (int)viewer.Key;
                addResetShopItemData.name = (string)viewer.Value["name"];
                addResetShopItemData.shop_index = (int)viewer.Value["shop_index"];
                // Each cast must match the boxed cell type. A mismatch throws InvalidCastException
                // and stops the load, leaving the rows read so far in the new dictionary.
                addResetShopItemData.buy_type = (eBuyType)viewer.Value["buy_type"];
                addResetShopItemData.buy = (int)viewer.Value["buy"];
                addResetShopItemData.reward = (int)viewer.Value["reward"];
                addResetShopItemData.buy_count = (int)viewer.Value["buy_count"];
                // Duplicate keys throw from Add.
                resetShopItemData.Add(viewer.Key, addResetShopItemData);
            }
        }
    }
}
