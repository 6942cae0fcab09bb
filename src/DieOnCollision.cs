using UnityEngine;

public class DieOnCollision : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (other.tag == "Body") {
			Debug.Log ("We just lost!");
			// Pauses the Editor when a Body is touched.
			Debug.Break();
		}
	}

}
