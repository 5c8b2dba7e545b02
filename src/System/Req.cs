/*
 * Base request that carries the protocol, the session uuid and the resolved user. Subclasses
 * override IsReceivedAllField to check their fields. GetRedis fills user from SessionScheduler by
 * uuid and turns any exception into false.
 */
using Server.Scheduler;
using Server.SQL;

namespace Server.System;

public abstract class Req
{
    /// <summary>
    /// 유저로부터 받은 프로토콜 값  
    /// </summary>
    public Protocol cmd;
    
    /// <summary>
    /// uuid값, Redis, Process 등에 쓰이는 키 값, 서버에 의해 발급
    /// </summary>
    public string uuid;
    
    /// <summary>
    /// 유저 세션 정보, 서버가 의해 세션정보 대입
    /// </summary>
    public User? user;

    /// <summary>
    /// 런타임 에러용
    /// </summary>
    /// <returns></returns>
    public virtual bool IsReceivedAllField()
    {
        return true;
    }
    
    /// <summary>
    /// uuid 값을 이용해 세션에서 user를 대입하는 메소드
    /// </summary>
    /// <returns></returns>
    public virtual bool GetRedis()
    {
        try
        {
            this.user = SessionScheduler.GetUser(uuid);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
