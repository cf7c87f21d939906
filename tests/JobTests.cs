/*
 * Game-level tests for the example's player code, each run against a fresh room of client scenes
 * from Game.Room. Play feeds one typed input line per frame to client 0 only; other clients change
 * only through what the example sends to them. Checks read transforms, components and the text
 * that Game.Report builds for a client, so several tests depend on that text's exact layout, such
 * as "SPEED :n |", "| clip // stash |", "health", "anchor" and "holes". Movement figures assume a
 * 0.02 s step per frame.
 */
using System;
using System.Linq;
using Com.WelraTor.shootystealthy;
using Photon.Pun;
using UnityEngine;
using Xunit;

// The stand-ins keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the room through the example's code and plays client 1 as typed frames.
public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from its own room; the bob
    /// test replaces it midway.
    /// </summary>
    Scene[] clients = Game.Room();

    public JobTests() => Play("", 2);

    void Play(string line, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
            Game.Frame(clients[0], line);
    }

    PController Me => Game.Own(clients[0]);
    /// <summary>
    /// The first player on that client that it does not own; with two clients, as the spawn test
    /// checks, this is the other client's player.
    /// </summary>
    PController Copy(int client) => clients[client].objects.Select(o => o.GetComponent<PController>()).First(p => p && !p.photonView.IsMine);
    /// <summary>
    /// Single throws unless weaponParent has exactly one child, so every use also checks that
    /// equipping never leaves two guns.
    /// </summary>
    static Transform Gun(PController p) => p.weaponParent.Cast<Transform>().Single();
    string Report(int client = 0) => Game.Report(clients[client]);
    /// <summary>
    /// Distance of the weapon parent from (0, 1.4, 0), the point these tests treat as its rest.
    /// </summary>
    float Bob => (Me.weaponParent.localPosition - new Vector3(0, 1.4f, 0)).magnitude;

    [Fact]
    public void EachClientSpawnsItsOwnPlayerAtASpawnPointAndTurnsOffTheMainCamera()
    {
        foreach (var client in clients)
        {
            var own = Game.Own(client);
            // Spawn points sit 10 to either side on x; the last assertion checks the two clients
            // got different ones.
            Assert.Equal(10, Math.Abs(own.transform.position.x), 3);
            Assert.Equal(2, client.objects.Count(o => o.GetComponent<PController>()));
            Assert.False(client.objects.Single(o => o.name == "Main Camera").GetComponent<Camera>().enabled);
        }
        Assert.NotEqual(Me.transform.position.x, Game.Own(clients[1]).transform.position.x);
    }

    [Fact]
    public void RemoteCopiesAreOnLayer11WithCamerasOffAndNoSway()
    {
        var copy = Copy(0);
        Assert.Equal(new[] { 11, 11, 11 }, new[] { copy.gameObject.layer, copy.standingCollider.layer, copy.crouchingCollider.layer });
        Assert.Equal(0, Me.gameObject.layer);
        Assert.False(copy.playerCam.gameObject.activeInHierarchy);
        Assert.True(Me.playerCam.gameObject.activeInHierarchy);
        // Mouse movement on client 0 must not rotate the copy's gun: w of 1 is the identity
        // rotation.
        Play("mouse:5,5", 10);
        Assert.Equal(1, Gun(copy).localRotation.w, 5);
    }

    [Fact]
    public void WalkingMovesAlongThePlayersAxesAndTheWheelSetsTheSpeed()
    {
        var start = Me.transform.position;
        Play("W", 10);
        // Each frame moves speed × 0.02 × 0.02, so 10 frames at 100 give 10 × 100 × 0.0004 = 0.4,
        // the same distance checked on z after strafing.
        Assert.Equal(start.x + 10 * 100 * 0.02f * 0.02f, Me.transform.position.x, 3);
        Play("A", 10);
        Assert.Equal(start.z + 0.4f, Me.transform.position.z, 3);
        Play("scroll:1");
        // One wheel tick gives 120; ten more end at 200 and ten down end at 100, the values the
        // report must show.
        Assert.StartsWith("SPEED :120 |", Report());
        Play("scroll:1", 10);
        Assert.StartsWith("SPEED :200 |", Report());
        Play("scroll:-1", 10);
        Assert.StartsWith("SPEED :100 |", Report());
    }

    [Fact]
    public void SprintingRunsAtMaxSpeedWidensTheViewAndCostsStamina()
    {
        var x = Me.transform.position.x;
        Play("W LeftShift", 20);
        Assert.StartsWith("SPEED :400 |", Report());
        // Lower bound of 19 × 400 × 0.0004 = 3.04 over 20 frames.
        Assert.True(Me.transform.position.x - x > 19 * 400 * 0.02f * 0.02f);
        Assert.InRange(Me.playerCam.fieldOfView, 78, 81);
        Assert.Contains("stamina 0.8", Report());
        Play("", 60);
        Assert.Contains("stamina 1.00", Report());
    }

    [Fact]
    public void NoSprintAtStaminaTwoOrLess()
    {
        // After 150 sprinting frames the stamina stands at 0.02 and the view is back at 60, so
        // sprint has stopped.
        Play("W LeftShift", 150);
        Assert.Contains("stamina 0.02", Report());
        Assert.InRange(Me.playerCam.fieldOfView, 60, 60.1f);
    }

    [Fact]
    public void JumpingPushesThePlayerUpAndItLandsAgain()
    {
        Play("Space");
        Play("", 3);
        float height = Me.transform.position.y;
        Assert.True(height > 0.1f);
        Play("", 40);
        Assert.Equal(0, Me.transform.position.y, 3);
        Play("Space", 4); // held, it pushes once
        // Holding Space four frames must reach the same height as one press and three free frames.
        Assert.Equal(height, Me.transform.position.y, 3);
    }

    [Fact]
    public void NoJumpInTheAir()
    {
        Play("Space");
        Play("", 10);
        float height = Me.transform.position.y, rising = Me.rig.velocity.y;
        Play("Space");
        Play("");
        // A second Space while rising must not push again: upward velocity keeps falling.
        Assert.True(Me.rig.velocity.y < rising);
        Play("", 40);
        Assert.Equal(0, Me.transform.position.y, 3);
        Assert.True(height > 0.3f);
    }

    [Fact]
    public void CrouchingSwapsCollidersLowersTheCameraAndShowsOnTheOtherClient()
    {
        Play("C");
        Play("", 40);
        Assert.False(Me.standingCollider.activeSelf);
        Assert.True(Me.crouchingCollider.activeSelf);
        Assert.Equal(1.2f, Me.playerCam.transform.localPosition.y, 2);
        Assert.True(Copy(1).crouchingCollider.activeSelf);
        var x = Me.transform.position.x;
        Play("W LeftShift", 10); // crouched sprint: maxSpeed × crouchModifier
        // The sprint speed of 400 seen above, halved by crouching to 200: 10 × 200 × 0.0004 = 0.8.
        Assert.Equal(x + 10 * 200 * 0.02f * 0.02f, Me.transform.position.x, 3);
        Play("C");
        Play("", 40);
        Assert.True(Me.standingCollider.activeSelf);
        Assert.False(Copy(1).crouchingCollider.activeSelf);
        Assert.Equal(1.6f, Me.playerCam.transform.localPosition.y, 2);
    }

    [Fact]
    public void SlidingRunsAtSlideSpeedCrouchedThenWalksAgain()
    {
        // A slide starts on the frame both W and X are held.
        Play("W X");
        var x = Me.transform.position.x;
        Play("W", 10);
        Assert.StartsWith("SPEED :600 |", Report());
        // 10 × 600 × 0.0004 = 2.4 along x during the slide.
        Assert.Equal(x + 10 * 600 * 0.02f * 0.02f, Me.transform.position.x, 3);
        Assert.True(Me.crouchingCollider.activeSelf);
        Assert.True(Me.playerCam.transform.localPosition.y < 1.4f);
        Assert.DoesNotContain("stamina 1.00", Report());
        Play("W", 20);
        // Twenty more frames end the slide's speed.
        Assert.DoesNotContain("SPEED :600", Report());
    }

    [Fact]
    public void TheWeaponBobsIdleMoreWhenSprintingAndLittleWhileAiming()
    {
        Play("", 30);
        float idle = Bob;
        // Idle frames between the two measurements, before sprinting.
        Play("", 300);
        Play("W LeftShift", 30);
        float sprinting = Bob;
        // A fresh room, so Me and Play now act on a new player that has not sprinted before it
        // aims.
        clients = Game.Room();
        Play("Mouse1", 32);
        Assert.InRange(idle, 0.01f, 0.03f);
        Assert.True(sprinting > 2 * idle);
        Assert.True(Bob < idle / 5);
    }

    [Fact]
    public void EquippingShowsTheGunOnBothClientsAndItsAmmo()
    {
        Play("Alpha2");
        Play("");
        Assert.Equal("Pistol", Gun(Me).gameObject.name);
        Assert.Equal("Pistol", Gun(Copy(1)).gameObject.name);
        Assert.Contains("| 12 // 24 |", Report());
        // An equip call with 2 sent straight through the RPC still leaves a single Pistol under
        // weaponParent.
        Me.photonView.RPC("equip", RpcTarget.All, 2);
        Play("");
        Assert.Equal("Pistol", Gun(Me).gameObject.name);
    }

    [Fact]
    public void AimingMovesTheAnchorToTheSightsAndBack()
    {
        Play("Mouse1", 40);
        // Aiming moves the anchor from (0, -0.2, 0.3) to (0, -0.1, 0.2); holes 0 shows no shot was
        // fired.
        Assert.EndsWith("anchor 0.00 -0.10 0.20 | holes 0", Report());
        Play("", 40);
        Assert.EndsWith("anchor 0.00 -0.20 0.30 | holes 0", Report());
    }

    [Fact]
    public void MovingTheMouseSwaysTheOwnGunAndItSettles()
    {
        Play("mouse:5,-3", 5);
        Assert.True(Gun(Me).localRotation.w < 0.999f);
        Play("", 60);
        Assert.Equal(1, Gun(Me).localRotation.w, 5);
    }

    [Fact]
    public void ShootingTakesARoundLeavesAHoleAndKicksTheGun()
    {
        // The kick shows on the firing frame itself: the gun moves back along z at once.
        Play("Mouse0");
        Assert.True(Gun(Me).localPosition.z < 0);
        Play("");
        // One frame later the rifle shows 29 of 30 with 90 in the stash, and a hole appears on
        // both clients.
        Assert.Contains("| 29 // 90 |", Report());
        Assert.EndsWith("holes 1", Report());
        Assert.EndsWith("holes 1", Report(1));
        // After 250 frames the hole is gone.
        Play("", 250);
        Assert.EndsWith("holes 0", Report());
    }

    [Fact]
    public void BurstOneFiresWhileHeldOthersOncePressAndTheFireRateHolds()
    {
        Play("A", 30); // out of client 2's line of fire
        // Fifteen held frames fire three rounds (30 to 27); thirty held frames with the pistol
        // fire one, and only a new press fires another.
        Play("Mouse0", 15);
        Play("");
        Assert.Contains("| 27 // 90 |", Report());
        Play("Alpha2");
        Play("Mouse0", 30);
        Play("");
        Assert.Contains("| 11 // 24 |", Report());
        Play("Mouse0");
        Play("");
        Assert.Contains("| 10 // 24 |", Report());
    }

    [Fact]
    public void ReloadingHidesTheGunThenFillsTheClipFromTheStash()
    {
        Play("Mouse0");
        Play("R");
        // Forty-five frames into the reload the rifle is still hidden; ten more fill the clip to
        // 30, taking one round from 90.
        Play("", 45);
        Assert.Contains("Rifle hidden", Report());
        Play("", 10);
        Assert.Contains("| 30 // 89 |", Report());
        Assert.Contains("Rifle shown", Report());
        Play("Mouse0");
        Play("Alpha2");
        Play("R");
        Play("Alpha1"); // switching stops the pistol's reload
        Play("", 40);
        Assert.Contains("| 29 // 89 |", Report());
    }

    [Fact]
    public void AnEmptyClipReloadsOnTheNextShotAndAShortStashGivesWhatItHas()
    {
        // Strafing clears the other player's line of fire, as in the burst test, before the pistol
        // is chosen.
        Play("A Alpha2", 30);
        for (int shot = 0; shot < 13; shot++)
        {
            Play("Mouse0");
            Play("", 15);
        }
        // The thirteenth press, with the 12-round clip empty, starts a reload instead of firing.
        Assert.Contains("Pistol hidden", Report());
        Play("", 15);
        Assert.Contains("| 12 // 12 | health", Report());
        // With clip 10 and total 4, emptying and reloading gives clip 4 and stash 0; a second
        // reload gives 0 and 0, and firing then fails.
        var gun = ScriptableObject.CreateInstance<Gun>();
        gun.clipSize = 10;
        gun.Totalammo = 4;
        gun.initialize();
        while (gun.FireBullet()) { }
        gun.reload();
        Assert.Equal((4, 0), (gun.returnClip(), gun.getStash()));
        while (gun.FireBullet()) { }
        gun.reload();
        Assert.Equal((0, 0), (gun.returnClip(), gun.getStash()));
        Assert.False(gun.FireBullet());
    }

    [Fact]
    public void AHitLowersOnlyTheOwnersHealthByTheGunsDamage()
    {
        Play("Mouse0");
        Play("", 40);
        // Client 1 sees its own player drop to 0.80 after the hit, while the shooter stays at full
        // health.
        Assert.Contains("health 0.80", Report(1));
        Assert.Contains("health 1.00", Report());
    }

    [Fact]
    public void AtZeroHealthThePlayerIsDestroyedEverywhereAndRespawnsWithFullHealth()
    {
        var dead = Me;
        var deadCopy = Copy(1);
        for (int i = 0; i < 9; i++)
        {
            // Each U press lowers the own health by 0.1: nine give 0.10 and the tenth destroys the
            // player.
            Play("U");
            Play("");
        }
        Play("", 40);
        Assert.True(dead);
        Assert.Contains("health 0.10", Report());
        Play("U");
        // Destroyed Unity objects test false, so both the own player and its copy on client 1 must
        // be gone at once.
        Assert.False(dead);
        Assert.False(deadCopy);
        Play("", 40);
        // Me and Copy look the player up again, so after 40 frames they find the respawned player
        // with full health.
        Assert.True(Me);
        Assert.True(Copy(1));
        Assert.Contains("health 1.00", Report());
    }

    [Fact]
    public void TheOwnersWeaponPitchTurnsTheOtherClientsCopy()
    {
        // Only the pitch of 30 is checked on client 1's copy, to one decimal place.
        Me.weaponParent.localEulerAngles = new Vector3(30, 90, 0);
        Play("", 40);
        Assert.Equal(30, Copy(1).weaponParent.localEulerAngles.x, 1);
    }
}
