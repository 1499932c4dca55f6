/*
 * Defines request and response shapes for tenant endpoints: a paging filter, add and update
 * payloads, id-only delete and query inputs, and two output types. Required attributes make model
 * validation reject a missing Name, AdminName or Email. The add and update inputs carry the same
 * fields, and the update input also gets an Id from BaseId.
 */
using System;
using System.Linq.Dynamic.Core;
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;
using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Application;

/// <summary>
/// Adds optional Name and Host filters to the paging fields of PageInputBase.
/// </summary>
public class TenantPageInput : PageInputBase
{
    public virtual string? Name { get; set; }

    public virtual string? Host { get; set; }
}

public class TenantAccount
{
    public string? AccountName { get; set; }
}
public class DataBaseInfo
{
    public string? ConnectionString { get; set; }
}
public class AddTenantInput
{
    /// <summary>
    /// Each Required message holds only the field's label, and that label is shown when validation
    /// fails.
    /// </summary>
    [Required(ErrorMessage = "公司名称")]
    public string Name { get; set; }

    [Required(ErrorMessage = "管理员名称")]
    public string AdminName { get; set; }

    public string Host { get; set; }
    public int TenantType { get; set; }

    public string Connection { get; set; }
    [Required(ErrorMessage = "电子邮箱")]
    public string Email { get; set; }

    public string Phone { get; set; }

    public string Schema { get; set; }

    public string ApiUrl { get; set; }

    public string Remark { get; set; }

    /// <summary>
    /// CreatedTime is a string on the inputs, while TenantOutput exposes it as a nullable DateTime.
    /// </summary>
    public string CreatedTime { get; set; }
}

/// <summary>
/// Declares no members of its own; the id to delete comes from BaseId.
/// </summary>
public class DeleteTenantInput : BaseId
{

}

public class UpdateTenantInput : BaseId
{
    [Required(ErrorMessage = "公司名称")]
    public string Name { get; set; }

    [Required(ErrorMessage = "管理员名称")]
    public string AdminName { get; set; }

    public string Host { get; set; }
    public int TenantType { get; set; }

    public string Connection { get; set; }
    [Required(ErrorMessage = "电子邮箱")]
    public string Email { get; set; }

    public string Phone { get; set; }

    public string Schema { get; set; }

    public string ApiUrl { get; set; }

    public string Remark { get; set; }

    public string CreatedTime { get; set; }
}

public class QueryTenantInput : BaseId
{

}

/// <summary>
/// Carries Code, which neither AddTenantInput nor UpdateTenantInput has.
/// </summary>
public class TenantOutput
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public string AdminName { get; set; }
    public string Host { get; set; }
    public int TenantType { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Schema { get; set; }
    public string ApiUrl { get; set; }
    public string Connection { get; set; }
    public string Remark { get; set; }
    public DateTime? CreatedTime { get; set; }
}
/// <summary>
/// Holds only the Id and Name of a tenant.
/// </summary>
public class TenantListOutput
{
    public long Id { get; set; }
    public string Name { get; set; }
}
