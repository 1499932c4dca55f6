using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// Editor payload holding the generator settings in codeModel and the field settings in codelist,
/// tagged with MId. The list here is spelled codelist, not codeList as in SysCodeInfo. JSON field
/// names follow each spelling, so keep it when renaming.
/// </summary>
public class CodeInfo
{
    public CodeGenInfo codeModel { get; set; }
    public List<CodeGenConfig> codelist { get; set; }
    public long MId { get; set; }
}

/// <summary>
/// Settings for one generated module. Every IsOpen* button flag starts false, so a button stays off
/// unless the request turns it on.
/// </summary>
public class CodeGenInfo
{
    /// <summary>
    /// 菜单编码
    /// </summary>
    public  long Id { get; set; }
    
    /// <summary>
    /// 子目录
    /// </summary>
    public  string SubItem{get;set;}
    
    /// <summary>
    /// 生成模块中文名称
    /// </summary>
    public  string Name { get; set; }
    
    /// <summary>
    /// 接口前缀
    /// </summary>
    public  string API { get; set; }
    
    /// <summary>
    /// 关联表名
    /// </summary>
    public  string TableName { get; set; }
    
    /// <summary>
    /// 库名
    /// </summary>
    public  string DatabaseName { get; set; }
    
    /// <summary>
    /// 主表字段
    /// </summary>
    public  string DetailKey { get; set; }
    
    /// <summary>
    /// 明细表名
    /// </summary>
    public  string DetailTableName{get;set;}
    
    /// <summary>
    /// 自定义配置
    /// </summary>
    public  string woPlugin{get;set;}
    
    /// <summary>
    /// 导入组件扩展
    /// </summary>
    public  string ExtendField{get;set;}
    
    
    /// <summary>
    /// 是否开启批量导入按钮
    /// </summary>
    public  bool IsOpenImport{get;set;} = false;

    /// <summary>
    /// 是否开启导出按钮
    /// </summary>
    public  bool IsOpenExcel{get;set;} = false;

    /// <summary>
    /// 是否开启打印按钮
    /// </summary>
    public  bool IsOpenPrint{get;set;} = false;

    /// <summary>
    /// 是否开启新增按钮
    /// </summary>
    public  bool IsOpenAdd{get;set;} = false;

    /// <summary>
    /// 是否开启修改按钮
    /// </summary>
    public  bool IsOpenEdit{get;set;} = false;
    
    /// <summary>
    /// 是否开启删除按钮
    /// </summary>
    public  bool IsOpenDelete{get;set;} = false;
    
    /// <summary>
    /// 是否开启审核按钮
    /// </summary>
    public  bool IsOpenAudit{get;set;} = false;
}
