/*
 * Keeps login sessions in Redis. A new login gets a fresh GUID mapped to the user id in the
 * LoginUsers hash. A first session also gets a UserInfo hash holding the user's fields and an
 * end_login time. GetUser and updateSession rebuild or touch that entry on later requests, and
 * Process drops sessions idle ten minutes or more.
 */
using System;
using System.Collections.Generic;
using NLog;
using Server.Service;
using Server.SQL;
using Server.System;
using StackExchange.Redis;


namespace Server.Scheduler
{
    public class SessionScheduler : Server.System.Scheduler
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Walks a copy of "LoginUsers" (session to user id), so removing a session does not
        /// disturb the walk.
        /// </summary>
        public override void Process()
        {
            Dictionary<string, string> loginUsers = Statics.redis.GetAllHash("LoginUsers");
            // end_login is written with DateTime.Now.ToString() and read back with DateTime.Parse,
            // both in the current culture, so that format must round-trip. Example: a last touch
            // at 10:00 and now 10:10 gives 10 minutes, so the session and its UserInfo are
            // removed.
            DateTime now = DateTime.Now;
            foreach (var loginUser in loginUsers)
            {
                string endLogin = Statics.redis.GetHash("end_login", "UserInfo", loginUser.Value);
                if ((now - DateTime.Parse(endLogin)).TotalMinutes >= 10)
                {
                    Statics.redis.RemoveHash(loginUser.Key, "LoginUsers");
                    Statics.redis.RemoveKey("UserInfo", loginUser.Value);
                }
            }
        }
        /// <summary>
        /// A user who already holds a session has that entry swapped for the new GUID and end_login
        /// refreshed, and the stored UserInfo is kept as it was. Only a first login writes the
        /// UserInfo snapshot.
        /// </summary>
        public static string addSession(User user)
        {
            string UUID = Guid.NewGuid().ToString();

            Dictionary<string, string> loginUsers = Statics.redis.GetAllHash("LoginUsers");

            logger.Info($"New User : {user.nickname}");
            foreach (var loginUser in loginUsers)
            {
                if (int.Parse(loginUser.Value) == user.id)
                {
                    Statics.redis.RemoveHash(loginUser.Key, "LoginUsers");
                    Statics.redis.SetHash(UUID, user.id.ToString(), "LoginUsers");
                    SessionScheduler.updateSession(UUID);

                    return UUID;
                }
            }

            Statics.redis.SetHash(UUID, user.id.ToString(), "LoginUsers");

            Dictionary<string, string> userInfo = new Dictionary<string, string>();
            userInfo.Add("id", user.id.ToString());
            userInfo.Add("uuid", user.uuid);
            userInfo.Add("mail", user.mail);
            userInfo.Add("nickname", user.nickname);
            userInfo.Add("gold", user.gold.ToString());
            userInfo.Add("free_cash", user.free_cash.ToString());
            userInfo.Add("pay_cash", user.pay_cash.ToString());
            // Gold and cash are copied as of login; GetUser returns these copies, not database
            // values.
            userInfo.Add("end_login", DateTime.Now.ToString());
            
            Statics.redis.SetHash(userInfo, "UserInfo", user.id.ToString());

            return UUID;
        }

        public static void updateSession(string UUID)
        {
            int UID = int.Parse(Statics.redis.GetHash(UUID, "LoginUsers"));
            Statics.redis.SetHash("end_login", DateTime.Now.ToString(), "UserInfo", UID.ToString());
        }

        /// <summary>
        /// Rebuilds the User from the UserInfo snapshot and counts the call as activity by
        /// refreshing end_login, which keeps Process from expiring the session.
        /// </summary>
        public static User GetUser(string UUID)
        {
            User user = new User();

            int UID = int.Parse(Statics.redis.GetHash(UUID, "LoginUsers"));
            Dictionary<string, string> userInfo = Statics.redis.GetAllHash("UserInfo", UID.ToString());

            user.id = int.Parse(userInfo["id"]);
            user.uuid = userInfo["uuid"];
            user.mail = userInfo["mail"];
            user.nickname = userInfo["nickname"];
            user.gold = int.Parse(userInfo["gold"]);
            user.free_cash = int.Parse(userInfo["free_cash"]);
            user.pay_cash = int.Parse(userInfo["pay_cash"]);

            Statics.redis.SetHash("end_login", DateTime.Now.ToString(), "UserInfo", UID.ToString());

            return user;
        }
    }
}
