
/*
 * Turns a HelperInput into a list of BasicChartsDto chart data, asynchronously.
 */
namespace Norlavo.SYS.Application
{
    public interface IChartService
    {
        Task<List<BasicChartsDto>> ChartData(HelperInput input);
    }
}
