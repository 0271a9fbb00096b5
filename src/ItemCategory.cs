/// <summary>
/// Equipment slots accept only their own category, such as the two boot slots.
/// </summary>
public enum ItemCategory
{
    Generic,
    Key,
    Boots
}
