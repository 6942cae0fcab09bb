using UnityEngine;

public class CarAnimation : MonoBehaviour {

	private Animator anim;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Called by name through SendMessage from the movers; each fires the matching Animator
	/// trigger.
	/// </summary>
	private void OnMoveUp() {
		anim.SetTrigger("Up");
	}

	private void OnMoveDown () {
		anim.SetTrigger ("Down");
	}

	private void OnMoveRight() {
		anim.SetTrigger("Right");
	}

	private void OnMoveLeft() {
		anim.SetTrigger ("Left");
	}
}
