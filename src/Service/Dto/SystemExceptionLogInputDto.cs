using System;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Dto
{
    /// <summary>
    /// 租户异常日志输入参数
    /// </summary>
    public class SystemExceptionLogInputDto : PageInputBase
    {
        /// <summary>
        /// 用户账号
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类名称
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// 方法名
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// 异常名称
        /// </summary>
        public string ExceptionName { get; set; }

        /// <summary>
        /// 异常消息
        /// </summary>
        public string ExceptionMsg { get; set; }

        /// <summary>
        /// 异常源
        /// </summary>
        public string ExceptionSource { get; set; }

        /// <summary>
        /// 堆栈信息
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// 请求参数
        /// </summary>
        public string ParamsObj { get; set; }

        /// <summary>
        /// 异常时间
        /// </summary>
        public DateTime? ExceptionTime { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        public long? TenantId { get; set; }
    }
}
