/*
 * Holds the consumable-item sheet in memory. init turns each Sheet row into a ConsumableItemData
 * keyed by the row key, and the getters read from that dictionary, so init must run before any
 * getter.
 */
using Server.Git;
using Server.System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Server.SQL.Excel
{
    public class ConsumableItemData
    {
        [Key]
        public long index { get; set; }
        public string name { get; set; }
        public eItemType item_type { get; set; }
        public int reward { get; set; }

    }

    public class ConsumableItemDataExcel
    {
        public string sheetName = "ConsumableItemData";

        private Dictionary<long, ConsumableItemData> consumableItemData;

        public ConsumableItemData getConsumableItemData(long key)
        {
            // Throws KeyNotFoundException for an unknown key rather than returning null.
            return consumableItemData[key];
        }

        public List<ConsumableItemData> getConsumableItemData()
        {
            // Returns a new list on each call. Changing the list leaves the cache alone, but its
            // elements are the cached objects.
            return consumableItemData.Values.ToList();
        }

        public void init(Sheet data)
        {
            // Replaces the previous dictionary, so calling init again reloads the whole sheet.
            consumableItemData = new Dictionary<long, ConsumableItemData>();
            foreach (KeyValuePair<long, Dictionary<string, object>> viewer in data.dicViewer)
            {

                ConsumableItemData addConsumableItemData = new ConsumableItemData();


                addConsumableItemData.index = viewer.Key;
                addConsumableItemData.name = (string)viewer.Value["name"];
                // Each cast needs the cell to hold a boxed int (or the enum itself); any other
                // type throws InvalidCastException.
                addConsumableItemData.item_type = (eItemType)viewer.Value["item_type"];
                addConsumableItemData.reward = (int)viewer.Value["reward"];
                

                // Add throws if the same key appears twice.
                consumableItemData.Add(viewer.Key, addConsumableItemData);
            }
        }
    }
}
