/*
 * Declares the three logging entry points: a message, an exception, or an exception with two extra
 * texts.
 */
using System;

namespace Utility
{
    /// <summary>
    /// 错误处理对象的基类
    /// </summary>
    public abstract class ErrorBase
    {
        public abstract void SaveExceptionToLog(string errorMsg);
        public abstract void SaveExceptionToLog(Exception ex);
        public abstract void SaveExceptionToLog(Exception ex, string optitem1, string optitem2);
    }
}
