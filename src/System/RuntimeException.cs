/*
 * An exception that carries an Error response code with its message, Error.RuntimeException by
 * default, so error responses can report a specific status.
 */
namespace Server.System;

/// <summary>
/// 커스텀 런타임 Exception, 응답 코드를 함께 전달
/// </summary>
public class RuntimeException : Exception
{
    /// <summary>
    /// 응답 코드
    /// </summary>
    public Error status;

    public RuntimeException(string message = "", Error status = Error.RuntimeException) : base(message)
    {
        this.status = status;
    }
}
