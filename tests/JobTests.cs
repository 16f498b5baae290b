/*
 * Drives the scripts through Game as a player would. xUnit builds a new instance per test, so each
 * test gets a fresh scene. Each test replays commands and checks a substring of the final status
 * line, or of everything written to Console. The expected numbers follow from the fixed 0.02 s
 * frame: one fixed step per frame and gravity of 9.81 × 0.02 ≈ 0.196 per step.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Engine state is static: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// E and Mouse0 count as pressed in that single frame, so each use is one press.
    /// </summary>
    private const string OpenShop = "enter trader", E = "frames 1 E", Hit = "frames 1 Mouse0";
    /// <summary>
    /// Field initializers run before the constructor body, so output from building the scene
    /// happens before Console is redirected and never reaches log.
    /// </summary>
    private readonly Game game = new Game();
    private readonly StringWriter log = new StringWriter();

    public JobTests()
    {
        Console.SetOut(log);
    }

    // Plays the commands and checks the last status line.
    private void Shows(string expected, params string[] commands)
    {
        string status = null;
        foreach (string command in commands)
        {
            status = game.Do(command);
        }
        // Contains rather than Equal lets a test name only the status fields it cares about.
        Assert.Contains(expected, status);
    }

    private void Logged(string expected) => Assert.Contains(expected, log.ToString());

    [Fact]
    public void Run()
    {
        // Ten frames holding D give walking speed 5; one frame of A turns the player around and
        // flips scale.x to -1.
        Shows("vel=(5.00, 0.00) scaleX=1 ", "frames 10 D");
        Shows("vel=(-5.00, 0.00) scaleX=-1 ", "frames 1 A");
        // Child 1 is WeaponHolder at local x 0.5; with scale.x at -1 its world x becomes player x
        // - 0.5, behind the player's old facing.
        Assert.True(game.player.transform.GetChild(1).position.x < game.player.transform.position.x);
    }

    [Fact]
    public void Crouch()
    {
        PolygonCollider2D collider = game.player.GetComponent<PolygonCollider2D>();
        // Crouching halves speed from 5 to 2.5 and moves the collider's top corner from y = 1 to
        // 0.5.
        Shows("vel=(2.50, 0.00) scaleX=1 offset=(0.00, -0.50)", "frames 1 D LeftControl");
        Assert.Equal(0.5f, collider.GetPath(0)[2].y);
        Shows("vel=(5.00, 0.00) scaleX=1 offset=(0.00, 0.00)", "frames 1 D");
        Assert.Equal(1f, collider.GetPath(0)[2].y);
    }

    [Fact]
    public void JumpAndDoubleJump()
    {
        Shows("vel=(0.00, 7.00)", "frames 1 Space");
        // After ten frames in the air, a second jump resets the vertical speed to 7.
        Shows("vel=(0.00, 7.00)", "frames 10", "frames 1 Space");
        // No third jump is allowed: two gravity steps give 7 - 2 × 0.196 = 6.61.
        Shows("vel=(0.00, 6.61)", "frames 1", "frames 1 Space");
        // After 200 frames the player has landed back at y = 1, so jumping works again.
        Shows("pos=(0.00, 1.00) vel=(0.00, 7.00)", "frames 200", "frames 1 Space");
    }

    [Fact]
    public void Dash()
    {
        // Two frames of LeftShift with D give dash speed 15.
        Shows("vel=(15.00, 0.00)", "frames 2 D LeftShift");
        Shows("vel=(5.00, 0.00)", "frames 20 D");
        // Dashing again right after the dash ends stays at walking speed 5.
        Shows("vel=(5.00, 0.00)", "frames 2 D LeftShift");
        Shows("vel=(-15.00, 0.00)", "frames 100 A", "frames 2 A LeftShift");
        // With no direction held, the dash leaves the player at rest.
        Shows("vel=(0.00, 0.00)", "frames 100", "frames 2 LeftShift");
    }

    [Fact]
    public void GroundCheckGizmo()
    {
        game.Do("gizmos");
        // The ground check point is at the player's feet, (0, 0), and is drawn in red with radius
        // 0.2.
        Logged("wire sphere at (0.00, 0.00, 0.00) radius 0.2 RGBA(1.000, 0.000, 0.000, 1.000)");
    }

    [Fact]
    public void HealthCircles()
    {
        Shows("hp=5 circles=5/5", "gizmos");
        // 2.5 HP lights 3 of the 5 circles.
        Shows("hp=2.5 circles=3/5", "health 2.5");
    }

    [Fact]
    public void DamageAndArmour()
    {
        Shows("hp=4 circles=4/5", "damage 1", "armor 1", "damage 3");
        Logged("Armor blocked the damage!");
        // Death shows the dead menu and freezes time with timeScale 0.
        Shows("hp=0 circles=0/5 heal=0.00 eags=\"Eags: 50\" shop=off armorBar=off dead=on timeScale=0", "armor 0", "damage 4");
    }

    [Fact]
    public void Heal()
    {
        // Three landed sword hits fill the heal bar to 0.30; holding Q at full health only logs.
        Shows("hp=5 circles=5/5 heal=0.30", "enter enemy", Hit, Hit, Hit, "frames 110 Q");
        Logged("Health is already full!");
        // The heal is not complete after 60 frames of Q, one frame without Q, then another 60; HP
        // stays 4 and the bar stays 0.30.
        Shows("hp=4 circles=4/5 heal=0.30", "damage 1", "frames 60 Q", "frames 1", "frames 60 Q");
        // 50 more frames of Q finish the heal, restoring 1 HP and emptying the bar.
        Shows("hp=5 circles=5/5 heal=0.00", "frames 50 Q");
        // With the bar empty, holding Q heals nothing.
        Shows("hp=4", "damage 1", "frames 110 Q");
    }

    [Fact]
    public void Attack()
    {
        Shows("heal=0.10", "enter enemy", Hit);
        Shows("enemyVel=(5.00, 0.00)", "exit enemy", Hit);
        // Another enemy leaving the trigger leaves the one still inside as the target.
        GameObject weapon = game.player.transform.GetChild(1).GetChild(0).gameObject, other = new GameObject("Enemy") { layer = LayerMask.NameToLayer("Enemy") };
        other.AddComponent<EnemyStatsController>();
        game.Do("enter enemy");
        weapon.SendMessage("OnTriggerEnter2D", other.AddComponent<BoxCollider2D>());
        weapon.SendMessage("OnTriggerExit2D", other.GetComponent<Collider2D>());
        Shows("enemyVel=(10.00, 0.00)", Hit);
        // 20 HP at 5 per sword hit means the fourth landed hit kills the enemy.
        Shows("enemy=gone", Hit, Hit);
        Logged("Enemy took 5 damage! HP left: 0");
        // Four landed hits at 0.10 each bring the bar to 0.40; swinging with no enemy in range
        // adds nothing.
        Shows("heal=0.40", "exit enemy", Hit);
    }

    [Fact]
    public void ShopMenu()
    {
        // E opens the shop only while the player is inside the trader's trigger.
        Shows("shop=off", E);
        Shows("shop=on armorBar=off dead=off timeScale=0", OpenShop, E);
        Shows("shop=off armorBar=off dead=off timeScale=1", E);
    }

    [Fact]
    public void Prices()
    {
        // A click on a hidden item buys nothing.
        Shows("eags=\"Eags: 50\"", "click armor");
        // The prices stay empty until the shop has been opened.
        Shows("prices=\"||\"", "frames 1");
        Shows("prices=\"Price: 20 eags|Price: 10 eags|Price: 30 eags\"", OpenShop, E);
    }

    [Fact]
    public void BuyArmour()
    {
        // The armor costs 20, so 50 - 20 = 30 eags; the second buy leaves 10 and the third fails.
        Shows("eags=\"Eags: 30\" shop=on armorBar=on", OpenShop, E, "click armor");
        Shows("eags=\"Eags: 10\"", "click armor", "click armor");
        Logged("Armor chance increased to: 50%");
        Logged("Not enough eags!");
    }

    [Fact]
    public void BuyWeapon()
    {
        Shows("eags=\"Eags: 50\"", OpenShop, E, "click sword");
        Logged("You already have this weapon!");
        Shows("weapon=Axe holderY=180", "click axe", E, "enter enemy", Hit);
        Logged("Enemy took 10 damage!");
        // The axe cost 30 and the sword 10, so 50 - 30 - 10 = 10 eags are left.
        Shows("eags=\"Eags: 10\" shop=on armorBar=off dead=off timeScale=0 weapon=Sword holderY=0", "frames 1 A", E, "click sword");
        // Swapping weapons leaves exactly one weapon under the holder.
        Assert.Equal(1, game.player.transform.GetChild(1).childCount);
    }

    [Fact]
    public void DropdownSample()
    {
        Shows("text=\"Error: Please make a selection\"", "click show");
        Shows("text=\"Selected values:\\n2 - 1\"", "dropdowns 2 1", "click show");
    }
}
