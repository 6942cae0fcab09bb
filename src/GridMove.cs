/*
 * Moves one car of a chain cell by cell. Move takes the next queued direction, travels one cell
 * over gridSize/speed seconds and snaps to the updated integer cell. It then forwards that
 * direction to the next car, so followers repeat the path one step behind, and restarts unless
 * revert is set. The controlled car fills its queue from the arrow keys, and static counters let
 * CarLeader wait for every car to halt.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GridMove : MonoBehaviour {

	public static float gridSize = 1;
	public enum Dir{Up, Down, Left, Right, NoMove};
	public static float speed = 5;

    public static int totalCars;
    /// <summary>
    /// Incremented by each car that halts because revert is set, and reset by CarLeader.
    /// </summary>
    public static int stoppedCars;

	public List<Dir> moveDir;

	public int x;
	public int y;
	private bool moving;
	public bool controlled;

	public GridMove next;
	private bool firstMove = true;
	private bool inputPressed;
	public Dir thisDir;
	public bool revert;
	private bool reversed;
	public float elapsedMoveTime;

	// Use this for initialization
	void Start () {
        totalCars++;
		confirmPosition();
		if (moveDir == null) { 
			moveDir = new List<Dir>();
		}
	}

	void OnDestroy() {
		totalCars--;
	}

	public void confirmPosition() {
		transform.position = new Vector3(x * gridSize, y * gridSize, 0);
	}

	// Update is called once per frame
	void Update () {
		// Starts the Move chain once, since Move restarts itself after each step.
		if (!moving) {
			moving = true;
			Debug.Log ("Starting");
			StartCoroutine ("Move");
			return;
		}

		if (!controlled) {
			return;
		}

		if (revert) {
			return;
		}
		
		// Once a key has been accepted, every later frame empties the queue before reading the
		// keys again, so held keys are queued afresh each frame; a turn opposite thisDir is
		// refused.
		if (inputPressed) {
			moveDir.Clear();
		}
		if (Input.GetKey("left") && thisDir != Dir.Right) {
			inputPressed = true;
			moveDir.Add(Dir.Left);
		}

		if (Input.GetKey("right") && thisDir != Dir.Left) {
			inputPressed = true;
			moveDir.Add(Dir.Right);
		}

		if (Input.GetKey("up") && thisDir != Dir.Down) {
			inputPressed = true;
			moveDir.Add(Dir.Up);
		}

		if (Input.GetKey("down") && thisDir != Dir.Up) {
			inputPressed = true;
			moveDir.Add(Dir.Down);
		}
	}

	public void AddDir(Dir dir) {
		moveDir.Add (dir);
	}

	IEnumerator Move() {
		while (moveDir.Count == 0) {
			yield return null;
		}
		thisDir = moveDir[0];
		moveDir.RemoveAt(0);
		
		//Move that new direction.
		if (firstMove) {
			firstMove = false;
			// On this car's first step, the next car is also queued an Up step.
			if (next != null)
				next.moveDir.Add (Dir.Up);
		}
		switch(thisDir) {
			case Dir.Up:
				rigidbody2D.velocity = new Vector2(0,speed);
				SendMessage ("OnMoveUp");
				break;
			case Dir.Down:
				rigidbody2D.velocity = new Vector2(0, -speed);
				SendMessage ("OnMoveDown");
				break;
			case Dir.Left:
				rigidbody2D.velocity = new Vector2(-speed, 0);
				SendMessage ("OnMoveLeft");
				break;
			case Dir.Right:
				rigidbody2D.velocity = new Vector2(speed, 0);
				SendMessage ("OnMoveRight");
				break;
			case Dir.NoMove:
				rigidbody2D.velocity = Vector2.zero;
				break;
		}

		float timeToTarget = gridSize/speed;

		//Wait for the right amount of time.
		elapsedMoveTime = 0;
		// Counts Time.deltaTime per frame; with gridSize 1 and speed 5 a step lasts 0.2 s, and
		// confirmPosition below puts the car exactly on its cell.
		while (elapsedMoveTime < timeToTarget) {
			yield return null;
			elapsedMoveTime += Time.deltaTime;
		}

		//Update position variables.
		switch(thisDir) {
			case Dir.Up:
				y += 1;
				break;
			case Dir.Down:
				y -= 1;
				break;
			case Dir.Left:
				x -= 1;
				break;
			case Dir.Right:
				x += 1;
				break;
			case Dir.NoMove:
				break;
		}
		confirmPosition();
		
		//If we don't have any more directions to move in, just repeat
		if (moveDir.Count == 0 && controlled) {
			moveDir.Add(thisDir);
		}

		if (next != null) {
			next.SendMessage("AddDir", thisDir);
		}

		SendMessage("OnExecuteMove", SendMessageOptions.DontRequireReceiver);

		rigidbody2D.velocity = Vector2.zero;

		if (!revert) {
			StartCoroutine ("Move");
		} else {
            stoppedCars++;
			yield break;
		}

	}

	void OnDrawGizmos() {

		Gizmos.color = Color.blue;
		if (next != null) {
			Gizmos.DrawLine (this.transform.position, next.transform.position);
		}
	}

	
}
