/*
 * Employee operations keyed by user Id, since an employee shares its Id with its user.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 员工服务
/// </summary>
public interface ISysEmpService
{
    Task AddOrUpdate(EmpInput input);

    Task DeleteEmpInfoByUserId(long userId);

    Task<EmpOutput> GetEmpInfo(long userId);

    Task<long> GetEmpOrgId(long userId);
}
