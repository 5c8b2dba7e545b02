/*
 * Maps the gamedb.user account row with its nickname, gold, free cash and paid cash. The context
 * finds a user by uuid or mail and writes changes back. buyCash takes from free cash first and
 * from paid cash for the rest, and changes nothing when the total is short.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Server.System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Server.SQL {
    [Table("user", Schema = "gamedb")]
    public class User {
        /// <summary>
        /// id and mail are kept out of JSON, so uuid is the identifier that appears in serialized
        /// output.
        /// </summary>
        [JsonIgnore] [Key] public int id { get; set; }
        public string uuid { get; set; }
        [JsonIgnore] public string mail { get; set; }
        public string nickname { get; set; }
        public int gold { get; set; }
        public int free_cash { get; set; }
        public int pay_cash { get; set; }

        public bool buyCash(int buy) {

            if (buy == 0) {
                return true;
            }else {
                int free_cash = this.free_cash;
                int pay_cash = this.pay_cash;


                // Example: free 30, pay 50, buy 50 gives free -20. The shortfall of 20 comes off
                // pay, leaving free 0 and pay 30, and the method returns true. With buy 100, pay
                // ends at -20, so the method returns false and both fields stay unchanged.
                free_cash -= buy;

                if (free_cash < 0) {
                    pay_cash += free_cash;
                    free_cash = 0;
                }

                // The work is done on locals until this check, so a failed purchase never leaves a
                // partial deduction.
                if (pay_cash >= 0) {
                    this.free_cash = free_cash;
                    this.pay_cash = pay_cash;

                    return true;
                }
                return false;
            }
        }
    }

    public class UserSQL : SQL<User> {
        public override DbSet<User> table { get; set; }

        public User SelectUuid(string uuid) {
            // SingleOrDefault throws if two users share a uuid and returns null when none has it.
            return (from data in table
                    where data.uuid == uuid
                    select data).SingleOrDefault();
        }

        public User SelectMail(string mail) {
            return (from data in table
                    where data.mail == mail
                    select data).SingleOrDefault();
        }

        public void Update(User user) {

            // The user must already exist; a null here makes the property copies below throw.
            User saved = (from data in table
                         where data.id == user.id
                         select data).SingleOrDefault();

            // Only nickname and the three balances are copied, so the uuid and mail in the
            // argument are ignored. Nothing is saved until SaveChanges runs.
            saved.nickname = user.nickname;
            saved.gold = user.gold;
            saved.free_cash = user.free_cash;
            saved.pay_cash = user.pay_cash;

            table.Update(saved);
        }

        public override List<User> SelectUid(int user_id)
        {
            // Always returns null; look users up by uuid or mail instead.
            return null;
        }
    }
}
