using System.Linq.Expressions;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Bulk user access: filter SysUser with an expression, then update or add whole lists in one
    /// call.
    /// </summary>
    public interface ISIUserService
    {
        /// <summary>
        /// 表达式获得数据列表
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        Task<List<SysUser>> GetUserOutputByExpToListAsync(Expression<Func<SysUser, bool>> expression);

        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task UpdateUserList(List<SysUser> input);

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task AddUserList(List<SysUser> input);
    }
}
