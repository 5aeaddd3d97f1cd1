/*
 * Plays the town through Host with a fixed random seed and checks the HUD, placing, building,
 * jobs, buying, upgrades, wandering, smiting, sacrifice, game over and the pause menu. Tests run
 * one at a time, because Application, Random and Input are static and shared.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the town scene through the host and plays it with the host's commands.
public class JobTests
{
	TownManager tm;

	void Load(int seed = 1)
	{
		// The pause test sets quit, so it is cleared here; otherwise Over would stop every frame.
		Application.quit = false;
		Random.InitState(seed);
		tm = Host.LoadTown();
		// A timer of 1000 keeps the sacrifice panel shut unless a test lowers it.
		tm.sacrifice_timer = 1000;
	}

	void Play(params string[] lines)
	{
		foreach (string line in lines)
			Host.Run(tm, line);
	}

	// buys villagers at the starting house, then leaves it
	void Buy(params string[] buttons)
	{
		// Selects the starting house at (6, 0), presses each buy button, then clicks the empty
		// cell (20, 20) to deselect and waits 10 frames.
		Play("click 6 0", "wait 0.5");
		foreach (string button in buttons)
			Play("press Buy" + button);
		Play("click 20 20", "wait 1");
	}

	// three villagers before the sacrifice panel
	void Sacrificing()
	{
		Load();
		Buy("Builder", "Farmer", "Merchant");
		// With the timer at zero, the next frame opens the panel.
		tm.sacrifice_timer = 0;
		Play("wait 0.1");
	}

	/// <summary>
	/// Matches exact positions, so it returns null off the grid.
	/// </summary>
	Building At(float x, float z) => tm.buildings.Find(b => b.transform.position == new Vector3(x, 0, z));

	Person Worker(WORK_TYPE type) => tm.people.Find(p => p.work_type == type);

	[Fact]
	public void HudCountsFoodGoldAndRoomInFinishedHouses()
	{
		Load();
		Buy("Builder");
		// Run only prints "can't read" for this line, so the HUD is unchanged.
		Play(" "); // a blank line is only unreadable
		// Food starts at 25 and the builder costs 5, leaving 20; the one house holds
		// people_per_house = 4.
		Assert.Equal("Food: 20", tm.food_label.text);
		Assert.Equal("Gold: 500", tm.money_label.text);
		Assert.Equal("Population: 1 / 4", tm.population_label.text);
	}

	[Fact]
	public void PlacingPutsASiteOnTheGridForItsCost()
	{
		Load();
		// The click at (10, 4) yields a site at (9, 3), so clicks snap to grid cells; the three
		// sites cost 23 gold in total.
		Play("press PlaceHouse", "click 10 4", "press PlaceFarm", "click -9 3", "press PlaceShop", "click 0 9", "wait 0.2");
		Assert.Equal(0, At(9, 3).level);
		Assert.Equal(477, tm.total_money);
		Assert.Equal(new[] { JOB_TYPE.BUILD_HOUSE, JOB_TYPE.BUILD_FARM, JOB_TYPE.BUILD_SHOP }, tm.current_jobs.Select(j => j.job_type));
		Assert.Equal(new[] { At(9, 3), At(-9, 3), At(0, 9) }, tm.current_jobs.Select(j => j.job_building));
	}

	[Fact]
	public void PlacingNeedsAFreeCellAndTheGoldAndCanBeCancelled()
	{
		Load();
		// The house already fills this cell, so nothing is built and no gold is spent.
		Play("press PlaceHouse", "click 6 0", "wait 0.2");
		Assert.Equal(2, tm.buildings.Count);
		Assert.Equal(500, tm.total_money);
		// The right click leaves placing mode, so the later click places nothing.
		Play("rclick", "click 12 0", "wait 0.2");
		Assert.Equal(PLAY_STATE.NORMAL, tm.current_state);
		Assert.Equal(2, tm.buildings.Count);
		// With 4 gold the placement is refused and the state stays NORMAL.
		tm.total_money = 4;
		Play("press PlaceHouse");
		Assert.Equal(PLAY_STATE.NORMAL, tm.current_state);
	}

	[Fact]
	public void BuildersTurnASiteIntoAFarmWithItsTendingJob()
	{
		Load();
		Buy("Builder");
		Play("press PlaceFarm", "click 9 3", "wait 1");
		Assert.Equal(JOB_TYPE.BUILD_FARM, Worker(WORK_TYPE.BUILDER).current_job.job_type);
		// After 20 s the site is a level-1 farm, its tending job is listed, and the builder is
		// idle.
		Play("wait 20");
		Building farm = At(9, 3);
		Assert.Equal((BUILDING_TYPE.FARM, 1), (farm.type, farm.level));
		Assert.Same(farm, farm.related_job.job_building);
		Assert.Contains(farm.related_job, tm.current_jobs);
		Assert.Null(Worker(WORK_TYPE.BUILDER).current_job);
	}

	[Fact]
	public void EachWorkerTakesOnlyTheJobsOfItsTrade()
	{
		Load();
		Buy("Farmer", "Merchant");
		// The farmer and the merchant ignore build jobs, so every worker stays idle until a
		// builder is bought.
		Play("press PlaceFarm", "click 9 3", "press PlaceShop", "click -9 3", "wait 5");
		Assert.All(tm.people, p => Assert.Null(p.current_job));
		Buy("Builder");
		Assert.Equal(JOB_TYPE.BUILD_FARM, Worker(WORK_TYPE.BUILDER).current_job.job_type);
		Play("wait 60");
		Assert.Equal(JOB_TYPE.TEND_FARM, Worker(WORK_TYPE.FARMER).current_job.job_type);
		Assert.Equal(JOB_TYPE.TEND_SHOP, Worker(WORK_TYPE.SHOPKEEPER).current_job.job_type);
		Assert.Null(Worker(WORK_TYPE.BUILDER).current_job);
	}

	[Fact]
	public void FarmersMakeFoodAndMerchantsGold()
	{
		Load();
		Buy("Builder", "Farmer", "Merchant");
		Play("press PlaceFarm", "click 9 3", "press PlaceShop", "click -9 3", "wait 60");
		int food = tm.total_food, gold = tm.total_money;
		// This waits up to 200 frames (20 s) and stops once both totals have changed.
		for (int i = 0; i < 200 && (tm.total_food == food || tm.total_money == gold); i++)
			Play("wait 0.1");
		// A harvest adds the farmer's skill × 3 food, and a sale adds the shopkeeper's skill in
		// gold.
		Assert.Equal(food + Worker(WORK_TYPE.FARMER).skill * 3, tm.total_food);
		Assert.Equal(gold + Worker(WORK_TYPE.SHOPKEEPER).skill, tm.total_money);
	}

	[Fact]
	public void ClickingABuildingShowsItsButtons()
	{
		Load();
		Play("click 6 0", "wait 0.5");
		Assert.Equal("Upgrade (20)", tm.upgrade_button.GetChild(0).GetComponent<Text>().text);
		Assert.Equal((1f, 1f), (tm.upgrade_button.localScale.x, tm.buy_buttons.localScale.x));
		Play("click 20 20", "wait 0.5");
		Assert.Equal((0f, 0f), (tm.upgrade_button.localScale.x, tm.buy_buttons.localScale.x));
		// The altar offers the upgrade button but not the buy buttons.
		Play("click 0 0", "wait 0.5");
		Assert.Equal((1f, 0f), (tm.upgrade_button.localScale.x, tm.buy_buttons.localScale.x));
	}

	[Fact]
	public void BuyingAVillagerCostsFoodAndPutsItAtTheHouse()
	{
		Load();
		Play("click 6 0", "press BuyMerchant", "wait 0.1");
		// 25 food minus the merchant's 10 leaves 15.
		Assert.Equal(15, tm.total_food);
		Person merchant = Assert.Single(tm.people);
		Assert.Equal(WORK_TYPE.SHOPKEEPER, merchant.work_type);
		Assert.False(string.IsNullOrEmpty(merchant.full_name));
		Assert.Equal(merchant.full_name, merchant.name_tag.text);
		Assert.InRange(Vector3.Distance(merchant.transform.position, new Vector3(6, 0, 0)), 0, 0.5f);
	}

	[Fact]
	public void BuyingNeedsRoomAndFood()
	{
		Load();
		tm.total_food = 100;
		Buy("Farmer", "Farmer", "Farmer", "Farmer", "Farmer");
		// Only 4 of the 5 farmers fit in the house, costing 4 × 3 = 12 food: 100 − 12 = 88.
		Assert.Equal((4, 88), (tm.people.Count, tm.total_food));
		Load();
		// 4 food is below the builder's price of 5, so nothing is bought.
		tm.total_food = 4;
		Buy("Builder");
		Assert.Equal((0, 4), (tm.people.Count, tm.total_food));
	}

	[Fact]
	public void UpgradesBecomeTheNextLevel()
	{
		Load();
		Buy("Builder", "Farmer");
		Play("press PlaceFarm", "click 9 3", "wait 30", "click 9 3", "press StartUpgrade");
		// Placing the farm and starting its upgrade cost 13 gold in total, and the upgraded farm
		// becomes a level-0 site again.
		Assert.Equal(487, tm.total_money);
		Assert.Equal(0, At(9, 3).level);
		Play("click 20 20", "click 6 0", "press StartUpgrade", "wait 60");
		Assert.Equal(2, At(9, 3).level);
		Assert.Equal(JOB_TYPE.TEND_FARM, Worker(WORK_TYPE.FARMER).current_job.job_type);
		// After the house upgrade the population cap shows 8 instead of 4.
		Assert.Equal("Population: 2 / 8", tm.population_label.text);
	}

	[Fact]
	public void IdleVillagersWanderInsideTheTown()
	{
		Load();
		Buy("Farmer");
		Person farmer = tm.people[0];
		// Starting at the corner, with the wander target there too, the farmer has to choose a new
		// target.
		farmer.transform.position = farmer.wander_position = new Vector3(29, 0, 29);
		Play("wait 60");
		Assert.NotEqual(new Vector3(29, 0, 29), farmer.transform.position);
		Assert.InRange(farmer.transform.position.x, -30, 30);
		Assert.InRange(farmer.transform.position.z, -30, 30);
	}

	[Fact]
	public void AnUnhappyGodSmitesTheTown()
	{
		Load();
		tm.god_happiness = 0.81f;
		// A zero timer makes the next frames check the god's mood at once; at 0.81 nothing is
		// struck.
		tm.smite_timer = 0;
		Play("wait 0.2");
		Assert.Equal(2, tm.buildings.Count);
		tm.god_happiness = 0.1f;
		tm.smite_timer = 0;
		Play("wait 0.2");
		Assert.Single(tm.buildings);
		Assert.True(tm.fire.isPlaying || tm.rain.isPlaying || tm.locusts.isPlaying);
	}

	[Fact]
	public void SacrificeCarriesTheChosenToTheAltar()
	{
		Sacrificing();
		Assert.True(tm.gong.isPlaying && tm.sacrifice_panel.activeSelf);
		Assert.StartsWith("God Demands\n", tm.sacrifice_panel.transform.FindChild("DemandsText").GetComponent<Text>().text);
		Transform row = tm.sacrifice_entries[2].transform;
		Assert.Equal(tm.people[2].full_name, row.FindChild("0").GetComponent<Text>().text);
		Assert.Equal("SHOPKEEPER", row.FindChild("5").GetComponent<Text>().text);
		Play("scroll -1", "scroll -10");
		// The first scroll raises the list by 20; the second would add 200, but ScrollController
		// clamps the offset at the list height, which this test expects to be 60.
		Assert.Equal(400 - 40 + 60, row.position.y);
		Person farmer = tm.people[1];
		// Row 1 is the farmer, the second villager bought; after 20 s it is destroyed, so the
		// Unity object compares false.
		Play("tick 1", "press Sacrifice", "wait 20");
		Assert.False(farmer);
		Assert.Equal(2, tm.people.Count);
		Assert.Equal((1f, 0f), (tm.happy_music.volume, tm.angry_music.volume));
	}

	[Fact]
	public void SacrificesMeetTheDemandsAndPleaseGod()
	{
		Sacrificing();
		Person builder = tm.people[0], farmer = tm.people[1];
		tm.piety_demand = 1;
		tm.charity_demand = 10;
		tm.work_demand = 30;
		tm.god_happiness = 0.6f;
		int charity = builder.charity + farmer.charity, work = builder.work_ethic + farmer.work_ethic;
		Play("tick 0", "tick 1", "press Sacrifice", "wait 12");
		Assert.Equal((0, System.Math.Max(0, 10 - charity), 30 - work), (tm.piety_demand, tm.charity_demand, tm.work_demand));
		// Met demand counts piety, charity capped at 10, and work, out of 1 + 10 + 30 = 41; for
		// example charity 4 and work 12 give 0.6 + 17/41 × 0.4 ≈ 0.766.
		Assert.Equal(0.6f + (1 + System.Math.Min(10, charity) + work) / 41f * 0.4f, tm.god_happiness, 0.01f);
	}

	[Fact]
	public void TheGameEndsWithoutGodsFavourOrATown()
	{
		Load();
		// A near-zero mood ends the game within one frame.
		tm.god_happiness = 0.0001f;
		Play("wait 0.1");
		Assert.Equal("main_menu", Application.loadedLevelName);
		Load();
		// This iterates a copy, because destroying a building can change tm.buildings.
		foreach (Building building in tm.buildings.ToArray())
			tm.DestroyBuilding(building);
		Play("wait 0.1");
		Assert.Equal("main_menu", Application.loadedLevelName);
	}

	[Fact]
	public void PauseMenuShowsHidesAndQuits()
	{
		Load();
		Play("press PauseGame");
		Assert.True(tm.pause_panel.activeSelf);
		Play("press UnpauseGame");
		Assert.False(tm.pause_panel.activeSelf);
		Play("press Quit");
		Assert.True(Application.quit);
	}
}
