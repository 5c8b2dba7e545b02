/*
 * Defines the contract each service meets: report its Protocol, turn JSON into a Req, check the
 * session, and return a response string. Resp serializes its own public fields to JSON with a
 * default Success status. ErrorResp takes status and message from a RuntimeException, or falls
 * back to a generic runtime error.
 */
using System.Threading.Channels;
using Newtonsoft.Json;
using Server.SQL;

namespace Server.System;

public abstract class AbstractService
{
    /// <summary>
    /// 서비스 프로토콜 값
    /// </summary>
    /// <returns></returns>
    public abstract Protocol ProtocolValue();

    /// <summary>
    /// 서비스의 메인 메소드
    /// </summary>
    /// <returns></returns>
    public abstract string Process();
    
    /// <summary>
    /// 유저로부터 받은 json 데이터를 Req 객체로 변환
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public abstract Req Requst(string json);

    /// <summary>
    /// 세션검증
    /// </summary>
    /// <returns></returns>
    public virtual bool Session(Req req)
    {
        // Only an empty uuid fails this base check; overrides can add stricter checks.
        if (req.uuid == "")
            return false;
        
        return true;
    }
}

public abstract class Resp
{
    /// <summary>
    /// 응답의 코드
    /// </summary>
    public int status = (int)Error.Success;

    /// <summary>
    /// 응답의 값을 결합하여 json형식으로 변환
    /// </summary>
    /// <returns></returns>
    public virtual string ToJson()
    {
        return JsonConvert.SerializeObject(this);   //제이슨 변환 -> 이 클래스의 값을 변경할경우 프로토콜도 변경해줘야함
    }
}

/// <summary>
/// 에러 응답
/// </summary>
public class ErrorResp : Resp
{
    /// <summary>
    /// 에러수신 메세지
    /// </summary>
    public string message;

    /// <summary>
    /// Thewar 커스텀 Exception 정의 값으로 응답
    /// </summary>
    /// <param name="ex">에러 내용, 응답 코드</param>
    public ErrorResp(RuntimeException ex)
    {
        // The message gets an "error : " prefix, so RuntimeException("no deck") gives "error : no
        // deck".
        this.status = (int)ex.status;
        this.message = "error : " + ex.Message;
    }

    /// <summary>
    /// 알 수 없는 에러로 응답
    /// </summary>
    public ErrorResp()
    {
        this.status = (int)Error.RuntimeException;
        this.message = "error : Unknown Error";
    }
}
