/*
 * Sells one item through Trade. The item is either an armor upgrade that raises the player's block
 * chance or a weapon prefab that replaces the weapon held in weaponHolder. A weapon purchase is
 * refused when the held weapon has the same WeaponStats name. Otherwise the holder is turned to
 * match the player's facing before the new weapon is spawned.
 */
using UnityEngine;
using TMPro;

public class ShopItem : MonoBehaviour
{
    [SerializeField] private bool isArmor;
    [SerializeField] private GameObject weaponPrefab;
    [SerializeField] private int price;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private Trade trade;
    [SerializeField] private Transform weaponHolder;
    [SerializeField] private Transform player;

    [SerializeField] private GameObject armorBar;
    [SerializeField] private float armorChanceIncrease;

    void Start()
    {
        priceText.text = "Price: " + price.ToString() + " eags";
    }

    public void BuyItem()
    {
        if (trade.HasEnoughEag(price))
        {
            if (isArmor)
            {
                trade.SpendEag(price);
                if (armorBar != null)
                {
                    armorBar.SetActive(true);
                }

                player.GetComponent<PlayerStatsController>().IncreaseArmorChance(armorChanceIncrease);

                Debug.Log("Armor purchased and chance increased!");
            }
            else
            {
                // The duplicate check runs before payment, so a refused weapon costs nothing.
                // Armor can be bought again and again.
                if (HasSameWeapon())
                {
                    Debug.Log("You already have this weapon!");
                    return;
                }

                trade.SpendEag(price);
                UpdateWeaponHolderRotation();

                if (weaponHolder.childCount > 0)
                {
                    GameObject heldWeapon = weaponHolder.GetChild(0).gameObject;
                    // Destroy takes effect at the end of the frame, and only the first child is
                    // removed.
                    Destroy(heldWeapon);
                }

                // The weapon takes the holder's pose first, then is parented so it follows the
                // holder.
                GameObject newWeapon = Instantiate(weaponPrefab, weaponHolder.position, weaponHolder.rotation);
                newWeapon.transform.SetParent(weaponHolder);

                Debug.Log("Weapon purchased!");
            }
        }
        else
        {
            Debug.Log("Not enough eags!");
        }
    }

    /// <summary>
    /// A positive player x scale turns the holder 180 degrees about y, and a mirrored player gets
    /// no rotation.
    /// </summary>
    private void UpdateWeaponHolderRotation()
    {
        if (player.localScale.x > 0)
        {
            weaponHolder.localRotation = Quaternion.Euler(0, 180, 0);
        }
        else
        {
            weaponHolder.localRotation = Quaternion.Euler(0, 0, 0);
        }
    }

    /// <summary>
    /// Only the first child is compared. If either object lacks WeaponStats, the weapons count as
    /// different.
    /// </summary>
    private bool HasSameWeapon()
    {
        if (weaponHolder.childCount > 0)
        {
            WeaponStats equippedWeaponStats = weaponHolder.GetChild(0).GetComponent<WeaponStats>();
            WeaponStats newWeaponStats = weaponPrefab.GetComponent<WeaponStats>();

            if (equippedWeaponStats != null && newWeaponStats != null)
            {
                return equippedWeaponStats.weaponName == newWeaponStats.weaponName;
            }
        }
        return false;
    }
}
