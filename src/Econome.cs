/*
 * A trade token belonging to a home City, with an industry type and polarity shown by icons from
 * Resources. Transact on a Down token picks the nearest Up token of the same type that is not
 * already flying and whose home has at least 0.2 wealth. It then points that Up token at itself,
 * and the Up token's home gains 0.14 at once. Update flies the Up token to its target. On arrival,
 * the target's home loses 0.15, both are destroyed and the score rises by 100.
 */
using UnityEngine;

public class Econome : MonoBehaviour {
	public enum EconomePolarity {
		Up,
		Down,
	}

	public EconomePolarity Polarity;
	public int Type;
	public Transform Target;
	public City Home;
	void Start () {
		var icon = transform.FindChild ("icon");
		string path = "Icons/" + Type;
		icon.GetComponent<SpriteRenderer> ().sprite = Resources.Load (path, typeof(Sprite)) as Sprite;
		if (Polarity == EconomePolarity.Up) {
			transform.FindChild ("polarity").GetComponent<SpriteRenderer> ().sprite = Resources.Load ("Icons/up", typeof(Sprite)) as Sprite;
		} else {
			transform.FindChild ("polarity").GetComponent<SpriteRenderer> ().sprite = Resources.Load ("Icons/down", typeof(Sprite)) as Sprite;
		}
	}

	void Update () {
		if (Target) {
			Rigidbody2D rb = transform.GetComponent<Rigidbody2D> ();
			// Physics is turned off so the manual movement is not fought by the rigidbody.
			rb.simulated = false;
			// Each frame covers 3*deltaTime of the remaining gap, so the approach slows as it
			// closes.
			transform.position += (Target.position - transform.position) * Time.deltaTime * 3;
			if ((Target.position - transform.position).sqrMagnitude < 0.2f) {
				Econome eTarget = Target.GetComponent<Econome> ();
				eTarget.Home.Wealth -= 0.15f;
				Destroy (Target.gameObject);
				Destroy (this.gameObject);
				Camera.main.GetComponent<Clicks> ().score += 100;
			}
		}
	}

	/// <summary>
	/// Set on a Down token once it is matched, so it is never paired twice.
	/// </summary>
	public bool Targetted;
	public bool Transact () {
		
		if (Targetted == true) {
			
			return false;
		}
		if (Polarity != EconomePolarity.Down) {
			
			return false;
		}

		float minDist = 100000000;
		Transform minTarget = null;

		Econome[] Others = FindObjectsOfType<Econome> ();
		foreach (Econome e in Others) {
			
			if (e.Polarity != EconomePolarity.Up) {
				
				continue;
			}
			
			if (e.Type != Type) {
				
				continue;
			}
			
			if (e.Home.Wealth < 0.2f) {
				
				continue;
			}
			
			// An Up token that already has a Target is in flight and cannot be claimed again.
			if (e.Target) {
				
				continue;
			}

			Vector3 offset = e.transform.position - transform.position;
			
			if (offset.sqrMagnitude < minDist) {
				minTarget = e.transform;
				minDist = offset.sqrMagnitude;
			}
		}

		if (minTarget) {
			
			Targetted = true;
			minTarget.GetComponent<Econome> ().Target = transform;
			minTarget.GetComponent<Econome> ().Home.Wealth += 0.14f;
			return true;
		}

		return false;
	}
}
