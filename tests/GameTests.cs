/*
 * Runs the game's behaviour end to end as xUnit tests. Each test gets a scene rebuilt by the
 * constructor, drives it with Program.Frames and named inputs such as "right", "fire" or
 * "teleport", and checks the static state held by GameManager and InfestationManager. Parallel
 * runs are turned off at assembly level because every test shares that static state and the one
 * scene. The helpers Crowd, Until and Throw set up scenarios: they trim the crowd, wait for a
 * condition, or drop a hazard onto a map point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a game on a fresh example scene and runs its first frame.
/// </summary>
public class GameTests {
	/// <summary>
	/// The player's spawn point in map coordinates. Tests assert it after start-up, after a
	/// teleport that has not happened yet, and after a respawn.
	/// </summary>
	static readonly Vector2 startPoint = new Vector2(65, 65.5f);
	PlayerController player;

	/// <summary>
	/// xUnit makes a new instance for each test, so the scene is rebuilt every time. The one frame
	/// run here is the state that first-frame checks, such as the gauge draws, look at.
	/// </summary>
	public GameTests() {
		Program.BuildScene();
		Program.Frames(1);
		player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
	}

	/// <summary>
	/// Keeps the given numbers of healthy and infested characters, in that order, and takes the rest of
	/// the crowd out of the game.
	/// </summary>
	static List<EnemyCore> Crowd(int healthy, int infested) {
		// Healthy characters come first in the result, so crowd[0] is healthy whenever healthy is
		// 1. Take returns fewer characters if fewer exist.
		List<EnemyCore> kept = InfestationManager.cleanChars.OfType<EnemyCore>().Take(healthy).Concat(InfestationManager.infestedChars.OfType<EnemyCore>().Take(infested)).ToList();
		// ToList takes a snapshot, so allChars can be changed inside the loop.
		foreach(EnemyCore c in InfestationManager.allChars.OfType<EnemyCore>().Except(kept).ToList()) {
			// Destroy takes effect later. So collision is switched off and the character is taken
			// out of all three lists right away, and the frame below lets the destruction
			// complete.
			Object.Destroy(c.gameObject);
			c.disableCollision = true;
			InfestationManager.allChars.Remove(c);
			InfestationManager.cleanChars.Remove(c);
			InfestationManager.infestedChars.Remove(c);
		}
		Program.Frames(1);
		return kept;
	}

	/// <summary>
	/// Polls for at most 600 frames and returns quietly on timeout, so the assertion that follows
	/// reports the failure.
	/// </summary>
	static void Until(System.Func<bool> done) {
		for(int i = 0; i < 600 && !done(); i++) {
			Program.Frames(1);
		}
	}

	Hazard Throw(Vector2 at) {
		// Uses the hazard prefab referenced by the pulse on the player's bullet prefab, placed at
		// the world point converted from the map point.
		return Object.Instantiate(player.bulletPrefab.GetComponent<PulseBehaviour>().hazardPrefab, CharacterCore.MapToWorldPoint(at), Quaternion.identity);
	}

	[Fact]
	public void StartingAGameBuildsTheCrowdAroundACleanPlayer() {
		Assert.Equal(GameState.Playing, GameManager.state);
		Assert.Equal(3, GameManager.lives);
		Assert.Equal(1, GameManager.health);
		Assert.Equal(101, InfestationManager.allChars.Count);
		Assert.Equal(20, InfestationManager.infestedChars.Count);
		Assert.False(player.isInfested);
		Assert.Equal(startPoint, player.origin);
		// No character, the player included, may start inside a solid tile.
		Assert.All(InfestationManager.allChars, c => Assert.False(player.tileMap.IsSolid(c.origin.x, c.origin.y)));
	}

	[Fact]
	public void WalkingSpeedsUpStopsAtAWallAndSlidesAlongIt() {
		Crowd(0, 0);
		// Records x before and after each of three frames holding "right". The next assertion
		// needs each step to be longer than the one before it.
		List<float> xs = new List<float> { player.origin.x };
		for(int i = 0; i < 3; i++) {
			Program.Frames(1, "right");
			xs.Add(player.origin.x);
		}
		Assert.True(xs[3] - xs[2] > xs[2] - xs[1] && xs[2] - xs[1] > xs[1] - xs[0]);
		Assert.Equal(2, player.facing);
		Assert.Equal("Right", player.GetComponent<SpriteAnimationManager>().CurrentAnimation.name);
		TileMap map = player.tileMap;
		(int x, int y) wall = Enumerable.Range(3, 124).SelectMany(x => Enumerable.Range(3, 124).Select(y => (x, y)))
			.First(t => map.IsSolid(t.x, t.y) && !map.IsSolid(t.x - 1, t.y) && !map.IsSolid(t.x - 1, t.y + 1));
		player.origin = new Vector2(wall.x - 0.5f, wall.y + 0.9f);
		Vector2 last;
		// Holds right and down until x stops growing.
		do {
			last = player.origin;
			Program.Frames(1, "right", "down");
		} while(player.origin.x > last.x);
		// For a wall at x = 10 this expects 9.7 - PIXEL.
		Assert.Equal(wall.x - CharacterCore.PIXEL - 0.3f, player.origin.x, 4);
		// y still grows after x has stopped, so the player is sliding along the wall.
		Assert.True(player.origin.y > last.y);
	}

	[Fact]
	public void TheMapIsSolidAtItsBorderAndOutsideButFreeAtTheStart() {
		TileMap map = player.tileMap;
		// The floats here show that positions are judged by the tile they fall in, with column 0
		// and everything past the edges counting as solid.
		Assert.False(map.IsSolid(62, 68.99f));
		Assert.True(map.IsSolid(0.99f, 65));
		Assert.True(map.IsSolid(129, 65));
		Assert.True(map.IsSolid(-0.5f, 65));
		Assert.True(map.IsSolid(65, TileMap.MAP_HEIGHT));
	}

	[Fact]
	public void APulsePurgesTheInfestedItReachesWithAGrowingCombo() {
		List<EnemyCore> crowd = Crowd(0, 2);
		// Both characters sit at map y below the player's 65.5 and cannot move.
		crowd[0].origin = new Vector2(65.3f, 63);
		crowd[1].origin = new Vector2(63.3f, 63.6f);
		crowd.ForEach(c => c.speed = 0);
		// A fire input on the second frame makes no pulse. Only after 160 more frames does fire
		// produce one.
		Program.Frames(1, "fire");
		Assert.Null(player.GetComponentInChildren<PulseBehaviour>());
		Program.Frames(160);
		Program.Frames(1, "fire");
		// The pulse is higher in world y while the targets have lower map y, so map y and world y
		// run in opposite directions.
		Assert.True(player.GetComponentInChildren<PulseBehaviour>().transform.position.y > player.transform.position.y);
		Until(() => !crowd[0].isInfested);
		// The first purge scores 10 and the second scores 20, for a total of 30. Each purge also
		// leaves one hazard behind.
		Assert.Equal(10, GameManager.score);
		Assert.True(crowd[1].isInfested);
		Until(() => !crowd[1].isInfested);
		Assert.Equal(30, GameManager.score);
		Assert.Equal(new[] { "10", "20" }, crowd.Select(c => c.GetComponentInChildren<PointText>().Text));
		Assert.Equal(2, GameManager.behaviours.OfType<Hazard>().Count());
	}

	[Fact]
	public void TeleportLandsOnAFreeSpotAndLeavesTheInfestationBehind() {
		// The one infested character is moved far away so it cannot reach the player.
		Crowd(0, 1)[0].origin = new Vector2(10, 10);
		Program.Frames(300);
		// Holding teleport for 70 frames here leaves the player where it is.
		Program.Frames(70, "teleport");
		Assert.Equal(startPoint, player.origin);
		Program.Frames(100);
		InfestationManager.Infest(player);
		Vector3 stood = player.transform.position;
		// After 55 more frames of holding, the player has still not moved. The jump shows up later
		// inside Until.
		Program.Frames(55, "teleport");
		Assert.Equal(startPoint, player.origin);
		Until(() => player.origin != startPoint);
		Assert.False(player.BlockedAt(player.origin));
		Assert.False(player.isInfested);
		// The hazard appears exactly where the infested player stood before teleporting.
		Assert.Equal(stood, GameManager.behaviours.OfType<Hazard>().Single().transform.position);
	}

	[Fact]
	public void RadarMarksEachInfestedCharacterWhileThePlayerStandsStill() {
		// Holding radar cancels the right input. The first four draws are the gauges, followed by
		// one radar icon for each infested character other than the player.
		Program.Frames(10, "radar", "right");
		Assert.Equal(startPoint, player.origin);
		Assert.Equal(4 + InfestationManager.infestedChars.Count(c => c != player), GUI.draws.Count);
		Assert.All(GUI.draws.Skip(4), d => Assert.Same(player.radarIcon, d.image));
	}

	[Fact]
	public void TheFirstGaugeIsHalfFilledClockwiseFromTheTop() {
		// Reads the four gauge textures drawn in the constructor's frame.
		Texture2D[] gauges = GUI.draws.Select(d => (Texture2D)d.image).ToArray();
		Color cyan = new Color(0, 0.87f, 0.87f), dark = new Color(0, 0, 0);
		Assert.Equal(4, gauges.Length);
		Assert.Equal(cyan, gauges[0].GetPixel(27, 40));
		Assert.Equal(cyan, gauges[0].GetPixel(40, 27));
		Assert.Equal(dark, gauges[0].GetPixel(14, 27));
		Assert.All(gauges.Skip(1), g => Assert.Equal(dark, g.GetPixel(40, 27)));
		// Each texture tests false, meaning it has been destroyed after it was drawn.
		Assert.All(gauges, g => Assert.False(g));
	}

	[Fact]
	public void BothCamerasZoomWithTheScreenHeight() {
		Camera overlay = GameObject.FindWithTag("OverlayCamera").GetComponent<Camera>();
		Assert.Equal(8.4375f, Camera.main.orthographicSize);
		Screen.height = 720;
		Program.Frames(1);
		// 7.5 is 720 / 96.
		Assert.Equal(7.5f, Camera.main.orthographicSize);
		Assert.Equal(7.5f, overlay.orthographicSize);
	}

	[Fact]
	public void ContactInfestsTheHealthyOneWithABurstAndTheLastPurgeEndsTheGame() {
		List<EnemyCore> crowd = Crowd(1, 1);
		crowd[0].origin = new Vector2(63.5f, 64);
		crowd[1].origin = new Vector2(64.3f, 64);
		// Pushing the healthy character into the infested one infests it and gives it a 1.5 speed
		// factor.
		crowd[0].Move(new Vector2(30, 0));
		Assert.True(crowd[0].isInfested);
		Assert.Equal(1.5f, crowd[0].speedFactor);
		InfestationManager.Purge(crowd[0]);
		// The game goes on while any infested character remains. Purging the last one switches the
		// state to GameOver.
		Assert.Equal(GameState.Playing, GameManager.state);
		InfestationManager.Purge(crowd[1]);
		Assert.False(crowd[1].isInfested);
		Assert.Equal(GameState.GameOver, GameManager.state);
	}

	[Fact]
	public void HealthyCharactersFleeAndInfestedOnesChase() {
		List<EnemyCore> crowd = Crowd(1, 1);
		// The player is moved far away. The healthy character stands right of the infested one, so
		// fleeing and chasing both move right.
		player.origin = new Vector2(20, 20);
		Vector2 healthy = crowd[0].origin = new Vector2(66.5f, 65);
		Vector2 infested = crowd[1].origin = new Vector2(64.5f, 65);
		Program.Frames(10);
		Assert.True(crowd[0].origin.x > healthy.x);
		Assert.True(crowd[1].origin.x > infested.x);
	}

	[Fact]
	public void AHazardIsThrownThenSolidGrowsInfestsAndPushesOut() {
		EnemyCore c = Crowd(1, 0)[0];
		Hazard hazard = Throw(new Vector2(66.5f, 64));
		hazard.trajectory = new Vector2(2, 0);
		// With trajectory (2, 0), the hazard is still travelling after 30 frames. By frame 65 its
		// collision is on, and after that it stays still while its hit box grows.
		Program.Frames(30);
		Assert.True(hazard.origin.x > 66.5f);
		Program.Frames(35);
		Assert.False(hazard.disableCollision);
		Vector2 at = hazard.origin;
		float width = hazard.hitBox.width;
		Program.Frames(60);
		Assert.Equal(at, hazard.origin);
		Assert.True(hazard.hitBox.width > width);
		Assert.True(c.BlockedAt(hazard.origin));
		// While the state is Dead, hazards do not age.
		GameManager.state = GameState.Dead;
		float age = hazard.age;
		Program.Frames(1);
		Assert.Equal(age, hazard.age);
		GameManager.state = GameState.Playing;
		c.speed = 0;
		// A character placed 0.1 right of the hazard's centre gets infested and pushed fully clear
		// of the hit box within one frame.
		c.origin = hazard.origin + new Vector2(0.1f, 0);
		Program.Frames(1);
		Assert.True(c.isInfested);
		Assert.False(c.hitBox.Overlaps(hazard.hitBox));
	}

	[Fact]
	public void AHazardAtTheLeftEdgeMovesItsVictimDownThenRight() {
		EnemyCore c = Crowd(1, 0)[0];
		TileMap map = player.tileMap;
		// Regenerates levels until columns 1 and 2 are free in the bottom two rows, so the only
		// blocks are the hazard and the map edges.
		while(new[] { 1, 2 }.Any(x => map.IsSolid(x, 126) || map.IsSolid(x, 127))) {
			map.NewLevel();
		}
		Hazard hazard = Throw(new Vector2(1.25f, 127.9f));
		hazard.age = 2;
		c.speed = 0;
		c.origin = new Vector2(1.3f, 127.9f);
		// The 10-second limit turns an endless push-out loop into a failed test instead of a hang.
		Assert.True(Task.Run(() => Program.Frames(1)).Wait(10000));
		Assert.True(c.origin.x > 1.5f);
		Assert.True(c.origin.y < TileMap.MAP_HEIGHT - 2);
		// This second layout puts a solid tile in column 2 with free tiles in columns 3 and 4, so
		// the victim has to end up beyond it.
		while(map.IsSolid(1, 127) || !map.IsSolid(2, 127) || new[] { 3, 4 }.Any(x => map.IsSolid(x, 126) || map.IsSolid(x, 127))) {
			map.NewLevel();
		}
		c.origin = new Vector2(1.3f, 127.9f);
		Assert.True(Task.Run(() => Program.Frames(1)).Wait(10000));
		Assert.True(c.origin.x > 3.5f);
	}

	[Fact]
	public void ShotsTakeHealthAndTheLastOneKillsForPoints() {
		EnemyCore c = Crowd(1, 0)[0];
		c.health = 2;
		c.deathSound = new AudioClip();
		GameObject bullet = new GameObject("Bullet") { tag = "Bullet" };
		c.OnCollisionEnter2D(new Collision2D { gameObject = bullet });
		Program.Frames(1);
		// The bullet is destroyed one frame after the hit that takes a point of health.
		Assert.False(bullet);
		Assert.Equal(1, c.health);
		c.OnCollisionEnter2D(new Collision2D { gameObject = new GameObject("Bullet") { tag = "Bullet" } });
		Program.Frames(1);
		Assert.False(c);
		// The killing shot destroys the character, scores 100, and plays its death sound through
		// the player's AudioSource.
		Assert.Equal(100, GameManager.score);
		Assert.Same(c.deathSound, player.GetComponent<AudioSource>().lastOneShot);
	}

	[Fact]
	public void AnInfestedPlayerDiesAndRespawnsUntilNoLifeIsLeft() {
		Crowd(0, 1)[0].origin = new Vector2(10, 10);
		InfestationManager.Infest(player);
		// An infested player is still alive after 195 frames and dead by frame 205, which costs a
		// life.
		Program.Frames(195);
		Assert.Equal(GameState.Playing, GameManager.state);
		Program.Frames(10);
		Assert.Equal(GameState.Dead, GameManager.state);
		Assert.Equal(2, GameManager.lives);
		Assert.Equal("Dead", player.GetComponent<SpriteAnimationManager>().CurrentAnimation.name);
		Assert.Same(player.deathSound, player.GetComponent<AudioSource>().lastOneShot);
		// Fire does nothing right after death. After 60 more frames it respawns the player clean,
		// with 1 health, at the start point.
		Program.Frames(1, "fire");
		Assert.Equal(GameState.Dead, GameManager.state);
		Program.Frames(60);
		Program.Frames(1, "fire");
		Assert.Equal(GameState.Playing, GameManager.state);
		Assert.Equal(1, GameManager.health);
		Assert.False(player.isInfested);
		Assert.Equal(startPoint, player.origin);
		GameManager.lives = 1;
		InfestationManager.Infest(player);
		// With one life left, the next infestation ends in GameOver.
		Program.Frames(270);
		Assert.Equal(GameState.GameOver, GameManager.state);
	}

	[Fact]
	public void SpriteAnimationsLoopPlayOnceAndHoldAFrame() {
		GameObject o = new GameObject("Animated");
		SpriteRenderer renderer = o.AddComponent<SpriteRenderer>();
		SpriteAnimationManager anims = o.AddComponent<SpriteAnimationManager>();
		Sprite[] a = { new Sprite(), new Sprite(), new Sprite() }, b = { new Sprite(), new Sprite() };
		anims.animations = new[] { new SpAnimation { name = "A", sprites = a }, new SpAnimation { name = "B", sprites = b } };
		List<Sprite> shown = new List<Sprite>();
		void Run(int n) {
			for(int i = 0; i < n; i++) {
				// Each step advances the scene by 0.016 seconds and records the sprite shown.
				Scene.Frame(0.016f);
				shown.Add(renderer.sprite);
			}
		}
		anims.SwitchAnimation("A", true);
		Run(4);
		anims.PlayOnce("B");
		Run(1);
		Assert.True(anims.OneShotPlaying());
		Run(2);
		Assert.False(anims.OneShotPlaying());
		anims.Stop();
		anims.SetFrame(2);
		Run(2);
		anims.SwitchAnimation("A", true);
		anims.SetFrame(3);
		Run(2);
		// Looping A cycles a0, a1, a2. The one-shot B shows b0 for one frame, then play goes back
		// to A's first frame. A stopped animation holds frame 2. SetFrame(3) on the three-sprite A
		// shows a2 and then wraps to a0.
		Assert.Equal(new[] { a[0], a[1], a[2], a[0], b[0], a[0], a[1], a[2], a[2], a[2], a[0] }, shown);
	}

	[Fact]
	public void RecolorMapsBrightnessOntoTheGradientKeepingAlpha() {
		Color[] pixels = { new Color(0.2f, 0.2f, 0.2f), new Color(0.8f, 0.4f, 0.4f), new Color(0.5f, 0.5f, 0.5f, 0.5f), new Color(1, 1, 1, 0) };
		Texture2D texture = new Texture2D(4, 1);
		for(int i = 0; i < 4; i++) {
			texture.SetPixel(i, 0, pixels[i]);
		}
		Texture2D flat = new Texture2D(1, 1);
		flat.SetPixel(0, 0, new Color(0.4f, 0.4f, 0.4f));
		SpriteAnimationManager anims = new GameObject("Recolored").AddComponent<SpriteAnimationManager>();
		anims.animations = new[] { new SpAnimation { sprites = new[] { texture, flat }.Select(t => Sprite.Create(t, new Rect(0, 0, t.width, 1), Vector2.zero, 16, 0, SpriteMeshType.FullRect, new Vector4())).ToArray() } };
		// The dimmest opaque pixel maps to the first colour and the brightest to the second. Alpha
		// is kept, a fully transparent pixel is left unchanged, and a flat sprite gets the first
		// colour.
		anims.RecolorAll(new Color(0.5f, 0, 0), new Color(0, 0, 1));
		Color[] result = Enumerable.Range(0, 4).Select(i => anims.animations[0].sprites[0].texture.GetPixel(i, 0)).ToArray();
		Assert.Equal(new[] { 0.5f, 0, 0, 1 }, new[] { result[0].r, result[0].g, result[0].b, result[0].a }, new FloatNear());
		Assert.Equal(new[] { 0, 0, 1f, 1 }, new[] { result[1].r, result[1].g, result[1].b, result[1].a }, new FloatNear());
		Assert.Equal(0.5f, result[2].a);
		Assert.Equal(pixels[3], result[3]);
		// The source texture is not changed, so the recolour writes into a new texture.
		Assert.Equal(pixels, Enumerable.Range(0, 4).Select(i => texture.GetPixel(i, 0)));
		Assert.Equal(new Color(0.5f, 0, 0), anims.animations[0].sprites[1].texture.GetPixel(0, 0));
	}

	/// <summary>
	/// Treats floats within 0.001 of each other as equal. GetHashCode returns the same value for
	/// every float, so near values are always compared with Equals.
	/// </summary>
	class FloatNear : IEqualityComparer<float> {
		public bool Equals(float a, float b) {
			return System.Math.Abs(a - b) < 0.001f;
		}

		public int GetHashCode(float f) {
			return 0;
		}
	}

	[Fact]
	public void PointsTextRisesTwoUnitsASecondAndGoesAfterOne() {
		GameObject o = new GameObject("Points");
		o.AddComponent<TextMesh>();
		o.AddComponent<PointText>();
		// After 30 frames the text has risen to y = 1. It still exists after 55 frames and is gone
		// by frame 62.
		Program.Frames(30);
		Assert.Equal(1, o.transform.position.y, 3);
		Program.Frames(25);
		Assert.True(o);
		Program.Frames(7);
		Assert.False(o);
	}

	[Fact]
	public void FacingFollowsFourSectorsWithHysteresisInTheGaps() {
		// The facing codes are 0 for left, 1 for up, 2 for right and 3 for down.
		foreach((Vector2 dir, int facing) in new[] { (Vector2.left, 0), (Vector2.up, 1), (Vector2.right, 2), (Vector2.down, 3) }) {
			player.SetFacing(dir, true);
			Assert.Equal(facing, player.facing);
		}
		// This direction lies just past the diagonal, between right and up. It keeps facing 2 when
		// coming from right, but gives 1 when coming from left.
		Vector2 gap = new Vector2(1, 1.07f);
		player.SetFacing(Vector2.right, true);
		player.SetFacing(gap, true);
		Assert.Equal(2, player.facing);
		player.SetFacing(Vector2.left, true);
		player.SetFacing(gap, true);
		Assert.Equal(1, player.facing);
	}
}
