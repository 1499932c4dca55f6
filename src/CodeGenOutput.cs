using Mapster;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application;

/// <summary>
/// Generator record returned to the client. RowStatus starts at 16 unless set, and every IsOpen*
/// button flag starts false. UpdatedTime, UpdatedUserName and ExtendField have internal setters, so
/// only code in this assembly can assign them. System.Text.Json's default settings also skip them
/// when reading request JSON. The [Comment] attributes are Entity Framework Core column comments
/// and only take effect on a type the model maps.
/// </summary>
public class CodeGenOutput
{
    /// <summary>
    /// Id
    /// </summary>
    public long Id { get; set; }
    
    /// <summary>
    ///作者名称
    /// </summary>
    public string AuthorName { get; set; }

    /// <summary>
    /// 类名
    /// </summary>
    public string ClassName { get; set; }

    /// <summary>
    /// 表前缀 
    /// </summary>
    public string TablePrefix { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    public int RowStatus { get; set; } = (int)Norlavo.SYS.Core.RowStatus.Edit;

    /// <summary>
    /// 生成方式
    /// </summary>
    public string GenerateType { get; set; }

    /// <summary>
    /// 数据库名
    /// </summary>
    public string DatabaseName { get; set; }

    /// <summary>
    /// 表名
    /// </summary>
    public string TableName { get; set; }

    /// <summary>
    /// 接口前缀
    /// </summary>
    public string API { get; set; }

    /// <summary>
    /// 主表KEY
    /// </summary>
    public string DetailKey { get; set; }

    /// <summary>
    /// 明细表
    /// </summary>
    public string DetailTableName { get; set; }
    
    /// <summary>
    /// 模块名
    /// </summary>
    public string PackageName { get; set; }

    /// <summary>
    /// 业务名
    /// </summary>
    public string BusName { get; set; }

    /// <summary>
    /// 命名空间
    /// </summary>
    public string NameSpace { get; set; }

    /// <summary>
    /// 表注释
    /// </summary>
    public string TableComment { get; set; }

    /// <summary>
    /// 应用程序所请求的操作的标识。固定此值：menu
    /// </summary>
    public string MenuApplication { get; set; }

    /// <summary>
    /// 父菜单ID
    /// </summary>
    public long MenuPid { get; set; }

    /// <summary>
    /// 菜单编码
    /// </summary>
    public long? MenuId { get; set; }

    /// <summary>
    /// 当前菜单的名称
    /// </summary>
    public string MenuName { get; set; }

    /// <summary>
    /// 当前菜单的路由地址
    /// </summary>
    public string Router { get; set; }

    /// <summary>
    /// 组件地址
    /// </summary>
    public string Component { get; set; }
    
    /// <summary> 
    ///子目录
    /// </summary>
    public string SubItem{get;set;}
    
    /// <summary>
    /// 最后更新时间
    /// </summary> 
    public DateTime? UpdatedTime { get; internal set; }

    /// <summary>
    /// 最后更新者
    /// </summary> 
    public string UpdatedUserName { get; internal set; }
    
    /// <summary>
    /// 导入组件扩展
    /// </summary>
    public  string ExtendField{get;internal set;}
    
    /// <summary>
    /// 自定义配置
    /// </summary>
    public  string woPlugin{get;set;}
    #region 表单字段

    /// <summary>
    /// 是否开启批量导入按钮
    /// </summary>
    [Comment("是否开启导入功能")]
    public virtual bool IsOpenImport { get; set; } = false;

    /// <summary>
    /// 是否开启导出按钮
    /// </summary>
    [Comment("是否开启导出功能")]
    public virtual bool IsOpenExcel { get; set; } = false;

    /// <summary>
    /// 是否开启打印按钮
    /// </summary>
    [Comment("是否开启打印功能")]
    public virtual bool IsOpenPrint { get; set; } = false;

    /// <summary>
    /// 是否开启新增按钮
    /// </summary>
    [Comment("是否开启新增功能")]
    public virtual bool IsOpenAdd { get; set; } = false;

    /// <summary>
    /// 是否开启修改按钮
    /// </summary>
    [Comment("是否开启修改功能")]
    public virtual bool IsOpenEdit { get; set; } = false;

    /// <summary>
    /// 是否开启审核按钮
    /// </summary>
    [Comment("是否开启审批功能")]
    public virtual bool IsOpenAudit { get; set; } = false;

    /// <summary>
    /// 是否开启删除按钮
    /// </summary>
    [Comment("是否开启删除功能")]
    public virtual bool IsOpenDelete { get; set; } = false;
        

    #endregion 表单字段
}
