/*
 * Displays one skin in the shop grid: its sprite, its price, a lock overlay, a selection
 * highlight, and a placeholder when no skin is assigned. Unlock and SetShopElementVisual keep the
 * lock overlay matched to isUnlock.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopElement : MonoBehaviour
{
    public Skin skin;
    public GameObject LockPart;
    public GameObject Selected;
    public GameObject Soon;// bloc "soon"
    public Text textPrice;
    public Image sprite;
    public bool isUnlock;

    public Image selectedImage;

    public Color selectedColorUnlock;
    public Color selectedColorLock;

    public string PrefabName
    {
        get
        {
            // Drops the first three characters of the particle prefab's name; a name shorter than
            // three characters makes Substring throw.
            return skin.prefabParticleSystems.name.Substring(3);
        }
    }

    // Start is called before the first frame update
    public void Start()
    {
        if (textPrice == null || skin == null) { return; }

        // Free skins keep whatever price text the prefab already shows.
        if (skin.unlock_type != Skin.UNLOCK_TYPE.FREE)
        {
            textPrice.text = skin.Value.ToString();
        }

        sprite.sprite = skin.sprite;
    }

    public void Unlock()
    {
        LockPart.SetActive(false);
        isUnlock = true;
        sprite.sprite = skin.sprite;
    }

    public void SetNewPrice(int newPrice)
    {
        if(textPrice == null) { return; }
        textPrice.text = newPrice.ToString();
    }

    public void SetSelected(bool isSelected)
    {
        Selected.SetActive(isSelected);

        // The highlight colour depends on lock state, so call this again after Unlock to refresh
        // it.
        if (isUnlock)
        {
            selectedImage.color = selectedColorUnlock;
        }
        else
        {
            selectedImage.color = selectedColorLock;
        }
    }

    public void SetShopElementVisual()
    {
        if (isUnlock)
        {
            LockPart.SetActive(false);
        }
        else
        {
            LockPart.SetActive(true);
        }

        // With no skin, the Soon block replaces the lock overlay that was set just above.
        if (skin == null)
        {
            Soon.SetActive(true);
            LockPart.SetActive(false);
            return;
        }

        sprite.sprite = skin.sprite;

        if (textPrice == null) { return; }

        textPrice.text = skin.Value.ToString();
    }
}
