/*
 * Pairs one Table header with its TableDetail lines; both start as empty objects, not null.
 */
using System.Collections.Generic;
using System.Reflection.Metadata;

namespace Norlavo.SYS.Application.Service.BasicTable.Dto
{
    public class TableModel
    {
        public Table Table { get; set; } = new Table();

        public List<TableDetail> TableDetails { get; set; } = new List<TableDetail>();
    }
}
