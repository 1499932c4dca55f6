namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 兼职岗位工号关系服务接口
    /// </summary>
    public interface ISysEmpExtOrgPosService
    {
        /// <summary>
        /// 添加工号兼职岗位信息
        /// </summary>
        /// <param name="empId">工号id</param>
        /// <param name="extIdList">兼职部门岗位id集合</param>
        /// <returns></returns>
        Task AddOrUpdate(long empId, List<EmpExtOrgPosOutput> extIdList);

        /// <summary>
        /// 删除当前用户的兼职岗位
        /// </summary>
        /// <param name="empId"></param>
        /// <returns></returns>
        Task DeleteEmpExtInfoByUserId(long empId);

        /// <summary>
        /// 得到工号的兼职岗位
        /// </summary>
        /// <param name="empId">工号id</param>
        /// <returns></returns>
        Task<List<EmpExtOrgPosOutput>> GetEmpExtOrgPosList(long empId);

        /// <summary>
        /// 是否有工号兼职部门
        /// </summary>
        /// <param name="orgId">部门id</param>
        /// <returns></returns>
        Task<bool> HasExtOrgEmp(long orgId);

        /// <summary>
        /// 是否有工号兼职岗位
        /// </summary>
        /// <param name="posId">岗位id</param>
        /// <returns></returns>
        Task<bool> HasExtPosEmp(long posId);
    }
}
