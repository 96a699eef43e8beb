/*
 * Keeps the first instance alive across scene loads and destroys any later duplicate.
 */
using UnityEngine;

public class KeepMe : MonoBehaviour
{
	
	static KeepMe instance;
	public static KeepMe Instance
	{
		get { return instance; }
	}
	
	void Awake()
	{
		if(instance != null && instance != this)
		{
			Destroy (this.gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(gameObject);
	}
}
