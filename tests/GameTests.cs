/*
 * Drives Game through the same text commands a player would type and checks the scene afterwards.
 * Shared helpers land the player, step time 0.02 s at a time until a condition holds, and aim and
 * click at objects. Each test builds its own Game, and some build a second one to check another
 * outcome. Timings come from the values Game sets up, such as the plane's 25 units per second, the
 * 3 s video and the 3 s spawn interval.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;

// The game on the scene that example/ builds, driven by the commands a player types there.
public class GameTests
{
    /// <summary>
    /// After ready and 2.3 s the player jumps out with Space; the helper then waits up to 4 s for
    /// the parachute to close, so every test that starts here begins with the player on foot.
    /// </summary>
    static Game Land()
    {
        var game = new Game();
        game.Command("ready");
        game.Command("wait 2.3");
        game.Command("press Space");
        Until(game, () => !game.keys.parachute.activeSelf, 4);
        return game;
    }

    /// <summary>
    /// Checks the condition before each 0.02 s step and asserts it at the end, so a condition that
    /// never holds within the limit fails the test instead of looping forever.
    /// </summary>
    static void Until(Game game, Func<bool> done, float seconds)
    {
        for (float waited = 0; waited < seconds && !done(); waited += 0.02f)
        {
            game.Command("wait 0.02");
        }
        Assert.True(done());
    }

    /// <summary>
    /// Aims at where the target is at this moment; click runs one frame, which is enough for a shot
    /// to appear.
    /// </summary>
    static void AimAndClick(Game game, GameObject target)
    {
        game.Command($"aim {target.transform.position.x} {target.transform.position.y}");
        game.Command("click");
    }

    static GameObject FirstZombie(Game game, float seconds)
    {
        Until(game, () => GameObject.FindGameObjectsWithTag("Zombie").Length > 0, seconds);
        return GameObject.FindGameObjectsWithTag("Zombie")[0];
    }

    static Transform Bar(GameObject owner, string name) => owner.transform.Find("Square").Find(name);

    static bool Played(string clip) => AudioSource.played.Any(p => p.clip.name == clip);

    /// <summary>
    /// ready followed by cancel must leave the lobby unchanged: plane hidden at scale 0.01, the
    /// player's first four children off, no spawning, ready panel shown. A second ready hides the
    /// panel and shrinks the player into the plane; 2 s later the plane flies, enlarged to scale
    /// 30, with the song playing, and after 2 more seconds the player has landed at full scale 7
    /// and zombies start spawning.
    /// </summary>
    [Fact]
    public void TheLobbyWaitsForReadyThenLaunchesThePlane()
    {
        var game = new Game();
        game.Command("ready");
        game.Command("cancel");
        Assert.StartsWith("unknown command", game.Command("fly"));
        game.Command("wait 1");
        Assert.Equal(0.01f, game.plane.transform.localScale.x);
        Assert.All(Enumerable.Range(0, 4), i => Assert.False(game.player.transform.GetChild(i).gameObject.activeSelf));
        Assert.False(game.spawn.activeSelf);
        Assert.True(game.manager.ReadyPanel.activeSelf);

        game.Command("ready");
        game.Command("wait 0.1");
        Assert.False(game.manager.ReadyPanel.activeSelf);
        Assert.Equal(0.01f, game.player.transform.localScale.x);
        game.Command("wait 2");
        Animator planeAnimator = game.plane.GetComponent<Animator>();
        Assert.Equal(30, game.plane.transform.localScale.x);
        Assert.True(planeAnimator.enabled);
        Assert.Equal("plane_drop", planeAnimator.state);
        Assert.True(game.keys.audioSource2.isPlaying);
        Assert.True(Played("Fortunate Son"));
        game.Command("wait 2");
        Assert.Equal(7, game.player.transform.localScale.x);
        Assert.True(game.spawn.activeSelf);
    }

    /// <summary>
    /// The panel is hidden for as long as the 3 s video plays and comes back when it stops.
    /// </summary>
    [Fact]
    public void TheTutorialHidesTheReadyPanelForTheVideosLength()
    {
        var game = new Game();
        game.Command("tutorial");
        game.Command("wait 2.9");
        Assert.True(game.tutorial.TutorialVideo.activeSelf);
        Assert.False(game.manager.ReadyPanel.activeSelf);
        game.Command("wait 0.2");
        Assert.False(game.tutorial.TutorialVideo.activeSelf);
        Assert.True(game.manager.ReadyPanel.activeSelf);
    }

    /// <summary>
    /// A first Space while the plane is still waiting does nothing; once the plane is past x -4 the
    /// player rides at its x with gravity 0. The second Space drops the player with gravity 1, the
    /// RPG and parachute out and the camera at 6 pixels per unit, until landing at y 1.
    /// </summary>
    [Fact]
    public void ThePlayerRidesThePlaneAndJumpsOut()
    {
        var game = new Game();
        game.Command("ready");
        game.Command("wait 2.1");
        game.Command("press Space");
        Assert.False(game.keys.isStarted);
        Until(game, () => game.plane.transform.position.x > -4, 1);
        Assert.Equal(game.plane.transform.position.x, game.player.transform.position.x, 0.6);
        Assert.Equal(0, game.player.GetComponent<Rigidbody2D>().gravityScale);
        game.Command("press Space");
        Assert.Equal(1, game.player.GetComponent<Rigidbody2D>().gravityScale);
        Assert.All(new[] { "Square", "RPG", "Parachute" }, child => Assert.True(game.player.transform.Find(child).gameObject.activeSelf));
        Assert.False(game.player.transform.Find("gun").gameObject.activeSelf);
        Assert.True(game.player.GetComponent<ShootRocket>().enabled);
        Assert.Equal(6, Camera.main.GetComponent<PixelPerfectCamera>().assetsPPU);
        Assert.True(game.keys.audioSource2.isPlaying);
        Until(game, () => !game.keys.parachute.activeSelf, 4);
        Assert.Equal(1, game.player.transform.position.y, 0.05);

        // A player who never jumps is still aboard after 6 s, with the camera zoomed out to 3 and
        // following, and is dropped near x 184, about 7.8 s into the 25 units per second flight;
        // the plane then comes back to x -2.3, hidden and stopped.
        var rider = new Game();
        rider.Command("ready");
        rider.Command("wait 6");
        Assert.False(rider.keys.isStarted);
        Assert.Equal(3, Camera.main.GetComponent<PixelPerfectCamera>().assetsPPU);
        Assert.Equal(rider.player.transform.position.x, Camera.main.transform.position.x, 0.6);
        Until(rider, () => rider.keys.isStarted, 4);
        Assert.InRange(rider.player.transform.position.x, 183.83f, 185);
        Until(rider, () => rider.plane.transform.position.x < 0, 5);
        Assert.Equal(new Vector3(-2.3f, 11.6f), rider.plane.transform.position);
        Assert.Equal(0.01f, rider.plane.transform.localScale.x);
        Assert.False(rider.plane.GetComponent<Animator>().enabled);
    }

    [Fact]
    public void ThePlayerRunsAndJumpsTwiceAtMost()
    {
        Game game = Land();
        Transform body = game.player.transform;
        Rigidbody2D rigidbody = game.player.GetComponent<Rigidbody2D>();
        float start = body.position.x;
        // 0.5 s with D held moves about 5 units, about 10 per second, and running left flips the
        // first weapon's sprite.
        game.Command("down D");
        game.Command("wait 0.5");
        Assert.Equal(start + 5, body.position.x, 0.25);
        Assert.Equal("RightRun", game.keys.animator.state);
        game.Command("up D");
        game.Command("down A");
        game.Command("wait 0.5");
        Assert.Equal(start, body.position.x, 0.25);
        Assert.Equal("LeftRun", game.keys.animator.state);
        Assert.True(game.keys.Weapons[0].GetComponent<SpriteRenderer>().flipY);
        game.Command("up A");
        game.Command("wait 0.02");
        Assert.Equal("IdleLeft", game.keys.animator.state);

        // A second Space 0.3 s after the first jumps again (upward speed above 5), a third does
        // not (below 4); once the vertical speed is back to 0 a jump works again. R puts the
        // player at (-5, 10).
        game.Command("press Space");
        game.Command("wait 0.3");
        game.Command("press Space");
        game.Command("wait 0.02");
        Assert.True(rigidbody.velocity.y > 5);
        game.Command("wait 0.3");
        game.Command("press Space");
        game.Command("wait 0.02");
        Assert.True(rigidbody.velocity.y < 4);
        Until(game, () => rigidbody.velocity.y == 0, 3);
        game.Command("press Space");
        game.Command("wait 0.02");
        Assert.True(rigidbody.velocity.y > 5);

        game.Command("press R");
        Assert.Equal(new Vector3(-5, 10), body.position);
    }

    [Fact]
    public void TabSwapsTheRpgAndTheGun()
    {
        Game game = Land();
        foreach (bool rpg in new[] { false, true })
        {
            // The landed player starts with the RPG, so the first Tab gives the gun and the second
            // gives the RPG back.
            game.Command("press Tab");
            Assert.Equal(rpg, game.player.transform.Find("RPG").gameObject.activeSelf);
            Assert.Equal(!rpg, game.player.transform.Find("gun").gameObject.activeSelf);
            Assert.Equal(rpg, game.player.GetComponent<ShootRocket>().enabled);
            Assert.Equal(!rpg, game.player.GetComponent<ShootBullets>().enabled);
        }
    }

    [Fact]
    public void TheGunShootsBulletsThatExplodeOrExpire()
    {
        Game game = Land();
        game.Command("press Tab");
        // The crate at (12, 3) has no body, only a box; one bullet removes it and leaves an
        // explosion near the bullet's last position that lasts under 1.1 s.
        AimAndClick(game, game.crate);
        GameObject bullet = GameObject.Find("Bullet(Clone)");
        Assert.Equal(game.player.transform.Find("gun").position.x, bullet.transform.position.x, 0.1);
        Assert.True(Played("gunshot"));
        Until(game, () => GameObject.Find("Crate") == null, 1);
        Assert.Null(GameObject.Find("Bullet(Clone)"));
        Assert.Equal(bullet.transform.position.x, GameObject.Find("Explosion(Clone)").transform.position.x, 1.0);
        game.Command("wait 1.1");
        Assert.Null(GameObject.Find("Explosion(Clone)"));

        // Straight up at 40 units per second a bullet is about 76 units higher after 1.9 s, above
        // y 70, and it is gone by 2.1 s.
        game.Command("aim -3 40");
        game.Command("click");
        game.Command("wait 1.9");
        Assert.True(GameObject.Find("Bullet(Clone)").transform.position.y > 70);
        game.Command("wait 0.2");
        Assert.Null(GameObject.Find("Bullet(Clone)"));
    }

    [Fact]
    public void TheRpgBlowsUpAZombie()
    {
        Game game = Land();
        // The RPG is already in hand after landing; once the zombie is within x 20, one rocket
        // kills it and leaves blood and an explosion of scale 3, with the sound on the player's
        // first audio source.
        GameObject zombie = FirstZombie(game, 1);
        Until(game, () => zombie.transform.position.x < 20, 10);
        AimAndClick(game, zombie);
        Assert.NotNull(GameObject.Find("Rocket(Clone)"));
        Until(game, () => !zombie.activeInHierarchy, 2);
        Assert.Null(GameObject.Find("Rocket(Clone)"));
        Assert.NotNull(GameObject.Find("Blood(Clone)"));
        Assert.Equal(3, GameObject.Find("Explosion(Clone)").transform.localScale.x);
        Assert.Contains(AudioSource.played, p => p.source == game.keys.audioSource && p.clip.name == "explosion");
    }

    [Fact]
    public void ZombiesComeInWavesWalkToThePlayerAndGroanOneAtATime()
    {
        var game = new Game();
        game.Command("ready");
        // The first zombie appears near the spawner's x of 40 within 4 s of ready, and the second
        // follows 3 s later, the spawner's interval. After 1 s the zombie has moved toward the
        // player.
        GameObject zombie = FirstZombie(game, 4);
        float spawned = Time.time;
        Assert.InRange(zombie.transform.position.x, 39, 41);
        Until(game, () => GameObject.FindGameObjectsWithTag("Zombie").Length == 2, 4);
        Assert.Equal(spawned + 3, Time.time, 0.05);
        float before = zombie.transform.position.x;
        game.Command("wait 1");
        Assert.Equal(Math.Sign(game.player.transform.position.x - before), Math.Sign(zombie.transform.position.x - before));

        // A zombie is still there 56 s after it spawned and gone a second later.
        game.Command("wait 55");
        Assert.True(zombie.activeInHierarchy);
        game.Command("wait 1");
        Assert.False(zombie.activeInHierarchy);
        AudioSource voice = zombie.GetComponent<ZombieMovement>().audioSource;
        var groans = AudioSource.played.Where(p => p.source == voice).ToList();
        Assert.True(groans.Count >= 2);
        float quiet = spawned;
        // Each groan starts 5 to 20 s after the previous one ended, the first counted from the
        // spawn, so a zombie never groans over itself.
        foreach (var groan in groans)
        {
            Assert.InRange(groan.time - quiet, 5, 20);
            quiet = groan.time + groan.clip.length;
        }
    }

    [Fact]
    public void DamageShrinksTheBarsAndAPlayerAtZeroRespawns()
    {
        Game game = Land();
        game.Command("press Tab");
        GameObject zombie = FirstZombie(game, 1);
        Until(game, () => zombie.transform.position.x < 15, 15);
        AimAndClick(game, zombie);
        // Two bullets kill a zombie with 2 health: after the first its bar is at 0.47.
        Until(game, () => Bar(zombie, "HealthZombie").localScale.x == 0.47f, 1);
        AimAndClick(game, zombie);
        Until(game, () => !zombie.activeInHierarchy, 1);

        // A zombie's hit costs the player 1 of 10 health and 0.1 of the bar, from 0.95 to 0.85,
        // and stops the player for about a second. When health reaches zero the player respawns at
        // x 0 with the full bar.
        Until(game, () => game.healthBar.value < 10, 30);
        Assert.Equal(9, game.healthBar.value);
        Assert.Equal(0.85f, Bar(game.player, "HealthPlayer").localScale.x, 0.001);
        Assert.Equal(0, game.keys.speed);
        game.Command("wait 1");
        Assert.Equal(1, game.keys.speed);

        Until(game, () => game.healthBar.value == 10, 60);
        Assert.Equal(0, game.player.transform.position.x);
        Assert.Equal(0.95f, Bar(game.player, "HealthPlayer").localScale.x);
    }

    [Fact]
    public void AHitWakesTheBossThatWalksJumpsAndDies()
    {
        Game game = Land();
        game.Command("press Tab");
        Animator animator = game.boss.GetComponent<Animator>();
        // The first bullet wakes the boss and shortens its bar to 0.92375. About 3 s later it
        // walks at no more than two different speeds over 49 frames, and two more bullets, 3 in
        // all, kill it.
        AimAndClick(game, game.boss);
        Until(game, () => animator.enabled, 1);
        Assert.Equal(0.92375f, Bar(game.boss, "HealthBoss").localScale.x, 0.0001);
        game.Command("wait 3.1");
        Assert.Equal("monster_dirt_walk", animator.state);
        var speeds = new System.Collections.Generic.HashSet<float>();
        for (int frame = 0; frame < 49; frame++)
        {
            game.Command("wait 0.02");
            speeds.Add(game.boss.GetComponent<Rigidbody2D>().velocity.x);
        }
        Assert.True(speeds.Count <= 2);
        AimAndClick(game, game.boss);
        AimAndClick(game, game.boss);
        Until(game, () => !game.boss.activeInHierarchy, 1);

        // In a second game the woken boss jumps above y 2.5 and leaves x 25 within 7 s.
        Game other = Land();
        other.Command("press Tab");
        AimAndClick(other, other.boss);
        Until(other, () => other.boss.transform.position.y > 2.5f, 7);
        Assert.NotEqual(25, other.boss.transform.position.x);
    }

    [Fact]
    public void ARocketRemovesTheTilesItHits()
    {
        Game game = Land();
        // A rocket aimed just below the top of the tiles at x -20 removes one or two of the ten,
        // never the end tile at -26.
        game.Command("aim -20 -0.5");
        game.Command("click");
        Until(game, () => GameObject.Find("Rocket(Clone)") == null, 2);
        int left = Enumerable.Range(-26, 10).Count(x => game.ground.GetTile(new Vector3Int(x, -1)) != null);
        Assert.InRange(left, 8, 9);
        Assert.NotNull(game.ground.GetTile(new Vector3Int(-26, -1)));
    }

    [Fact]
    public void TheLimitKillsZombiesAndRespawnsPlayers()
    {
        Game game = Land();
        Transform body = game.player.transform;
        // The player runs left past the floor's end at x -10, jumps the open space and stands on
        // the tiles; a zombie that follows falls below -5 into the trigger and disappears while
        // the player stays above.
        game.Command("down A");
        Until(game, () => body.position.x < -9, 2);
        game.Command("press Space");
        Until(game, () => body.position.x < -19, 2);
        game.Command("up A");
        GameObject zombie = FirstZombie(game, 1);
        Until(game, () => !zombie.activeInHierarchy, 40);
        Assert.True(zombie.transform.position.y < -5);
        Assert.True(body.position.y > 0);

        // Walking off the tiles the player falls below y -5 and is put back east of x -6 with full
        // health and bar.
        game.Command("down A");
        Until(game, () => body.position.y < -5, 3);
        game.Command("up A");
        Until(game, () => body.position.x > -6, 1);
        Assert.Equal(10, game.healthBar.value);
        Assert.Equal(0.95f, Bar(game.player, "HealthPlayer").localScale.x);
    }
}
