/*
 * Each building adds itself to the town manager's shared building list when it starts and removes
 * itself when destroyed, so the list tracks live buildings.
 */
using UnityEngine;

public enum BUILDING_TYPE
{
    FARM,
    HOUSE,
    SHOP,
    ALTAR,
    DESTROYED
}

public class Building : MonoBehaviour
{
	public BUILDING_TYPE type;
	public int level;
	public int upgrade_cost;
	public Building next_level; //prefab of the next level

	public Job related_job;

	void Start()
	{
		TownManager.tm.buildings.Add(this);
	}

	void OnDestroy()
	{
		TownManager.tm.buildings.Remove(this);
	}
}
