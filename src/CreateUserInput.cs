namespace Norlavo.SYS.Application;

/// <summary>
/// 由授权资料创建用户时的其它字段
/// </summary>
public class CreateUserInput
{
    public string Phone { get; set; }
}
