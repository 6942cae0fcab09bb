/*
 * Turns presses of four configurable keys into direction messages sent to this GameObject's
 * components, which may leave them unhandled.
 */
using UnityEngine;

public class CarInput : MonoBehaviour {

	public KeyCode upKey;
	public KeyCode downKey;
	public KeyCode leftKey;
	public KeyCode rightKey;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// The else-if order sends at most one message per frame, with up beating down, then left,
		// then right.
		if (Input.GetKeyDown(upKey)) {
			SendMessage ("OnUpPressed", SendMessageOptions.DontRequireReceiver);
		} else if (Input.GetKeyDown(downKey)) {
			SendMessage ("OnDownPressed", SendMessageOptions.DontRequireReceiver);
		} else if (Input.GetKeyDown(leftKey)) {
			SendMessage("OnLeftPressed", SendMessageOptions.DontRequireReceiver);
		} else if (Input.GetKeyDown(rightKey)) {
			SendMessage ("OnRightPressed", SendMessageOptions.DontRequireReceiver);
		}

	}
}
