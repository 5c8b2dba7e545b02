/*
 * Maps gamedb.story_progress, which links a user to a story and a chapter. The context reads a
 * user's rows and marks a row as changed.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Server.SQL
{

    [Table("story_progress", Schema = "gamedb")]
    public class StoryProgress
    {
        [Key] public int id { get; set; }
        [JsonIgnore] public int user_id { get; set; }
        public int story_data_id { get; set; }
        public int chapter_data_id { get; set; }
    }

    public class StoryProgressSQL : SQL<StoryProgress>
    {
        public override DbSet<StoryProgress> table { get; set; }

        public void Update(StoryProgress storyProgress)
        {
            // Attaches the entity as modified without saving; SaveChanges on the same context
            // commits it.
            table.Update(storyProgress);
        }

        public override List<StoryProgress> SelectUid(int user_id)
        {
            // Returns every row of the user, an empty list when there are none.
            return (from data in table
                    where data.user_id == user_id
                    select data).ToList();
        }
    }
}
