// The console host: Unity's player and the town scene. It builds the scene's objects, runs frames of 0.1 s,
// turns typed commands into input and prints the screen.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Host
{
	/// <summary>
	/// Creates a GameObject that carries T, parents it (a null parent leaves it at the root), and
	/// returns its T.
	/// </summary>
	static T Make<T>(string name, Transform parent = null) where T : Component
	{
		GameObject o = new GameObject(name, typeof(T));
		o.transform.SetParent(parent);
		return o.GetComponent<T>();
	}

	/// <summary>
	/// Each level-1 prefab is given a level-2 prefab as next_level, with an upgrade cost of 0 at
	/// level 2; the 3x3x3 collider lets clicks pick the building.
	/// </summary>
	static Building MakeBuilding(string name, BUILDING_TYPE type, int level, int upgrade_cost, Building next_level)
	{
		Building building = Make<Building>(name);
		building.type = type;
		building.level = level;
		building.upgrade_cost = upgrade_cost;
		building.next_level = next_level;
		building.gameObject.AddComponent<Collider>().size = new Vector3(3, 3, 3);
		building.gameObject.MakePrefab();
		return building;
	}

	static GameObject MakePerson(string name)
	{
		Person person = Make<Person>(name);
		// The Text child becomes the villager's name_tag.
		person.name_tag = Make<Text>("name_tag", person.transform);
		person.gameObject.MakePrefab();
		return person.gameObject;
	}

	// loads the town scene as Unity's editor would have saved it, and runs its first frame
	public static TownManager LoadTown()
	{
		// The scene is loaded before any object is made, so everything made below belongs to the
		// town level.
		Application.LoadLevel("town");
		Camera camera = Make<Camera>("Main Camera");
		// The camera is 30 up and 30 back, tilted 45° down, so it looks at the origin; click
		// coordinates are projected through it.
		camera.transform.position = new Vector3(0, 30, -30);
		camera.transform.rotation = Quaternion.Euler(45, 0, 0);
		camera.orthographicSize = 25;
		Make<EventSystem>("EventSystem");

		TownManager tm = Make<TownManager>("TownManager");
		tm.food_generation_timer = 10;
		tm.money_generation_timer = 10;
		tm.people_per_house = 4;
		tm.sacrifice_timer = 60;
		// Every public AudioSource, ParticleSystem or Text field gets its own GameObject named
		// after the field; this must run before angry_music is used on the next line.
		foreach (FieldInfo field in typeof(TownManager).GetFields())
			if (field.FieldType == typeof(AudioSource) || field.FieldType == typeof(ParticleSystem) || field.FieldType == typeof(Text))
				field.SetValue(tm, new GameObject(field.Name).AddComponent(field.FieldType));
		tm.angry_music.volume = 0;

		foreach (string button in new[] { "buy_buttons", "upgrade_button" })
		{
			RectTransform rect = Make<RectTransform>(button);
			// A zero scale stands for hidden: Show prints these buttons only while localScale.x is
			// above 0.
			rect.localScale = Vector3.zero;
			typeof(TownManager).GetField(button).SetValue(tm, rect);
		}
		// The upgrade button's first child holds its caption, which Show reads through
		// GetChild(0).
		Make<Text>("Text", tm.upgrade_button);

		tm.sacrifice_panel = new GameObject("sacrifice_panel");
		Make<Text>("DemandsText", tm.sacrifice_panel.transform);
		// Rows are cloned from sacrifice_entry under this scrolling List, so the scroll command
		// moves all of them together.
		Transform list = Make<ScrollController>("List", tm.sacrifice_panel.transform).transform;
		tm.sacrifice_entry = new GameObject("sacrifice_entry");
		tm.sacrifice_entry.transform.SetParent(list);
		tm.sacrifice_entry.transform.position = new Vector3(400, 400, 0);
		// Children "0" to "5" are the row's text columns and "6" is its checkbox; tick and Show
		// look them up by these names.
		for (int i = 0; i < 6; i++)
			Make<Text>(i.ToString(), tm.sacrifice_entry.transform);
		Make<Toggle>("6", tm.sacrifice_entry.transform);
		tm.pause_panel = new GameObject("pause_panel");
		tm.splat_sprite = new GameObject("splat_sprite");
		foreach (GameObject hidden in new[] { tm.sacrifice_entry, tm.sacrifice_panel, tm.pause_panel, tm.splat_sprite })
			hidden.SetActive(false);
		tm.placing_object = new GameObject("placing_object");

		tm.construction_prefab = MakeBuilding("construction", BUILDING_TYPE.HOUSE, 0, 0, null).gameObject;
		tm.house_prefab = MakeBuilding("house", BUILDING_TYPE.HOUSE, 1, 20, MakeBuilding("house 2", BUILDING_TYPE.HOUSE, 2, 0, null)).gameObject;
		tm.farm_prefab = MakeBuilding("farm", BUILDING_TYPE.FARM, 1, 10, MakeBuilding("farm 2", BUILDING_TYPE.FARM, 2, 0, null)).gameObject;
		tm.shop_prefab = MakeBuilding("shop", BUILDING_TYPE.SHOP, 1, 30, MakeBuilding("shop 2", BUILDING_TYPE.SHOP, 2, 0, null)).gameObject;
		tm.builder_prefab = MakePerson("builder");
		tm.farmer_prefab = MakePerson("farmer");
		tm.merchant_prefab = MakePerson("merchant");

		// The altar sits at the origin and a finished house at (6, 0, 0); tests click these cells.
		Object.Instantiate(MakeBuilding("altar", BUILDING_TYPE.ALTAR, 1, 0, null).gameObject, Vector3.zero, Quaternion.identity);
		Object.Instantiate(tm.house_prefab, new Vector3(6, 0, 0), Quaternion.identity);
		MonoBehaviour.RunFrame(0.1f);
		return tm;
	}

	static void Frames(float seconds)
	{
		// The frame count is seconds × 10, rounded: 0.5 gives 5 frames and 0.04 gives none.
		for (int i = 0; i < Mathf.Round(seconds * 10) && !Over(); i++)
			MonoBehaviour.RunFrame(0.1f);
	}

	public static bool Over() => Application.quit || Application.loadedLevelName == "main_menu";

	/// <summary>
	/// Prints only x and z, with at most one decimal: (9.04, 0, -3) gives "9 -3".
	/// </summary>
	static string At(Vector3 p) => p.x.ToString("0.#") + " " + p.z.ToString("0.#");

	// one command of shared/jobs.md
	public static void Run(TownManager tm, string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string command = words.Length > 0 ? words[0] : "";
		// The words after the command become numbers, and any word that does not parse becomes
		// NaN; Math.Min keeps the range valid when the line is empty.
		float[] numbers = Array.ConvertAll(words[Math.Min(1, words.Length)..], w => float.TryParse(w, out float f) ? f : float.NaN);
		// A NaN fails the >= 0 check, so "wait x" is rejected.
		if (command == "wait" && numbers.Length == 1 && numbers[0] >= 0)
			Frames(numbers[0]);
		else if (command == "click" && numbers.Length == 2 && !float.IsNaN(numbers[0] + numbers[1]))
		{
			// The world point (x, 0, z) is projected to a screen position, and mouse button 0 is
			// pressed for the next frame.
			Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(numbers[0], 0, numbers[1]));
			Input.pressed.Add(0);
			Frames(0.1f);
		}
		else if (command == "rclick" && numbers.Length == 0)
		{
			Input.pressed.Add(1);
			Frames(0.1f);
		}
		else if (command == "scroll" && numbers.Length == 1 && !float.IsNaN(numbers[0]))
		{
			Input.mouseScrollDelta = new Vector2(0, numbers[0]);
			Frames(0.1f);
		}
		else if (command == "press" && words.Length == 2 && typeof(TownManager).GetMethod(words[1], Type.EmptyTypes) is MethodInfo button
			&& button.DeclaringType == typeof(TownManager))
		{
			button.Invoke(tm, null);
			Frames(0.1f);
		}
		else if (command == "tick" && numbers.Length == 1 && tm.sacrifice_panel.activeSelf && numbers[0] >= 0 && numbers[0] < tm.sacrifice_entries.Length)
			tm.sacrifice_entries[(int)numbers[0]].transform.FindChild("6").GetComponent<Toggle>().isOn = true;
		else if (command == "show" && numbers.Length == 0)
			Show(tm);
		else
			Console.WriteLine("can't read: " + line);
	}

	static void Show(TownManager tm)
	{
		Console.WriteLine(tm.food_label.text + " | " + tm.money_label.text + " | " + tm.population_label.text);
		Console.WriteLine("state " + tm.current_state + ", god's happiness " + tm.god_happiness.ToString("0.###"));
		foreach (Building b in tm.buildings)
			Console.WriteLine("building " + b.type + " level " + b.level + " at " + At(b.transform.position));
		foreach (Person p in tm.people)
			Console.WriteLine("villager " + p.full_name + " " + p.work_type + " at " + At(p.transform.position) + " " + (p.current_job == null ? "idle" : p.current_job.job_type.ToString()));
		if (tm.upgrade_button.localScale.x > 0)
			Console.WriteLine("button: " + tm.upgrade_button.GetChild(0).GetComponent<Text>().text);
		if (tm.buy_buttons.localScale.x > 0)
			Console.WriteLine("buttons: BuyBuilder (5 food) | BuyFarmer (3 food) | BuyMerchant (10 food)");
		if (tm.pause_panel.activeSelf)
			Console.WriteLine("pause panel: UnpauseGame | Quit");
		if (!tm.sacrifice_panel.activeSelf)
			return;
		// The demands text is printed on one line, with each newline replaced by " | ".
		Console.WriteLine("sacrifice panel: " + tm.sacrifice_panel.transform.FindChild("DemandsText").GetComponent<Text>().text.TrimEnd().Replace("\n", " | "));
		for (int i = 0; i < tm.sacrifice_entries.Length; i++)
		{
			Transform row = tm.sacrifice_entries[i].transform;
			Console.Write("row " + i + " y " + row.position.y + ":");
			for (int c = 0; c < 6; c++)
				Console.Write(" " + row.FindChild(c.ToString()).GetComponent<Text>().text);
			Console.WriteLine(row.FindChild("6").GetComponent<Toggle>().isOn ? " [x]" : " [ ]");
		}
	}

	public static void Main(string[] args)
	{
		// An optional first argument seeds Random, so a run repeats; int.Parse throws on a
		// non-integer.
		if (args.Length > 0)
			Random.InitState(int.Parse(args[0]));
		TownManager tm = LoadTown();
		string line;
		while (!Over() && (line = Console.ReadLine()) != null)
			Run(tm, line);
	}
}
