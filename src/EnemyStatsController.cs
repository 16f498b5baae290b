using UnityEngine;

public class EnemyStatsController : MonoBehaviour
{
    [SerializeField] private float maxHP = 100f;
    [SerializeField] private float currentHP;

    void Start()
    {
        currentHP = maxHP;
    }

    public void TakeDamage(float damage)
    {
        currentHP -= damage;
        Debug.Log($"Enemy took {damage} damage! HP left: {currentHP}");
        if (currentHP <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        Debug.Log("Enemy Die");
        // Destroyed at the end of the frame; a weapon holding it then sees null.
        Destroy(gameObject);
    }
}
