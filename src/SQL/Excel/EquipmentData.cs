/*
 * Caches the equipment sheet. init builds a dictionary from each Sheet row's key and its part
 * column, and the two getters then serve lookups by key or the full list.
 */
using Server.Git;
using Server.System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Server.SQL.Excel
{
    public class EquipmentData
    {
        [Key] public long index { get; set; }
        public int part { get; set; }

    }

    public class EquipmentDataExcel
    {
        public string sheetName = "EquipmentData";

        private Dictionary<long, EquipmentData> equipmentData;

        public EquipmentData getEquipmentData(long key)
        {
            // Unknown keys throw KeyNotFoundException; before init the dictionary is null.
            return equipmentData[key];
        }

        public List<EquipmentData> getEquipmentData()
        {
            return equipmentData.Values.ToList();
        }

        public void init(Sheet data)
        {
            equipmentData = new Dictionary<long, EquipmentData>();
            foreach (KeyValuePair<long, Dictionary<string, object>> viewer in data.dicViewer)
            {

                EquipmentData addEquipmentData = new EquipmentData();


                addEquipmentData.index = viewer.Key;
                // The cell must be a boxed int, otherwise the cast throws.
                addEquipmentData.part = (int)viewer.Value["part"];

                equipmentData.Add(viewer.Key, addEquipmentData);
            }
        }
    }
}
