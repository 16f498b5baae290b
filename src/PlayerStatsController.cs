/*
 * Keeps the player's health, armor block chance and heal bar, and shows health as a row of colored
 * circles. TakeDamage lowers health unless a random roll falls within the armor chance.
 * IncreaseHealBar fills the bar and IncreaseArmorChance raises the block chance. Each frame
 * HandleHeal lets the player spend part of the bar to regain one point by holding Q. Health at
 * zero or below shows the death menu and stops game time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatsController : MonoBehaviour
{
    public float maxHP = 100f;
    [SerializeField] private float currentHP;
    [SerializeField] private GameObject deadMenu;
    [SerializeField] private List<Image> healthCircles;
    [SerializeField] private Color activeColor = Color.yellow;
    [SerializeField] private Color inactiveColor = Color.white;
    [SerializeField] private float armorChance;

    [SerializeField] private float requiredHoldTime = 2f;
    [SerializeField] private float healThreshold = 0.3f;
    [SerializeField] private Image healBar;
    private float healHoldTime = 0f;

    void Start()
    {
        currentHP = maxHP;
        UpdateHealthCircles();
    }

    void Update()
    {
        HandleHeal();
    }

    /// <summary>
    /// The hold timer only grows while the bar is at least healThreshold and Q stays down, and it
    /// resets otherwise. With defaults, each 2 s of holding heals once and restarts the timer.
    /// </summary>
    private void HandleHeal()
    {
        if (healBar.fillAmount >= healThreshold)
        {
            if (Input.GetKey(KeyCode.Q))
            {
                healHoldTime += Time.deltaTime;
                if (healHoldTime >= requiredHoldTime)
                {
                    RestoreHealth();
                    healHoldTime = 0f;
                }
            }
            else
            {
                healHoldTime = 0f;
            }
        }
        else
        {
            healHoldTime = 0f;
        }
    }

    private void RestoreHealth()
    {
        if (currentHP < maxHP)
        {
            currentHP += 1;
            currentHP = Mathf.Clamp(currentHP, 0f, maxHP);
            UpdateHealthCircles();
            // Each heal costs one threshold of fill, e.g. 0.75 drops to 0.45. At full health
            // nothing is spent.
            healBar.fillAmount -= healThreshold;

            Debug.Log($"Health restored by 1 point!");
        }
        else
        {
            Debug.Log("Health is already full!");
        }
    }

    /// <summary>
    /// amount is a percentage: 25 adds 0.25, and the total stays between 0 and 1.
    /// </summary>
    public void IncreaseArmorChance(float amount)
    {
        armorChance += amount / 100f;
        armorChance = Mathf.Clamp(armorChance, 0f, 1f);
        Debug.Log($"Armor chance increased to: {armorChance * 100f}%");
    }

    public void IncreaseHealBar(float amount)
    {
        if (healBar != null)
        {
            healBar.fillAmount += amount / 100f;
            healBar.fillAmount = Mathf.Clamp01(healBar.fillAmount);
            Debug.Log($"HealBar increased by {amount}%. Current fill: {healBar.fillAmount * 100f}%");
        }
    }

    /// <summary>
    /// Sets the chance directly, without the 0 to 1 clamp used by IncreaseArmorChance.
    /// </summary>
    public void SetArmor(float chance)
    {
        armorChance = chance;
    }

    public void TakeDamage(float damage)
    {
        // Random.value lies in [0, 1], so a chance of 1 blocks every hit. A blocked hit leaves
        // health and circles unchanged.
        if (Random.value <= armorChance)
        {
            Debug.Log("Armor blocked the damage!");
            return;
        }

        currentHP -= damage;
        UpdateHealthCircles();
        if (currentHP <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        deadMenu.SetActive(true);
        // A time scale of 0 halts physics and deltaTime-based movement until something sets it
        // back.
        Time.timeScale = 0;
        Debug.Log("Player Die");
    }

    public float GetCurrentHealth()
    {
        return currentHP;
    }

    public void SetHealth(float health)
    {
        currentHP = health;
        UpdateHealthCircles();
    }

    private void UpdateHealthCircles()
    {
        for (int i = 0; i < healthCircles.Count; i++)
        {
            // Circle i is lit while i is below current health, e.g. 2.5 HP lights circles 0, 1 and
            // 2. Any health at or above the circle count lights all of them.
            if (i < currentHP)
            {
                healthCircles[i].color = activeColor;
            }
            else
            {
                healthCircles[i].color = inactiveColor;
            }
        }
    }
}
