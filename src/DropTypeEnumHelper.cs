/// <summary>
/// Returns true when item and query share at least one set flag bit.
/// </summary>
public static class DropTypeEnumHelper
{
    public static bool HasFlag(this DropType item, DropType query)
    {
        return (item & query) > 0;
    }
}
