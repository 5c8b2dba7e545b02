/*
 * Handles the UseItem protocol: Requst parses the body into req, and Process answers without
 * reading it.
 */
using Newtonsoft.Json;
using Server.SQL;
using StackExchange.Redis;

using Server.System;

namespace Server.Service
{
    public class UseItem : AbstractService
    {
        private UseItemReq req;
        /// <summary>
        /// Nothing is consumed; every request gets an empty response.
        /// </summary>
        public override string Process()
        {
            return makeResp();
        }

        public override Protocol ProtocolValue()
        {
            return Protocol.UseItem;
        }

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<UseItemReq>(json);
            return req;
        }

        private string makeResp()
        {
            UseItemResp resp = new UseItemResp();

            return resp.ToJson();
        }
    }

    public class UseItemReq : Req
    {
        /// <summary>
        /// Only the session uuid is required; an empty uuid fails the check, and nothing else in
        /// the request is looked at.
        /// </summary>
        public override bool IsReceivedAllField()
        {
            if (uuid == string.Empty)
            {
                return false;
            }
            return true;
        }
    }

    public class UseItemResp : Resp
    {

    }
}
