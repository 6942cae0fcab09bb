using UnityEngine;

public class Cloud : MonoBehaviour {

	float scale;
	float speed;

	// Use this for initialization
	void Start () {
		Randomize ();
	}
	
	public void Randomize() {
		scale = Random.Range (5,10);
		Debug.Log(scale);
		transform.localScale = new Vector3(scale, scale, 0);
		// Integer overloads exclude the max, so scale is 5 to 9 and speed -2 to 1, whole numbers
		// only.
		speed = Random.Range(-2,2);
		rigidbody2D.velocity = new Vector2(speed, 0);
	}

	// Update is called once per frame
	void Update () {
	
	}
}
