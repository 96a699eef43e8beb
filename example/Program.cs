// The start: does the engine's part for scene "scene" (its assets and objects, typed input and
// a printed screen) and no more. The art is blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Build is public so the tests register the same assets and scene before they load it.
/// </summary>
public static class Program {
	/// <summary>
	/// The commands are "wait S" for S seconds of frames, "click X Y" for mouse button 0 at that
	/// point, and any other first word, which is pressed as a key; numbers are parsed in the
	/// current culture.
	/// </summary>
	public static void Main () {
		Build ();
		// Build must come first, since LoadScene runs the builder registered under this name;
		// loading also resets the frame count, so time starts at 0.
		SceneManager.LoadScene ("scene");
		string line;
		while ((line = Console.ReadLine ()) != null) {
			// A blank line, or one made only of spaces, gives no words and is skipped without
			// printing.
			var words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				continue;
			}
			if (words[0] == "wait") {
				// Frames are a fixed 0.02 s, so "wait 0.5" runs 0.5 / 0.02 = 25 frames; rounding
				// absorbs float error such as 24.9999, and a wait under 0.01 s runs no frame but
				// still prints.
				for (int i = (int)Math.Round (float.Parse (words[1]) / Time.deltaTime); i > 0; i--) {
					Engine.Frame ();
				}
			} else if (words[0] == "click") {
				// Screen points equal world points, and the cities sit at multiples of 4, so
				// "click 4 0" lands on City 1.
				Input.mousePosition = new Vector3 (float.Parse (words[1]), float.Parse (words[2]));
				Input.Press ("mouse 0");
				Engine.Frame ();
			} else {
				// The key is pressed for one frame; the screen shows the frame after it.
				Input.Press (words[0]);
				Engine.Frame ();
				Engine.Frame ();
			}
			Print ();
		}
	}

	// Registers the assets and how scene "scene" is built.
	public static void Build () {
		foreach (var colour in new[] { "LowYellow", "Yellow", "HyperYellow" }) {
			Resources.Add ("Colours/" + colour, new Material { name = colour });
		}
		foreach (var icon in Enumerable.Range (0, 13).Select (i => i.ToString ()).Append ("up").Append ("down")) {
			Resources.Add ("Icons/" + icon, new Sprite { name = icon });
		}
		var econome = new GameObject ("Econome");
		econome.AddComponent<Econome> ();
		econome.AddComponent<Rigidbody2D> ();
		Child (econome, "icon").AddComponent<SpriteRenderer> ();
		Child (econome, "polarity").AddComponent<SpriteRenderer> ();
		// Adding the prefab takes it out of the scene's roots, so it is neither updated nor found;
		// its children already left the roots in Child.
		Resources.Add ("Prefabs/Econome", econome);
		SceneManager.Add ("scene", Scene);
	}

	static GameObject Child (GameObject parent, string name) {
		var child = new GameObject (name);
		child.transform.SetParent (parent.transform);
		return child;
	}

	static void Scene () {
		var camera = new GameObject ("Main Camera");
		camera.AddComponent<Camera> ();
		camera.AddComponent<AudioSource> ();
		var clicks = camera.AddComponent<Clicks> ();
		clicks.handoutSize = 0.5f;
		// One city for every industry, on a grid 4 units apart.
		for (int i = 0; i <= 12; i++) {
			var city = new GameObject ("City " + i).AddComponent<City> ();
			// Cities go four to a row: city 5 goes to (4, 4) and city 12 to (0, 12).
			city.transform.position = new Vector3 (i % 4 * 4, i / 4 * 4);
			city.mainIndustry = i;
			city.Wealth = 1;
			city.Economes = new List<GameObject> ();
			// Print and the tests find these two children by these exact names.
			Child (city.gameObject, "YellowCircle").AddComponent<SpriteRenderer> ();
			Child (city.gameObject, "x").AddComponent<SpriteRenderer> ();
		}
		clicks.Gameoverer = new GameObject ("Gameoverer");
		Child (Child (clicks.Gameoverer, "GameOver"), "Desc").AddComponent<Text> ().text = "Three cities went bankrupt and the archipelago's economy collapsed";
		new GameObject ("Score").AddComponent<Text> ().gameObject.AddComponent<Score> ();
		var music = new GameObject ("Music");
		music.AddComponent<AudioSource> ();
		music.AddComponent<KeepMe> ();
	}

	static void Print () {
		var clicks = Camera.main.GetComponent<Clicks> ();
		var score = Object.FindObjectsOfType<Score> ()[0].GetComponent<Text> ().text;
		Console.WriteLine ($"time {Time.timeSinceLevelLoad:0.00}  level {clicks.level}  score {score}  {(clicks.running ? "running" : "stopped")}");
		foreach (var city in Object.FindObjectsOfType<City> ()) {
			var circle = city.transform.FindChild ("YellowCircle").GetComponent<Renderer> ();
			var cross = city.transform.FindChild ("x").GetComponent<Renderer> ();
			// Where (e => e) drops economes that were destroyed, since they compare equal to null;
			// each one left shows as + or - and its type, such as "+3".
			var economes = city.Economes.Where (e => e).Select (e => e.GetComponent<Econome> ()).Select (e => (e.Polarity == Econome.EconomePolarity.Up ? "+" : "-") + e.Type);
			Console.WriteLine ($"  {city.gameObject.name} at ({city.transform.position.x}, {city.transform.position.y})  industry {city.mainIndustry}  wealth {city.Wealth:0.00}  "
				+ (circle.enabled ? $"circle {circle.material?.name} {circle.transform.localScale.x:0.00}" : "circle hidden")
				+ (cross.enabled ? "  cross" : "") + "  economes " + string.Join (" ", economes));
		}
		if (clicks.Gameoverer.activeSelf) {
			Console.WriteLine ("  " + clicks.Gameoverer.transform.FindChild ("GameOver").FindChild ("Desc").GetComponent<Text> ().text);
		}
	}
}
