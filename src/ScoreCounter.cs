using UnityEngine;

/// <summary>
/// Holds the score, which the trader also takes as the shop currency (eags).
/// </summary>
public class ScoreCounter : MonoBehaviour
{
    [SerializeField] private int score;

    public int GetScore()
    {
        return score;
    }

    public void AddScore(int amount)
    {
        score += amount;
    }
}
