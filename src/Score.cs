using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Reads the score each frame from Clicks on the main camera.
		int score = Camera.main.GetComponent<Clicks>().score;
		GetComponent<Text>().text = score.ToString();
	}
}
