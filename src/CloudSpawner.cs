/*
 * Spawns an endless stream of cloud clones, each placed at a random spot and told to randomize
 * itself.
 */
using UnityEngine;
using System.Collections;

public class CloudSpawner : MonoBehaviour {

	public Transform cloud;

	// Use this for initialization
	void Start () {
		StartCoroutine("Spawn");
	}
	
	IEnumerator Spawn() {
		while(true) {
			SpawnRandom();
			// Integer Random.Range excludes the maximum, so each pause is 3 or 4 whole seconds.
			yield return new WaitForSeconds(Random.Range(3,5));
		}
	}

	void SpawnRandom() {
		Transform newCloud = (Transform) Instantiate(cloud);
		newCloud.position = new Vector3(Random.Range(-6,6), Random.Range (-4,4));
		newCloud.SendMessage("Randomize");
	}


	// Update is called once per frame
	void Update () {
	
	}


}
