/*
 * Reads an uploaded Excel file into import models. GetSheet picks the workbook format by file
 * extension and returns the first sheet. SheetToSetModels maps each header title to a column
 * number and then, for each non-blank row, walks the table map. For each entry, Matches finds the
 * model's DTO property for the table, the field is filled from its mapped column or from a rule
 * default, and Convert turns the text into the field's type.
 */
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// Excel 导入工具
/// </summary>
public static class ExcelImportHelper
{
    /// <summary>
    /// 第一个工作表：.xls 按 97-2003 格式读，其它按 .xlsx 读
    /// </summary>
    public static ISheet GetSheet(Stream stream, string fileName)
    {
        // Only the extension decides the format, so a stream whose content does not match its name
        // fails in the NPOI constructor.
        IWorkbook workbook = Path.GetExtension(fileName).Equals(".xls", StringComparison.OrdinalIgnoreCase)
            ? new HSSFWorkbook(stream)
            : new XSSFWorkbook(stream);
        return workbook.GetSheetAt(0);
    }

    /// <summary>
    /// 第一行为表头，其后每行一个模型。模型的每个 DTO 属性对应一个表：表名与属性名或其类型名相同
    /// （忽略大小写，不计 Sys 前缀和 Dto、Param、Input 后缀）；DTO 的字段取表头为 FieldDesc 的列，
    /// 单元格为空时取规则的默认值。空行跳过。
    /// </summary>
    public static List<T> SheetToSetModels<T>(ISheet sheet, ExcelSettingModel setting) where T : ExcelImportModel
    {
        var header = sheet.GetRow(sheet.FirstRowNum);
        // Titles are trimmed and blank ones are dropped. If two columns share a title, the
        // leftmost one wins: titles "Name", "", "Name" give {Name: 0}.
        var columns = Enumerable.Range(0, header?.LastCellNum ?? 0)
            .Select(i => (Index: i, Title: header.GetCell(i)?.ToString()?.Trim()))
            .Where(c => !string.IsNullOrEmpty(c.Title))
            .GroupBy(c => c.Title).ToDictionary(g => g.Key, g => g.First().Index);
        var models = new List<T>();
        for (var r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
        {
            var row = sheet.GetRow(r);
            // GetRow is null for rows that were never written. Rows whose cells are all blank also
            // produce no model.
            if (row == null || row.Cells.All(c => string.IsNullOrWhiteSpace(c.ToString()))) continue;
            var model = (T)Activator.CreateInstance(typeof(T));
            foreach (var (tableName, (tableField, fieldDesc)) in setting.TableMapList)
            {
                var dtoProperty = typeof(T).GetProperties().FirstOrDefault(p => Matches(tableName, p));
                if (dtoProperty == null) continue;
                var dto = dtoProperty.GetValue(model);
                if (dto == null)
                {
                    // The DTO is created on the first mapped field, so later map entries for the
                    // same table fill the same instance.
                    dto = Activator.CreateInstance(dtoProperty.PropertyType);
                    dtoProperty.SetValue(model, dto);
                }
                var field = dtoProperty.PropertyType.GetProperty(tableField, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null) continue;
                var text = columns.TryGetValue(fieldDesc?.Trim() ?? string.Empty, out var index) ? row.GetCell(index)?.ToString()?.Trim() : null;
                // The fallback is the rule whose table name and field match exactly, with case
                // counted. With no such rule, the field keeps its default.
                if (string.IsNullOrEmpty(text))
                    text = setting.Rules?.FirstOrDefault(d => d.SysTableName == tableName && d.SysTableField == tableField)?.DefaultValue;
                // Text that does not convert, such as "abc" into an int field, throws and stops
                // the whole import.
                if (!string.IsNullOrEmpty(text)) field.SetValue(dto, Convert(text, field.PropertyType));
            }
            // Every class-typed property that is still null gets an empty instance, so callers can
            // read the DTOs even when no column mapped to them.
            foreach (var dtoProperty in typeof(T).GetProperties().Where(p => p.PropertyType.IsClass && p.PropertyType != typeof(string) && p.GetValue(model) == null))
                dtoProperty.SetValue(model, Activator.CreateInstance(dtoProperty.PropertyType));
            models.Add(model);
        }
        return models;
    }

    private static bool Matches(string tableName, PropertyInfo property)
    {
        static string Bare(string name)
        {
            // Suffixes are stripped in the order Dto, Param, Input, each at most once, then the
            // Sys prefix. "SysUserInputDto" becomes "User", but "UserDtoInput" becomes "UserDto".
            foreach (var suffix in new[] { "Dto", "Param", "Input" })
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) name = name[..^suffix.Length];
            return name.StartsWith("Sys", StringComparison.OrdinalIgnoreCase) ? name[3..] : name;
        }
        var table = Bare(tableName ?? string.Empty);
        return string.Equals(table, Bare(property.Name), StringComparison.OrdinalIgnoreCase)
               || string.Equals(table, Bare(property.PropertyType.Name), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A nullable target uses its underlying type. Enums parse by name without regard to case, and
    /// numeric text is also accepted. Other types go through Convert.ChangeType, which uses the
    /// current culture.
    /// </summary>
    private static object Convert(string text, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (target == typeof(string)) return text;
        if (target.IsEnum) return System.Enum.Parse(target, text, true);
        return System.Convert.ChangeType(text, target);
    }
}
