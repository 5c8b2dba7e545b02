/*
 * Handles the BuyShopGacha protocol. The request is deserialized and accepted without field
 * checks, and Process answers with an empty response whatever the request held.
 */
using Newtonsoft.Json;
using Server.SQL;
using Server.System;

namespace Server.Service
{
    public class BuyShopGacha : AbstractService
    {
        BuyShopGachaReq req = null;

        public override string Process()
        {
            return makeResp();
        }

        public override Protocol ProtocolValue() => Protocol.BuyShopGacha;

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<BuyShopGachaReq>(json);
            return req;
        }

        string makeResp()
        {
            BuyShopGachaResp resp = new BuyShopGachaResp();

            return resp.ToJson();
        }
    }

    public class BuyShopGachaReq : Req
    {
        public override bool IsReceivedAllField()
        {
            // Every request passes validation, since this request type declares no fields of its
            // own.
            return true;
        }
    }

    public class BuyShopGachaResp : Resp
    {
        
    }
}
