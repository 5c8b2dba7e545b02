/*
 * Changes the user's nickname after checking it against the default nickname and a character and
 * length rule. Cash set in dynamic data is charged, except on the first change away from the
 * default. Process sets the name on req.user, and makeResp calls SaveSQL, which writes the user
 * row, refreshes the UserInfo hash and commits.
 */
using Newtonsoft.Json;
using Server.Manager;
using Server.Scheduler;
using Server.SQL;
using Server.SQL.Excel;
using Server.System;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Server.Service
{
    public class NicknameChange : AbstractService
    {
        NicknameChangeReq req = null;

        void SaveSQL()
        {
            Statics.userSQL.Update(req.user);
            Dictionary<string, string> userInfo = new Dictionary<string, string>();
            userInfo.Add("nickname", req.user.nickname);
            userInfo.Add("gold", req.user.gold.ToString());
            userInfo.Add("free_cash", req.user.free_cash.ToString());
            userInfo.Add("pay_cash", req.user.pay_cash.ToString());
            Statics.redis.SetHash(userInfo, "UserInfo", req.user.id.ToString());
            Statics.userSQL.SaveChanges();
        }

        public override string Process()
        {
            User user = req.user;
            string newNick = req.newNickname;
            // Allows only Hangul syllables, ASCII letters, digits and whitespace; length is
            // checked separately.
            string pattern = "^[가-힣a-zA-Z0-9\\s]*$";
            string defaultNick = Statics.dynamicDataSQL.SelectName("defaultNick").value;
            // No one may take the default nickname, since holding it marks a user whose next
            // change is free.
            if (newNick == defaultNick)
            {
                throw new RuntimeException("Duplicate nickname", Error.ErrorData);
            }
            // Length must be 2 to 16 characters inclusive, and renaming to the current nickname is
            // refused.
            if (!Regex.IsMatch(newNick, pattern) || newNick.Length < 2 || newNick.Length > 16 || user.nickname == newNick)
            {
                throw new RuntimeException("Nickname not allowed", Error.ErrorData);
            }

            int nickChangeCash;
            if (user.nickname == defaultNick)
            {//첫변경
                nickChangeCash = 0;
            }
            else
            {
                // The price is parsed from dynamic data text; a non-numeric value throws
                // FormatException.
                nickChangeCash = Int32.Parse(Statics.dynamicDataSQL.SelectName("nicknameCash").value);
            }

            // The charge comes before the assignment, so a failed charge leaves the nickname
            // unchanged.
            if (!user.buyCash(nickChangeCash))
            {
                throw new RuntimeException("Cache shortage", Error.NoGold);
            }

            user.nickname = newNick;

            return makeResp(user);
        }

        public override Protocol ProtocolValue() => Protocol.NicknameChange;

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<NicknameChangeReq>(json);
            return req;
        }

        string makeResp(User user)
        {
            SaveSQL();

            NicknameChangeResp resp = new NicknameChangeResp();

            resp.nickname = user.nickname;
            // Free and paid cash are summed and narrowed to uint.
            resp.cash = (uint)(user.free_cash+user.pay_cash);

            return resp.ToJson();
        }
    }

    public class NicknameChangeReq : Req
    {
        public string newNickname;

        public override bool IsReceivedAllField()
        {
            if (uuid == "")
                return false;
            return true;
        }
    }

    public class NicknameChangeResp : Resp
    {
        public string nickname;

        public uint cash;
    }
}
