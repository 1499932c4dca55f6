using System.Collections.Generic;

namespace Norlavo.SYS.Application
{
	/// <summary>
	/// 事物sql实体
	/// </summary>
	public class InsertSqlDto
	{
		/// <summary>
		/// 主表表ID
		/// </summary>
		public long MasterId { get; set; }
		/// <summary>
		/// 主表主键，用于更新主表ID
		/// </summary>
		public string MasterKey { get; set; }
		/// <summary>
		/// 主表Sql
		/// </summary>
		public string MasterSql { get; set; }
		/// <summary>
		/// 从表Sql
		/// </summary>
		public List<string> DetailSql { get; set; }
	}
}
