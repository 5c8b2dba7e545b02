/*
 * Maps gamedb.reset_shop_item, a per-user shop offer that repeats the ResetShopItemData columns
 * and adds a count and an end_date. The context lists only the user's offers that are still open.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.SQL.Excel;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL {

    [Table("reset_shop_item", Schema = "gamedb")]
    public class ResetShopItem
    {
        [Key] public int id { get; set; }
        [JsonIgnore] public int user_id { get; set; }
        public int reset_shop_item_data_id { get; set; }

        public string name { get; set; }
        public int shop_index { get; set; }
        public eBuyType buy_type { get; set; }
        public int buy { get; set; }
        public int reward { get; set; }
        public int buy_count { get; set; }

        public int count { get; set; }
        /// <summary>
        /// end_date is compared with DateTime.UtcNow, so it has to be stored as UTC.
        /// </summary>
        public DateTime end_date { get; set; }
    }

    public class ResetShopItemSQL : SQL<ResetShopItem>
    {
        public override DbSet<ResetShopItem> table { get; set; }

        /// <summary>
        /// Marks the row modified; a later SaveChanges writes it.
        /// </summary>
        public void Update(ResetShopItem resetShopItem)
        {
            table.Update(resetShopItem);
        }

        public override List<ResetShopItem> SelectUid(int user_id) {
            // Rows whose end_date has passed are filtered out in the query. Expired offers never
            // reach callers even though they remain in the table.
            return (from data in table
                    where data.user_id == user_id 
                        && data.end_date > DateTime.UtcNow
                    select data).ToList();
        }
    }
}
