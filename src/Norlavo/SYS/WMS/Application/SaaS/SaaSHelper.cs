/*
 * Static helpers for the SaaS layer: camelCase JSON serialization, an MD5 key taken from a model's
 * JSON, reflective invocation of a method on a class loaded from a separate assembly, and
 * provider-aware SQL shaping. FixTableName and FixSql are extension methods on the provider name.
 * With "Oracle" in any letter case they produce Oracle syntax. Otherwise FixTableName uses
 * backquoted MySQL form and FixSql returns the SQL unchanged.
 */
using Furion.DataEncryption;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Norlavo.SYS.WMS.Application.SaaS
{
    public static class SaaSHelper
    {
        /// <summary>
        /// 转换成json字符串并且属性小写（固定小驼峰）
        /// </summary>
        public static string SerializeObjectLower(object value)
        {
            var set = new JsonSerializerSettings();
            set.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            var resJson = JsonConvert.SerializeObject(value, set);
            return resJson;
        }
        /// <summary>
        /// 生成key
        /// </summary>
        public static string TurnKey<T>(T model)
        {
            // The key depends on the exact JSON text. Equal models of the same type give the same
            // key, and any change in a serialized value changes it.
            var responeStr = JsonConvert.SerializeObject(model);
            return MD5Encryption.Encrypt(responeStr);//生成Token
        }
        /// <summary>
        /// 定义根据类名获取方法执行
        /// </summary>
        /// <param name="fullClassName"></param>
        public static async Task<object> TryInvokeMethod(string fullClassName, string methodName, object[] parameters)
        {
            // The second parameter becomes a class-name suffix, so parameters needs at least two
            // elements. For example, class Report with parameters[1] = 5 looks for Report_5, and a
            // null second element looks for Report_.
            fullClassName += "_" + parameters[1]?.ToString();
            var services = new ServiceCollection();
            // 获取执行程序的路径
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // 动态加载另一个DLL文件
            var dllFilePath = Path.Combine(baseDirectory, "Norlavo.LowCode.dll");
            Assembly assembly;
            try
            {
                // A load failure of any kind returns null instead of throwing. The assembly must
                // sit in the application base directory.
                assembly = Assembly.LoadFrom(dllFilePath);
            }
            catch (Exception)
            {
                return null;
            }

            // 或者根据类型名
            var type = assembly.GetTypes().FirstOrDefault(t => t.Name == fullClassName);
            // The lookup compares the simple type name, ignoring namespaces, and takes the first
            // match; no match returns null.
            if (type == null)
            {
                return null;
            }

            // A fresh container is built for each call with only this type registered, so the
            // type's constructor dependencies must be resolvable from this bare container. The
            // container is disposed when the method returns.
            services.AddTransient(type);

            using var serviceProvider = services.BuildServiceProvider();

            var service = serviceProvider.GetService(type);

            if (service == null)
            {
                return null;
            }

            // GetMethod searches by name alone: a missing method returns null, and several public
            // overloads with that name make it throw.
            var method = type.GetMethod(methodName);
            if (method == null)
            {
                return null;
            }

            // The invoked method is expected to return an object with a Result property, as
            // Task<T> has. For a Task<T>, reading Result waits for completion and unwraps the
            // value.
            var resultObj = method.Invoke(service, parameters);
            var result = resultObj.GetType().GetProperty("Result").GetValue(resultObj);
            return result;
        }
        /// <summary>
        /// Oracle form appends the database as a link suffix, while the other form prefixes it as a
        /// backquoted schema. Database saas_abc and view v_stock give v_stock@saas_abc or
        /// `saas_abc`.v_stock; an empty database name leaves the table bare.
        /// </summary>
        public static string FixTableName(this string _dbProviderType, string dbname, string tablename)
        {
            if (_dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase))
            {
                return tablename + (dbname == "" ? "" : "@" + dbname);
            }
            else
                return (dbname == "" ? "" : "`" + dbname + "`.") + tablename;
        }
        /// <summary>
        /// The rewrite steps run in order, and the pagination step only matches clauses at the very
        /// end, which is why trailing semicolons are stripped first.
        /// </summary>
        public static string FixSql(this string _dbProviderType, string sql)
        {
            if (_dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase))
            {
                // 去除SQL末尾的分号和空格，确保后续分页语法能正确添加
                sql = sql.TrimEnd().TrimEnd(';');

                // 1. 移除列别名的AS关键字
                // 匹配类似 "as \"isallowprint\"" 的模式并替换，保留引号内的大小写
                sql = Regex.Replace(sql, @"\s+AS\s+(""[^""]+"")", " $1", RegexOptions.IgnoreCase);

                // 2. 转换布尔值 b'1'/b'0' 为数字 1/0
                sql = Regex.Replace(sql, @"\bb'1'", "1", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\bb'0'", "0", RegexOptions.IgnoreCase);

                // 3. 转换标识符：将反引号 (`) 替换为双引号 (")，并且确保字段名被视为大写
                sql = Regex.Replace(sql, @"`([^`]+)`", match => "`" + match.Groups[1].Value.ToUpper() + "`");
                // After the previous line `code` has become `CODE`, and here it becomes "CODE", a
                // quoted upper-case identifier. String.Replace in the next step is case-sensitive,
                // so only upper-case JSON_EXTRACT is rewritten.
                sql = sql.Replace("`", "\"");

                // 4. 转换JSON函数：JSON_EXTRACT 转换为 JSON_VALUE
                sql = sql.Replace("JSON_EXTRACT", "JSON_VALUE");

                // 5. 移除嵌套的JSON_UNQUOTE函数：在Oracle中JSON_VALUE已经提取了值，不需要再用JSON_UNQUOTE
                sql = Regex.Replace(sql, @"JSON_UNQUOTE\s*\(\s*JSON_VALUE\s*\(", "JSON_VALUE(", RegexOptions.IgnoreCase);

                // 6. 转换 NOW() 函数：MySQL的NOW()转换为Oracle的SYSDATE（获取当前日期时间）
                sql = Regex.Replace(sql, @"\bNOW\s*\(\s*\)", "SYSDATE", RegexOptions.IgnoreCase);

                // 【步骤6.5】转换日期时间格式字符串：将 '2025-12-26 00:00:00' 转为 TO_DATE()
                // Oracle中检索字符串日期需要使用TO_DATE转换，否则会导致索引失效
                sql = Regex.Replace(sql,
                    @"(?<!TO_DATE\s*\()'(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2})'",
                    "TO_DATE('$1', 'YYYY-MM-DD HH24:MI:SS')", RegexOptions.IgnoreCase);

                // 7. 转换分页语法：将MySQL的LIMIT/OFFSET转换为Oracle 12c+的OFFSET...FETCH语法
                // 处理 OFFSET :offset LIMIT :rows 形式
                var offsetLimitPattern = @"\s+OFFSET\s+(:\w+)\s+LIMIT\s+(:\w+)\s*$";
                // Four pagination shapes are tried in turn, and only the first match is rewritten.
                // For example, " LIMIT 10 OFFSET 20" becomes a new line "OFFSET 20 ROWS FETCH NEXT
                // 10 ROWS ONLY". The parameter shapes only accept colon-prefixed names, which are
                // carried over unchanged.
                var offsetLimitMatch = Regex.Match(sql, offsetLimitPattern, RegexOptions.IgnoreCase);
                if (offsetLimitMatch.Success)
                {
                    var offsetParam = offsetLimitMatch.Groups[1].Value;
                    var limitParam = offsetLimitMatch.Groups[2].Value;
                    sql = Regex.Replace(sql, $@"\s+OFFSET\s+:\w+\s+LIMIT\s+:\w+\s*$",
                        $"\nOFFSET {offsetParam} ROWS FETCH NEXT {limitParam} ROWS ONLY", RegexOptions.IgnoreCase);
                }
                else
                {
                    // 处理 LIMIT :rows OFFSET :offset 形式（Oracle不支持此顺序的语法，需要转换）
                    var limitOffsetPattern = @"\s+LIMIT\s+(:\w+)\s+OFFSET\s+(:\w+)\s*$";
                    var limitOffsetMatch = Regex.Match(sql, limitOffsetPattern, RegexOptions.IgnoreCase);
                    if (limitOffsetMatch.Success)
                    {
                        var limitParam = limitOffsetMatch.Groups[1].Value;
                        var offsetParam = limitOffsetMatch.Groups[2].Value;
                        sql = Regex.Replace(sql, $@"\s+LIMIT\s+:\w+\s+OFFSET\s+:\w+\s*$",
                            $"\nOFFSET {offsetParam} ROWS FETCH NEXT {limitParam} ROWS ONLY", RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        // 处理 LIMIT 数字 OFFSET 数字 形式（具体数值的分页）
                        var mysqlPattern = @"\s+LIMIT\s+(\d+)\s+OFFSET\s+(\d+)\s*$";
                        var numberMatch = Regex.Match(sql, mysqlPattern, RegexOptions.IgnoreCase);
                        if (numberMatch.Success)
                        {
                            var limit = numberMatch.Groups[1].Value;
                            var offset = numberMatch.Groups[2].Value;
                            sql = Regex.Replace(sql, $@"\s+LIMIT\s+\d+\s+OFFSET\s+\d+\s*$",
                                $"\nOFFSET {offset} ROWS FETCH NEXT {limit} ROWS ONLY", RegexOptions.IgnoreCase);
                        }
                        else
                        {
                            // 处理简单的 LIMIT 子句（无OFFSET）
                            var limitPattern = @"\s+LIMIT\s+((:\w+|\d+))\s*$";
                            // With Multiline, $ also matches at a line end, so a LIMIT ending any
                            // line is rewritten, not only the last one, each with its own count.
                            var limitOnlyMatch = Regex.Match(sql, limitPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            if (limitOnlyMatch.Success)
                            {
                                sql = Regex.Replace(sql, limitPattern, "\nFETCH FIRST $1 ROWS ONLY", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            }
                        }
                    }
                }
            }
            return sql;
        }
    }
}
