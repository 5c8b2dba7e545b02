/*
 * Maps gamedb.dynamic_data, a name/value store not tied to any user. The context reads a row by
 * name or by id and overwrites a value in place.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL
{

    [Table("dynamic_data", Schema = "gamedb")]
    public class DynamicData
    {
        [Key] public long id { get; set; }
        public string name { get; set; }
        public string value { get; set; }
    }

    public class DynamicDataSQL : SQL<DynamicData>
    {

        public override DbSet<DynamicData> table { get; set; }

        /// <summary>
        /// SingleOrDefault throws if two rows share the name and returns null when none match.
        /// </summary>
        public DynamicData SelectName(string name)
        {
            return (from data in table
                    where data.name == name
                    select data).SingleOrDefault();
        }

        /// <summary>
        /// The int argument is widened to the long key.
        /// </summary>
        public DynamicData GetDataByIndex(int id)
        {
            return (from data in table
                    where data.id == id
                    select data).SingleOrDefault();
        }

        /// <summary>
        /// Unlike the Update methods of the other contexts, this one saves at once. An unknown id
        /// leaves the table untouched and reports nothing.
        /// </summary>
        public void Update(int id, string value)
        {
            DynamicData dynamicData = (from data in table
                                       where data.id == id
                                       select data).FirstOrDefault();

            if (dynamicData != null) {
                dynamicData.value = value;
                SaveChanges();
            }
        }

        /// <summary>
        /// Rows have no owner column, so this always returns null and callers must not enumerate
        /// the result.
        /// </summary>
        public override List<DynamicData> SelectUid(int user_id)
        {
            return null;
        }
    }
}
