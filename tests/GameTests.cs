/*
 * Runs the game's scripts under xUnit facts and checks what they leave on the cities, the
 * economes, the Clicks on the camera and the UI texts. NewGame loads the scene with a fixed random
 * seed, can leave only some cities active, and runs one frame so the active behaviours have
 * started. The other helpers run frames, press the mouse at a city, or place a copy of the econome
 * prefab.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Econome.EconomePolarity;

// Each test starts a new game as the start does and runs it through the engine's loop. The engine
// holds static state, so the tests share one class and run one at a time.
public class GameTests {
	/// <summary>
	/// Filled in creation order, so cities[i] is the city of industry i; it still reaches cities
	/// that FindObjectsOfType skips once they are inactive.
	/// </summary>
	static City[] cities;
	// A new game; where cities are named, only they stay active, so that no other trade reaches them.
	static Clicks NewGame (params int[] active) {
		Program.Build ();
		Random.InitState (1);
		SceneManager.LoadScene ("scene");
		cities = Object.FindObjectsOfType<City> ();
		foreach (var city in cities) {
			// NewGame (-1) matches no industry, so every city is left inactive and none acts on
			// its own.
			city.gameObject.SetActive (active.Length == 0 || active.Contains (city.mainIndustry));
		}
		Engine.Frame ();
		return Camera.main.GetComponent<Clicks> ();
	}
	static void Run (int frames) {
		while (frames-- > 0) {
			Engine.Frame ();
		}
	}
	static void RunWhile (System.Func<bool> going) {
		// Stops after 3000 frames, 60 s of game time, so a condition that stays true cannot hang
		// the test.
		for (int i = 0; i < 3000 && going (); i++) {
			Engine.Frame ();
		}
	}
	static City City (int industry) { return cities[industry]; }
	static Renderer Part (int industry, string name) { return City (industry).transform.FindChild (name).GetComponent<Renderer> (); }
	static string Desc (Clicks c) { return c.Gameoverer.transform.FindChild ("GameOver").FindChild ("Desc").GetComponent<Text> ().text; }
	static Object Sprite (Econome e, string part) { return e.transform.FindChild (part).GetComponent<SpriteRenderer> ().sprite; }
	static void Click (City city) {
		// Screen points equal world points, so the city's position is where the click lands.
		Input.mousePosition = city.transform.position;
		Input.Press ("mouse 0");
	}
	static Econome Make (City home, Econome.EconomePolarity polarity, int type, float x) {
		// Instantiate puts a copy of the prefab, with its icon and polarity children, into the
		// scene; the fields set here are in place before the copy's Awake and Start in the next
		// frame.
		var e = ((GameObject)Object.Instantiate (Resources.Load ("Prefabs/Econome"))).GetComponent<Econome> ();
		e.Home = home;
		e.Polarity = polarity;
		e.Type = type;
		e.transform.position = new Vector3 (x, 0);
		return e;
	}

	[Fact]
	public void NewGameShowsTheUnlockedCitiesEachWithASurplusOfItsIndustry () {
		var c = NewGame ();
		Assert.Equal ((2, true, 0, false), (c.level, c.running, c.score, c.Gameoverer.activeSelf));
		foreach (var city in Object.FindObjectsOfType<City> ()) {
			bool shown = city.mainIndustry <= 2;
			Assert.Equal (shown, Part (city.mainIndustry, "YellowCircle").enabled);
			Assert.Equal (shown, city.Economes.Any (e => e.GetComponent<Econome> ().Polarity == Up && e.GetComponent<Econome> ().Type == city.mainIndustry));
		}
	}

	[Fact]
	public void WealthMovesByItsRuleTheCircleFollowsAndShortagesSpawn () {
		NewGame (0);
		float[] wealth = { 0.65f, 0.75f, 1, 2, 5 };
		float[] perSecond = { -0.035f, -0.025f, 0, 0.1f, 0.8f };
		string[] colour = { "LowYellow", "Yellow", "Yellow", "HyperYellow", "HyperYellow" };
		var circle = Part (0, "YellowCircle");
		for (int i = 0; i < 5; i++) {
			City (0).Wealth = wealth[i];
			float scale = circle.transform.localScale.x;
			Engine.Frame ();
			// Worked case: a wealth of 2 gains 0.1 per second, so one 0.02 s frame gives 2.002;
			// the circle then closes 5 × 0.02 = a tenth of the gap, so from a scale of 1 it
			// reaches 1.1002.
			Assert.Equal (wealth[i] + perSecond[i] * Time.deltaTime, City (0).Wealth, 5);
			Assert.Equal (colour[i], circle.material.name);
			Assert.Equal (scale + (City (0).Wealth - scale) * 5 * Time.deltaTime, circle.transform.localScale.x, 5);
		}
		Run (100);
		var economes = City (0).Economes.Select (e => e.GetComponent<Econome> ()).ToList ();
		Assert.True (economes.Count (e => e.Polarity == Up) > 1);
		Assert.Equal (new[] { 1, 2 }, economes.Where (e => e.Polarity == Down).Select (e => e.Type).Distinct ().OrderBy (t => t));
	}

	[Fact]
	public void AShortageClaimsASurplusThatFliesToItAndScores () {
		var c = NewGame (1);
		var up = Make (City (0), Up, 0, 0);
		RunWhile (() => !up.Target);
		Assert.Equal (1.14f, City (0).Wealth, 5);
		var down = up.Target.GetComponent<Econome> ();
		Engine.Frame ();
		Assert.Equal (new[] { Resources.Load ("Icons/0"), Resources.Load ("Icons/up"), Resources.Load ("Icons/down") },
			new[] { Sprite (up, "icon"), Sprite (up, "polarity"), Sprite (down, "polarity") });
		RunWhile (() => down);
		Assert.False (up);
		Assert.Equal (0.85f, City (1).Wealth, 5);
		Assert.Equal (100, c.score);
	}

	[Fact]
	public void TransactClaimsTheNearestFreeSurplusOfItsTypeWhoseHomeHasWealth () {
		NewGame (-1);
		City (2).Wealth = 0.1f;
		var down = Make (City (1), Down, 0, 100);
		var poor = Make (City (2), Up, 0, 101);
		Make (City (0), Up, 1, 101);
		Make (City (0), Up, 0, 101).Target = poor.transform;
		var nearest = Make (City (0), Up, 0, 102);
		Make (City (0), Up, 0, 103);
		// The candidates at distance 1 are left out, since one has a poor home, one is of type 1
		// and one is already claimed, so the surplus at 102 wins over the one at 103; called on a
		// surplus, Transact returns false.
		Assert.False (nearest.Transact ());
		Assert.True (down.Transact ());
		Assert.Equal (down.transform, nearest.Target);
		Assert.False (down.Transact ());
	}

	[Fact]
	public void AClickNearALockedCityGivesTheHandoutToTheNearestUnlockedOne () {
		var c = NewGame (2, 3);
		// City 3 is locked at level 2, and City 2 at (8, 0), 4 units away, is the nearest unlocked
		// city, so it gets the 0.5 handout.
		Click (City (3));
		Engine.Frame ();
		Assert.Equal (1 + c.handoutSize, City (2).Wealth, 5);
		Assert.Equal (1, City (3).Wealth);
		Assert.True (c.GetComponent<AudioSource> ().isPlaying);
	}

	[Fact]
	public void TheLevelRisesEvery15SecondsUpTo12AndUnlocksItsCities () {
		var c = NewGame ();
		// NewGame ran frame 1, and Update reads the time before the count advances, so frame 750
		// sees 14.98 s and frame 751 sees 15 s.
		Run (749);
		Assert.Equal (2, c.level);
		Run (2);
		Assert.Equal (3, c.level);
		Assert.True (Part (3, "YellowCircle").enabled);
		// With StartTime far in the past, the level is expected to stop at 12.
		c.StartTime = -1000;
		Engine.Frame ();
		Assert.Equal (12, c.level);
	}

	[Fact]
	public void ThreeBankruptCitiesEndTheGameAndTheirCrossesStay () {
		var c = NewGame ();
		string desc = Desc (c);
		City (0).Wealth = 0;
		var seen = new HashSet<bool> ();
		// Over 25 frames, the cross of the bankrupt city is expected to be seen both shown and
		// hidden, which the count of 2 distinct states checks.
		for (int i = 0; i < 25; i++) {
			Engine.Frame ();
			seen.Add (Part (0, "x").enabled);
		}
		Assert.Equal (2, seen.Count);
		City (1).Wealth = City (2).Wealth = 0;
		Engine.Frame ();
		Assert.Equal ((false, true, desc), (c.running, c.Gameoverer.activeSelf, Desc (c)));
		Run (13);
		Assert.All (new[] { 0, 1, 2 }, i => Assert.True (Part (i, "x").enabled));
	}

	[Fact]
	public void ACityAbove100WealthEndsTheGameInHyperinflation () {
		var c = NewGame ();
		City (1).Wealth = 101;
		Engine.Frame ();
		Assert.Equal ((false, "Hyperinflation destroyed the archipelago's economy"), (c.running, Desc (c)));
	}

	[Fact]
	public void TheScoreTextShowsTheScore () {
		// With every city inactive, nothing else changes the score before the text is read.
		var c = NewGame (-1);
		c.score = 1200;
		Engine.Frame ();
		Assert.Equal ("1200", Object.FindObjectsOfType<Score> ().Single ().GetComponent<Text> ().text);
	}

	[Fact]
	public void EscapeStartsANewGameAndOneMusicLivesOn () {
		var c = NewGame ();
		var music = Object.FindObjectsOfType<KeepMe> ().Single ();
		c.score = 500;
		Input.Press ("escape");
		Run (2);
		var n = Camera.main.GetComponent<Clicks> ();
		Assert.Equal ((2, 0, true), (n.level, n.score, n.running));
		// Scene builds a fresh Music object with KeepMe on each load, so Single () means that only
		// one survives the reload.
		Assert.Same (music, Object.FindObjectsOfType<KeepMe> ().Single ());
	}

	[Fact]
	public void WithNoGameovererClicksMakesNoEndCheckLevelOrHandout () {
		var c = NewGame (0, 3);
		// With Gameoverer null, the far-back StartTime, a wealth of 101 and a click are all
		// expected to change nothing.
		c.Gameoverer = null;
		c.StartTime = -100;
		City (3).Wealth = 101;
		Click (City (0));
		Engine.Frame ();
		Assert.Equal ((true, 2, 1f), (c.running, c.level, City (0).Wealth));
	}
}
