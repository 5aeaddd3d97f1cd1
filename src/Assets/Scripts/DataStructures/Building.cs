public enum BUILDING_TYPE
{
    FARM,
    HOUSE,
    SHOP,
    ALTAR,
    DESTROYED
}
