/*
 * Moves an object in one-unit steps in its current direction, with ExecuteMove restarting itself
 * after each step once active is set. The key messages change the direction but never to its exact
 * opposite.
 */
using UnityEngine;
using System.Collections;

public class CarMovement : MonoBehaviour {

	public enum Direction {
				Up, Down, Left, Right
		};

	public bool active;
	public Direction moveDirection;
	private bool moving;

	public float movementSpeed = 2;

	// Use this for initialization
	void Start () {
	
	}

	IEnumerator ExecuteMove() {
		// The animation messages below require a receiver, such as CarAnimation's handlers, or
		// Unity logs an error.
		SendMessage("OnExecuteMove", SendMessageOptions.DontRequireReceiver);
		switch (moveDirection) {
			case Direction.Up:
				rigidbody2D.velocity = new Vector2(0,movementSpeed);
				SendMessage ("OnMoveUp");
				break;
			case Direction.Down:
				rigidbody2D.velocity = new Vector2(0, -movementSpeed);
				SendMessage ("OnMoveDown");
				break;
			case Direction.Right:
				rigidbody2D.velocity = new Vector2(movementSpeed, 0);
				SendMessage ("OnMoveRight");
				break;
			case Direction.Left:
				rigidbody2D.velocity = new Vector2(-movementSpeed, 0);
				SendMessage ("OnMoveLeft");
				break;
		}
		// Normalizing the velocity gives a one-unit offset; at movementSpeed 2 the wait is 0.5 s,
		// and the snap then removes physics drift.
		Vector3 targetPosition = transform.position + ((Vector3) rigidbody2D.velocity).normalized;

		yield return new WaitForSeconds(1 / movementSpeed);
		transform.position = targetPosition;

		StartCoroutine ("ExecuteMove");


	}

	// Update is called once per frame
	void Update () {

		if (!active) {
			return;
		}

		// The moving flag lets only one chain of ExecuteMove coroutines start, and each step
		// starts the next one itself.
		if (!moving) {
			moving = true;
			StartCoroutine ("ExecuteMove");
		}

	}

	void OnUpPressed() {
		active = true;
		if (moveDirection != Direction.Down) {
			moveDirection = Direction.Up;
		}
	}

	void OnDownPressed() {
		active = true;
		if (moveDirection != Direction.Up) {
			moveDirection = Direction.Down;
		}
	}

	void OnRightPressed() {
		active = true;
		if (moveDirection != Direction.Left) {
			moveDirection = Direction.Right;
		}
	}

	void OnLeftPressed() {
		active = true;
		if (moveDirection != Direction.Right) {
			moveDirection = Direction.Left;
		}
	}
}
