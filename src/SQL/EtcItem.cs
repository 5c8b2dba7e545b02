/*
 * Maps gamedb.etc_item, one counted stack per miscellaneous item a user holds. The context lists
 * stacks, fetches one and marks stacks as modified.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL
{

    [Table("etc_item", Schema = "gamedb")]
    public class EtcItem
    {
        [Key] public int id { get; set; }
        [JsonIgnore] public int user_id { get; set; }
        public int etc_item_data_id { get; set; }
        /// <summary>
        /// count is stored as given; no bounds are applied here.
        /// </summary>
        public int count { get; set; }
    }

    public class EtcItemSQL : SQL<EtcItem>
    {
        public override DbSet<EtcItem> table { get; set; }

        /// <summary>
        /// Queues the change only; SaveChanges must follow on this context.
        /// </summary>
        public void Update(EtcItem etcItem)
        {
            table.Update(etcItem);
        }

        public override List<EtcItem> SelectUid(int user_id)
        {
            return (from data in table
                    where data.user_id == user_id
                    select data).ToList();
        }

        /// <summary>
        /// Returns null both for a missing id and for an id owned by another user.
        /// </summary>
        public EtcItem SelectItem(int user_id, int etc_item_id)
        {
            return (from data in table
                    where data.user_id == user_id && data.id == etc_item_id
                    select data).FirstOrDefault();
        }
    }
}
