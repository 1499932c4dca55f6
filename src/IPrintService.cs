namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Two print paths: PrintData from a PrintInput, and BarTender printing from a PrintDto.
    /// </summary>
    public interface IPrintService
    {
        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<dynamic> PrintData(PrintInput input);

        /// <summary>
        /// BarTender打印
        /// </summary>
        /// <param name="printDto"></param>
        /// <returns></returns>
        Task<dynamic> BarTenderPrint(PrintDto printDto);
    }
}
