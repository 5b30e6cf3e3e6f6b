// The start: builds the scene and its prefabs in code (no scene file, no art), starts the host,
// and turns typed lines into keys, mouse and UI buttons, running the frames that `wait` asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Builds the whole scene in its constructor, then serves as the command interpreter: Main and the
/// tests pass typed lines to Command, which sets keys, the mouse or UI state and runs frames of the
/// player loop, while Look reads the scene back as text. Every reference the tests need (manager,
/// tutorial, plane, boss, crate, spawn, ground, healthBar) is kept in a readonly field because the
/// constructor is the only place these objects are created.
/// </summary>
public class Game
{
    public readonly GameManager manager;
    public readonly TutorialScript tutorial;
    public readonly GameObject plane, boss, crate, spawn;
    public readonly Tilemap ground;
    public readonly Slider healthBar;
    /// <summary>
    /// How many entries of the shared AudioSource.played list an earlier Look has already printed,
    /// so that each look lists only the sounds played since the previous one.
    /// </summary>
    int soundsShown;

    /// <summary>
    /// Looked up on every use, not stored: NetworkClient.localPlayer is only set by StartHost at
    /// the end of the constructor, from a copy of the player prefab rather than the prefab itself.
    /// </summary>
    public GameObject player => NetworkClient.localPlayer;
    public PlayerKeyStuff keys => player.GetComponent<PlayerKeyStuff>();

    public Game()
    {
        PlayerLoop.Reset();
        // A fixed seed, so the same sequence of commands gives the same random choices on every
        // run.
        UnityEngine.Random.InitState(1);

        GameObject explosion = new GameObject("Explosion").AsPrefab();
        GameObject blood = new GameObject("Blood").AsPrefab();

        // Bullets and rockets are both tagged "Bullet", and zombies and the boss list "Bullet" as
        // their enemyTag, so either projectile can damage them; gravity 0 keeps them on a straight
        // line.
        GameObject bullet = Make("Bullet", "Bullet", 0, 0).AsPrefab();
        Body(bullet, 0);
        Box(bullet, 0.2f, 0.2f).isTrigger = true;
        bullet.AddComponent<bulletMovement>().explosion = explosion;

        GameObject rocket = Make("Rocket", "Bullet", 0, 0).AsPrefab();
        Body(rocket, 0);
        Box(rocket, 0.5f, 0.5f);
        RocketMovement rocketMovement = rocket.AddComponent<RocketMovement>();
        rocketMovement.explosion = explosion;
        rocketMovement.bloodPrefab = blood;

        // A zombie falls with gravity 1, walks at speed 2, dies after 2 points of damage and has a
        // health bar above it; the two clips last 1.5 s and 2 s.
        GameObject zombie = Make("Zombie", "Zombie", 0, 0).AsPrefab();
        Body(zombie, 1);
        Box(zombie, 1, 2);
        ZombieMovement zombieMovement = zombie.AddComponent<ZombieMovement>();
        zombieMovement.speed = 2;
        zombieMovement.audioSource = zombie.AddComponent<AudioSource>();
        zombieMovement.audioClips = new List<AudioClip> { new AudioClip("groan", 1.5f), new AudioClip("growl", 2) };
        Serialize(zombie.AddComponent<ReceiveDamage>(), ("maxHealth", 2), ("enemyTag", "Bullet"), ("destroyOnDeath", true));
        HealthBar(zombie, "HealthZombie");

        // The player prefab sits at (0, 2) with scale 7; StartHost copies it at this position and
        // rotation.
        GameObject playerPrefab = Make("Player", "Player", 0, 2).AsPrefab();
        playerPrefab.transform.localScale = new Vector3(7, 7, 1);
        playerPrefab.AddComponent<SpriteRenderer>();
        Body(playerPrefab, 0);
        Box(playerPrefab, 1, 2);
        PlayerKeyStuff playerKeys = playerPrefab.AddComponent<PlayerKeyStuff>();
        playerKeys.animator = playerPrefab.AddComponent<Animator>();
        playerKeys.isAnimated = true;
        playerKeys.audioSource = playerPrefab.AddComponent<AudioSource>();
        playerKeys.audioSource2 = playerPrefab.AddComponent<AudioSource>();
        playerKeys.explosion = new AudioClip("explosion", 1);
        playerKeys.gunshot = new AudioClip("gunshot", 0.3f);
        playerKeys.rpg_shot = new AudioClip("rpg shot", 0.5f);
        playerKeys.fortunateSon = new AudioClip("Fortunate Son", 140);
        playerPrefab.AddComponent<ReceiveDamage>();
        HealthBar(playerPrefab, "HealthPlayer");
        GameObject rpg = Make("RPG", "Untagged", 0.09f, 0.02f, playerPrefab);
        GameObject gun = Make("gun", "Untagged", 0.0899f, 0.02428572f, playerPrefab);
        rpg.AddComponent<SpriteRenderer>();
        gun.AddComponent<SpriteRenderer>();
        // The RPG comes first, and tests read Weapons[0] as the RPG.
        playerKeys.Weapons = new[] { rpg, gun };
        playerKeys.parachute = Make("Parachute", "Untagged", 0, 0.3f, playerPrefab);
        // Serialize returns the component it was given, so the public gun and rpg fields can be
        // set in the same statement as the private ones.
        Serialize(playerPrefab.AddComponent<ShootBullets>(), ("bulletPrefab", bullet), ("bulletSpeed", 40f)).gun = gun;
        Serialize(playerPrefab.AddComponent<ShootRocket>(), ("rocketPrefab", rocket), ("rocketSpeed", 20f)).rpg = rpg;

        GameObject networkManager = new GameObject("NetworkManager");
        networkManager.AddComponent<NetworkManager>().playerPrefab = playerPrefab;

        // The "MainCamera" tag lets Camera.main find this object; its position and its
        // PixelPerfectCamera's pixels per unit (100 unless changed) are what turn aim coordinates
        // into screen pixels.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(15.4f, 11.61f, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<PixelPerfectCamera>();
        camera.AddComponent<Animator>();

        // plane_drop flies the plane right at a steady speed, from left of x -5 to past x 277.
        plane = Make("Plane", "Untagged", -10, 11.6f);
        plane.AddComponent<planeScript>();
        Animator planeAnimator = plane.AddComponent<Animator>();
        // The animator starts disabled, so the plane stays where it was made until play enables
        // it.
        planeAnimator.enabled = false;
        // x grows 25 units per second from -10: for example 2 s into the clip the plane is at x
        // 40, and after 7.76 s at about x 184.
        planeAnimator.clips["plane_drop"] = t => plane.transform.position = new Vector3(-10 + 25 * t, 11.6f);

        GameObject readyPanel = new GameObject("ReadyPanel");
        healthBar = new GameObject("HealthBarBig").AddComponent<Slider>();
        GameObject tutorialVideo = new GameObject("TutorialVideo");
        // A 3 s video: the tutorial test expects it still shown at 2.9 s and gone at 3.1 s.
        tutorialVideo.AddComponent<VideoPlayer>().length = 3;
        tutorial = tutorialVideo.AddComponent<TutorialScript>();
        tutorial.TutorialVideo = tutorialVideo;
        tutorial.ReadyPanel = readyPanel;
        tutorialVideo.SetActive(false);

        // The floor from x -10; a gap; the destructible ground from x -26 to -16; the limit below.
        Box(Make("Floor", "Floor", 100, -1), 220, 2);
        // One tile per cell from x -26 to -17 on row -1; the TilemapCollider2D turns each
        // remaining tile into a 1 by 1 box, so deleting a tile also deletes its collision. The
        // Floor box above spans x -10 to 210 and y -2 to 0, leaving open space between x -16 and
        // -10.
        GameObject destructible = Make("Ground", "Floor", 0, 0);
        ground = destructible.AddComponent<Tilemap>();
        for (int x = -26; x < -16; x++)
        {
            ground.SetTile(new Vector3Int(x, -1), new TileBase());
        }
        destructible.AddComponent<TilemapCollider2D>();
        destructible.AddComponent<DestructableTile>();
        // A trigger box from x -60 to -10 and y -11 to -9, under both the gap and the tiles.
        GameObject limit = Make("Limit", "Limit", -35, -10);
        Box(limit, 50, 2).isTrigger = true;
        limit.AddComponent<LimitFloor>();

        crate = Make("Crate", "Prop", 12, 3);
        Box(crate, 1, 1);

        // The boss falls with gravity 1, dies after 3 points of damage, and has its animator off
        // until play turns it on.
        boss = Make("Boss", "Boss", 25, 1.5f);
        Body(boss, 1);
        Box(boss, 3, 3);
        Animator bossAnimator = boss.AddComponent<Animator>();
        bossAnimator.enabled = false;
        boss.AddComponent<BossMovement>().animator = bossAnimator;
        Serialize(boss.AddComponent<ReceiveDamage>(), ("maxHealth", 3), ("enemyTag", "Bullet"), ("destroyOnDeath", true));
        HealthBar(boss, "HealthBoss");

        spawn = Make("ZombieSpawn", "Untagged", 40, 1);
        Serialize(spawn.AddComponent<SpawnEnemies>(), ("enemyPrefab", zombie), ("spawnInterval", 3f));
        // The spawner is inactive at first; the lobby test expects it active only after the player
        // has landed.
        spawn.SetActive(false);

        manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.plane = plane;
        manager.ReadyPanel = readyPanel;
        manager.ZombieSpawns = new[] { spawn };

        networkManager.GetComponent<NetworkManager>().StartHost();
        // After StartHost one frame runs, so the first command meets a scene that has already gone
        // through the loop once.
        PlayerLoop.Frame();
    }

    /// <summary>
    /// The position is set after parenting and read as local, so children are placed relative to
    /// their parent while root objects, with no parent, get these coordinates in world space.
    /// </summary>
    static GameObject Make(string name, string tag, float x, float y, GameObject parent = null)
    {
        var go = new GameObject(name) { tag = tag };
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    static void Body(GameObject go, float gravityScale)
    {
        go.AddComponent<Rigidbody2D>().gravityScale = gravityScale;
    }

    /// <summary>
    /// The collider is returned so callers can set isTrigger on it.
    /// </summary>
    static BoxCollider2D Box(GameObject go, float width, float height)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }

    static void HealthBar(GameObject go, string name)
    {
        // A "Square" holder 0.7 above the owner contains the named bar; Look and the tests reach
        // the bar only by the path Square/name, so both names must stay.
        Make(name, "Untagged", 0, 0, Make("Square", "Untagged", 0, 0.7f, go));
    }

    // What Unity's inspector does: sets the serialized fields that the scripts keep private.
    static T Serialize<T>(T script, params (string field, object value)[] values)
    {
        // GetField only sees instance fields declared on T itself, not private fields of base
        // classes. An unknown name gives null and SetValue then throws, and so does a value whose
        // type does not match the field's, so 40f and 2 have to match float and int fields.
        foreach (var (field, value) in values)
        {
            typeof(T).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(script, value);
        }
        return script;
    }

    public string Command(string line)
    {
        // Empty entries are dropped, so "  wait   2" works and a blank line yields no first word,
        // which reaches the null case.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                return "";
            case "ready":
                manager.PlayerReady();
                return "";
            case "cancel":
                manager.PlayerCancel();
                return "";
            case "tutorial":
                tutorial.PlayTutorial();
                return "";
            // The when clause covers all three words: the line needs exactly two words and a name
            // Enum.TryParse accepts, otherwise it ends at default. "press Space" holds the key for
            // one frame and then releases it; "down" holds it until an "up".
            case "down" or "up" or "press" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key):
                Input.SetKey(key, words[0] != "up");
                if (words[0] == "press")
                {
                    PlayerLoop.Frame();
                    Input.SetKey(key, false);
                }
                return "";
            case "aim" when words.Length == 3 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y):
                // Stored in screen pixels: with the camera at x 15.4 and 100 pixels per unit, "aim
                // 16.4 0" gives screen x (16.4 - 15.4) * 100 + 960 = 1060. If the camera moves or
                // zooms before the click, the same pixel points somewhere else in the world.
                Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y));
                return "";
            case "click":
                // One frame runs after the click so scripts see it before the next command.
                Input.Click();
                PlayerLoop.Frame();
                return "";
            case "wait" when words.Length == 2 && float.TryParse(words[1], out float seconds):
                PlayerLoop.Run(seconds);
                return "";
            case "look":
                return Look();
            default:
                return "unknown command: " + line + " (ready, cancel, tutorial, down/up/press KEY, aim X Y, click, wait SECONDS, look, quit)\n";
        }
    }

    /// <summary>
    /// Builds the report from the scene's current state. The player's phase is worked out from two
    /// flags: not started means still in the plane, an active parachute means falling under it,
    /// otherwise on foot. A plane with x scale below 1 counts as hidden; the tests see 0.01 while
    /// it waits and 30 while it flies.
    /// </summary>
    string Look()
    {
        var text = new StringBuilder($"time {Time.time:0.00} s\n");
        Transform body = player.transform;
        string weapon = player.GetComponent<ShootRocket>().enabled ? "RPG" : "gun";
        text.Append($"player at {body.position} scale {body.localScale.x} health {healthBar.value}/{healthBar.maxValue} {weapon} ");
        text.Append(!keys.isStarted ? "in the plane\n" : keys.parachute.activeSelf ? "under its parachute\n" : "on foot\n");
        string shown = plane.transform.localScale.x < 1 ? "hidden" : "shown";
        string flying = plane.GetComponent<Animator>().enabled ? "flying" : "parked";
        text.Append($"plane at {plane.transform.position} {shown}, {flying}\n");
        text.Append($"camera at {Camera.main.transform.position} PPU {Camera.main.GetComponent<PixelPerfectCamera>().assetsPPU}\n");
        text.Append($"ready panel {Shown(manager.ReadyPanel)}, tutorial video {Shown(tutorial.TutorialVideo)}\n");
        GameObject[] zombies = GameObject.FindGameObjectsWithTag("Zombie");
        text.Append($"zombies {zombies.Length}: {string.Join(" ", zombies.Select(z => z.transform.position))}\n");
        // Looked up by name rather than through the boss field, which keeps its reference after
        // the boss has been removed.
        if (GameObject.Find("Boss") == null)
        {
            text.Append("boss gone\n");
        }
        else
        {
            Animator animator = boss.GetComponent<Animator>();
            string awake = animator.enabled ? "awake " + animator.state : "asleep";
            text.Append($"boss at {boss.transform.position} {awake}, health bar {boss.transform.Find("Square").Find("HealthBoss").localScale.x:0.##}\n");
        }
        // Range(-26, 10) is cells -26 to -17, the same ten cells the constructor filled.
        text.Append($"crate {(GameObject.Find("Crate") == null ? "gone" : "standing")}, tiles left {Enumerable.Range(-26, 10).Count(x => ground.GetTile(new Vector3Int(x, -1)) != null)}\n");
        text.Append($"sounds: {string.Join(", ", AudioSource.played.Skip(soundsShown).Select(p => p.clip.name))}\n");
        // Advanced after printing, so the next look starts from the first sound not yet shown.
        soundsShown = AudioSource.played.Count;
        return text.ToString();
    }

    static string Shown(GameObject go)
    {
        return go.activeInHierarchy ? "shown" : "hidden";
    }

    public static void Main()
    {
        var game = new Game();
        Console.WriteLine("Program: type ready, tutorial, down/up/press KEY, aim X Y, click, wait SECONDS, look, quit");
        string line;
        // Stops at end of input or at "quit" (surrounding spaces allowed); quit is never passed to
        // Command.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.Write(game.Command(line));
        }
    }
}
