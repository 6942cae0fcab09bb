using UnityEngine;

public class FinalScoreText : MonoBehaviour {

	public AudioClip lose;

	// Use this for initialization
	void Start () {
		// Expects the Results object carried over from the play scene by DontDestroyOnLoad.
		Results results = GameObject.Find("Results").GetComponent<Results>();
		GetComponent<UnityEngine.UI.Text>().text = "Your Final Score: " + results.score;
		AudioSource.PlayClipAtPoint(lose, Camera.main.transform.position);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
