/*
 * Declares paged listing, add, delete, update, audit and detail lookup for dynamic tables; every
 * operation except Page also has an overload that takes an explicit long tenant id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.CodeGen;
public interface IDynamicTableService
{
    Task<PageResult> Page(SassPageInput input);

    Task<XnRestfulResult<string>> Add(DynamicTableInput input);
    Task<XnRestfulResult<string>> Add(DynamicTableInput input,long tenantid);
    Task<XnRestfulResult<long>> Delete(DeleteDynamicTableInput input);
    Task<XnRestfulResult<long>> Delete(DeleteDynamicTableInput input, long tenantid);
    Task<XnRestfulResult<string>> Update(DynamicTableInput input);
    Task<XnRestfulResult<string>> Update(DynamicTableInput input,long tenantid);
  
    Task Audit(BaseAuditModel input);
    Task Audit(BaseAuditModel input,long tenantid);
    /// <summary>
    /// Get returns its detail as a string-keyed dictionary of object values, not as a typed output.
    /// </summary>
    Task<XnRestfulResult<Dictionary<string, object>>> Get(DetailDynamicTableInput input);
    Task<XnRestfulResult<Dictionary<string, object>>> Get(DetailDynamicTableInput input, long tenantid);
}
