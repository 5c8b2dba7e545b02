/*
 * Maps gamedb.equipment, one row per piece of equipment a user owns. The context lists a user's
 * pieces, fetches one owned piece and marks a piece as modified for a later save.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL
{

    [Table("equipment", Schema = "gamedb")]
    public class Equipment
    {
        [Key] public int id { get; set; }
        [JsonIgnore] public int user_id { get; set; }
        public int equipment_data_id { get; set; }
        public int equip_unit { get; set; }
        public int rand_stats { get; set; }
    }

    public class EquipmentrSQL : SQL<Equipment>
    {
        public override DbSet<Equipment> table { get; set; }

        /// <summary>
        /// Only attaches the entity as modified; call SaveChanges on the same context to persist
        /// it.
        /// </summary>
        public void Update(Equipment equipment)
        {
            table.Update(equipment);
        }

        public override List<Equipment> SelectUid(int user_id)
        {
            return (from data in table
                    where data.user_id == user_id
                    select data).ToList();
        }

        /// <summary>
        /// Both conditions must hold, so a piece owned by another user comes back as null.
        /// </summary>
        public Equipment SelectItem(int user_id, int equipment_id)
        {
            return (from data in table
                    where data.user_id == user_id
                         && data.id == equipment_id
                    select data).FirstOrDefault();
        }
    }
}
