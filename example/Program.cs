// The start: it does the engine's part. It builds the scene in code, as the engine would load it,
// then runs frames of 1/60 s from commands typed on standard input, printing a status line and a
// text view of the tiles around the player after each.
using System.Linq;
using UnityEngine;

public static class Program {
	/// <summary>
	/// Every animation built from these names holds the same single blank sprite.
	/// </summary>
	static readonly string[] animationNames = { "Idle", "Left", "Down", "Right", "Up", "IdleLeft", "IdleDown", "IdleRight", "IdleUp", "Dead", "Fail", "Channel", "Activate", "Teleport" };
	/// <summary>
	/// These are the only words Main accepts. A line with any other word is rejected whole and runs
	/// no frames.
	/// </summary>
	static readonly string[] words = { "left", "right", "up", "down", "fire", "teleport", "radar" };

	/// <summary>
	/// Scene.Reset first destroys every object in the scene and resets time, input and screen size,
	/// so each call builds from empty. Objects made with a second argument of true are prefabs:
	/// they stay out of the scene and get no messages until cloned. Awake and OnEnable run as each
	/// component is added, but Start waits for the first Scene.Frame, so every Start sees the whole
	/// scene.
	/// </summary>
	public static void BuildScene() {
		Scene.Reset();
		Texture2D blank = new Texture2D(16, 16);
		// A 16-pixel square at 16 pixels per unit is one unit wide, the size of one map tile, with
		// its pivot at the bottom centre.
		Sprite sprite = Sprite.Create(blank, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0), 16, 0, SpriteMeshType.FullRect, new Vector4());
		SpAnimation[] animations = animationNames.Select(n => new SpAnimation { name = n, sprites = new[] { sprite } }).ToArray();

		new GameObject("Map") { tag = "Map" }.AddComponent<TileMap>();

		GameObject points = new GameObject("Points", true);
		points.AddComponent<TextMesh>();
		GameObject hazard = new GameObject("Hazard", true);
		// The module writes through to its particle system, so setting startSpeed on this local
		// copy changes the prefab's own system.
		ParticleSystem.MainModule main = hazard.AddComponent<ParticleSystem>().main;
		main.startSpeed = 1;
		GameObject pulse = new GameObject("Pulse", true);
		pulse.AddComponent<MeshRenderer>();
		PulseBehaviour pulseBehaviour = pulse.AddComponent<PulseBehaviour>();
		// Both prefabs are held as components; instantiating a component clones its whole object
		// and returns the clone's matching component.
		pulseBehaviour.pointsPrefab = points.AddComponent<PointText>();
		pulseBehaviour.hazardPrefab = hazard.AddComponent<Hazard>();

		GameObject playerObject = new GameObject("Player") { tag = "Player" };
		playerObject.AddComponent<SpriteRenderer>();
		playerObject.AddComponent<SpriteAnimationManager>().animations = animations;
		PlayerController player = playerObject.AddComponent<PlayerController>();
		player.bulletPrefab = pulse;
		player.teleportPrefab = new GameObject("Teleport", true);
		player.radarIcon = blank;
		player.fireSound = new AudioClip { name = "fire" };
		player.hurtSound = new AudioClip { name = "hurt" };
		player.teleportSound = new AudioClip { name = "teleport" };
		player.deathSound = new AudioClip { name = "death" };
		// Parented to the player, both cameras' world positions follow the player's. Camera.main
		// finds the one tagged MainCamera.
		foreach(string tag in new[] { "MainCamera", "OverlayCamera" }) {
			GameObject camera = new GameObject(tag) { tag = tag };
			camera.transform.parent = playerObject.transform;
			camera.AddComponent<Camera>();
		}

		GameObject npc = new GameObject("Character", true);
		npc.AddComponent<SpriteRenderer>();
		npc.AddComponent<SpriteAnimationManager>().animations = animations;
		npc.AddComponent<EnemyCore>();
		InfestationManager manager = new GameObject("InfestationManager").AddComponent<InfestationManager>();
		manager.npcPrefabs.Add(npc);
		manager.infestationEffect = new GameObject("Infestation", true).AddComponent<ParticleSystem>();

		new GameObject("GameManager").AddComponent<GameManager>();
	}

	/// <summary>
	/// Runs n frames holding the named inputs; buttons are down in the first of them.
	/// </summary>
	public static void Frames(int n, params string[] held) {
		// Opposite directions cancel: "left right" gives 0, and "left up" gives horizontal -1 and
		// vertical 1.
		float horizontal = (held.Contains("right") ? 1 : 0) - (held.Contains("left") ? 1 : 0);
		float vertical = (held.Contains("up") ? 1 : 0) - (held.Contains("down") ? 1 : 0);
		// Button names are the words with a capital first letter, so "fire" becomes "Fire".
		// Intersect also drops repeats.
		string[] buttons = held.Intersect(new[] { "fire", "teleport", "radar" }).Select(w => char.ToUpper(w[0]) + w.Substring(1)).ToArray();
		// Buttons count as pressed only until the first frame ends, when the scene clears them. A
		// press therefore fires once per command, while a held button stays held for all n frames.
		Input.Set(horizontal, vertical, buttons);
		// With n of zero or less no frame runs, but the status is still printed.
		for(int i = 0; i < n; i++) {
			Scene.Frame(1 / 60f);
		}
	}

	static void Main() {
		BuildScene();
		string line;
		// Reading stops at the end of input or at a line that is "quit" after trimming.
		while((line = System.Console.ReadLine()) != null && line.Trim() != "quit") {
			string[] held = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
			int n;
			// A leading number is the frame count: "30 left fire" runs 30 frames holding left and
			// fire. A line with no number runs one frame, and an empty line runs one frame with no
			// input.
			if(held.Length > 0 && int.TryParse(held[0], out n)) {
				held = held.Skip(1).ToArray();
			} else {
				n = 1;
			}
			// A number anywhere but first is checked as a word and so rejected.
			string unknown = held.FirstOrDefault(w => !words.Contains(w));
			if(unknown != null) {
				System.Console.Error.WriteLine("unknown input: " + unknown);
				continue;
			}
			Frames(n, held);
			Print();
		}
	}

	static void Print() {
		PlayerController player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
		Vector2 o = player.origin;
		// Invariant formatting keeps '.' as the decimal mark whatever the culture. gui counts only
		// the textures drawn in the last frame, since each frame clears the list.
		System.Console.WriteLine(System.FormattableString.Invariant($"t={Time.time:0.00} state={GameManager.state} score={GameManager.score} lives={GameManager.lives} health={GameManager.health:0.00} player=({o.x:0.00},{o.y:0.00}) facing={player.facing} infested={InfestationManager.infestedChars.Count} clean={InfestationManager.cleanChars.Count} gui={GUI.draws.Count}"));
		// The view is 21 columns by 11 rows centred on the player's tile, with rows printed from
		// lower y to higher y.
		int px = Mathf.FloorToInt(o.x), py = Mathf.FloorToInt(o.y);
		for(int y = py - 5; y <= py + 5; y++) {
			System.Console.WriteLine(string.Concat(Enumerable.Range(px - 10, 21).Select(x => Cell(player, x, y))));
		}
	}

	/// <summary>
	/// '@' the player, 'X' an infested character, 'o' a healthy one, '#' solid, '.' free.
	/// </summary>
	static char Cell(PlayerController player, int x, int y) {
		// The bool test skips null and destroyed characters. Each character counts in the cell
		// holding the floor of its origin, so (64.7, 65.2) falls in (64, 65).
		CharacterCore[] here = InfestationManager.allChars.Where(c => c && Mathf.FloorToInt(c.origin.x) == x && Mathf.FloorToInt(c.origin.y) == y).ToArray();
		// The player wins over others sharing its cell, and a single infested character makes a
		// crowded cell 'X'.
		if(here.Contains(player)) {
			return '@';
		}
		if(here.Length > 0) {
			return here.Any(c => c.isInfested) ? 'X' : 'o';
		}
		// Cells beyond the map come out '#', since IsSolid counts outside as solid.
		return player.tileMap.IsSolid(x, y) ? '#' : '.';
	}
}
