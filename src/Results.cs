using UnityEngine;

public class Results : MonoBehaviour {

	public int score;
	// Use this for initialization
	void Start () {
		// Kept across scene loads so FinalScoreText can read the last score.
		DontDestroyOnLoad(this);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
