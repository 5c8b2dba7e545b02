/*
 * Maps gamedb.deck_info, where each row holds one user's deck of a given deck_type as nine unit-id
 * slots. The context loads all decks of one user.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using NpgsqlTypes;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL {

    [Table("deck_info", Schema = "gamedb")]
    public class DeckInfo {
        [Key] public int id { get; set; }
        [JsonIgnore] public int user_id { get; set; }
        public int deck_type { get; set; }
        /// <summary>
        /// Slots 0 to 8 are separate columns, so a deck holds at most nine units and code that
        /// walks them must name each property.
        /// </summary>
        public int deck_unit0_id { get; set; }
        public int deck_unit1_id { get; set; }
        public int deck_unit2_id { get; set; }
        public int deck_unit3_id { get; set; }
        public int deck_unit4_id { get; set; }
        public int deck_unit5_id { get; set; }
        public int deck_unit6_id { get; set; }
        public int deck_unit7_id { get; set; }
        public int deck_unit8_id { get; set; }
    }

    public class DeckInfoSQL : SQL<DeckInfo> {
        public override DbSet<DeckInfo> table { get; set; }
        /// <summary>
        /// Returns an empty list, not null, when the user has no decks.
        /// </summary>
        public override List<DeckInfo> SelectUid(int user_id) {
            return (from data in table
                    where data.user_id == user_id
                    select data).ToList();
        }
    }
}
