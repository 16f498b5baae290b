/*
 * Acts as the shop keeper. While a Player-tagged collider is inside its trigger, pressing E opens
 * or closes the shop menu, and game time pauses while the menu is open. It also serves as
 * ShopItem's purse, checking and spending the score held by ScoreCounter as eags.
 */
using UnityEngine;
using TMPro;

public class Trade : MonoBehaviour
{
    [SerializeField] private GameObject shopMenu;
    [SerializeField] private TMP_Text eagText;
    [SerializeField] private ScoreCounter scoreCounter;

    private bool playerInTheRange;
    private bool isGamePaused;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerInTheRange = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerInTheRange = false;
        }
    }

    public bool HasEnoughEag(int price)
    {
        return scoreCounter.GetScore() >= price;
    }

    /// <summary>
    /// Spending adds a negative score, and the eag label is refreshed only here.
    /// </summary>
    public void SpendEag(int amount)
    {
        scoreCounter.AddScore(-amount);
        UpdateEagText();
    }

    private void UpdateEagText()
    {
        eagText.text = "Eags: " + scoreCounter.GetScore().ToString();
    }

    void Update()
    {
        if (playerInTheRange)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                ToggleShopMenu();
            }
        }
    }

    private void ToggleShopMenu()
    {
        // Update still runs at time scale 0, so E can close the menu. The menu's new state picks
        // the scale: open sets 0 and closed restores 1.
        shopMenu.SetActive(!shopMenu.activeSelf);
        if (shopMenu.activeSelf)
        {
            Time.timeScale = 0f;
            isGamePaused = true;
        }
        else
        {
            Time.timeScale = 1f;
            isGamePaused = false;
        }
    }
}
