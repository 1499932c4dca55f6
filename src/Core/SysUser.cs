using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Core;

/// <summary>
/// 用户表：账号在一个租户内唯一，密码为 MD5（32 位小写）
/// </summary>
public class SysUser : EntityTenant
{
    /// <summary>账号</summary>
    [Required, MaxLength(50)]
    public string Account { get; set; }

    /// <summary>密码（MD5）</summary>
    [Required, MaxLength(50)]
    public string Password { get; set; }

    /// <summary>昵称</summary>
    [MaxLength(50)]
    public string NickName { get; set; }

    /// <summary>姓名</summary>
    [MaxLength(50)]
    public string Name { get; set; }

    /// <summary>头像（文件Id）</summary>
    public string Avatar { get; set; }

    /// <summary>生日</summary>
    public DateTime? Birthday { get; set; }

    /// <summary>性别：1 男，2 女</summary>
    public int Sex { get; set; }

    /// <summary>邮箱</summary>
    [MaxLength(50)]
    public string Email { get; set; }

    /// <summary>手机</summary>
    [MaxLength(20)]
    public string Phone { get; set; }

    /// <summary>电话</summary>
    [MaxLength(20)]
    public string Tel { get; set; }

    /// <summary>最后登录IP</summary>
    [MaxLength(20)]
    public string LastLoginIp { get; set; }

    /// <summary>最后登录时间</summary>
    public DateTime? LastLoginTime { get; set; }

    /// <summary>账号类型</summary>
    public AdminType AdminType { get; set; } = AdminType.NotAdmin;

    /// <summary>状态</summary>
    public CommonStatus Status { get; set; } = CommonStatus.ENABLE;

    /// <summary>时区（如 Asia/Shanghai），登录时写入令牌</summary>
    [MaxLength(50)]
    public string Timezone { get; set; }

    /// <summary>集团用户：1 时可进入所有租户</summary>
    public int GroupUser { get; set; }

    /// <summary>员工信息（Id 相同）</summary>
    public SysEmp SysEmp { get; set; }
}
