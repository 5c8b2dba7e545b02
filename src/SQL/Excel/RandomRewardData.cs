/*
 * Caches the random-reward sheet. init copies each Sheet row into a RandomRewardData keyed by the
 * row key. Callers then look up one row, take all rows, or collect every row that shares a group
 * number.
 */
using Server.Git;
using Server.System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Server.SQL.Excel
{
    public class RandomRewardData
    {
        [Key] public int index { get; set; }
        public int group { get; set; }
        public int reward { get; set; }
        public int prob { get; set; }
        public eRewardItemType reward_item_type { get; set; }
        public int return_count { get; set; }
    }

    public class RandomRewardDataExcel
    {
        public string sheetName = "RandomRewardData";

        private Dictionary<long, RandomRewardData> randomRewardData;


        public RandomRewardData getRandomRewardData(long key)
        {
            // Throws KeyNotFoundException for a key that init did not load.
            return randomRewardData[key];
        }

        public List<RandomRewardData> getRandomRewardData()
        {
            return randomRewardData.Values.ToList();
        }

        /// <summary>
        /// Scans every row on each call, so cost grows with the sheet. A group number with no rows
        /// gives an empty list, never null, and no order of rows is promised.
        /// </summary>
        public List<RandomRewardData> getRandomRewardDataGroup(int group)
        {
            List<RandomRewardData> groupRewardData = new List<RandomRewardData>();
            foreach (KeyValuePair<long, RandomRewardData> viewer in randomRewardData)
            {
                if (viewer.Value.group == group)
                {
                    groupRewardData.Add(viewer.Value);
                }
            }

            return groupRewardData;
        }

        public void init(Sheet data)
        {
            // Assigned before any row is read, so a failing cast leaves a partly filled dictionary
            // in place.
            randomRewardData = new Dictionary<long, RandomRewardData>();
            foreach (KeyValuePair<long, Dictionary<string, object>> viewer in data.dicViewer)
            {

                RandomRewardData addRandomRewardData = new RandomRewardData();


                // The dictionary keeps the full long key, while index holds the key narrowed to
                // int; the two match only while keys fit in an int.
                addRandomRewardData.index = (int)viewer.Key;
                addRandomRewardData.group = (int)viewer.Value["group"];
                addRandomRewardData.reward = (int)viewer.Value["reward"];
                addRandomRewardData.prob = (int)viewer.Value["prob"];
                // Unboxing needs the cell to hold an int or the enum itself.
                addRandomRewardData.reward_item_type = (eRewardItemType)viewer.Value["reward_item_type"];
                addRandomRewardData.return_count = (int)viewer.Value["return_count"];
                randomRewardData.Add(viewer.Key, addRandomRewardData);
            }
        }
    }
}
