/*
 * Lets a client check its data version. When the sent version equals ProtocolProcessor.version,
 * the response carries an empty payload; otherwise it carries ProtocolProcessor.cryptoData. Either
 * way the current version is returned so the client can store it.
 */
using Newtonsoft.Json;
using Server.System;
using Server.SQL;
using Server.Manager;

namespace Server.Service
{
    public class Downlode : AbstractService
    {
        DownlodeReq req = null;

        public override string Process()
        {
            if (req.version == ProtocolProcessor.version)
                return makeResp("");
            else
                return makeResp(ProtocolProcessor.cryptoData);
        }

        public override Protocol ProtocolValue() => Protocol.Downlode;

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<DownlodeReq>(json);
            return req;
        }

        string makeResp(string data)
        {
            DownlodeResp resp = new DownlodeResp();
            resp.data = data;
            resp.version = ProtocolProcessor.version;
            return resp.ToJson();
        }
    }
    public class DownlodeReq : Req
    {
        public string version;

        public override bool IsReceivedAllField()
        {
            return true;
        }

        /// <summary>
        /// Overrides GetRedis to true, as LoginReq also does; the other requests shown keep the
        /// base behavior.
        /// </summary>
        public override bool GetRedis()
        {
            return true;
        }
    }

    public class DownlodeResp : Resp
    {
        public string data;
        public string version;
    }
}
