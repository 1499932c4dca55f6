/*
 * Returns a record's columns plus its template's name and type, and registers the Mapster mappings
 * that Add, Update, Get and List rely on.
 */
using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Application
{
    public class sysexecsqlOutput
    {
        /// <summary>
        /// 执行SQLID
        /// </summary>
        public long SqlActionId { get; set; }
        /// <summary>
        /// Page fills SqlActionName and SqlType from the joined template record; it never sets
        /// IsDynamicSql, so Page results carry 0 there.
        /// </summary>
        public string SqlActionName { get; set; }
        public int SqlType { get; set; }
        public int IsDynamicSql { get; set; }
        /// <summary>
        /// 执行SQL文
        /// </summary>
        public string SqlText { get; set; }
        /// <summary>
        /// 执行SQL说明
        /// </summary>
        public string SqlExeDesc { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 执行状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 耗费时间
        /// </summary>
        public long ExeTime { get; set; }
        /// <summary>
        /// 租户ID
        /// </summary>
        public long TenantId { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

    }

    /// <summary>
    /// Each ForType pair maps properties with matching names, so renaming a field on one side stops
    /// it being copied.
    /// </summary>
    public class sysexecsqlMapper : Mapster.IRegister
    {
        public void Register(Mapster.TypeAdapterConfig config)
        {
            config.ForType<AddsysexecsqlInput, sysexecsql>();
            config.ForType<UpdatesysexecsqlInput, sysexecsql>();
            config.ForType<sysexecsql, sysexecsqlOutput>();
        }
    }

}
