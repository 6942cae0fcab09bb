/*
 * Heads a chain of GridMove cars. After a random delay it halts every car, waits until all have
 * stopped, turns each one around and relinks the chain so the old tail becomes the controlled
 * head, then flips GameManager.canCatch. Pickups hit by the active head either queue a new tail
 * car or end the game. Spawns and reversals start from OnExecuteMove, which GridMove sends after
 * each step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CarLeader : MonoBehaviour {

    public AudioClip caughtClip;
    public AudioClip reverseClip;
    public AudioClip bumpClip;
    public enum ControlPoint {Head, Tail};
    public ControlPoint controlPoint;
    public GridMove tail;
    public float minimumTime;
    public float maxiumTime;

    private int neededSpawns = 0;
    private bool needsReverse = false;
    public bool reversing;
    /// <summary>
    /// Stops ChangeSides from starting twice: on first enable OnEnable runs before Start, and the
    /// coroutine sets this flag before its first yield, so Start skips.
    /// </summary>
    private bool scheduledChangeSides = false;

	// Use this for initialization
	void Start () {
        if (!scheduledChangeSides)
        {
            StartCoroutine("ChangeSides");
        }
	}

    void OnEnable()
    {
        if (!scheduledChangeSides)
        {
            StartCoroutine("ChangeSides");
        }
    }

    IEnumerator ChangeSides()
    {
        scheduledChangeSides = true;
        float timeToChange = Random.Range(minimumTime, maxiumTime);
        yield return new WaitForSeconds(timeToChange);
        ScheduleRevert();
        scheduledChangeSides = false;

    }

    void ScheduleRevert()
    {
        GridMove current = GetComponent<GridMove>();
        // With no follower there is nothing to reverse, so a lone head is never marked.
        if (!current.next)
        {
            return;
        }
        needsReverse = true;
        while (current != null)
        {
            current.revert = true;
            current = current.next;
        }
        // Resets the shared counter that each GridMove increments when it halts on revert; Reverse
        // waits for it to reach totalCars.
        GridMove.stoppedCars = 0;
        AudioSource.PlayClipAtPoint(reverseClip, Camera.main.transform.position);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnExecuteMove()
    {
        // Followers queued by pickups are created here, at a step boundary, each one appended
        // after the current tail.
        if (neededSpawns > 0)
        {
            while (neededSpawns > 0)
            {
                SpawnFollower();
                neededSpawns--;
            }
        }
        if (needsReverse)
        {
            needsReverse = false;
            StartCoroutine("Reverse");
        }
    }

    private GridMove.Dir reverseDir(GridMove.Dir dir)
    {
        switch(dir)
        {
            case GridMove.Dir.Up:
                return GridMove.Dir.Down;
            case GridMove.Dir.Down:
                return GridMove.Dir.Up;
            case GridMove.Dir.Left:
                return GridMove.Dir.Right;
            case GridMove.Dir.Right:
                return GridMove.Dir.Left;
            default:
                return GridMove.Dir.NoMove;
        }
    }

    IEnumerator Reverse()
    {
        if (!GetComponent<GridMove>().controlled)
        {
            yield break;
        }
        reversing = true;
        do
        {
            Debug.Log("Waiting for all cars to stop: " + GridMove.stoppedCars + "/" + GridMove.totalCars);
            yield return null;
        } while (GridMove.stoppedCars < GridMove.totalCars);

        yield return new WaitForSeconds(1);

        //Toss all the reversed cars on a stack.
        Stack<GridMove> cars = new Stack<GridMove>();

        GridMove current = GetComponent<GridMove>();

        //Take this car out of control.
        current.controlled = false;
        current.GetComponent<CarLeader>().enabled = false;

        while (current != null)
        {

            //Stack all the cars to reverse the list.
            cars.Push(current);

            GridMove.Dir reversedDir = reverseDir(current.thisDir);
            current.revert = false;

            // Stops this car's GridMove coroutines, such as a halted or waiting Move, before its
            // queue is replaced by the single reversed step.
            current.StopAllCoroutines();
            while (current.moveDir.Count > 0)
            {
                current.moveDir.RemoveAt(0);
            }
            current.moveDir.Clear();
            current.moveDir.Add(reversedDir);
            current.StartCoroutine("Move");
            current = current.next;
        }
        // The old head becomes the last car and must end the new list; for A→B→C the stack pops C
        // as the head and links C→B→A.
        GetComponent<GridMove>().next = null;

        //Pop everything off the stack and make a linked list again.
        GridMove newHead = cars.Pop();
        current = newHead;
        while (cars.Count > 0)
        {
            current.next = cars.Pop();
            current = current.next;
        }

        //Add control to the new head.
        newHead.controlled = true;

        //Give control the ability to catch pickups at the head again.
        newHead.GetComponent<CarLeader>().tail = GetComponent<GridMove>();
        // Enabling the new head's CarLeader runs its OnEnable, which schedules the next reversal;
        // setting its tail to the old head makes later spawns attach at the new end.
        newHead.GetComponent<CarLeader>().enabled = true;

        reversing = false;

        //Toggle the mechanic of catching or running.
        GameManager.canCatch = !GameManager.canCatch;

    }

    void SpawnFollower()
    {
        GridMove newTail = (GridMove) GameObject.Instantiate(tail, tail.transform.position, Quaternion.identity);
        tail.next = newTail;
        tail = newTail;

        // An empty queue and NoMove make the new car wait in Move until the car ahead forwards its
        // next step through AddDir.
        tail.moveDir = new List<GridMove.Dir>();
        tail.thisDir = GridMove.Dir.NoMove;
    }

    void Lose()
    {
        AudioSource.PlayClipAtPoint(bumpClip, Camera.main.transform.position);
        Application.LoadLevel("EndScene");
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Unity still delivers trigger callbacks to a disabled component, so only the enabled
        // leader reacts.
        if (!this.enabled)
        {
            return;
        }
        if (other.tag == "Pickup")
        {
            if (GameManager.canCatch)
            {
                AudioSource.PlayClipAtPoint(caughtClip, Camera.main.transform.position);
                // The follower is only counted here and is built in OnExecuteMove; lowering
                // currentPickups lets GameManager spawn another pickup.
                neededSpawns++;
                GameObject.Destroy(other.gameObject, 0.1f);
                GameManager.currentPickups--;
                GameManager.caughtPickups++;
            }
            else
            {
                Lose();
            }
        }
        if (other.tag == "Body")
        {
            Lose();
        }
    }
}
