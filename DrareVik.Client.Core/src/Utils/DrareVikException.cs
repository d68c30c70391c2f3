using System;
using DrareVik.Client.Core.Utils;

namespace DrareVik.Client.Core.Utils
{
    /// <summary>
    /// 描述 DrareVik.Client 项目中的异常
    /// </summary>
    public class DrareVikException : Exception
    {
        /// <summary>
        /// 异常类型
        /// </summary>
        public EXType EXType;

        /// <summary>
        /// 初始化 DrareVikException 实例
        /// </summary>
        /// <param name="eXType">异常类型</param>
        /// <param name="message">异常消息</param>
        public DrareVikException(EXType eXType, string message) : base(message)
        {
            // Lets callers catch one exception type and branch on EXType.
            this.EXType = eXType;
        }
    }
}
