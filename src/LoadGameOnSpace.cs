using UnityEngine;

public class LoadGameOnSpace : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Loads PlayScene, where GameManager.Start resets the static state.
		if (Input.GetKeyDown("space")) {
			Application.LoadLevel("PlayScene");
		}
	}
}
