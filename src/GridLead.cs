using UnityEngine;

public class GridLead : MonoBehaviour {

	private GridMove follower;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
