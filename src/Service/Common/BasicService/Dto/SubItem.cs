/*
 * Plain data holder that pairs a numeric key with column key, column key name, table name and
 * table key strings.
 */
namespace Norlavo.SYS.Application.Service.Common.BasicService.Dto
{
    internal class SubItem
    {
        public long key { get; set; }

        public string ColumsKey { get; set; }
        public string ColumsKeyName { get; set; }
        public string TableName { get; set; }
        public string TableKey { get; set; }


    }
}
