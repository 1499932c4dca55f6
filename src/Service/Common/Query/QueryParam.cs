namespace Norlavo.SYS.Application.Service.Common.Query
{
    /// <summary>
    /// 基础查询参数类
    /// 用于数据库查询操作中传递查询条件和参数
    /// </summary>
    public class QueryParam
    {
        /// <summary>
        /// 数据库表名
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// 查询条件字段名，默认为"ExtendField"
        /// </summary>
        public string FieldName { get; set; } = "ExtendField";
        /// <summary>
        /// 查询条件匹配值
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// JSON字段查询参数类
    /// 用于对JSON类型字段进行条件查询
    /// </summary>
    public class JsonQueryParam : QueryParam
    {
        /// <summary>
        /// JSON字段的路径，支持嵌套属性访问
        /// 例如：{key: '$.data.id'}
        /// </summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// 连接查询参数类
    /// 用于构建多表连接查询时的连接条件
    /// </summary>
    public class JoinQueryParam
    {
        /// <summary>
        /// 数据库表名
        /// </summary>
        public string TableName { get; set; }   
        /// <summary>
        /// 表连接条件
        /// 定义表之间的关联关系
        /// </summary>
        public string Condition { get; set; }
    }

    /// <summary>
    /// 字段选择查询参数类
    /// 用于指定查询结果包含的字段列表
    /// </summary>
    public class FieldSelectParam
    {
        /// <summary>
        /// 数据库表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 需要查询的字段名列表
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 字段别名，用于设置查询结果中的字段名称
        /// 可选参数
        /// </summary>
        public string Alias { get; set; }
    }

}
