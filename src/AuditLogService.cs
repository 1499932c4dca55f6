/*
 * Records and queries audit-log rows through FreeSql, resolved from the service provider on every
 * call. LogAsync stores a client-supplied log under the current user and tenant. SaveLogAsync
 * builds a log from a typed change description for in-process callers, and is hidden from the API
 * by NonAction. Page turns a list of search conditions into parameterised WHERE clauses with
 * BuildDynamicQuery, then counts, pages and sorts newest first.
 */
using System.Text.RegularExpressions;
using Norlavo.SYS.Core.Dto;
using Norlavo.SYS.Core.Entity.Log;

namespace Norlavo.SYS.Application;

/// <summary>
/// 审计日志服务
/// </summary>
[ApiDescriptionSettings(Name = "AuditLog", Order = 100)]
[Route("api")]
public class AuditLogService : IAuditLogService, IDynamicApiController, ITransient
{
    /// <summary>
    /// The FreeSql instance is fetched from this provider inside each method rather than injected
    /// directly.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public AuditLogService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// 测试方法.
    /// </summary>
    /// <param name="dto"></param>
    /// <returns></returns>
    [AuditLog(EventType = EventTypeEnum.Add,Business ="日志",EntityName = nameof(AddAuditLogInput))]
    [HttpPost("AuditLog/test")]
    public async Task<string> Test(AddAuditLogInput dto)
    {
        return "ok";
    }

    /// <summary>
    /// 保存日志审计
    /// </summary>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    [HttpPost("AuditLog/log")]
    public async Task LogAsync(AuditLogInput inputDto)
    {
        try
        {
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            // Mapster copies the matching properties first, and the lines below then overwrite the
            // id, event type, operator, tenant and both timestamps, so client values for those are
            // ignored.
            var input = inputDto.Adapt<AuditLog>();
            input.Id = YitIdHelper.NextId();
            input.EventType = (int)inputDto.EventType;
            input.OpUserId = CurrentUserInfo.UserId;
            input.OpUserName = CurrentUserInfo.Name;
            input.Timestamp = DateTime.Now;
            input.CreateTime = DateTime.Now;
            input.TenantId = CurrentUserInfo.TenantId;
            await fsql.Insert(input).ExecuteAffrowsAsync();
        }
        catch(Exception ex)
        {
            // Only the message of the original exception is carried into the friendly exception,
            // so its type and stack are dropped.
            throw Oops.Bah(ex.Message);
        }
    }

    /// <summary>
    /// 获取日志审计分页列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("AuditLog/Page")]
    public async Task<PageResult<AuditLog>> Page(PageInputBase input)
    {
        var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
        var query = fsql.Select<AuditLog>();
        query = BuildDynamicQuery(query, input.SearchParameters);
        // Count runs on the filtered query before paging, so total covers every matching row and
        // not just the current page.
        var result = await query.Count(out long total)
            .Page(input.PageNo, input.PageSize)
            .OrderByDescending(x => x.CreateTime)
            .ToListAsync();
        PageResult <AuditLog> pageResult = new PageResult<AuditLog>();
        pageResult.Rows = result;
        pageResult.TotalRows = (int)total;
        // Example: 45 rows with PageSize 10 gives Ceiling(4.5) = 5 pages.
        pageResult.TotalPage = (int)Math.Ceiling((double)total / input.PageSize);
        pageResult.PageNo = input.PageNo;
        pageResult.PageSize = input.PageSize;
        return pageResult;
    }
    /// <summary>
    /// 使用此方法的前提是审计日志的entityname要与对应实体的类名要相同
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [NonAction]
    public async Task SaveLogAsync<T>(AuditLogDto<T> input)
    {
        try
        {
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            AuditLog log = new AuditLog();
            log.Id = YitIdHelper.NextId();
            log.EventType = (int)input.EventType;
            log.OpUserId = CurrentUserInfo.UserId;
            log.OpUserName = CurrentUserInfo.Name;
            log.Business = input.Business;
            log.Timestamp = DateTime.Now;
            log.CreateTime = DateTime.Now;
            log.ElapsedTime = 0;
            log.TenantId = CurrentUserInfo.TenantId;
            StringBuilder sb = new StringBuilder();
            // Add and Del entries read this property from the entity: "Value" when Business is
            // exactly 字典参数管理, otherwise "Name".
            var propertiesName = "字典参数管理" == input.Business ? "Value" : "Name";
            // The dashes appear only when the matching text is present: BeforeExp "A", name "x"
            // and AfterExp "B" give "A-x-B", while empty expansions give just "x".
            string BeExp = string.IsNullOrEmpty(input.BeforeExp) ? "" : input.BeforeExp + "-";
            string AfExp = string.IsNullOrEmpty(input.AfterExp) ? "" : "-" + input.AfterExp;
            switch (input.EventType)
            {
                case Core.Enum.EventTypeEnum.Add:
                    // The property value is read by reflection, so the entity must expose a string
                    // property with this name.
                    string addname = ReflectionUtil.GetPropertiesAndValues<string>(input.Entity!, propertiesName);
                    log.ChangAdd = BeExp+addname+AfExp;
                    sb.Append($"{input.EventType.GetDescription()}:{addname}");
                    break;
                case Core.Enum.EventTypeEnum.Edit:
                    log.ChangMid = BeExp + input.Description + AfExp;
                    sb.Append($"{input.EventType.GetDescription()}:{input.Description}");
                    break;
                case Core.Enum.EventTypeEnum.Del:
                    string delname = ReflectionUtil.GetPropertiesAndValues<string>(input.Entity!, propertiesName);
                    log.ChangDel = BeExp + delname + AfExp;
                    sb.Append($"{input.EventType.GetDescription()}:{delname}");
                    break;
                // Both batch types copy the caller's three change texts unchanged, without the
                // before and after text.
                case Core.Enum.EventTypeEnum.BatchAdd:
                    log.ChangAdd = input.ChangeAdd;
                    log.ChangMid = input.ChangeMid;
                    log.ChangDel = input.ChangeDel;
                    sb.Append($"{input.EventType.GetDescription()}:添加:{input.ChangeAdd};编辑:{input.ChangeMid};删除:{input.ChangeDel};");
                    break;
                case Core.Enum.EventTypeEnum.Batchedit:
                    log.ChangAdd = input.ChangeAdd;
                    log.ChangMid = input.ChangeMid;
                    log.ChangDel = input.ChangeDel;
                    sb.Append($"{input.EventType.GetDescription()}:添加:{input.ChangeAdd};编辑:{input.ChangeMid};删除:{input.ChangeDel};");
                    break;
                case Core.Enum.EventTypeEnum.CustomEvent:
                    log.ChangMid = input.Description;
                    sb.Append($"{input.EventType.GetDescription()}:{input.Description}");
                    break;
            }
            // An EventType that matches no case leaves the change columns unset and the
            // description empty, but the row is still inserted.
            log.Description = sb.ToString();
            await fsql.Insert(log).ExecuteAffrowsAsync();
        }
        catch (Exception)
        {
        }
    }

    private ISelect<T> BuildDynamicQuery<T>(ISelect<T> query, List<Condition> conditions) where T : class
    {
        // Only conditions that pass the field check take a number, so the names run p0, p1, … with
        // no gaps.
        int paramIndex = 0;
        foreach (Condition item in conditions)
        {
            // Upper-cases the first letter so a camelCase field such as "createTime" becomes the
            // property name "CreateTime".
            string field = string.IsNullOrWhiteSpace(item.Field) ? "" : item.Field.Trim().Substring(0, 1).ToUpper() + item.Field.Trim().Substring(1, item.Field.Trim().Length - 1); 
            // Fields are interpolated into SQL, so only plain identifiers matching this pattern
            // are used and any other condition is skipped.
            if (!string.IsNullOrEmpty(field) && Regex.IsMatch(field, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                string value = item.Value?.ToString();
                string paramName = "p" + paramIndex++;
                DateTime dt = DateTime.Now;
                //时间的查询采用
                string objTImeStr = DateTime.TryParse(value, out dt) ? "toDateTime64('" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "',3)" : "@" + paramName;

                switch (item.Op)
                {
                    // Equality and the LIKE variants always bind the raw value as a parameter,
                    // even when it parses as a date.
                    case QueryTypeEnum.Equal:
                        query = query.Where($"{field} = @{paramName}", ToParams(paramName, value));
                        break;
                    case QueryTypeEnum.NotEqual:
                        query = query.Where($"{field} <> @{paramName}", ToParams(paramName, value));
                        break;
                    case QueryTypeEnum.GreaterThan:
                        // The parameter is passed even when objTImeStr holds the date literal and
                        // the SQL does not reference it.
                        query = query.Where(field + " > " + objTImeStr, ToParams(paramName, value));
                        break;
                    case QueryTypeEnum.GreaterThanOrEqual:
                        query = query.Where(field + " >= " + objTImeStr, ToParams(paramName, value));
                        break;
                    case QueryTypeEnum.LessThan:
                        query = query.Where(field + " < " + objTImeStr, ToParams(paramName, value));
                        break;
                    case QueryTypeEnum.LessThanOrEqual:
                        query = query.Where(field + " <= " + objTImeStr, ToParams(paramName, value));
                        break;
                    case QueryTypeEnum.Like:
                        query = query.Where($"{field} LIKE @{paramName}", ToParams(paramName, "%" + value + "%"));
                        break;
                    case QueryTypeEnum.NotLike:
                        query = query.Where($"{field} NOT LIKE @{paramName}", ToParams(paramName, "%" + value + "%"));
                        break;
                    case QueryTypeEnum.RightLike:
                        // RightLike puts the wildcard before the value, so it matches text that
                        // ends with it, and LeftLike matches text that starts with it.
                        query = query.Where($"{field} LIKE @{paramName}", ToParams(paramName, "%" + value));
                        break;
                    case QueryTypeEnum.LeftLike:
                        query = query.Where($"{field} LIKE @{paramName}", ToParams(paramName, value + "%"));
                        break;
                }
            }
        }
        return query;
    }

    /// <summary>
    /// Wraps one name and value pair in a dictionary for FreeSql's Where(sql, parms) overload.
    /// </summary>
    private static Dictionary<string, object> ToParams(string name, object value)
    {
        return new Dictionary<string, object> { { name, value } };
    }
}
public class AuditLogInputDtos
{
}

/// <summary>
/// Adds the entity states from before and after the change to the fields of the base input.
/// </summary>
public class AuditLogInput : AddAuditLogInput
{

    public object BeforeEntity { get; set; }


    public object AfterEntity { get; set; }
}

public class AuditLogDto<T>
{
    [Required(ErrorMessage = "事件类型不能为空")]
    public EventTypeEnum EventType { get; set; }
    /// <summary>
    /// 前置说明
    /// </summary>
    public string? BeforeExp { get; set; }

    /// <summary>
    /// Appended after the change text with a leading dash.
    /// </summary>
    public string? AfterExp { get; set; }

    /// <summary>
    /// Compared with 字典参数管理 to choose which entity property names the change.
    /// </summary>
    public string Business { get; set; }

    /// <summary>
    /// Used only by the batch event types.
    /// </summary>
    public string? ChangeAdd { get; set; }

    public string? ChangeMid { get; set; }

    public string? ChangeDel { get; set; }

    /// <summary>
    /// Used as the change text for Edit and CustomEvent.
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// Required for Add and Del, since its name property is read by reflection.
    /// </summary>
    public T? Entity { get; set; }
}
