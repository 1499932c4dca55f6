namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 岗位工号关系服务接口
    /// </summary>
    public interface ISysEmpPosService
    {
        /// <summary>
        /// 添加工号岗位信息
        /// </summary>
        /// <param name="empId">工号id</param>
        /// <param name="posIdList">岗位id集合</param>
        /// <returns></returns>
        Task AddOrUpdate(long empId, List<long> posIdList);

        /// <summary>
        /// 删除当前用户的岗位
        /// </summary>
        /// <param name="empId"></param>
        /// <returns></returns>
        Task DeleteEmpPosInfoByUserId(long empId);

        /// <summary>
        /// 得到工号的岗位
        /// </summary>
        /// <param name="empId">工号id</param>
        /// <returns></returns>
        Task<List<EmpPosOutput>> GetEmpPosList(long empId);

        /// <summary>
        /// 是否有工号
        /// </summary>
        /// <param name="posId"></param>
        /// <returns></returns>
        Task<bool> HasPosEmp(long posId);
    }
}
