namespace Norlavo.SYS.Application;

public class UserTypeOutput
{
    /// <summary>
    /// Ids here are strings, unlike the numeric Ids used by the input models.
    /// </summary>
    public string Id { get; set; }
    public string Account { get; set; }
    public string AdminType { get; set; }

    /// <summary>
    /// 是否超级管理员账号
    /// </summary>
    public bool IsSuperJTAccount { get; set; } = false;

    public string CreatedUserId { get; set; }
    public string CreatedUserName { get; set; }
}
