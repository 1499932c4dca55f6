using Microsoft.AspNetCore.Mvc;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 系统枚举类数据服务接口
    /// </summary>
    public interface ISysEnumDataService
    {
        /// <summary>
        /// 获取数据处理规则
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<dynamic> GetEnumDataList([FromQuery] EnumDataInput input);

        /// <summary>
        /// 根据码值域获取字段
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<dynamic> GetEnumDataListByField([FromQuery] QueryEnumDataInput input);
    }
}
