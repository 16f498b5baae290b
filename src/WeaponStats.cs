/*
 * Lets a weapon hit enemies that overlap its trigger. On a left click it damages the target enemy,
 * adds to the player's heal bar and pushes that enemy away with an impulse. The trigger callbacks
 * keep a list of overlapping enemies, so when the target leaves, the newest one still inside takes
 * over.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponStats : MonoBehaviour
{
    public string weaponName;
    public float weaponDamage = 5f;
    public float knockbackForce = 5f;
    [SerializeField] private float healFillIncrement;

    /// <summary>
    /// Holds the latest enemy to enter the trigger that is still inside it.
    /// </summary>
    private EnemyStatsController enemyToDamage;
    /// <summary>
    /// Ordered by entry, and the last element is the current target.
    /// </summary>
    private readonly List<EnemyStatsController> enemiesInTrigger = new List<EnemyStatsController>();

    [SerializeField] private PlayerStatsController playerStats;

    void Start()
    {
        if (playerStats == null)
        {
            // Falls back to the first PlayerStatsController in the scene when none is assigned.
            playerStats = FindFirstObjectByType<PlayerStatsController>();
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Only one enemy is hit per click, however many overlap.
            if (enemyToDamage != null)
            {
                enemyToDamage.TakeDamage(weaponDamage);

                if (playerStats != null)
                {
                    playerStats.IncreaseHealBar(healFillIncrement);
                }
                else
                {
                    Debug.LogWarning("PlayerStatsController not found!");
                }

                Rigidbody2D enemyRb = enemyToDamage.GetComponent<Rigidbody2D>();
                if (enemyRb != null)
                {
                    // The direction runs from weapon to enemy and is normalized, so the impulse is
                    // knockbackForce at any distance.
                    Vector2 knockbackDirection = (enemyToDamage.transform.position - transform.position).normalized;
                    enemyRb.AddForce(knockbackDirection * knockbackForce, ForceMode2D.Impulse);
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only objects on the Enemy layer count.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            enemyToDamage = collision.GetComponent<EnemyStatsController>();
            enemiesInTrigger.Add(enemyToDamage);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            enemiesInTrigger.Remove(collision.GetComponent<EnemyStatsController>());
            // After one entry is removed, the newest remaining entry becomes the target. For
            // example, if A then B enter and B leaves, A is the target again.
            enemyToDamage = enemiesInTrigger.Count > 0 ? enemiesInTrigger[enemiesInTrigger.Count - 1] : null;
        }
    }
}
