/*
 * Runs the game state from the main camera. The level starts at 2, rises by one every 15 seconds,
 * and caps at 12. Each frame checks every city and ends the game on any hyperinflation or at least
 * three cities at zero wealth. A left click gives handoutSize wealth to the nearest visible city,
 * and Escape reloads the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class Clicks : MonoBehaviour {
	public float handoutSize;
	public int level;
	public float StartTime;
	public bool running;
	public int score;
	public List<City> Cities;
	public GameObject Gameoverer;
	void Start () {
		level = 2;
		StartTime = Time.timeSinceLevelLoad;
		running = true;
		Cities = FindObjectsOfType<City> ().ToList ();
		if (Gameoverer) {
			Gameoverer.SetActive (false);
		}
	}
	

	/// <summary>
	/// Stops the game; only hyperinflation rewrites the description text, so a cross loss keeps the
	/// default text.
	/// </summary>
	void GameOver(bool cross) {
		running = false;
		if (!Gameoverer) {
			return;
		}
		Gameoverer.SetActive (true);
		if (!cross) {
			Gameoverer.transform.FindChild ("GameOver").FindChild ("Desc").GetComponent<Text> ().text = "Hyperinflation destroyed the archipelago's economy";
		}
	}
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown ("escape")) {
			UnityEngine.SceneManagement.SceneManager.LoadScene ("scene");
		}

		if (!running) {
			return;
		}
		// Without a game-over panel, no checks, level growth or clicks run.
		if (!Gameoverer) {
			return;
		}
		int crosses = 0;
		foreach (City ci in Cities) {
			if (ci.IsCross ()) {
				crosses++;
			}
			if (ci.IsHyperinflated ()) {
				GameOver (false);
				return;
			}
		}

		if (crosses >= 3) {
			GameOver (true);
			return;
		}
		float timeDiff = Time.timeSinceLevelLoad - StartTime;

		// Example: 47 seconds in gives 2 + floor(3.13) = 5.
		level = 2 + (int)Mathf.Floor (timeDiff / 15);

		if (level > 12) {
			level = 12;
		}
 		if (Input.GetMouseButtonDown (0)) {
			gameObject.GetComponent<AudioSource> ().Play ();
			Vector3 mousepos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			
			City[] itemsP = FindObjectsOfType<City>();
			Transform minItem = null;
			float minDist = 100000000;
			// Squared distances are compared, and cities not yet unlocked cannot be clicked.
			foreach (City item in itemsP) {
				if (item.NotYet ()) {
					continue;
				}
				Vector3 offset = item.transform.position - mousepos;
				if (offset.sqrMagnitude < minDist) {
					minItem = item.transform;
					minDist = offset.sqrMagnitude;
				}
			}
			
			if (minItem) {
				City MinCity = minItem.GetComponent<City>();
				MinCity.Wealth += handoutSize;
			}
		}
	}
}
