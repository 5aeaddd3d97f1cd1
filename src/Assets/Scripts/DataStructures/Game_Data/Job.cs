/*
 * Holds the data for one job: its type, goal point, building, the building an upgrade yields, a
 * timer, and the assigned people with their limit.
 */
using UnityEngine;

public enum JOB_TYPE
{
    TEND_FARM,
    TEND_SHOP,
    BUILD_FARM,
    BUILD_SHOP,
    BUILD_HOUSE,
    UPGRADE,
    WITNESS_RITUAL,
    DEMOLISH
}

public class Job
{
	public JOB_TYPE job_type;
	public Vector3 goal_point;

	public Building job_building;
	public Building finished_building; //what an upgrade turns into

	public float job_timer;

	public int max_people;
	public Person[] assigned_people;
	public int assigned_count;
}
