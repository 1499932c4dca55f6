/*
 * Paging input carrying filter values for data hub API log records as plain strings. These include
 * the order number, project and interface codes, source and target systems, request URL, headers
 * and parameters, duration, raw and cleaned responses, and a success flag.
 */
namespace Norlavo.SYS.Application.Service.Dto
{
    public class DataHubApiLogWebInput : PageInputBase
    {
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
