/*
 * Three implicitly numbered kinds: ADD 0, DELETE 1, ALTER 2.
 */
namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperationType
    {
        ADD,
        DELETE,
        ALTER,
    }
}
