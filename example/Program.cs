// Does Unity's part for the scripts in src/: builds each level's objects as its scene would, steps the frames
// on typed keys, and prints a text screen (the renderer's plain stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Levels {

	/// <summary>
	/// Load looks each name up in this table, so loading an unregistered level throws.
	/// </summary>
	public static void Register() {
		Engine.AddLevel("PlayScene", PlayScene);
		Engine.AddLevel("EndScene", EndScene);
		Engine.AddLevel("CarScene", CarScene);
	}

	static GameObject Make(string name, float x, float y) {
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0);
		return go;
	}

	// A prefab: exists only to be instantiated, not in the scene.
	static GameObject Template(GameObject go) {
		// Out of Engine.objects, so it is never stepped, collided or drawn; Instantiate still
		// clones it, and the clones join the scene.
		Engine.objects.Remove(go);
		return go;
	}

	// Blank placeholder sounds, named for what they are.
	static AudioClip Clip(string name) {
		return new AudioClip { name = name };
	}

	static void Camera() {
		Make("Main Camera", 0, 0).AddComponent<Camera>();
	}

	static GameObject Pickup(float x, float y) {
		GameObject pickup = Make("Pickup", x, y);
		pickup.tag = "Pickup";
		pickup.AddComponent<BoxCollider2D>();
		return pickup;
	}

	static GameObject Car(string name, float x, float y) {
		GameObject car = Make(name, x, y);
		car.AddComponent<CarAnimation>();
		car.AddComponent<Animator>();
		car.AddComponent<Rigidbody2D>();
		car.AddComponent<BoxCollider2D>();
		return car;
	}

	// CarLeader before GridMove: a change of sides that comes at the end of a step stops every car at that step.
	static GridMove GridCar(int x, int y) {
		GameObject car = Car("Car", x, y);
		car.tag = "Body";
		CarLeader leader = car.AddComponent<CarLeader>();
		// Every car's leader starts off; PlayScene switches on only the head's.
		leader.enabled = false;
		leader.caughtClip = Clip("caught");
		leader.reverseClip = Clip("reverse");
		leader.bumpClip = Clip("bump");
		// The change of sides comes at a time between these two, in seconds; the tests set both
		// equal to fix it.
		leader.minimumTime = 10;
		leader.maxiumTime = 20;
		GridMove move = car.AddComponent<GridMove>();
		move.x = x;
		move.y = y;
		move.moveDir = new List<GridMove.Dir>();
		return move;
	}

	static void PlayScene() {
		Camera();
		GameManager manager = Make("GameManager", 0, 0).AddComponent<GameManager>();
		manager.startClip = Clip("start");
		manager.pickupTemplate = Template(Pickup(0, 0)).transform;
		manager.scoreDisplay = Make("Score", 0, 0).AddComponent<Text>();
		manager.results = Make("Results", 0, 0).AddComponent<Results>();
		manager.minSpawnTime = 0.5f;
		manager.maxSpawnTime = 4;
		manager.maxPickups = 10;
		// The head starts at (0,0) with one follower just below; the follower's leader names the
		// follower itself as tail.
		GridMove head = GridCar(0, 0);
		GridMove follower = GridCar(0, -1);
		head.controlled = true;
		head.next = follower;
		head.moveDir.Add(GridMove.Dir.Up);
		head.GetComponent<CarLeader>().enabled = true;
		head.GetComponent<CarLeader>().tail = follower;
		follower.GetComponent<CarLeader>().tail = follower;
		// The one pickup on the field at start; the tests move it as Pickups[0].
		Pickup(3, 2);
		GameObject cloud = Template(Make("Cloud", 0, 0));
		cloud.AddComponent<Cloud>();
		cloud.AddComponent<Rigidbody2D>();
		Make("Clouds", 0, 0).AddComponent<CloudSpawner>().cloud = cloud.transform;
	}

	static void EndScene() {
		Camera();
		GameObject text = Make("Final Score", 0, 0);
		text.AddComponent<Text>();
		text.AddComponent<FinalScoreText>().lose = Clip("lose");
		Make("Restart", 0, 0).AddComponent<LoadGameOnSpace>();
	}

	static void CarScene() {
		Camera();
		GameObject car = Car("Car", 0, 0);
		CarInput input = car.AddComponent<CarInput>();
		input.upKey = KeyCode.UpArrow;
		input.downKey = KeyCode.DownArrow;
		input.leftKey = KeyCode.LeftArrow;
		input.rightKey = KeyCode.RightArrow;
		CarMovement movement = car.AddComponent<CarMovement>();
		car.AddComponent<DieOnCollision>();
		Transform ahead = car.transform;
		// Two followers, each chasing the car in front through target, all reading the first car's
		// CarMovement as leader.
		for (int i = 1; i <= 2; i++) {
			GameObject follower = Car("Follower", 0, -i);
			follower.tag = "Body";
			Follow follow = follower.AddComponent<Follow>();
			follow.leader = movement;
			follow.target = ahead;
			ahead = follower.transform;
		}
	}

	static readonly Dictionary<string, char> arrows = new Dictionary<string, char> { { "Up", '^' }, { "Down", 'v' }, { "Left", '<' }, { "Right", '>' } };

	// Cars are drawn over pickups, pickups over clouds.
	static int Layer(char mark) {
		// '.' is 0, '~' 1, '*' 2 and any car mark 3; on a tie the later object wins the cell.
		return ".~*".IndexOf(mark) < 0 ? 3 : ".~*".IndexOf(mark);
	}

	// The field from x -6 to 6 and y -4 to 4: cars as the arrow of their last trigger, pickups *, clouds ~.
	public static string Screen() {
		char[][] field = Enumerable.Range(0, 9).Select(row => new string('.', 13).ToCharArray()).ToArray();
		List<string> texts = new List<string>();
		foreach (GameObject go in Engine.objects) {
			Animator animator = go.GetComponent<Animator>();
			// A car with no trigger yet shows 'o'; an object that is neither animated, a pickup
			// nor a cloud gets ' ' and is never drawn.
			char mark = animator ? (animator.trigger == null ? 'o' : arrows[animator.trigger])
				: go.tag == "Pickup" ? '*' : go.GetComponent<Cloud>() ? '~' : ' ';
			// Rounds to cells: (3, 2) gives column 9, row 2; anything off the 13 by 9 field is
			// dropped.
			int c = (int) Mathf.Round(go.transform.position.x) + 6, r = 4 - (int) Mathf.Round(go.transform.position.y);
			if (mark != ' ' && c >= 0 && c < 13 && r >= 0 && r < 9 && Layer(mark) >= Layer(field[r][c])) {
				field[r][c] = mark;
			}
			Text text = go.GetComponent<Text>();
			if (text) {
				texts.Add(text.text);
			}
		}
		return Application.loadedLevelName + "\n" + string.Join("\n", field.Select(row => new string(row))) + "\n" + string.Join("\n", texts);
	}
}

public static class Program {

	// Each input line, "[key] frames", holds the key (up, down, left, right, space) down for that many frames of 1/60 s.
	public static void Main(string[] args) {
		Levels.Register();
		Engine.Start(args.Length > 0 ? args[0] : "PlayScene");
		// One step before the first screen, so each script's Start has run.
		Engine.Step(null);
		Console.WriteLine(Levels.Screen());
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			int frames;
			// A single word is a frame count with no key held; more than two words, or a last word
			// that is no integer, prints the usage.
			if (words.Length == 0 || words.Length > 2 || !int.TryParse(words[words.Length - 1], out frames)) {
				Console.WriteLine("type: [up|down|left|right|space] frames");
				continue;
			}
			// A count of zero or less steps nothing but still prints the screen.
			for (int i = 0; i < frames; i++) {
				Engine.Step(words.Length == 2 ? words[0] : null);
			}
			Console.WriteLine(Levels.Screen());
		}
	}
}
