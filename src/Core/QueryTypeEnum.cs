/*
 * Operators 0–9 with several names per value, so EQ, eq and Equal are one value and compare equal.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 查询操作符；各处代码的不同写法是同一个值的别名
/// </summary>
public enum QueryTypeEnum
{
    EQ = 0, Equal = 0, eq = 0, 等于 = 0,
    NOT_EQUAL = 1, NotEqual = 1, ll = 1, 不等于 = 1,
    GT = 2, GreaterThan = 2, gt = 2, 大于 = 2,
    GE = 3, GreaterThanOrEqual = 3, ge = 3, 大于等于 = 3,
    LT = 4, LessThan = 4, lt = 4, 小于 = 4,
    LE = 5, LessThanOrEqual = 5, le = 5, 小于等于 = 5,
    LIKE = 6, Like = 6, like = 6, 模糊查询 = 6,
    NOT_LIKE = 7, NotLike = 7,
    LEFT_LIKE = 8, LeftLike = 8,
    RIGHT_LIKE = 9, RightLike = 9,
}
