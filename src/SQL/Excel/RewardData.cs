/*
 * Caches the reward sheet, where each row gives a reward item type, an item and a count. init
 * loads the Sheet rows into a dictionary keyed by row key, and the getters serve lookups from it.
 */
using Server.Git;
using Server.System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Server.SQL.Excel
{
    public class RewardData
    {
        [Key] public int index { get; set; }
        public eRewardItemType reward_item_type { get; set; }
        public int return_item { get; set; }
        public int return_count { get; set; }
    }

    public class RewardDataExcel
    {
        public string sheetName = "RewardData";

        private Dictionary<long, RewardData> rewardData;


        public RewardData getRewardData(long key)
        {
            // Unknown keys throw KeyNotFoundException. Before init the field is null, so any
            // getter throws NullReferenceException.
            return rewardData[key];
        }

        public List<RewardData> getRewardData()
        {
            return rewardData.Values.ToList();
        }

        public void init(Sheet data)
        {
            // The new dictionary is assigned before rows are read, so a failing cast leaves a
            // partly filled table in place.
            rewardData = new Dictionary<long, RewardData>();
            foreach (KeyValuePair<long, Dictionary<string, object>> viewer in data.dicViewer)
            {

                RewardData addRewardData = new RewardData();


                // index holds the row key narrowed to int.
                addRewardData.index = (int)viewer.Key;
                addRewardData.reward_item_type = (eRewardItemType)viewer.Value["reward_item_type"];
                addRewardData.return_item = (int)viewer.Value["return_item"];
                addRewardData.return_count = (int)viewer.Value["return_count"];
                rewardData.Add(viewer.Key, addRewardData);
            }
        }
    }
}
