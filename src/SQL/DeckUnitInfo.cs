/*
 * Maps gamedb.deck_unit_info, one row per unit a user owns, with its data id, six equipment slots
 * and experience. The context lists a user's units or fetches one unit that the user owns.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL {

    [Table("deck_unit_info", Schema = "gamedb")]
    public class DeckUnitInfo {
        [Key] public int id { get; set; }
        [JsonIgnore] public int user_id { get; set; }
        public int unit_data_id { get; set; }
        /// <summary>
        /// Six fixed equipment columns, slots 0 to 5.
        /// </summary>
        public int equip0_id { get; set; }
        public int equip1_id { get; set; }
        public int equip2_id { get; set; }
        public int equip3_id { get; set; }
        public int equip4_id { get; set; }
        public int equip5_id { get; set; }
        public int exp { get; set; }
    }

    public class DeckUnitInfoSQL : SQL<DeckUnitInfo> {
        public override DbSet<DeckUnitInfo> table { get; set; }

        public override List<DeckUnitInfo> SelectUid(int user_id) {
            return (from data in table
                    where data.user_id == user_id
                    select data).ToList();
        }

        /// <summary>
        /// Filters on user_id as well as id, so a unit id owned by someone else returns null
        /// instead of the row.
        /// </summary>
        public DeckUnitInfo SelectItem(int user_id, int unit_id) {
            return (from data in table
                    where data.user_id == user_id && data.id == unit_id
                    select data).FirstOrDefault();
        }

    }
}
