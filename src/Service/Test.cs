/*
 * Answers the Test protocol with an empty response whose status is Success, so a client can
 * confirm that a request carrying a uuid is processed end to end.
 */
using Newtonsoft.Json;
using Server.SQL;
using Server.System;

namespace Server.Service
{
    public class AwakeTest : AbstractService
    {
        AwakeTestReq req = null;

        public override string Process()
        {
            return makeResp();
        }

        public override Protocol ProtocolValue() => Protocol.Test;

        public override Req Requst(string json)
        {
            req = JsonConvert.DeserializeObject<AwakeTestReq>(json);
            return req;
        }

        string makeResp()
        {
            AwakeTestResp resp = new AwakeTestResp();

            resp.status = (int)Error.Success;

            return resp.ToJson();
        }
    }

    public class AwakeTestReq : Req
    {
        public override bool IsReceivedAllField()
        {
            // Only an empty uuid fails; a null uuid passes, since null does not equal
            // string.Empty.
            if (uuid == string.Empty)
                return false;
            return true;
        }
    }

    public class AwakeTestResp : Resp
    {
        
    }
}
