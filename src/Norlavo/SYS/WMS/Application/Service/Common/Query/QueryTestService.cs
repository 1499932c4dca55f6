/*
 * Dynamic API controller registered as a transient private dependency; its constructor keeps the
 * injected common query service in a read-only field.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Norlavo.SYS.Core;
using Norlavo.SYS.WMS.Application.SaaS;

namespace Norlavo.SYS.WMS.Application.Service.Common.Query;
public class QueryTestService : IDynamicApiController, ITransient, IPrivateDependency
{
    private readonly IQueryCommonService _queryCommonService;
    public QueryTestService(IQueryCommonService queryCommonService)
    {
        _queryCommonService = queryCommonService;
    }
}
