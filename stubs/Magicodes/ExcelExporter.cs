// Stand-in for Magicodes.IE.Excel (not served by any registry): the Excel export its callers make,
// handed on to MiniExcel.
using MiniExcelLibs;

namespace Magicodes.ExporterAndImporter.Excel
{
    public class ExcelExporter
    {
        /// <summary>An .xlsx with a header row of property names and one row per item.</summary>
        public Task<byte[]> ExportAsByteArray<T>(ICollection<T> dataItems) where T : class, new()
        {
            using var stream = new MemoryStream();
            stream.SaveAs(dataItems);
            return Task.FromResult(stream.ToArray());
        }
    }
}
