/*
 * Resets the static game state when the scene starts. It then spawns pickups at random grid cells
 * after random delays while fewer than the cap exist, copies the caught count into the score text
 * and Results, and reloads PlayScene on space.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour {

	public AudioClip startClip;
	public static bool canCatch = true;
	public float minSpawnTime = 0.5f;
	public float maxSpawnTime = 4.0f;
	public static int maxSimultaneousPickups = 10;
	public static int currentPickups = 1;
	public int maxPickups = 10;
	public static int caughtPickups = 0;
	public Transform pickupTemplate;
	public UnityEngine.UI.Text scoreDisplay;
	public Results results;

	private int minX = -6;
	private int maxX = 6;
	private int minY = -3;
	private int maxY = 3;

	// Use this for initialization
	void Start () {
		// Static fields outlive a scene reload, so each play restarts them here.
		caughtPickups = 0;
		canCatch = true;
		currentPickups = 1;
		maxSimultaneousPickups = maxPickups;
		StartCoroutine ("SpawnPickup");
		AudioSource.PlayClipAtPoint(startClip, Camera.main.transform.position);
	}
	
	// Update is called once per frame
	void Update () {

		if (Input.GetKeyDown ("space")) {
			Application.LoadLevel("PlayScene");
		}

		if (scoreDisplay) {
			scoreDisplay.text = "Score: " + caughtPickups;
			// Results keeps its object across loads, so the end scene can read this score.
			results.score = caughtPickups;
		}
	
	}

	IEnumerator SpawnPickup() {
		while (true) {

			if (currentPickups < maxSimultaneousPickups) {
				float timeToSpawn = Random.Range(minSpawnTime, maxSpawnTime);
				Debug.Log(timeToSpawn);
				yield return new WaitForSeconds(timeToSpawn);
				ActualSpawn();
			} else {
				yield return null;
				continue;
			}

		}
	}
	
	void ActualSpawn() {
		// Integer Random.Range excludes the maximum, so x runs from -6 to 5 and y from -3 to 2;
		// the rounding changes nothing.
		int randX = (int) Mathf.Round (Random.Range(minX,maxX));
		int randY = (int) Mathf.Round (Random.Range(minY,maxY));
		Transform pickup = (Transform) Instantiate(pickupTemplate);
		pickup.position = new Vector3(randX * GridMove.gridSize, randY * GridMove.gridSize, 0);
		currentPickups++;
	}
}
