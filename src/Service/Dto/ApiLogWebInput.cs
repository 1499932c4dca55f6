/*
 * Paging input for API log queries, adding an order number filter.
 */
namespace Norlavo.SYS.Application.Service.Dto
{
    public class ApiLogWebInput : PageInputBase
    {
        public string OrderNum { get; set; }
    }
}
