using Microsoft.AspNetCore.Mvc;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 业务单据编码管理接口
    /// </summary>
    public interface ISysAssNumService
    {
        /// <summary>
        /// 分页获取列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<PageResult<SysAssNum>> Page([FromQuery] SysAssNumSearch input);

        /// <summary>
        /// 得到列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<List<SysAssNumOutput>> List([FromQuery] SysAssNumInput input);

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Add(AddSysAssNumInput input);

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Update(UpdateSysAssNumInput input);

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Delete(DeleteSysAssNumInput input);

        /// <summary>
        /// 得到明细
        /// </summary>
        /// <returns></returns>
        Task<SysAssNumOutput> Get([FromQuery] QueryeSysAssNumInput input);

        /// <summary>
        /// 生成编码规则
        /// </summary>
        /// <param name="code"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        Task<string> GetCodedInfo(string code, string str = "");
    }
}
