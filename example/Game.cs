// The engine's part: what Unity would load (each client's scene, prefabs and assets) is built here in code, two
// clients are put in one room, and frames are run from typed input.
using System;
using System.Linq;
using Com.WelraTor.shootystealthy;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Call Room once before any Frame or Report: Frame and Report work on the scenes it returns and on
/// the room list it fills.
/// </summary>
public static class Game
{
    /// <summary>
    /// Layer indices, used both as GameObject.layer and as bit positions in masks: 1 &lt;&lt;
    /// Ground is 256, and 1 &lt;&lt; Walls | 1 &lt;&lt; Players is 512 | 2048 = 2560.
    /// </summary>
    public const int Ground = 8, Walls = 9, Players = 11;

    // Two clients in one room; the seed picks the spawn points as Unity's random state would.
    public static Scene[] Room(int seed = 3)
    {
        // Seeding comes first so that later Random draws repeat for the same seed.
        UnityEngine.Random.InitState(seed);
        // Emptying the room list lets Room be called again without an earlier call's clients
        // staying in the room, and both new scenes join it only after they are fully built.
        PhotonNetwork.clients.Clear();
        var clients = new[] { Client(), Client() };
        PhotonNetwork.clients.AddRange(clients);
        // Index 0 is the client that Program feeds with input.
        return clients;
    }

    static Scene Client()
    {
        var scene = new Scene();
        // Clearing the active scene first makes the tree built by Player an asset, because a
        // GameObject made with no active scene joins no scene's object list, so each client holds
        // its own unplaced prefab under the name PhotonNetwork.Instantiate looks up.
        Scene.active = null;
        scene.resources["Player"] = Player();
        // From here on, every new GameObject is added to this scene's objects.
        Scene.active = scene;

        Box("Ground", Ground, new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
        Box("Wall", Walls, new Vector3(20, 2, 0), new Vector3(1, 4, 40));
        Box("Wall", Walls, new Vector3(-20, 2, 0), new Vector3(1, 4, 40));
        Box("Wall", Walls, new Vector3(0, 2, 20), new Vector3(40, 4, 1));
        Box("Wall", Walls, new Vector3(0, 2, -20), new Vector3(40, 4, 1));
        var manager = new GameObject("Manager").AddComponent<PlayerManager>();
        manager.playerPrefab = "Player";
        // Spawn points sit at the root, 20 units apart on x, and the second is turned 180 degrees
        // about y.
        manager.Spawns = new[] { Child(null, "Spawn1", new Vector3(-10, 0, 0)), Child(null, "Spawn2", new Vector3(10, 0, 0), 180) };
        var hud = new GameObject("HUD").transform;
        // These names form the paths that Report reads: the Bar children of Health and Stamina are
        // read by their x scale, while Ammo and Speed carry Text components.
        Child(Child(hud, "Health"), "Bar");
        Child(Child(hud, "Stamina"), "Bar");
        Child(Child(hud, "Ammo"), "AmmoCounter").gameObject.AddComponent<Text>();
        Child(Child(hud, "Speed"), "SpeedT").gameObject.AddComponent<Text>();
        // The tag lets Camera.main find this camera.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // Reset so that objects made after this call, including the next client's prefab, do not
        // land in this scene.
        Scene.active = null;
        return scene;
    }

    // The player prefab and what it refers to: this client's own assets.
    static GameObject Player()
    {
        // Called while no scene is active, so this object and everything made below it are assets;
        // only copies made by Instantiate enter a scene.
        var root = new GameObject("Player");
        root.AddComponent<PhotonView>();
        var controller = root.AddComponent<PController>();
        var weapons = root.AddComponent<WeaponController>();
        var cameras = Child(root.transform, "Cameras");
        var cam = Child(cameras, "PlayerCam", new Vector3(0, 1.6f, 0), 90).gameObject.AddComponent<Camera>();
        var standing = Child(root.transform, "Standing", new Vector3(0, 1, 0));
        standing.gameObject.AddComponent<Collider>().size = new Vector3(1, 2, 1);
        var crouching = Child(root.transform, "Crouching", new Vector3(0, 0.5f, 0));
        crouching.gameObject.AddComponent<Collider>().size = new Vector3(1, 1, 1);
        // The crouching collider starts inactive, so a fresh player uses the standing one.
        crouching.gameObject.SetActive(false);

        controller.rig = root.AddComponent<Rigidbody>();
        controller.cameraParent = cameras.gameObject;
        controller.playerCam = cam;
        // One transform serves both components as the weapon mount, and Report reads the guns
        // under it.
        controller.weaponParent = weapons.weaponParent = Child(root.transform, "WeaponParent", new Vector3(0, 1.4f, 0), 90);
        controller.groundDetector = Child(root.transform, "GroundDetector", new Vector3(0, 0.1f, 0));
        // The mask 1 << 8 = 256 holds only the Ground layer.
        controller.ground = 1 << Ground;
        controller.standingCollider = standing.gameObject;
        controller.crouchingCollider = crouching.gameObject;
        controller.SprintKey = KeyCode.LeftShift;
        controller.maxSpeed = 400;
        controller.stamina = 100;
        controller.SlideLength = 0.5f;
        controller.slideSpeed = 600;
        controller.jumpForce = 150;
        controller.crouchModifier = 0.5f;
        controller.crouchAmount = 0.4f;
        controller.slideAmount = 0.6f;

        weapons.CanBeShot = 1 << Walls | 1 << Players;
        // The bullet hole template is an asset too; Report counts the scene objects that carry its
        // name, which copies keep.
        weapons.BulletHolePrefab = new GameObject("BulletHole");
        weapons.loadout = new[]
        {
            Gun("Rifle", burst: 1, fireRate: 10, damage: 20, clip: 30, stash: 90, reloadTime: 1),
            Gun("Pistol", burst: 0, fireRate: 4, damage: 35, clip: 12, stash: 24, reloadTime: 0.5f),
        };
        return root;
    }

    /// <summary>
    /// Builds the asset model for one gun and the Gun data that points at it; each call makes a
    /// separate model and ScriptableObject.
    /// </summary>
    static Gun Gun(string name, int burst, float fireRate, int damage, int clip, int stash, float reloadTime)
    {
        var model = new GameObject(name);
        var sway = model.AddComponent<SwayController>();
        sway.swayIntensity = 4;
        sway.swaySmooth = 6;
        // The Anchor starts at the same local offset as the Hip state, (0, -0.2, 0.3), while ADS
        // sits nearer at (0, -0.1, 0.2).
        Child(model.transform, "Anchor", new Vector3(0, -0.2f, 0.3f));
        var states = Child(model.transform, "States");
        Child(states, "ADS", new Vector3(0, -0.1f, 0.2f));
        Child(states, "Hip", new Vector3(0, -0.2f, 0.3f));

        var gun = ScriptableObject.CreateInstance<Gun>();
        gun.Name = name;
        gun.preFab = model;
        gun.burst = burst;
        gun.fireRate = fireRate;
        gun.Dmg = damage;
        gun.clipSize = clip;
        gun.Totalammo = stash;
        gun.reloadTime = reloadTime;
        gun.aimSpeed = 10;
        gun.recoil = 2;
        gun.kickback = 0.05f;
        gun.bloom = 5;
        return gun;
    }

    static void Box(string name, int layer, Vector3 position, Vector3 size)
    {
        // The layer decides which masks the box falls in: the walls in the shootable mask, the
        // ground box in the controller's ground mask.
        var box = new GameObject(name) { layer = layer };
        box.transform.position = position;
        box.AddComponent<Collider>().size = size;
    }

    /// <summary>
    /// Makes a named object under parent, or at the root when parent is null, posed relative to it
    /// with only a turn about y; it joins whichever scene is active.
    /// </summary>
    static Transform Child(Transform parent, string name, Vector3 position = default, float yaw = 0)
    {
        var child = new GameObject(name).transform;
        child.parent = parent;
        child.localPosition = position;
        child.localRotation = Quaternion.Euler(0, yaw, 0);
        return child;
    }

    // One frame from a typed line: client 1 holds the named keys, client 2 stands idle.
    public static void Frame(Scene client, string line)
    {
        // Input is rebuilt for each line, so a key left off the line is released; a key named on
        // two lines in a row counts as held, not pressed again, since GetKeyDown compares with the
        // previous frame's keys.
        client.keys.Clear();
        client.scroll = 0;
        client.mouse = new Vector2(0, 0);
        // Example: "W LeftShift mouse:1.5,-2 scroll:1" holds W and LeftShift, sets the mouse delta
        // to (1.5, -2) and sets scroll to 1.
        foreach (var token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var value = token.Split(':', 2);
            // A token with no value, such as "scroll", fails this test and also the key parse
            // below, so it is reported as unknown.
            if (value[0] == "scroll" && value.Length == 2 && float.TryParse(value[1], out var scroll))
                client.scroll = scroll;
            else if (value[0] == "mouse" && value.Length == 2 && value[1].Split(',') is var xy && xy.Length == 2
                     && float.TryParse(xy[0], out var x) && float.TryParse(xy[1], out var y))
                client.mouse = new Vector2(x, y);
            else if (Enum.TryParse<KeyCode>(token, out var key) && key != KeyCode.None)
                client.keys.Add(key);
            else
                Console.Error.WriteLine("unknown input: " + token);
        }
        // Advances the shared clock and runs a frame for every client in the room, not only this
        // one, then passes each owner's stream data to the other copies.
        PhotonNetwork.Frame();
    }

    /// <summary>
    /// A client's own player is the copy whose view is marked as its own, and the other clients'
    /// copies of it have IsMine false; this gives null once that copy is destroyed, since destroyed
    /// objects leave the scene's list.
    /// </summary>
    public static PController Own(Scene client) =>
        client.objects.Select(o => o.GetComponent<PController>()).FirstOrDefault(p => p && p.photonView.IsMine);

    /// <summary>
    /// Gives "dead" when the client has no own player; otherwise gives one line with the HUD text,
    /// position, camera, current gun and the count of bullet holes in that client's scene.
    /// </summary>
    public static string Report(Scene client)
    {
        var player = Own(client);
        if (!player)
            return "dead";
        string hud = null;
        // Run makes this client the active scene, which GameObject.Find needs; outside of it no
        // scene is active.
        client.Run(() => hud = $"{Hud("Speed/SpeedT")} | {Hud("Ammo/AmmoCounter")} | health {Bar("Health"):F2} stamina {Bar("Stamina"):F2}");
        var p = player.transform.position;
        var cam = player.playerCam;
        // The current gun is taken as the last child under the weapon mount, or none when the
        // mount has no children.
        var gun = player.weaponParent.Cast<Transform>().LastOrDefault()?.gameObject;
        var a = gun?.transform.Find("Anchor").localPosition ?? default;
        // Invariant formatting keeps '.' as the decimal mark whatever the machine's culture.
        return FormattableString.Invariant($"{hud} | pos {p.x:F2} {p.y:F2} {p.z:F2} | cam {cam.transform.localPosition.y:F2} fov {cam.fieldOfView:F1} | ")
            + FormattableString.Invariant($"{gun?.name ?? "no gun"} {(gun?.activeSelf == true ? "shown" : "hidden")} anchor {a.x:F2} {a.y:F2} {a.z:F2} | holes {client.objects.Count(o => o.name == "BulletHole")}");
    }

    /// <summary>
    /// Both helpers need an active scene and the named HUD element active in the hierarchy, because
    /// Find skips inactive objects.
    /// </summary>
    static string Hud(string path) => GameObject.Find("HUD/" + path).GetComponent<Text>().text;
    static float Bar(string name) => GameObject.Find($"HUD/{name}/Bar").transform.localScale.x;
}
