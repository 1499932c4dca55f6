using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 查询(SysLanguage)表输入参数
    /// </summary>
    public class QueryesyslanguageInput : BaseId
    {
    }
}
