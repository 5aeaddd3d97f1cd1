/*
 * Gives each townsperson a random name and traits on start, keeps it in the town manager's shared
 * people list until it is destroyed, and steps it toward a point on each call.
 */
using UnityEngine;
using UnityEngine.UI;

public class Person : MonoBehaviour
{
	public string full_name;

	public int piety;
	public int charity;
	public int work_ethic;
	public int skill;

	public WORK_TYPE work_type;
	public Job current_job;

	public Vector3 wander_position;

	public Text name_tag;

	public float walk_speed = 3;

	static string[] first_names = { "Ada", "Bran", "Cora", "Dunn", "Edda", "Finn", "Greta", "Hugo", "Ida", "Jory" };
	static string[] last_names = { "Miller", "Baker", "Smith", "Thatcher", "Fletcher", "Cooper", "Mason", "Tanner" };

	void Start()
	{
		full_name = first_names[Random.Range(0, first_names.Length)] + " " + last_names[Random.Range(0, last_names.Length)];
		// Int Range excludes its max, so piety, charity and work ethic fall in 1 to 10 and skill
		// in 1 to 3.
		piety = Random.Range(1, 11);
		charity = Random.Range(1, 11);
		work_ethic = Random.Range(1, 11);
		skill = Random.Range(1, 4);

		name_tag.text = full_name;
		wander_position = transform.position;

		TownManager.tm.people.Add(this);
	}

	void OnDestroy()
	{
		TownManager.tm.people.Remove(this);
	}

	//true once within distance of the point
	public bool WalkToPoint(Vector3 point, float distance)
	{
		transform.position = Vector3.MoveTowards(transform.position, point, walk_speed * Time.deltaTime);
		return Vector3.Distance(transform.position, point) <= distance;
	}
}
