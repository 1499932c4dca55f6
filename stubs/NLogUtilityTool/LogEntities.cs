// Stand-in for NLogUtilityTool (not served by any registry): the log rows it stores. Column names are
// the property names, as the log pages put them into SQL.
namespace NLogUtilityTool.Dto
{
    /// <summary>请求日志</summary>
    public class SystemRequestLog
    {
        public long Id { get; set; }
        public DateTime CreateTime { get; set; }
        public string Name { get; set; }
        public bool? Success { get; set; }
        public string Message { get; set; }
        public string Ip { get; set; }
        public string Location { get; set; }
        public string Browser { get; set; }
        public string Os { get; set; }
        public string Url { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public string ReqMethod { get; set; }
        public string Param { get; set; }
        public string Result { get; set; }
        public long? ElapsedTime { get; set; }
        public DateTime? RequestTime { get; set; }
        public string Account { get; set; }
        public long? TenantId { get; set; }
    }

    /// <summary>异常日志</summary>
    public class SystemExceptionLog
    {
        public long Id { get; set; }
        public DateTime CreateTime { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public string ExceptionName { get; set; }
        public string ExceptionMsg { get; set; }
        public string ExceptionSource { get; set; }
        public string StackTrace { get; set; }
        public string ParamsObj { get; set; }
        public DateTime? ExceptionTime { get; set; }
        public long? TenantId { get; set; }
    }

    /// <summary>数据变更日志</summary>
    public class SystemChangeLog
    {
        public long Id { get; set; }
        public DateTime CreateTime { get; set; }
        public string TableName { get; set; }
        public string SourceData { get; set; }
        public string TargetData { get; set; }
        public string ChangeType { get; set; }
        public string ChangeUser { get; set; }
        public string ChangeDate { get; set; }
    }

    /// <summary>接口调用日志</summary>
    public class ApiLog
    {
        public long Id { get; set; }
        public DateTime CreateTime { get; set; }
        public string OrderNum { get; set; }
        public string InterfaceCode { get; set; }
        public string RequestUrl { get; set; }
        public string RequestParam { get; set; }
        public string Response { get; set; }
        public string SuccessFlag { get; set; }
    }

    /// <summary>DataHub 接口日志</summary>
    public class DataHubApiLog
    {
        public long Id { get; set; }
        public DateTime CreateTime { get; set; }
        public string OrderNum { get; set; }
        public string PostData { get; set; }
        public string ProjectCode { get; set; }
        public string InterfaceCode { get; set; }
        public string FromSystem { get; set; }
        public string ToSystem { get; set; }
        public string RequestUrl { get; set; }
        public string RequestHead { get; set; }
        public string RequestParam { get; set; }
        public string RequestDuration { get; set; }
        public string Response { get; set; }
        public string CleanResponse { get; set; }
        public string SuccessFlag { get; set; }
    }
}
