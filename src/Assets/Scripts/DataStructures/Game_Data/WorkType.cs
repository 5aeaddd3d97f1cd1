/// <summary>
/// Names the three kinds of work: farmer, shopkeeper and builder.
/// </summary>
public enum WORK_TYPE {
    FARMER,
    SHOPKEEPER,
    BUILDER
}
