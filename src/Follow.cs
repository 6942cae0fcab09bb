/*
 * Makes an object trail a target on the grid. Each step it moves along the axis with the larger
 * gap to the target, heads followDistance from its rounded position at the leader's speed, snaps
 * there after 1/speed seconds and starts the next step. Stepping begins once the leader becomes
 * active.
 */
using UnityEngine;
using System.Collections;

public class Follow : MonoBehaviour {

	public CarMovement leader;
	public Transform target;

	public float followDistance;
	public CarMovement.Direction moveDir;
	private bool moving;

	private Vector3 lastPivot;
	private Vector3 targetPosition;

	// Use this for initialization
	void Start () {
		// Half the sum of both widths, so two objects of scale 1 keep a spacing of 1.
		followDistance = (target.transform.localScale.x + transform.localScale.x)/2;
	}

	IEnumerator FallbackAndContinue() {

		targetPosition = new Vector3(Mathf.Round(targetPosition.x), Mathf.Round(targetPosition.y), 0);
		rigidbody2D.velocity = Vector2.zero;
		transform.position = targetPosition;
		StartCoroutine ("FollowTarget");
		yield break;

	}

	IEnumerator FollowTarget(){

		targetPosition = target.position;
		lastPivot = transform.position;
		Vector2 diff = target.position - transform.position;
		Vector2 targetVelocity = Vector2.zero;
		Vector3 roundedPosition = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), 0);
		
		// Equal gaps pick the vertical axis; when both gaps are zero the velocity stays zero and
		// the snap goes to the target position read above.
		if (Mathf.Abs (diff.x) > Mathf.Abs (diff.y)) {
			if (diff.x > 0) {
				moveDir = CarMovement.Direction.Right;
				targetVelocity = new Vector2(leader.movementSpeed, 0);
				targetPosition = roundedPosition + new Vector3(followDistance, 0);
				SendMessage ("OnMoveRight");
			} else if (diff.x < 0) {
				moveDir = CarMovement.Direction.Left;
				targetVelocity = new Vector2(-leader.movementSpeed, 0);
				targetPosition = roundedPosition + new Vector3(-(followDistance), 0);
				SendMessage("OnMoveLeft");
			}
		} else {
			if (diff.y > 0) {
				moveDir = CarMovement.Direction.Up;
				targetVelocity = new Vector2(0, leader.movementSpeed);
				targetPosition = roundedPosition + new Vector3(0, followDistance);
				SendMessage ("OnMoveUp");
			} else if (diff.y < 0) {
				moveDir = CarMovement.Direction.Down;
				targetVelocity = new Vector2(0, -leader.movementSpeed);
				targetPosition = roundedPosition + new Vector3(0, -(followDistance));
				SendMessage ("OnMoveDown");
			}
		}

		// The velocity covers about one unit in timeToTarget, so when followDistance differs from
		// 1 the snap makes up the difference.
		float timeToTarget = 1.0f/leader.movementSpeed;
		rigidbody2D.velocity = targetVelocity;
		yield return new WaitForSeconds(timeToTarget);
		transform.position = targetPosition;
		StartCoroutine("FollowTarget");
	}

	void OnDrawGizmos(){
		Gizmos.color = Color.blue;
		Gizmos.DrawLine (transform.position, target.position);
	}
	
	// Update is called once per frame
	void Update () {

		if (!leader.active) {
			return;
		}

		if (!moving) {
			moving = true;
			StartCoroutine ("FollowTarget");
		}
	}
}
