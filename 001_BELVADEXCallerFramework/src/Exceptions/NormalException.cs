/*
 * Exception type that carries only a message, with no inner exception.
 */
using System;

namespace BELVADEX.Caller.Framework.Exceptions
{
    /// <summary>
    /// 可直接提示给用户的异常
    /// </summary>
    public class NormalException : Exception
    {
        public NormalException(string message) : base(message)
        {
        }
    }
}
