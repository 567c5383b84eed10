/*
 * Lists four sort keys: name, type, hint and date.
 */
namespace Add.GeoInfo
{
    public enum SortType
    {
        Name,
        Type,
        Hint,
        Date
    }
}
