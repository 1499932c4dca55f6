/*
 * Plain data holder that carries one storage location's fields back to callers, with no checks of
 * its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Norlavo.SYS.Application
{
	//存储位置输出
	public class BasicStorageOutput_SYS
	{
		//编码
		public string Code { get; set; }

		//名称
		public string Name { get; set; }

		//类型
		public int Type { get; set; }

		//存储属性
		public int StorageAttri { get; set; }

		//所属组织
		public long SysOrgId { get; set; }

		//层数
		public int Layer { get; set; }

		//列数
		public int Columns { get; set; }

		//是否创网格坐标
		public bool IsCreData { get; set; }

		//行号
		public int RowNo { get; set; }

		//备注
		public string Remark { get; set; }

		/// <summary>
		/// Owning tenant's id; an unset value reads as zero.
		/// </summary>
		public long TenantId { get; set; }

		/// <summary>
		/// Record identifier, separate from the readable Code; also zero when unset.
		/// </summary>
		public long Id { get; set; }

		//扩展字段列
		public string ExtendField { get; set; } = null;
	}
}
