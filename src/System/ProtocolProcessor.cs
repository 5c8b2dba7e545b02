using Newtonsoft.Json.Linq;
using NLog;
using Server.Service;

namespace Server.System;

/// <summary>
/// POST / 의 처리: 암호화된 요청 json을 풀어 cmd 값의 서비스에 넘기고, 응답을 암호화해서 돌려준다.
/// </summary>
public static class ProtocolProcessor
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    private static readonly Crypto crypto = new Crypto();

    /// <summary>
    /// 클라이언트 데이터 버전, "" 이면 아직 정해지지 않음
    /// </summary>
    public static string version = "";

    /// <summary>
    /// 압축된 클라이언트 데이터
    /// </summary>
    public static string cryptoData;

    /// <summary>
    /// Services keep their request in a field, so each request gets a new object of the type.
    /// </summary>
    private static readonly Dictionary<Protocol, Type> services = new Dictionary<Protocol, Type>();

    public static void Init()
    {
        AbstractService[] list =
        {
            new AwakeTest(), new Downlode(), new Login(), new EquipChange(), new DeckChange(),
            new NicknameChange(), new BuyShopItem(), new BuyShopGacha(), new UseItem(), new UpdateStory()
        };
        foreach (AbstractService service in list)
            services[service.ProtocolValue()] = service.GetType();
    }

    public static async Task Process(HttpContext context)
    {
        string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        string resp;
        try
        {
            string json;
            Protocol? cmd;
            try
            {
                json = crypto.Decrypto(body);
                cmd = JObject.Parse(json)["cmd"]?.ToObject<Protocol>();
            }
            catch (Exception)
            {
                throw new RuntimeException("Crypto", Error.Crypto);
            }

            if (cmd == null || !services.TryGetValue(cmd.Value, out Type type))
                throw new RuntimeException("Not Found", Error.NotFound);

            AbstractService service = (AbstractService)Activator.CreateInstance(type);
            Req req = service.Requst(json);
            if (!req.IsReceivedAllField())
                throw new RuntimeException("Error Data", Error.ErrorData);
            if (!req.GetRedis())
                throw new RuntimeException("Null Session", Error.NullSession);

            resp = service.Process();
        }
        catch (RuntimeException e)
        {
            resp = new ErrorResp(e).ToJson();
            logger.Error("GetErrorResponse : " + resp);
        }
        catch (Exception e)
        {
            resp = new ErrorResp().ToJson();
            logger.Error("GetErrorResponse : " + e.ToString());
        }

        await context.Response.WriteAsync(crypto.Encrypto(resp));
    }
}
