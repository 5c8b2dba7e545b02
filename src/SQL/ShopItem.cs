/*
 * Maps gamedb.shop_item, a record of a shop item a user bought along with its buy date. The
 * context lists a user's records, either all of them or those for one shop item.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL{ 
    [Table("shop_item", Schema = "gamedb")]
    public class ShopItem
    {
        [Key] public int id { get; set; }
        [JsonIgnore] public int user_id { get; set; }
        public int shop_item_data_id { get; set; }

        /// <summary>
        /// The two-argument SelectUid returns a list, so one user can hold several rows for the
        /// same shop item.
        /// </summary>
        public DateTime buy_date { get; set; }
    }

    public class ShopItemSQL : SQL<ShopItem>
    {
        public override DbSet<ShopItem> table {  get; set; }

        /// <summary>
        /// Marks the row modified only; persist it with SaveChanges.
        /// </summary>
        public void Update(ShopItem shopItem)
        {
            table.Update(shopItem);
        }

        public override List<ShopItem> SelectUid(int user_id)
        {
            return (from data in table
                    where data.user_id == user_id
                    select data).ToList();
        }

        /// <summary>
        /// Returns an empty list when the user has no row for that item.
        /// </summary>
        public List<ShopItem> SelectUid(int user_id, int shop_item_data_id){
            return (from data in table
                    where data.user_id == user_id && data.shop_item_data_id == shop_item_data_id
                    select data).ToList();
        }
    }
}
