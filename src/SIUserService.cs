/*
 * Reads, bulk-inserts and bulk-updates SysUser rows through one injected repository. Reads filter
 * by an expression the caller supplies. Inserts refuse the batch if any user lacks an Id. Updates
 * run inside an explicit transaction that is rolled back, with the error rethrown, on failure.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Norlavo.SYS.Application;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 租户外用户管理
/// </summary>
public class SIUserService : ISIUserService, ITransient, IPrivateDependency
{

	private readonly IRepository<SysUser> _sysUserRepository;

	public SIUserService(
		IRepository<SysUser> sysUserRepository
	)
	{
		_sysUserRepository = sysUserRepository;
	}

	/// <summary>
	/// 条件取用户 返回list SysUser对象
	/// </summary>
	/// <param name="expression">表达式条件</param>
	/// <returns></returns>
	public async Task<List<SysUser>> GetUserOutputByExpToListAsync(Expression<Func<SysUser, bool>> expression)
	{
		// Rows come from the repository's detached (untracked) query, so changes to the returned
		// objects are not saved by this context.
		var data = await _sysUserRepository.DetachedEntities.Where(expression).ToListAsync();
		return data.Adapt<List<SysUser>>();
	}
	/// <summary>
	/// 批量新增
	/// </summary>
	/// <param name="input"></param>
	/// <returns></returns>
	public async Task AddUserList(List<SysUser> input)
	{
		// A single zero Id rejects the whole batch before any insert; an empty list passes this
		// check.
		if (input.Any(a => a.Id == 0))
			throw Oops.Oh("对象中Id或主键列缺失,无法更新!");
		await _sysUserRepository.InsertAsync(input);
	}

	/// <summary>
	/// 提交修改
	/// </summary>
	/// <param name="input"></param>
	/// <returns></returns>
	public async Task UpdateUserList(List<SysUser> input)
	{
		var ef = Db.GetDbContext<SaasDbContextLocator>();
		using IDbContextTransaction trans = ef.Database.BeginTransaction();
		try
		{
			// UpdateNowAsync saves at once, so the commit below covers these writes.
			await _sysUserRepository.UpdateNowAsync(input);//修改数据
			trans.Commit();
		}
		catch (Exception)
		{
			// Rolling back and then rethrowing with a bare throw keeps the original exception and
			// stack for the caller.
			trans.Rollback();
			throw;
		}
	}
}
