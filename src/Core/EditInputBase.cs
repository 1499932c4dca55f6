namespace Norlavo.SYS.Core;

/// <summary>
/// 编辑输入：data 为要保存的对象
/// </summary>
public class EditInputBase<T>
{
    public T data { get; set; }
}
