/*
 * Plays the example's levels through the stub engine with xUnit, holding keys for a number of
 * frames and checking the scene, the text screen and the printed output. The constructor sends
 * standard output, where sounds are printed, and standard error, where logs and script exceptions
 * go, into two buffers that the asserts read, and Dispose puts the real writers back. Helpers
 * build a PlayScene with spawning and side changes pushed far off, find the controlled car, clone
 * pickups from the manager's template and read cells of the screen. Engine keeps its objects,
 * frame count and time in statics that every test shares, so parallel runs are turned off, and
 * within a test the order of calls is the order of frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs of shared/JOBS.md, played on the example's levels with keys held as a player would.
public class JobTests : IDisposable {
	/// <summary>
	/// The real writers are kept so that Dispose can restore them. Without that, output from later
	/// tests and from the runner would land in this instance's buffers.
	/// </summary>
	readonly TextWriter stdout = Console.Out, stderr = Console.Error;
	/// <summary>
	/// sounds gathers every "sound: name" line, in the order played. log gathers Debug.Log output
	/// and the exceptions that script calls throw.
	/// </summary>
	readonly StringWriter sounds = new StringWriter(), log = new StringWriter();

	// Each test starts its level after the one before, as Play again does: the scripts reset their own statics.
	public JobTests() {
		Console.SetOut(sounds);
		Console.SetError(log);
		// AddLevel assigns by key, so registering again in every constructor replaces the builders
		// and does not throw.
		Levels.Register();
	}

	public void Dispose() {
		Console.SetOut(stdout);
		Console.SetError(stderr);
	}

	static void Hold(string key, int frames) {
		for (int i = 0; i < frames; i++) {
			Engine.Step(key);
		}
	}

	/// <summary>
	/// An object without the component gives null, and the implicit bool drops it.
	/// </summary>
	static T[] All<T>() where T : Component {
		return Engine.objects.Select(o => o.GetComponent<T>()).Where(c => c).ToArray();
	}

	static GridMove Head {
		// Single throws when no car is controlled or more than one is, so a test fails here if the
		// cars disagree about which is the head.
		get { return All<GridMove>().Single(car => car.controlled); }
	}

	static GameObject[] Pickups {
		// The template that Levels builds is removed from Engine.objects, so only placed or
		// spawned pickups are counted.
		get { return Engine.objects.Where(o => o.tag == "Pickup").ToArray(); }
	}

	// PlayScene with no pickup spawned by chance; the head changes sides after this many seconds.
	static GameManager Play(float firstChange = 1000) {
		Engine.Start("PlayScene");
		GameManager manager = All<GameManager>().Single();
		// 1000 s is far beyond any test's length (the longest holds 3600 frames, 60 s), so no
		// pickup spawns unless a test lowers these times again.
		manager.minSpawnTime = manager.maxSpawnTime = 1000;
		CarLeader leader = Head.GetComponent<CarLeader>();
		leader.minimumTime = leader.maxiumTime = firstChange;
		return manager;
	}

	/// <summary>
	/// Instantiate of a Transform returns the clone's Transform, at the same index as the
	/// original's, and setting position afterwards moves the clone to (x, y).
	/// </summary>
	static void PlacePickup(GameManager manager, float x, float y) {
		((Transform) GameObject.Instantiate(manager.pickupTemplate)).position = new Vector3(x, y, 0);
	}

	// What the screen shows at a cell of the field.
	static char Cell(int x, int y) {
		return Levels.Screen().Split('\n')[5 - y][x + 6];
	}

	static int[] Cell(Component c) {
		// Rounds each coordinate to the nearest cell, as the screen does. Mathf.Round sends a half
		// to the even number.
		return new[] { (int) Mathf.Round(c.transform.position.x), (int) Mathf.Round(c.transform.position.y) };
	}

	static void Visit(List<string> cells, GridMove car) {
		// A cell is added only when it differs from the last one, so the list is the path without
		// repeats from frames spent in one cell.
		if (cells.LastOrDefault() != car.x + "," + car.y) {
			cells.Add(car.x + "," + car.y);
		}
	}

	// Catches the pickup at (0,2), changes sides, then runs into a pickup: EndScene.
	static void CatchOneThenRunIntoPickup() {
		GameManager manager = Play(1);
		Pickups[0].transform.position = new Vector3(0, 2, 0);
		// 125 frames is about 2.08 s, past the 1 s given by Play(1).
		Hold(null, 125);
		Assert.False(GameManager.canCatch);
		PlacePickup(manager, 0, 0);
		Hold(null, 40);
	}

	[Fact]
	public void StartAGame() {
		Play();
		// The stub runs each script's Start in the first Step after the object exists, so one
		// frame is needed before the cars are checked.
		Hold(null, 1);
		GridMove head = Head;
		Assert.Equal(new[] { 0, 0, 0, -1 }, new[] { head.x, head.y, head.next.x, head.next.y });
		Assert.Equal(2, All<GridMove>().Length);
		Assert.Single(Pickups);
		Assert.EndsWith("Score: 0", Levels.Screen());
		Assert.Equal("sound: start", sounds.ToString().Trim());
	}

	[Fact]
	public void SteerTheTrainOnTheGrid() {
		Play();
		GridMove head = Head, follower = head.next;
		List<string> headCells = new List<string>(), followerCells = new List<string>();
		void Drive(string key, int frames) {
			for (int i = 0; i < frames; i++) {
				Engine.Step(key);
				Visit(headCells, head);
				Visit(followerCells, follower);
			}
		}
		// The first frame runs Start. The keys after it are held for 12 frames (0.2 s) and 24
		// frames (0.4 s).
		Drive(null, 1);
		Drive("right", 12);
		Drive(null, 24);
		Drive("left", 12);
		Assert.Equal(GridMove.Dir.Right, head.thisDir);
		Assert.Equal(new[] { "0,0", "0,1", "1,1", "2,1", "3,1" }, headCells);
		// The follower visits its own start cell, then the first four cells of the head's path,
		// one cell behind the head.
		Assert.Equal(new[] { "0,-1" }.Concat(headCells.Take(4)), followerCells);
	}

	[Fact]
	public void CarsFaceWhereTheyMove() {
		Play();
		Hold(null, 1);
		Hold("right", 12);
		Assert.Equal(new[] { '>', '^' }, new[] { Cell(0, 1), Cell(0, 0) });
		Hold(null, 12);
		Assert.Equal(new[] { '>', '>' }, new[] { Cell(1, 1), Cell(0, 1) });
	}

	[Fact]
	public void PickupsAppear() {
		GameManager manager = Play();
		manager.minSpawnTime = 0.5f;
		manager.maxSpawnTime = 1;
		manager.maxPickups = 3;
		// 30 frames is 0.5 s, the minimum spawn time, and only the first pickup is there so far.
		Hold(null, 30);
		Assert.Single(Pickups);
		// Over 300 frames (5 s) the count is checked every frame. It must stay between 1 and 3 and
		// end at maxPickups.
		for (int i = 0; i < 300; i++) {
			Hold(null, 1);
			Assert.InRange(Pickups.Length, 1, 3);
		}
		Assert.Equal(3, Pickups.Length);
		foreach (GameObject pickup in Pickups.Skip(1)) {
			Assert.InRange(pickup.transform.position.x, -6, 5);
			Assert.InRange(pickup.transform.position.y, -3, 2);
			// Each spawned pickup sits on a whole cell, because its position equals its rounded
			// cell.
			Assert.Equal(new[] { pickup.transform.position.x, pickup.transform.position.y }, Cell(pickup.transform).Select(v => (float) v));
		}
	}

	[Fact]
	public void CatchAPickup() {
		Play();
		Pickups[0].transform.position = new Vector3(0, 2, 0);
		Hold(null, 30);
		Assert.Contains("sound: caught", sounds.ToString());
		Assert.Empty(Pickups);
		Assert.EndsWith("Score: 1", Levels.Screen());
		GridMove head = Head, tail = head.next.next;
		Assert.Equal(3, All<GridMove>().Length);
		Hold(null, 36);
		Assert.Equal(new[] { 0, 5, 0, 4, 0, 3 }, new[] { head, head.next, tail }.SelectMany(Cell));
	}

	[Fact]
	public void ChangeSides() {
		Play(1);
		GridMove oldHead = Head, oldTail = oldHead.next;
		// 61 frames is about 1.017 s, just past the 1 s of Play(1).
		Hold(null, 61);
		Assert.Contains("sound: reverse", sounds.ToString());
		Hold(null, 50);
		Assert.Equal(new[] { 0, 5, 0, 4 }, new[] { oldHead, oldTail }.SelectMany(Cell));
		Assert.All(All<Rigidbody2D>(), body => Assert.Equal(0, body.velocity.y));
		Hold(null, 20);
		Assert.Same(oldTail, Head);
		Assert.Same(oldHead, oldTail.next);
		Assert.Equal(GridMove.Dir.Down, oldTail.thisDir);
		Assert.False(GameManager.canCatch);
		Hold("right", 12);
		Assert.Equal(GridMove.Dir.Right, Head.thisDir);
	}

	[Fact]
	public void LoseOnTheOwnBody() {
		GameManager manager = Play();
		for (int y = 1; y <= 4; y++) {
			PlacePickup(manager, 0, y);
		}
		Hold(null, 40);
		Hold("right", 12);
		Hold("down", 12);
		Hold("left", 12);
		Assert.Equal(6, All<GridMove>().Length);
		Hold(null, 12);
		Assert.Contains("sound: bump", sounds.ToString());
		Assert.Equal("EndScene", Application.loadedLevelName);
	}

	[Fact]
	public void FinalScore() {
		CatchOneThenRunIntoPickup();
		Assert.Contains("sound: bump", sounds.ToString());
		Assert.EndsWith("Your Final Score: 1", Levels.Screen());
		Assert.EndsWith("sound: lose", sounds.ToString().Trim());
	}

	// A game lost while running, then one restarted with the field full of pickups: the next game still catches,
	// spawns and changes sides as a first game does.
	[Fact]
	public void PlayAgain() {
		CatchOneThenRunIntoPickup();
		Hold("space", 1);
		GameManager manager = All<GameManager>().Single();
		manager.minSpawnTime = manager.maxSpawnTime = 0.01f;
		Hold(null, 1);
		Assert.Equal("PlayScene", Application.loadedLevelName);
		Assert.EndsWith("Score: 0", Levels.Screen());
		Hold("right", 12);
		Hold("space", 1);
		GridMove head = Head;
		CarLeader leader = head.GetComponent<CarLeader>();
		leader.minimumTime = leader.maxiumTime = 1;
		manager = All<GameManager>().Single();
		manager.minSpawnTime = manager.maxSpawnTime = 0.5f;
		Pickups[0].transform.position = new Vector3(0, 2, 0);
		Hold(null, 1);
		Assert.Equal(new[] { 0, 0, 0, -1 }, new[] { head.x, head.y, head.next.x, head.next.y });
		Assert.Equal(2, All<GridMove>().Length);
		// Splitting on a text that occurs n times gives n + 1 pieces. Three start sounds give four
		// pieces, and subtracting 1 gives 3.
		Assert.Equal(3, sounds.ToString().Split("sound: start").Length - 1);
		Hold(null, 124);
		Assert.EndsWith("Score: 1", Levels.Screen());
		Assert.Equal(4, Pickups.Length);
		Assert.NotSame(head, Head);
	}

	[Fact]
	public void OnlyTheHeadCatches() {
		GameManager manager = Play();
		Hold(null, 20);
		PlacePickup(manager, 0, 1);
		Hold(null, 20);
		Assert.Single(Pickups, p => p.transform.position.y == 1);
		Assert.EndsWith("Score: 0", Levels.Screen());
		Assert.Equal(2, All<GridMove>().Length);
	}

	[Fact]
	public void TheNextChangeTurnsRunningBackIntoCatching() {
		Play(1);
		GridMove first = Head;
		CarLeader second = first.next.GetComponent<CarLeader>();
		second.minimumTime = second.maxiumTime = 1;
		// Each wait of 135 frames is 2.25 s, and both leaders are set to change after 1 s.
		Hold(null, 135);
		Assert.NotSame(first, Head);
		Hold(null, 135);
		Assert.Same(first, Head);
		Assert.True(GameManager.canCatch);
		Assert.Equal(2, sounds.ToString().Split("sound: reverse").Length - 1);
	}

	[Fact]
	public void Clouds() {
		Play();
		Hold(null, 2);
		Cloud first = All<Cloud>().Single();
		float x = first.transform.position.x;
		Hold(null, 3600);
		Cloud[] clouds = All<Cloud>();
		Assert.InRange(clouds.Length, 16, 21);
		// The stub moves a body by velocity / 60 each frame. Over 3600 frames the first cloud
		// therefore moves 60 times its x velocity, compared to two decimals.
		Assert.Equal(x + first.rigidbody2D.velocity.x * 3600 / 60, first.transform.position.x, 2);
		Assert.Contains(clouds, cloud => cloud.rigidbody2D.velocity.x != 0);
		Assert.All(clouds, cloud => {
			Assert.InRange(cloud.transform.localScale.x, 5, 9);
			Assert.InRange(cloud.rigidbody2D.velocity.x, -2, 1);
			Assert.Equal(0, cloud.rigidbody2D.velocity.y);
		});
	}

	[Fact]
	public void FreeDrivingCar() {
		Engine.Start("CarScene");
		Hold(null, 30);
		Hold("right", 1);
		Hold(null, 29);
		Hold("left", 1);
		Hold(null, 29);
		CarMovement car = All<CarMovement>().Single();
		Follow[] followers = All<Follow>();
		Assert.Equal(new[] { 2, 0, 1, 0, 0, 0 }, new Component[] { car, followers[0], followers[1] }.SelectMany(Cell));
		Assert.Equal(new[] { '>', '>', '^' }, new[] { Cell(2, 0), Cell(1, 0), Cell(0, 0) });
		// Debug.Log writes to standard error, which the log buffer holds.
		Assert.DoesNotContain("We just lost!", log.ToString());
	}

	[Fact]
	public void CrashReport() {
		Engine.Start("CarScene");
		Hold("up", 1);
		Hold(null, 10);
		Hold("left", 1);
		Hold("down", 1);
		// The message must be absent right after the turns and appear only within the 40 frames
		// that follow.
		Assert.DoesNotContain("We just lost!", log.ToString());
		Hold(null, 40);
		Assert.Contains("We just lost!", log.ToString());
	}
}
