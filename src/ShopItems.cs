/*
 * Builds two shop entries from a prefab in Awake, stores their ShopItem components for the Items
 * property, then lets the grid lay them out.
 */
using UnityEngine;

public class ShopItems : MonoBehaviour
{
    [SerializeField] private GameObject shopPrefab;
    [SerializeField] private UIGrid grid;

    private ShopItem[] items = new ShopItem[2];

    public void Awake()
    {
        for (int i = 0; i < items.Length; i++) {
            GameObject item = Instantiate(shopPrefab);
            item.transform.SetParent(transform);
            // For i = 0 and 1 this gives y = -215 and 215.
            item.transform.localPosition = new Vector3(0, -215 + (i * 430), 0);
            item.transform.localRotation = Quaternion.identity;
            item.transform.localScale = Vector3.one;
            items[i] = item.GetComponent<ShopItem>();
        }
        grid.enabled = true;
        grid.Reposition();
    }

    public ShopItem[] Items { get { return items; } }
}
