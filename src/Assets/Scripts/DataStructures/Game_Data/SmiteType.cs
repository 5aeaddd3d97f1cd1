/// <summary>
/// Names the three kinds of smite: fire, flood and locust.
/// </summary>
public enum SMITE_TYPE
{
    FIRE,
    FLOOD,
    LOCUST
}
