/*
 * Maps the gamedb.consumable_item table, where each row is a stack of a consumable that one user
 * holds. The context lists a user's stacks, fetches one stack by id and marks a stack as changed.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL {

    [Table("consumable_item", Schema = "gamedb")]
    public class ConsumableItem {
        [Key] public int id { get; set; }
        /// <summary>
        /// Left out of Newtonsoft.Json output, so serialized rows carry no owner id.
        /// </summary>
        [JsonIgnore] public int user_id { get; set; }
        public int consumable_item_data_id { get; set; }
        public int count { get; set; }
    }

    public class ConsumableItemSQL : SQL<ConsumableItem> {
        public override DbSet<ConsumableItem> table { get; set; }

        /// <summary>
        /// Only marks the entity as modified in the change tracker. Nothing is written until
        /// SaveChanges runs on this context.
        /// </summary>
        public void Update(ConsumableItem consumableItem) {
            table.Update(consumableItem);
        }

        public override List<ConsumableItem> SelectUid(int user_id) {
            return (from data in table
                    where data.user_id == user_id
                    select data).ToList();
        }

        /// <summary>
        /// Matches both owner and row id, so an id that belongs to another user yields null.
        /// </summary>
        public ConsumableItem SelectItem(int user_id, int consumable_item_id) {
            return (from data in table
                    where data.user_id == user_id && data.id == consumable_item_id
                    select data).FirstOrDefault();
        }
    }
}
