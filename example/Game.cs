/*
 * Builds a small scene by hand: ground, a player, two weapon prefabs, a trader with three shop
 * items, an enemy and two dropdowns. Engine.Set fills each script's serialized fields with the
 * values scene loading would give. The constructor must run before anything else: it resets the
 * static Engine, so only one Game is live at a time, and it ends with EndFrame so every Start has
 * run before the first command. Do then turns each text command into frames, trigger messages,
 * clicks or direct stat calls. It answers with Status, one line that reads back the player, HUD,
 * shop, enemy and dropdown state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Does the host's part: builds the scene in code, with the values that scene loading would set,
// and plays it from commands.
public class Game
{
    public readonly GameObject player;
    private readonly Transform holder;
    private readonly GameObject trader, enemy, shopMenu, armorBar, deadMenu;
    private readonly PlayerStatsController stats;
    private readonly List<Image> circles = new List<Image>();
    private readonly Image healBar;
    private readonly TMP_Text eagText, sampleText;
    private readonly List<TMP_Text> priceTexts = new List<TMP_Text>();
    private readonly Dictionary<string, ShopItem> items = new Dictionary<string, ShopItem>();
    private readonly TMP_Dropdown dropdownWithoutPlaceholder, dropdownWithPlaceholder;
    private readonly DropdownSample sample;

    public Game()
    {
        // Makes float.Parse and the float text in Status use '.' as the decimal mark on any
        // machine locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // This must come before the first new GameObject, because each GameObject registers itself
        // in Engine.objects and a scene left by an earlier Game would otherwise stay live.
        Engine.Reset();
        // A layer's number is its index in this list, so Default is 0, Ground is 1 and Enemy is 2;
        // the ground mask below is then 1 << 1 = 2.
        Engine.layers.AddRange(new[] { "Ground", "Enemy" });
        int ground = LayerMask.NameToLayer("Ground");

        // The floor has no Rigidbody2D, which is what lets bodies land on it in this engine.
        BoxCollider2D floorCollider = new GameObject("Ground") { layer = ground }.AddComponent<BoxCollider2D>();
        floorCollider.size = new Vector2(100, 1);
        // A height of 1 with offset -0.5 spans y from -1 to 0, so the floor's top is at y = 0.
        floorCollider.offset = new Vector2(0, -0.5f);

        // Prefabs sit under an inactive parent, so only their copies run.
        GameObject prefabs = Hidden("Prefabs");
        // The prefab arguments are name, damage and knockback: the sword has 5 and 5, the axe 10
        // and 8.
        GameObject sword = Weapon(prefabs, "Sword", 5, 5), axe = Weapon(prefabs, "Axe", 10, 8);

        // The player's path spans y from -1 to 1, so placing it at y = 1 puts its feet on the
        // floor's top at y = 0.
        player = Place(new GameObject("Player") { tag = "Player" }, null, 0, 1);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<PolygonCollider2D>().SetPath(0, new[] { new Vector2(-0.5f, -1), new Vector2(0.5f, -1), new Vector2(0.5f, 1), new Vector2(-0.5f, 1) });
        // GroundCheck is the player's first child and the weapon holder its second; the tests rely
        // on this order through GetChild(1).
        Transform groundCheck = Place(new GameObject("GroundCheck"), player.transform, 0, -1).transform;
        holder = Place(new GameObject("WeaponHolder"), player.transform, 0.5f, 0).transform;
        // The sword copy becomes child 0 of the holder, which is the only child HeldWeapon looks
        // at.
        UnityEngine.Object.Instantiate(sword, holder.position, holder.rotation).transform.SetParent(holder);
        player.AddComponent<PlayerMovement>().Set("whatIsGround", (LayerMask)(1 << ground)).Set("groundCheck", groundCheck).Set("weaponHolder", holder);

        deadMenu = Hidden("DeadMenu");
        // Five circles, one per point of maxHP = 5; Status counts the yellow ones.
        for (int i = 0; i < 5; i++)
        {
            circles.Add(UI<Image>("HealthCircle"));
        }
        healBar = UI<Image>("HealBar");
        healBar.fillAmount = 0;
        stats = player.AddComponent<PlayerStatsController>().Set("deadMenu", deadMenu).Set("healthCircles", circles).Set("healBar", healBar);
        stats.maxHP = 5;

        // Both the score and the label start at 50, so the shown eags match the counter before
        // anything is bought.
        ScoreCounter scoreCounter = UI<ScoreCounter>("ScoreCounter").Set("score", 50);
        eagText = UI<TextMeshProUGUI>("EagText");
        eagText.text = "Eags: 50";
        trader = Place(new GameObject("Trader"), null, 5, 1);
        trader.AddComponent<BoxCollider2D>().isTrigger = true;
        shopMenu = Hidden("ShopMenu");
        armorBar = Hidden("ArmorBar");
        Trade trade = trader.AddComponent<Trade>().Set("shopMenu", shopMenu).Set("eagText", eagText).Set("scoreCounter", scoreCounter);
        Item(trade, "armor", 20).Set("isArmor", true).Set("armorChanceIncrease", 25f).Set("armorBar", armorBar);
        Item(trade, "sword", 10).Set("weaponPrefab", sword);
        Item(trade, "axe", 30).Set("weaponPrefab", axe);

        // The enemy stands 1.5 to the player's right on the Enemy layer, with 20 HP.
        enemy = Place(new GameObject("Enemy") { layer = LayerMask.NameToLayer("Enemy") }, null, 1.5f, 1);
        enemy.AddComponent<Rigidbody2D>();
        enemy.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
        enemy.AddComponent<EnemyStatsController>().Set("maxHP", 20f);

        sampleText = UI<TextMeshProUGUI>("Text");
        dropdownWithoutPlaceholder = UI<TMP_Dropdown>("Dropdown");
        dropdownWithPlaceholder = UI<TMP_Dropdown>("DropdownWithPlaceholder");
        dropdownWithPlaceholder.value = -1;
        sample = UI<DropdownSample>("DropdownSample").Set("text", sampleText).Set("dropdownWithoutPlaceholder", dropdownWithoutPlaceholder).Set("dropdownWithPlaceholder", dropdownWithPlaceholder);

        // The scene's behaviours start before its first frame.
        Engine.EndFrame();
    }

    /// <summary>
    /// Each UI element is its own parentless object; the new() constraint is needed because
    /// AddComponent creates T.
    /// </summary>
    private static T UI<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    /// <summary>
    /// The parent is set before localPosition, so x and y are relative to the parent when one is
    /// given; activity is applied last.
    /// </summary>
    private static GameObject Place(GameObject gameObject, Transform parent, float x, float y, bool active = true)
    {
        if (parent != null)
        {
            gameObject.transform.SetParent(parent);
        }
        gameObject.transform.localPosition = new Vector3(x, y, 0);
        gameObject.SetActive(active);
        return gameObject;
    }

    private static GameObject Hidden(string name) => Place(new GameObject(name), null, 0, 0, false);

    /// <summary>
    /// The weapon sits under the inactive prefabs parent, so it never runs itself; only its
    /// Instantiate copies, which share these field values, do.
    /// </summary>
    private static GameObject Weapon(GameObject prefabs, string name, float damage, float knockback)
    {
        GameObject weapon = Place(new GameObject(name), prefabs.transform, 0, 0);
        WeaponStats weaponStats = weapon.AddComponent<WeaponStats>().Set("healFillIncrement", 10f);
        weaponStats.weaponName = name;
        weaponStats.weaponDamage = damage;
        weaponStats.knockbackForce = knockback;
        weapon.AddComponent<BoxCollider2D>().isTrigger = true;
        return weapon;
    }

    /// <summary>
    /// Price texts are added in creation order (armor, sword, axe), which is the order Status joins
    /// them in. Parenting each item under shopMenu makes it active in the hierarchy only while the
    /// menu is shown.
    /// </summary>
    private ShopItem Item(Trade trade, string name, int price)
    {
        TMP_Text priceText = UI<TextMeshProUGUI>("PriceText");
        priceTexts.Add(priceText);
        ShopItem item = UI<ShopItem>(name).Set("price", price).Set("priceText", priceText).Set("trade", trade).Set("player", player.transform).Set("weaponHolder", holder);
        item.transform.SetParent(shopMenu.transform);
        // The key is the name given here, so the click command takes armor, sword or axe.
        return items[name] = item;
    }

    /// <summary>
    /// Only the holder's first child counts, and an empty holder gives null.
    /// </summary>
    private WeaponStats HeldWeapon() => holder.childCount > 0 ? holder.GetChild(0).GetComponent<WeaponStats>() : null;

    // Plays one command and returns the status line, or says that the command is unknown.
    public string Do(string line)
    {
        // RemoveEmptyEntries lets extra spaces pass, and an empty line leaves words empty, so
        // words[0] throws IndexOutOfRangeException and the line is reported as unknown.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "frames":
                    // The key names after the count go through Enum.Parse, so an unknown name
                    // throws ArgumentException and the line is reported as unknown.
                    List<KeyCode> keys = words.Skip(2).Select(Enum.Parse<KeyCode>).ToList();
                    for (int i = 0; i < int.Parse(words[1]); i++)
                    {
                        // Keys count as pressed only in the first frame. For example, "frames 10
                        // Space" holds Space for ten frames but gives one press.
                        Engine.Frame(keys, i == 0);
                    }
                    break;
                // The when clause covers both patterns, so any target other than trader or enemy
                // falls to default. A trader target gets the player's collider; an enemy target
                // sends the enemy's collider to the held weapon.
                case "enter" or "exit" when words[1] is "trader" or "enemy":
                    bool atTrader = words[1] == "trader";
                    (atTrader ? trader : HeldWeapon().gameObject).SendMessage(words[0] == "enter" ? "OnTriggerEnter2D" : "OnTriggerExit2D", (atTrader ? player : enemy).GetComponent<Collider2D>());
                    break;
                case "click":
                    // A button is clickable only while it is shown.
                    if (words[1] == "show")
                    {
                        sample.OnButtonClick();
                    }
                    else if (items[words[1]].gameObject.activeInHierarchy)
                    {
                        items[words[1]].BuyItem();
                    }
                    // Ends the frame so that anything the click destroyed is gone and anything it
                    // created has started before Status reads the scene.
                    Engine.EndFrame();
                    break;
                case "dropdowns":
                    // Both indices are parsed before the dropdowns are read, and a missing second
                    // one throws IndexOutOfRangeException before the second assignment.
                    dropdownWithoutPlaceholder.value = int.Parse(words[1]);
                    dropdownWithPlaceholder.value = int.Parse(words[2]);
                    break;
                case "damage":
                    stats.TakeDamage(float.Parse(words[1]));
                    break;
                case "health":
                    stats.SetHealth(float.Parse(words[1]));
                    break;
                case "armor":
                    stats.SetArmor(float.Parse(words[1]));
                    break;
                case "gizmos":
                    Engine.Broadcast("OnDrawGizmos");
                    break;
                default:
                    // This shares the catch below with bad arguments, so an unknown verb reads as
                    // an unknown command.
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or KeyNotFoundException)
        {
            // Only these four exception types become this reply; any other exception leaves Do
            // uncaught.
            return "unknown command: " + line;
        }
        return Status();
    }

    private string Status()
    {
        Transform body = player.transform;
        WeaponStats weapon = HeldWeapon();
        // The enemy reads "gone" once it is destroyed, because a destroyed Object converts to
        // false; heal is rounded to two decimals.
        return $"pos={(Vector2)body.position} vel={player.GetComponent<Rigidbody2D>().velocity} scaleX={body.localScale.x} " +
            $"offset={player.GetComponent<PolygonCollider2D>().offset} hp={stats.GetCurrentHealth()} " +
            $"circles={circles.Count(c => c.color.Equals(Color.yellow))}/{circles.Count} heal={healBar.fillAmount:F2} " +
            $"eags=\"{eagText.text}\" shop={OnOff(shopMenu)} armorBar={OnOff(armorBar)} dead={OnOff(deadMenu)} " +
            $"timeScale={Time.timeScale} weapon={(weapon ? weapon.weaponName : "none")} holderY={holder.localRotation.eulerAngles.y} " +
            $"enemy={(enemy ? ((Vector2)enemy.transform.position).ToString() : "gone")} enemyVel={enemy.GetComponent<Rigidbody2D>().velocity} " +
            $"prices=\"{string.Join("|", priceTexts.Select(p => p.text))}\" text=\"{sampleText.text.Replace("\n", "\\n")}\"";
    }

    /// <summary>
    /// This reads the object's own flag, not activeInHierarchy, so it shows whether a menu was
    /// switched on even if a parent is hidden.
    /// </summary>
    private static string OnOff(GameObject gameObject) => gameObject.activeSelf ? "on" : "off";
}
