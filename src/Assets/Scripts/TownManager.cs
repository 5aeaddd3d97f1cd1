/*
 * Runs a town-building and appeasement game loop from a single scene-wide component, reached by
 * other scripts through the static tm field. Each frame Update refreshes the resource labels,
 * counts down the god's timers and dispatches on current_state: NORMAL (selecting buildings,
 * triggering smites and sacrifices), SMITE, BUYING_VILAGER, SACRIFICING and PLACING_BUILDING. UI
 * button handlers such as PlaceHouse, BuyFarmer, StartUpgrade and Sacrifice only change state or
 * queue work, and Update carries it out. Construction, upgrades and resource production are all
 * Job objects in current_jobs, which Update staffs with idle people of a matching WORK_TYPE. Each
 * job's timer is run down by its workers' skill, and the job is then turned into its finished
 * building.
 */
using UnityEngine;
using System.Collections.Generic;


using DG.Tweening;
using  UnityEngine.UI;
public class TownManager : MonoBehaviour {

	/// <summary>
	/// Singleton reference assigned in Awake, so other scripts can use it only after this object
	/// has awoken.
	/// </summary>
	public static TownManager tm;

	/// <summary>
	/// Seconds of worker progress added back to a TEND_FARM job's timer after each harvest.
	/// </summary>
	public float food_generation_timer;
	public float money_generation_timer;

	/// <summary>
	/// Food is the currency for buying villagers, and gold (total_money) is the currency for
	/// buildings and upgrades.
	/// </summary>
	public int total_food = 25;
	public int total_money = 500;


	public float food_consumtion_per_person;


	public List<Person> people = new List<Person>();

	public List<Building> buildings = new List<Building>();

	public List<Job> current_jobs = new List<Job>();

	/// <summary>
	/// Gold costs checked when placement starts and deducted only when the building is actually put
	/// down.
	/// </summary>
	public int house_cost = 5;
	public int farm_cost = 3;
	public int shop_cost = 15;

	public GameObject house_prefab;
	public GameObject farm_prefab;
	public GameObject shop_prefab;
	public GameObject construction_prefab;

	public GameObject builder_prefab;
	public GameObject merchant_prefab;
	public GameObject farmer_prefab;


	/// <summary>
	/// Capacity each house adds per level, so a level 3 house with a value of 2 here holds 6
	/// people.
	/// </summary>
	public int people_per_house;


	/// <summary>
	/// Preview object that follows the snapped mouse position while in PLACING_BUILDING.
	/// </summary>
	public GameObject placing_object;

	/// <summary>
	/// Prefab instantiated on the next successful placement. It is set to construction_prefab by
	/// the Place methods and cleared after use.
	/// </summary>
	public GameObject hot_prefab;
	public BUILDING_TYPE placing_type;

	public RectTransform buy_buttons;

	/// <summary>
	/// Building the player last clicked. While it is set, Update keeps the buy and upgrade buttons
	/// pinned over it on screen.
	/// </summary>
	public Building buy_house;

	public RectTransform upgrade_button;






	public GameObject sacrifice_panel;
	public GameObject sacrifice_entry;


	/// <summary>
	/// Counts down outside SACRIFICING. Below zero it opens the sacrifice panel, and while
	/// sacrificing it is held at 100.
	/// </summary>
	public float sacrifice_timer;

	public void PauseGame()
	{
		pause_panel.SetActive(true);
	}
	public void UnpauseGame()
	{
		pause_panel.SetActive(false);
	}
	public void Quit()
	{
		Application.Quit();
	}
	void Awake()
	{
		tm = this;
		placing_object.SetActive (false);
	}

	//PLACE MODE - WHEN IN, YOU CAN PUT DOWN HOUSES AND FARMS AND SHOPS ETC. 


	public GameObject[] sacrifice_entries;




	/// <summary>
	/// Counts down outside SACRIFICING. Below zero it is reset to 100 and a smite roll is made.
	/// </summary>
	public float smite_timer = 50;
	/// <summary>
	/// Kept in 0..1. It decays by 0.002 per second, so from 1 it reaches 0 and ends the game after
	/// about 500 seconds with no sacrifice.
	/// </summary>
	public float god_happiness = 1;


	public SMITE_TYPE current_smite;
	public PLAY_STATE current_state;



	/// <summary>
	/// Filled by Sacrifice from the ticked panel rows and cleared by the last callback of the kill
	/// sequence.
	/// </summary>
	public List<Person> people_to_kill = new List<Person>();

	/// <summary>
	/// Running totals the god asks for. They grow at each sacrifice call and shrink as sacrificed
	/// people's stats are subtracted.
	/// </summary>
	public int piety_demand;
	public int charity_demand;
	public int work_demand;

	//Audios

	public AudioSource construction;
	public AudioSource fire;
	public AudioSource locusts;
	public AudioSource man_scream;
	public AudioSource rain;
	public AudioSource splat;
	public AudioSource village_screams;
	public AudioSource woman_scream;
	public AudioSource place_building;
	public AudioSource gong;


	public AudioSource angry_music;
	public AudioSource happy_music;


	public ParticleSystem locust_particles;
	public ParticleSystem flood_paritcles;
	public ParticleSystem fire_particles;


	public Text food_label;
	public Text money_label;
	public Text population_label;



	/// <summary>
	/// Sums housing only over houses with level above 0; other building types and level 0 houses
	/// add nothing.
	/// </summary>
	int GetMaxHeadCount()
	{
		int max = 0;
		for (int i = 0; i < buildings.Count; i++) {
			Building building = buildings [i];
			if (building.type == BUILDING_TYPE.HOUSE && building.level > 0) {
				max += people_per_house * building.level;
			}
		}
		return max;
	}

	/// <summary>
	/// Can be negative if the population exceeds housing, and CreatePerson then refuses to spawn.
	/// </summary>
	int GetFreeHeadCount()
	{
		return GetMaxHeadCount() - people.Count;

	}


	void Update()
	{

		Resolution r = Screen.currentResolution;
		// World units per screen pixel for the orthographic camera, used to lift the buy buttons
		// above the selected building.
		float unit_per_pixel = Camera.main.orthographicSize *4/r.height;

		food_label.text = "Food: " + total_food;
		population_label.text = "Population: " + people.Count + " / " + GetMaxHeadCount();
		money_label.text = "Gold: " + total_money;



		if (buy_house) 
		{
			// The buttons are raised by 1/unit_per_pixel pixels so they sit above the building's
			// screen point instead of on it.
			buy_buttons.position = Camera.main.WorldToScreenPoint(buy_house.transform.position) + Vector3.up*1/unit_per_pixel;
			upgrade_button.position = Camera.main.WorldToScreenPoint(buy_house.transform.position);
		}

		// Timers and happiness decay freeze while the sacrifice panel or kill sequence is in
		// progress.
		if (current_state != PLAY_STATE.SACRIFICING) {
			smite_timer -= Time.deltaTime;
			sacrifice_timer -= Time.deltaTime;
			god_happiness -= 0.002f * Time.deltaTime;
			god_happiness = Mathf.Clamp01 (god_happiness);
		}


		switch (current_state) {
		case PLAY_STATE.NORMAL:
			

			if(smite_timer < 0)
			{
				smite_timer = 100;

				//can smite? (bad happy)
				if(god_happiness < 0.8f)
				{
					// Smite chance rises linearly from 0 at happiness 0.8 to 0.9 at happiness 0;
					// for example, happiness 0.4 gives (0.8-0.4)/0.8 = 0.5, so a 0.45 chance.
					float chance = Mathf.Lerp(0, 0.9f, (0.8f - god_happiness) / 0.8f);
					if(Random.value < chance)
					{
						current_state = PLAY_STATE.SMITE;
						// The int overload of Random.Range excludes its maximum, so this picks
						// among the first three SMITE_TYPE values.
						current_smite = (SMITE_TYPE)Random.Range(0,3);

					}
				}

			}


			// Game over: exact zero happiness is reachable because of the Clamp01 above.
			if (god_happiness == 0 || (people.Count == 0 && buildings.Count == 0))
			{
				Application.LoadLevel("main_menu");

				return;
			}


			if (sacrifice_timer < 0)
			{
				sacrifice_panel.SetActive(true);
				gong.Play();

				happy_music.DOFade(0,2);
				angry_music.DOFade(1,2);

				sacrifice_panel.transform.SetAsLastSibling();


				int piety_total = 0;
				int charity_total = 0;
				int work_total = 0;
				for (int i = 0; i < people.Count; i++) {
					piety_total += people [i].piety;
					charity_total += people [i].charity;
					work_total += people [i].work_ethic;
				}

				// Each demand grows by a random amount below half the town's total of that stat.
				// With a total piety of 30, 0 to 14 is added, and unmet demand from earlier rounds
				// carries over.
				piety_demand += Random.Range (0, piety_total / 2);
				charity_demand += Random.Range (0, charity_total / 2);
				work_demand += Random.Range (0, work_total / 2);




				Text sacrifice_text = sacrifice_panel.transform.FindChild ("DemandsText").GetComponent<Text> ();
				sacrifice_text.text = "God Demands\n" + piety_demand + " Piety\n" + charity_demand + " Charity\n" + work_demand + " Work Ethic\n";


				current_state = PLAY_STATE.SACRIFICING;

				// Rows are cloned from the hidden template entry and stacked 20 pixels apart, and
				// the scroll height is set to match.
				Vector3 next = sacrifice_entry.transform.position;


				// Row i is built from people[i]; Sacrifice relies on this index pairing.
				sacrifice_entries = new GameObject[people.Count];

				for (int i = 0; i < people.Count; i++) {
					Person person = people [i];
					GameObject instance = (GameObject)Instantiate (sacrifice_entry, next, Quaternion.identity);
					instance.transform.SetParent (sacrifice_entry.transform.parent);
					instance.SetActive (true);

					// Child objects "0" to "5" of the row template are the text columns, and "6"
					// holds the toggle read by Sacrifice.
					instance.transform.FindChild ("0").GetComponent<Text> ().text = person.full_name;
					instance.transform.FindChild ("1").GetComponent<Text> ().text = person.piety.ToString();
					instance.transform.FindChild ("2").GetComponent<Text> ().text = person.work_ethic.ToString();
					instance.transform.FindChild ("3").GetComponent<Text> ().text =person.charity.ToString();
					instance.transform.FindChild ("4").GetComponent<Text> ().text =person.skill.ToString();
					instance.transform.FindChild ("5").GetComponent<Text> ().text = person.work_type.ToString();



					sacrifice_entries [i] = instance;
				
					next.y -= 20;

				}

				FindObjectOfType<ScrollController>().height = people.Count * 20;



			}
			
			// Clicking a built building (level not 0) selects it and shows the upgrade button;
			// only houses also pop up the villager buy buttons.
			if (Input.GetMouseButtonDown (0))
			{
				Vector3 mouse = Input.mousePosition;
				
				var ray = Camera.main.ScreenPointToRay( mouse );
				
				RaycastHit ray_data;
				if (Physics.Raycast (ray, out ray_data)) 
				{
					Building building_script = ray_data.collider.gameObject.GetComponent<Building>();
				
					if (building_script != null && building_script.level != 0) 
					{
						buy_house = building_script; 
						upgrade_button.GetChild (0).GetComponent<Text> ().text = "Upgrade (" + building_script.upgrade_cost + ")";
						
						current_state = PLAY_STATE.BUYING_VILAGER;
						if (building_script.type == BUILDING_TYPE.HOUSE) {
							buy_buttons.position = Camera.main.WorldToScreenPoint (buy_house.transform.position) + Vector3.up * 1 / unit_per_pixel;
							buy_buttons.localScale = Vector3.zero;
							buy_buttons.DOScale (1, 0.5f).SetEase (Ease.OutCubic);
						}
						upgrade_button.position = Camera.main.WorldToScreenPoint (buy_house.transform.position);
						upgrade_button.DOScale (1, 0.5f).SetEase (Ease.OutCubic);
						
					}
				}
			}
			
			
			break;
			

		case PLAY_STATE.SMITE:

			float unhappiness = 1 - god_happiness;
			// Number of buildings at risk scales with unhappiness. With 10 buildings and happiness
			// 0.3 the magnitude is 7, so 1 to 6 random picks are destroyed, and the same building
			// can be picked twice.
			int magnitude = (int)(buildings.Count * unhappiness);

			if(magnitude > 0)
			{
				int affected_buildings = Random.Range(1, magnitude);
				for(int i = 0; i < affected_buildings; i++)
				{
					int building_index = Random.Range(0,buildings.Count);

					DestroyBuilding(buildings[building_index]);
				}

		

				switch(current_smite)
				{
				case SMITE_TYPE.FIRE:
					fire_particles.Play();
					fire.Play();
					break;
				case SMITE_TYPE.FLOOD:
					flood_paritcles.Play();
					rain.Play();
					break;
				case SMITE_TYPE.LOCUST:
					locusts.Play();
					locust_particles.Play();
					break;
				}

			}
			
			// A smite lasts a single frame: the state returns to NORMAL at once, and only the
			// particles and sounds play on.
			current_state = PLAY_STATE.NORMAL;
			break;


		case PLAY_STATE.BUYING_VILAGER:

			// A click that lands on no selected UI element dismisses the selection; clicks on the
			// buttons themselves leave it open.
			if (Input.GetMouseButtonDown (0) && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
			{
				current_state = PLAY_STATE.NORMAL;
				buy_buttons.DOScale(0, 0.5f).SetEase(Ease.OutCubic);
				upgrade_button.DOScale(0, 0.5f).SetEase(Ease.OutCubic);
				
			}

			break;

		case PLAY_STATE.SACRIFICING:
			// Held at 100 every frame here, so the next sacrifice comes 100 unpaused seconds after
			// this one ends.
			sacrifice_timer = 100;
			// Waits until Sacrifice sets people_chosen; the sequence is then built once and the
			// flag is cleared at the end.
			if (people_chosen)
			{
				// With nobody chosen the state goes straight back to NORMAL; the loop below adds
				// nothing, and only the music fades are queued.
				if (people_to_kill.Count == 0)
				{
					current_state = PLAY_STATE.NORMAL;
				}

				//gather information.
				Transform camera_transform = Camera.main.transform;
				Plane ground_plane = new Plane(Vector3.up, 0);
				
				var ray = new Ray(camera_transform.position, camera_transform.forward);
				
				float enter = 0f;
				ground_plane.Raycast(ray, out enter);
				
				// Offset from the ground point at the centre of the view to the camera. Adding it
				// to any ground position gives a camera spot that frames that position the same
				// way.
				Vector3 diff = camera_transform.position - ray.GetPoint(enter);



				Sequence kill_seq = DOTween.Sequence();

				// Total demand and happiness are snapshotted before any subtraction, so each
				// victim's effect is measured against the starting state.
				int total_demand = piety_demand + charity_demand + work_demand;
				float missing_happiness = 1-god_happiness;
				float happiness_snapshot = god_happiness;

				for(int i = 0; i < people_to_kill.Count; i++)
				{
					piety_demand -= people_to_kill[i].piety;
					charity_demand -= people_to_kill[i].charity;
					work_demand -= people_to_kill[i].work_ethic;





					// Demands are floored at 0, so a victim whose stats exceed what is left fills
					// no more than the remainder.
					piety_demand = Mathf.Max(0, piety_demand);
					charity_demand = Mathf.Max(0, charity_demand);
					work_demand = Mathf.Max(0, work_demand);

					int new_demand = piety_demand + charity_demand + work_demand;

					int demand_filled = total_demand - new_demand;

					// Cumulative share of the original demand met so far. For example, with
					// happiness 0.4, a total demand of 20 and a first victim covering 10, percent
					// is 0.5 and happiness becomes 0.4 + 0.5*0.6 = 0.7.
					float percent = total_demand > 0 ? (float)demand_filled / total_demand : 0f;



					// The lambdas run later, after the loop, so they need this per-iteration copy;
					// C# for-loop closures would otherwise all see the final i.
					int dumb_i = i;
					kill_seq.Append(camera_transform.DOMove(people_to_kill[i].transform.position + diff, 2));
					kill_seq.Append(people_to_kill[i].transform.DOMoveY(3, 1));
					kill_seq.Append(people_to_kill [i].transform.DOMove (new Vector3 (0,3,0), 1));
					// Each victim's segment is 2+1+1+0.5+0.3 = 4.8 seconds, so this camera pan to
					// the altar is placed 3 seconds into segment i, after the camera arrives and
					// the victim rises.
					kill_seq.Insert (i * 4.8f + 3, camera_transform.DOMove (new Vector3 (0, 3, 0) + diff, 1));

					kill_seq.AppendCallback(() => {
						splat.Play ();
					});
					
					kill_seq.Append(people_to_kill [i].transform.DOMoveY (0, 0.5f));
					kill_seq.AppendCallback(() => {
						splat_sprite.SetActive (true);
						KillPerson(people_to_kill[dumb_i]);
						// Assigned, not added: each kill sets happiness from the snapshot plus the
						// cumulative share, so the last kill leaves the full result.
						god_happiness = happiness_snapshot + (percent * missing_happiness);
					});

					kill_seq.AppendInterval (0.3f);

					kill_seq.AppendCallback(() => {
						splat_sprite.SetActive (false);
					});

										
				}

				kill_seq.AppendInterval (0.1f);
				kill_seq.AppendCallback(() => {
					// people_to_kill is cleared only here, after every kill callback has indexed
					// into it.
					people_to_kill.Clear(); 
					current_state = PLAY_STATE.NORMAL;
				});


				kill_seq.Append (happy_music.DOFade (1, 2));
				kill_seq.Append (angry_music.DOFade (0, 2));

				man_scream.Play ();
				village_screams.Play ();

				people_chosen = false;


			}
			// Returns rather than breaks, so no job progress, hiring or walking happens while
			// sacrificing.
			return;

		case PLAY_STATE.PLACING_BUILDING:
			

			if (Input.GetMouseButtonDown (1)) //cancel 
			{
				placing_object.SetActive(false);
				current_state = PLAY_STATE.NORMAL;
			}
			else
			{
				Vector3 mouse = Input.mousePosition;

				var ray = Camera.main.ScreenPointToRay( mouse );

				var ground_plane = new Plane(Vector3.up, 0);
				float distance_to_ground;

				if (ground_plane.Raycast (ray, out distance_to_ground)) 
				{
					Vector3 point = ray.GetPoint(distance_to_ground);
					// Snaps the preview to a 3-unit grid; x = 4.4 gives round(1.47)*3 = 3.
					point.x = Mathf.Round(point.x / 3) *3;
					point.z = Mathf.Round(point.z / 3) *3;
					placing_object.transform.position = point;

					if (Input.GetMouseButtonDown (0)) 
					{ //PLACE DOWN OBJECT


						//check free space.

						bool free_building_space = true;

						for (int i = 0; i < buildings.Count; i++) {
							// Exact position equality works as an occupancy test because placed
							// buildings sit on the same snapped grid points.
							if (buildings [i].transform.position == point) {
								free_building_space = false;
								break;
							}
						}


						if (free_building_space) {
							place_building.Play ();
							placing_object.SetActive (false);



							GameObject placed_object = (GameObject)Instantiate (hot_prefab, point, Quaternion.identity);
							// Cleared after placing, so another placement needs a new Place call.
							hot_prefab = null;
							current_state = PLAY_STATE.NORMAL;
							Building building_script = placed_object.GetComponent<Building> ();
						
							if (building_script != null) {
								building_script.type = placing_type;

								//generate jobs

								Job job_script = new Job ();
								job_script.goal_point = point;
								job_script.job_building = building_script;
								building_script.related_job = job_script;

								switch (placing_type) {
									case BUILDING_TYPE.FARM:
										job_script.job_type = JOB_TYPE.BUILD_FARM;
										total_money -= farm_cost;
										break;
									case BUILDING_TYPE.HOUSE:
										job_script.job_type = JOB_TYPE.BUILD_HOUSE;

										total_money -= house_cost;
										break;
									case BUILDING_TYPE.SHOP:
										job_script.job_type = JOB_TYPE.BUILD_SHOP;
										total_money -= shop_cost;
										break;
								}

								// A new construction job needs 15 units of progress; one worker of
								// skill 1 takes 15 seconds, and four take under 4.
								job_script.job_timer = 15; 

								job_script.max_people = 4;
								job_script.assigned_people = new Person[job_script.max_people];
							
							
								current_jobs.Add (job_script);
							
							}

						}


					}
				}
			

			}
			break;
				



		}


		// Jobs whose timers have run out are completed and removed; the others try to hire at most
		// one worker per frame.
		for(int j = 0; j < current_jobs.Count; j++)
		{
			Job job = current_jobs[j];

			// Only build, upgrade and demolish jobs reach here. Tend jobs refill their timer in
			// the person loop as soon as it drops below 0.
			if(job.job_timer < 0)
			{
				for(int i = 0; i < job.assigned_count; i++)
				{
					// Workers are released and their wander target is reset to where they stand,
					// so they do not walk back to an old idle spot.
					job.assigned_people[i].current_job = null;
					job.assigned_people[i].wander_position = job.assigned_people[i].transform.position;
				}

				switch(job.job_type)
				{
				case JOB_TYPE.BUILD_FARM:
					//Instantiate farm

					Destroy(job.job_building.gameObject);
					GameObject farm = (GameObject)Instantiate(farm_prefab, job.goal_point, Quaternion.identity);
					Building farm_script = farm.GetComponent<Building>();

					Job farm_job = new Job();

					farm_job.goal_point = job.goal_point;
					farm_job.job_building = farm_script; 
					farm_job.job_type = JOB_TYPE.TEND_FARM;
					// A new tend job's first cycle needs 1 unit of progress; later cycles use
					// food_generation_timer or money_generation_timer.
					farm_job.job_timer = 1;
					farm_job.max_people = 4;
					farm_job.assigned_people = new Person[farm_job.max_people];

					farm_script.related_job = farm_job;

					current_jobs.Add(farm_job);


					break;
				case JOB_TYPE.BUILD_SHOP:

					Destroy(job.job_building.gameObject);
					GameObject shop = (GameObject)Instantiate(shop_prefab, job.goal_point, Quaternion.identity);
					Building shop_script = shop.GetComponent<Building>();
					
					Job shop_job = new Job();
					
					shop_job.goal_point = job.goal_point;
					shop_job.job_building = shop_script; 
					shop_job.job_type = JOB_TYPE.TEND_SHOP;
					shop_job.job_timer = 1;
					shop_job.max_people = 4;
					shop_job.assigned_people = new Person[shop_job.max_people];
					
					shop_script.related_job = shop_job;
					
					current_jobs.Add(shop_job);


					break;
				case JOB_TYPE.BUILD_HOUSE:
					
					Destroy (job.job_building.gameObject);
					Instantiate(house_prefab, job.goal_point, Quaternion.identity);
					break;
				
				case JOB_TYPE.UPGRADE:
					
					Destroy (job.job_building.gameObject);
					GameObject instance = (GameObject)Instantiate(job.finished_building.gameObject, job.goal_point, Quaternion.identity);
					Building instance_script = instance.GetComponent<Building>();

					// Upgraded houses get no job; farms and shops get a fresh tend job on the new
					// building.
					if(job.finished_building.type != BUILDING_TYPE.HOUSE)
					{

						Job upgrade_job = new Job();
						
						upgrade_job.goal_point = job.goal_point;
						upgrade_job.job_building = instance_script; 
						upgrade_job.job_timer = 1;

						switch(job.finished_building.type)
						{
						case BUILDING_TYPE.FARM:
							upgrade_job.job_type = JOB_TYPE.TEND_FARM;
							break;
						case BUILDING_TYPE.SHOP:
							upgrade_job.job_type = JOB_TYPE.TEND_SHOP;
							break;
						}
						upgrade_job.max_people = 4;
						upgrade_job.assigned_people = new Person[upgrade_job.max_people];
						instance_script.related_job = upgrade_job;

						current_jobs.Add(upgrade_job);
					}

					break;


				case JOB_TYPE.DEMOLISH:
					Destroy(job.job_building.gameObject);
					//job is done
					break;
				}



				// Removing shifts later jobs down by one, so j is stepped back to avoid skipping
				// the next job.
				current_jobs.Remove(job);
				j--;
			}
			else
			{

				if(job.max_people > job.assigned_count) //if we can hire people 
				{
					for(int i = 0; i < people.Count; i++) //for everyone in the town,
					{
						Person person = people[i];

						if(person.current_job == null ) //if they're unemployed
						{
							if(CorrectWorkTypeForJob(job.job_type, person.work_type)) //if the person can do the job, hire them
							{
								person.current_job = job; //tell the person that they have a job
								job.assigned_people[job.assigned_count++] = person; //tell the job that they're working
								// Only one person is hired per job per frame, so a job fills its
								// four slots over four frames.
								break;
							}
						}
					}
				}
	
			}
		}



		for(int i = 0; i < people.Count; i++)
		{
			Person person = people[i];

			if(person.current_job == null)
			{
				//idle around randomly

				if(person.WalkToPoint(person.wander_position, 0.5f))
				{
					// insideUnitCircle's y is moved to z to make a horizontal direction, then
					// normalized so each wander step is 3 units.
					Vector3 next = Random.insideUnitCircle;
					next.z = next.y;
					next.y = 0;

					Vector3 new_point = person.transform.position + next.normalized * 3;

					//make sure its in the box

					if(new_point.x < -30)
					{
						new_point.x = -30;
					}
					if(new_point.x > 30)
					{
						new_point.x = 30;

					}
					if(new_point.z < -30)
					{
						new_point.z = -30;
					}
					if(new_point.z > 30)
					{
						new_point.z = 30;
						
					}



					person.wander_position = new_point;
				}



			}
			else
			{
				// Progress starts only once WalkToPoint reports true for the job site.
				if(person.WalkToPoint(person.current_job.goal_point, 0.5f))
				{
					// Progress is skill per second, multiplied by the building's level when above
					// 0, so a level 2 site works twice as fast.
					float progress = person.skill * Time.deltaTime;
					if(person.current_job.job_building.level > 0)
					{
						progress *= person.current_job.job_building.level;
					}
					person.current_job.job_timer -= progress;

					switch(person.current_job.job_type)
					{
					case JOB_TYPE.TEND_FARM:

						if(person.current_job.job_timer < 0)
						{
							// The overshoot is kept by adding rather than resetting the timer, and
							// every worker on the job reduces the same timer.
							person.current_job.job_timer += food_generation_timer;
							
							Job job_script = person.current_job;

							for(int p = 0; p < job_script.assigned_count; p++)
							{
								// Each harvest pays 3 food per skill point of all assigned
								// workers; for example, skills 2 and 3 give 15 food.
								total_food +=  job_script.assigned_people[p].skill * 3;
							}

						}
						break;


					case JOB_TYPE.TEND_SHOP:
						if(person.current_job.job_timer <0)
						{
							person.current_job.job_timer +=money_generation_timer;
							
							Job job_script = person.current_job;
							
							for(int p = 0; p < job_script.assigned_count; p++)
							{
								// Shops pay 1 gold per skill point of all assigned workers each
								// cycle.
								total_money +=  job_script.assigned_people[p].skill;
							}
							
						}
						break;
					case JOB_TYPE.BUILD_FARM:
					case JOB_TYPE.BUILD_SHOP:
					case JOB_TYPE.BUILD_HOUSE:
					case JOB_TYPE.UPGRADE:
						if (!construction.isPlaying) {
							construction.Play ();
						}

						break;
					}
				}

			}
		}
	}

	/// <summary>
	/// Removes the person from their job and destroys their name tag and object.
	/// </summary>
	void KillPerson(Person person)
	{
		//remove from job.
		if (person.current_job != null) //if theyre in a job
		{
			Job job_script = person.current_job;

			for(int j = 0; j < job_script.assigned_count; j++)
			{
				if(job_script.assigned_people[j] == person)
				{
					//remove!
					job_script.assigned_people[j] = job_script.assigned_people[--job_script.assigned_count];
					break;
				}
			}
		}
		person.current_job = null;

		Destroy(person.name_tag.gameObject);
		Destroy (person.gameObject); //poor little guy
	}

	#region PLACE THINGS CODE

	/// <summary>
	/// Starts placement only from NORMAL and only if the player has the cost in gold; an open
	/// selection is closed first, so the buttons work while it is shown.
	/// </summary>
	public void PlaceHouse() //the player only really has control of the shape here
	{

		if (current_state == PLAY_STATE.BUYING_VILAGER) 
		{
			buy_buttons.DOScale(0, 1);
			upgrade_button.DOScale(0, 1);
			current_state = PLAY_STATE.NORMAL;
		}

		if (current_state == PLAY_STATE.NORMAL && total_money >= house_cost) 
		{
			current_state = PLAY_STATE.PLACING_BUILDING;
		
			hot_prefab = construction_prefab;
		
			placing_type = BUILDING_TYPE.HOUSE;
		
			placing_object.SetActive(true);
		
		
		}
	}

	public void PlaceShop() //the player only really has control of the shape here
	{

		if (current_state == PLAY_STATE.BUYING_VILAGER) 
		{
			buy_buttons.DOScale(0, 1);
			upgrade_button.DOScale(0, 1);
			current_state = PLAY_STATE.NORMAL;
		}

		if (current_state == PLAY_STATE.NORMAL && total_money >= shop_cost) 
		{
			current_state= PLAY_STATE.PLACING_BUILDING;
			hot_prefab = construction_prefab; 
			placing_type = BUILDING_TYPE.SHOP;
			placing_object.SetActive(true);
		}
	}

	public void PlaceFarm() //the player only really has control of the shape here
	{
		if (current_state == PLAY_STATE.BUYING_VILAGER) 
		{
			buy_buttons.DOScale(0, 1);
			upgrade_button.DOScale(0, 1);
			current_state = PLAY_STATE.NORMAL;
		}

		if (current_state == PLAY_STATE.NORMAL && total_money >= farm_cost) 
		{
			current_state = PLAY_STATE.PLACING_BUILDING;
			hot_prefab = construction_prefab;
			placing_type = BUILDING_TYPE.FARM; 
			placing_object.SetActive(true);
		}
	}
	#endregion


	#region BUYING VILLAGERS

	/// <summary>
	/// Spends food, not gold, and spawns at the selected building. It needs buy_house set and at
	/// least one free housing slot.
	/// </summary>
	void CreatePerson(int cost, GameObject prefab, WORK_TYPE work_type)
	{
		int head_count = GetFreeHeadCount();

		if(total_food >= cost && head_count > 0)
		{
			total_food -= cost;
			
			
			GameObject new_object = (GameObject)Instantiate(prefab, buy_house.transform.position, Quaternion.identity);
			Person new_person = new_object.GetComponent<Person>();
			new_person.work_type = work_type;
		}
	}

	/// <summary>
	/// Builders cost 5 food, farmers 3 and merchants 10; each purchase works only while a building
	/// is selected.
	/// </summary>
	public void BuyBuilder()
	{

		if(current_state == PLAY_STATE.BUYING_VILAGER)
		{
			CreatePerson(5, builder_prefab, WORK_TYPE.BUILDER);
		}
	}

	public void BuyFarmer()
	{
		if(current_state == PLAY_STATE.BUYING_VILAGER)
		{
			CreatePerson(3, farmer_prefab, WORK_TYPE.FARMER);
		}
	}

	public void BuyMerchant()
	{
		if(current_state == PLAY_STATE.BUYING_VILAGER)
		{
			CreatePerson(10, merchant_prefab, WORK_TYPE.SHOPKEEPER);
		}
	}




	#endregion

	/// <summary>
	/// Builders take all construction and upgrade jobs, farmers take tending farms and demolition,
	/// shopkeepers take tending shops, and WITNESS_RITUAL accepts anyone. Unlisted job types match
	/// nobody.
	/// </summary>
	bool CorrectWorkTypeForJob(JOB_TYPE job_type, WORK_TYPE work_type)
	{
		bool pass = false;
		
		switch (job_type)
		{
		case JOB_TYPE.TEND_FARM:
			if(work_type == WORK_TYPE.FARMER)
			{
				pass = true;
			}
			break;
		case JOB_TYPE.TEND_SHOP:
			if(work_type == WORK_TYPE.SHOPKEEPER)
			{
				pass = true;
			}
			break;
		case JOB_TYPE.BUILD_FARM:
			if(work_type == WORK_TYPE.BUILDER)
			{
				pass = true;
			}
			break;		
		case JOB_TYPE.BUILD_SHOP:
			if(work_type == WORK_TYPE.BUILDER)
			{
				pass = true;
			}
			break;		
		case JOB_TYPE.BUILD_HOUSE:
			if(work_type == WORK_TYPE.BUILDER)
			{
				pass = true;
			}
			break;		
		case JOB_TYPE.UPGRADE:
			if(work_type == WORK_TYPE.BUILDER)
			{
				pass = true;
			}
			break;		
		case JOB_TYPE.WITNESS_RITUAL:
			pass = true;
			break;
		case JOB_TYPE.DEMOLISH:
			if(work_type == WORK_TYPE.FARMER)
			{
				pass = true;
			}
			break;		
		default:
			

			break;
			
		}
		
		return pass;

	}

	/// <summary>
	/// Needs buy_house to be set. The old building's job is dropped and its workers freed, then a
	/// construction site at the same spot gets a 15-unit UPGRADE job that will become next_level.
	/// </summary>
	public void StartUpgrade()
	{

		if(buy_house.next_level != null  && total_money >= buy_house.upgrade_cost)
		{
			upgrade_button.DOScale(0, 1);
			buy_buttons.DOScale(0, 1);
		
		
			total_money -= buy_house.upgrade_cost;
		
		
			Job job_script = buy_house.related_job;
		
		
			if(job_script != null)
			{
			
				for(int j = 0; j < job_script.assigned_count; j++)
				{
					job_script.assigned_people[j].current_job = null;
				}
				current_jobs.Remove(job_script);
			}
		

			GameObject upgrade = (GameObject)Instantiate(construction_prefab, buy_house.transform.position, Quaternion.identity);
			Building upgrade_script = upgrade.GetComponent<Building>();
		
			Job new_Job = new Job();
		
		
			new_Job.goal_point = buy_house.transform.position;
			new_Job.job_building = upgrade_script;
			new_Job.job_type = JOB_TYPE.UPGRADE;
			new_Job.finished_building = buy_house.next_level;
		
			new_Job.job_timer = 15;
		
			new_Job.max_people = 4;
			new_Job.assigned_people = new Person[new_Job.max_people];
		
		
			upgrade_script.related_job = new_Job;
		
			current_jobs.Add(new_Job);
		
		
		
		
		
			Destroy(buy_house.gameObject);
			// Cleared so Update stops positioning the buttons over the destroyed building.
			buy_house = null;
		}
		

	
	
	}
	

	/// <summary>
	/// Frees all workers of the building's job and drops the job before destroying the building.
	/// </summary>
	public void DestroyBuilding(Building building)
	{
		if (building.related_job != null) {
			for (int j = 0; j < building.related_job.assigned_count; j++) {
				building.related_job.assigned_people [j].current_job = null;
			}
			current_jobs.Remove (building.related_job);


							
		
		}
		Destroy (building.gameObject);
		


	}



	/// <summary>
	/// Set by Sacrifice and consumed by the SACRIFICING case in Update, which builds the kill
	/// sequence on the next frame.
	/// </summary>
	public bool people_chosen;
	public void Sacrifice()
	{
		// Row i maps to people[i], so the people list must keep its order between opening the
		// panel and confirming. Every row is destroyed whether ticked or not.
		for (int i = 0; i < sacrifice_entries.Length; i++) {
			Transform toggl = sacrifice_entries [i].transform.FindChild ("6");
			Toggle togg = toggl.GetComponent<Toggle> ();
			if (togg != null && togg.isOn) {
				people_to_kill.Add (people [i]);
			}
			Destroy (sacrifice_entries [i].gameObject);
		}
		sacrifice_panel.SetActive (false);

		people_chosen = true;
	
	}






	public GameObject pause_panel;



	public GameObject splat_sprite;
}
