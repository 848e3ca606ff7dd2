/*
 * An Exception subclass that adds nothing beyond a constructor taking only a message.
 */
using System;

/// <summary>
/// 业务异常：调用方按提示处理
/// </summary>
public class NoLogException : Exception
{
    public NoLogException(string message) : base(message)
    {
    }
}
