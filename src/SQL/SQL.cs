/*
 * Base for every table context. Each subclass is its own DbContext over a single DbSet, connects
 * to PostgreSQL at Statics.SQL_URL and supplies SelectUid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.Collections.Generic;
using System.Linq;

namespace Server.SQL {
    public abstract class SQL<T> : DbContext where T : class {

        public abstract DbSet<T> table { get; set; }
        /// <summary>
        /// Options passed in from outside take precedence; the URL is used only when none are
        /// configured.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
            if (!optionsBuilder.IsConfigured)
                optionsBuilder.UseNpgsql(Statics.SQL_URL);
        }
        /// <summary>
        /// Only tracks the new row; SaveChanges must be called to insert it.
        /// </summary>
        public void Insert(T newData) {
            table.Add(newData);
        }

        public void Insert(List<T> newData) {
            table.AddRange(newData);
        }

        public List<T> Select() {
            return table.ToList();
        }

        public abstract List<T> SelectUid(int user_id);

        /// <summary>
        /// Every read of this property begins a new transaction, so read it once and keep the
        /// result.
        /// </summary>
        public IDbContextTransaction Transaction => this.Database.BeginTransaction();

    }
}
