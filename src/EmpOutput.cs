/*
 * Employee details for one user: the Id, the organization and the Ids of the positions held.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 员工信息
/// </summary>
public class EmpOutput
{
    public string Id { get; set; }

    public string OrgId { get; set; }

    public string OrgName { get; set; }

    public List<long> PosIdList { get; set; } = new List<long>();
}
