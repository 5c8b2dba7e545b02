/*
 * Row shape for a shop item sheet entry: its key plus its buy type, buy, reward and buy_count
 * values.
 */
using Server.Git;
using Server.System;
using System.ComponentModel.DataAnnotations;

namespace Server.SQL.Excel
{
    public class ShopItemData
    {
        [Key] public int index { get; set; }
        public eBuyType buy_type { get; set; }
        public int buy { get; set; }
        public int reward { get; set; }
        public int buy_count { get; set; }
    }
}
