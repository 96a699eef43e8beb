/*
 * Simulates one city's wealth on every physics step while the Clicks component on the main camera
 * reports running. Wealth drifts away from 1, and the yellow circle eases toward that size.
 * Econome tokens spawn at random near the city: Up tokens carry the city's main industry, and Down
 * tokens carry some other type. At random, depending on wealth, a Down token is asked to Transact
 * so that it pairs with an Up token. Clicks reads IsCross and IsHyperinflated to end the game, and
 * the city stays hidden until the global level reaches mainIndustry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class City : MonoBehaviour {
	Transform YellowCircle;
	Transform Cross;
	public float Wealth;
	public List<GameObject> Economes;
	void Start () {
		level = 6;
		// These child lookups are cached once, and FixedUpdate assumes both children exist.
		YellowCircle = transform.FindChild ("YellowCircle");
		Cross = transform.FindChild ("x");
		LowYellow = Resources.Load ("Colours/LowYellow") as Material;
		Yellow = Resources.Load ("Colours/Yellow") as Material;
		HyperYellow = Resources.Load ("Colours/HyperYellow") as Material;
	}
	void FixedUpdate() {

		// Once the game has stopped, the only update left is showing the cross on a bankrupt city.
		if (!Camera.main.GetComponent<Clicks> ().running) {
			if (Wealth <= 0) {
				Cross.GetComponent<Renderer> ().enabled = true;
			}
			return;
		}

		// A city whose industry is above the current level stays invisible and frozen.
		if (NotYet ()) {
			YellowCircle.GetComponent<Renderer> ().enabled = false;
			Cross.GetComponent<Renderer> ().enabled = false;
			return;
		}

		YellowCircle.GetComponent<Renderer> ().enabled = true;
		Cross.GetComponent<Renderer> ().enabled = false;

		float coef = 0.1f;
		float wealthStart = 4;
		// The rate is proportional to Wealth-1, so wealth above 1 grows and wealth below 1 decays.
		// For example, 0.5 changes by -0.05 per second, while 6 changes by 5*3*0.1 = +1.5 per
		// second.
		if (Wealth < wealthStart) {
			Wealth += (Wealth - 1) * coef * Time.deltaTime;
		} else {
			Wealth += (Wealth - 1) * (Wealth + 1 - wealthStart) * coef * Time.deltaTime;
		}

		if (Wealth <= 0) {
			Wealth = 0;
		
			if (Camera.main.GetComponent<Clicks> ().Gameoverer) {
				// Floor(4t) changes every quarter second, so the cross blinks on and off twice a
				// second.
				Cross.GetComponent<Renderer> ().enabled = Mathf.Floor (4 * Time.timeSinceLevelLoad) % 2 == 1;
			}
		} else {
			Cross.GetComponent<Renderer> ().enabled = false;
		}

		Vector3 newscale = new Vector3 (Wealth, Wealth);

		YellowCircle.localScale = Vector3.Lerp (YellowCircle.localScale, newscale, 5 * Time.deltaTime);

		// Destroyed tokens compare equal to null under Unity rules, so they are purged before
		// counting.
		Economes.RemoveAll (item => item == null);

		// A city left with no tokens gets a fresh Up token straight away.
		if (Economes.Count == 0) {
			GameObject InitialEconome = Instantiate (Resources.Load ("Prefabs/Econome")) as GameObject;
			Vector3 pos = transform.position;
			pos += 0.9f * Random.insideUnitSphere;
			pos.z = transform.position.z - 0.1f;
		
			InitialEconome.transform.position = pos;
			Econome eInitialEconome = InitialEconome.GetComponent<Econome> ();
			eInitialEconome.Polarity = Econome.EconomePolarity.Up;
			eInitialEconome.Home = this;
			eInitialEconome.Type = mainIndustry;
			Economes.Add (InitialEconome);
		}

		// Example: Wealth 2 with 1 token gives 0.00005*4*2 = 0.0004, and times 3*3 that is 0.0036
		// per second.
		float probLack = 0.00005f * Wealth * Wealth;

		if (Wealth > 1) {
			probLack *= Wealth;
		}

		if (Economes.Count < 4) {
			probLack *= (4 - Economes.Count);
			probLack *= (4 - Economes.Count);
		}

		float probExcess = 0.00003f * Wealth;

		if (Wealth > 1) {
			probExcess *= Wealth;
		}

		if (Economes.Count < 4) {
			probExcess *= (4 - Economes.Count);
			probExcess *= (4 - Economes.Count);
		}

		if (Wealth > 5) {
			probLack = 0.005f;
			probExcess = 0.005f;
		}

		// Dividing out deltaTime is done by scaling the random draw, so the chance per step is
		// roughly rate times step length.
		if (Random.value * Time.deltaTime < probLack) {
			GameObject LackEconome = Instantiate (Resources.Load ("Prefabs/Econome")) as GameObject;
			Vector3 pos = transform.position;
			pos += 0.9f * Random.insideUnitSphere;
			pos.z = transform.position.z - 0.1f;

			LackEconome.transform.position = pos;
			Econome eLackEconome = LackEconome.GetComponent<Econome> ();
			eLackEconome.Polarity = Econome.EconomePolarity.Down;
			eLackEconome.Home = this;
			eLackEconome.Type = mainIndustry;
			// Random.Range on ints excludes its upper bound, so types come from 0 to the camera's
			// level, and draws repeat until one differs from mainIndustry.
			while (eLackEconome .Type == mainIndustry) {
				eLackEconome.Type = Random.Range (0, Camera.main.GetComponent<Clicks>().level + 1);
			}

			Economes.Add (LackEconome);
		}

		if (Random.value * Time.deltaTime < probExcess) {
			GameObject ExcessEconome = Instantiate (Resources.Load ("Prefabs/Econome")) as GameObject;
			Vector3 pos = transform.position;
			pos += 0.9f * Random.insideUnitSphere;
			pos.z = transform.position.z - 0.1f;

			ExcessEconome.transform.position = pos;
			Econome eExcessEconome = ExcessEconome.GetComponent<Econome> ();
			eExcessEconome.Polarity = Econome.EconomePolarity.Up;
			eExcessEconome.Home = this;
			eExcessEconome.Type = mainIndustry;

			Economes.Add (ExcessEconome);
		}

		float TransactionProb = 0;
		// Above wealth 1, a transaction is tried on every step; lower bands are far rarer and use
		// dimmer materials.
		if (Wealth > 1) {
			TransactionProb = 1;
			YellowCircle.GetComponent<Renderer> ().material = HyperYellow;
		} else if (Wealth > 0.7f) {
			TransactionProb = 0.005f;
			YellowCircle.GetComponent<Renderer> ().material = Yellow;
		} else if (Wealth > 0.4f) {
			TransactionProb = 0.00005f;
			YellowCircle.GetComponent<Renderer> ().material = LowYellow;
		} else {
			TransactionProb = 0.00000005f;
			YellowCircle.GetComponent<Renderer> ().material = LowYellow;
		}

		if (Random.value * Time.deltaTime < TransactionProb) {
			// Shuffled order means a random token gets the first try; the loop stops at the first
			// successful Transact.
			IEnumerable<GameObject> items = Economes.OrderBy(x => Random.value);
			foreach (GameObject ec in items) {
				if (ec == null) {
					continue;
				}
				if (ec.activeSelf == false) {
					continue;
				}
				Econome econome = ec.GetComponent<Econome> ();
				if (econome.Transact ()) {
					break;
				}
			}
		}
	}

	public int level;
	public int mainIndustry;
	public bool NotYet() {
		return mainIndustry > Camera.main.GetComponent<Clicks> ().level; 
	}

	Material LowYellow;
	Material Yellow;
	Material HyperYellow;


	public bool IsCross() {
		return Wealth <= 0;
	}

	/// <summary>
	/// Clicks ends the game as soon as any city passes 100.
	/// </summary>
	public bool IsHyperinflated() {
		return Wealth > 100;
	}
}
