using System.Collections.Generic;
using PeldeLix.Module.AdsCenter;
using PeldeLix.Module.IAPModule;
using PeldeLix.Module.SaveModule;
using PeldeLix.Tools.Extensions;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The skin shop. Each element is unlocked by its skin's route: coins, rewarded ads (Value is the
/// number of views), the premium purchase, or a challenge met in play. The selected skin is saved
/// and applied by the subclass.
/// </summary>
public abstract class ShopController : MonoBehaviour
{
    public static ShopController Instance;

    [SerializeField] private List<ShopElement> shopElements;
    [SerializeField] private string premiumProductId;
    [SerializeField] private GameObject skinAvailableBadge;

    protected ScoreManager scoreManager;
    protected ShopSave shopSave;
    private IAPSave iapSave;
    private ShopElement current;

    protected abstract void ApplySkin(Skin newSkin);
    protected abstract int GetChallengeValueByType(int type);
    protected abstract int GetAdsValueByID(int ID);

    public string CurrentElementName
    {
        get { return current.PrefabName; }
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Needs the restored saves: every skin gets its saved record here, so later unlocks and ad
    /// views are kept.
    /// </summary>
    public void Init()
    {
        scoreManager = PlayerSaves.Instance.GetModule<ScoreManager>("score");
        shopSave = PlayerSaves.Instance.GetModule<ShopSave>("shop");
        iapSave = PlayerSaves.Instance.GetModule<IAPSave>("iap");

        IAPManager.Init(new List<IAPProduct> { new IAPProduct(premiumProductId, ProductType.NonConsumable) });

        foreach (ShopElement element in shopElements)
        {
            Skin skin = element.skin;
            if (skin == null) continue;

            bool saved = shopSave.GetShopElementBySkin(skin)._unlock;
            bool bought = skin.unlock_type == Skin.UNLOCK_TYPE.PREMIUM && iapSave != null && iapSave.UltraBallUnlock;
            if (skin.Unlock || saved || bought) element.Unlock();
        }

        ShopElement selected = shopElements.Find(e => e.skin != null && e.skin.GetID() == shopSave.CurrentID);
        Select(selected != null && selected.isUnlock ? selected : shopElements.Find(e => e.skin != null && e.isUnlock));
    }

    public void ClickOnElement(ShopElement element)
    {
        Skin skin = element.skin;
        if (skin == null) return;

        if (element.isUnlock)
        {
            Select(element);
            return;
        }

        int id = skin.GetID();
        switch (skin.unlock_type)
        {
            case Skin.UNLOCK_TYPE.COINS:
                if (scoreManager.Coins < skin.Value) return;
                GameController.Instance.AddCoins(-skin.Value, true);
                UnlockAndSelect(element);
                break;

            case Skin.UNLOCK_TYPE.ADS:
                if (AdsCenter.Instance == null) return;
                AdsCenter.Instance.DisplayRewarded().ThenInMainThread(watched =>
                {
                    if (!watched) return;
                    shopSave.IncreaseValueById(id, -1);
                    shopSave.CurrentAdsRewardViewCount++;

                    int left = GetAdsValueByID(id);
                    if (left <= 0) UnlockAndSelect(element);
                    else element.SetNewPrice(left);
                });
                break;

            case Skin.UNLOCK_TYPE.PREMIUM:
                // A failed or cancelled purchase rejects, and nothing changes.
                IAPManager.Instance.BuyProductID(premiumProductId).ThenInMainThread(result =>
                {
                    iapSave.UltraBallUnlock = true;
                    UnlockAndSelect(element);
                });
                break;
        }
    }

    /// <summary>
    /// Unlocks the first locked challenge skin of that type whose Value is reached, and returns it
    /// so the caller can announce it; null when none is.
    /// </summary>
    public Skin CheckChallengeByType(int type, int value)
    {
        foreach (ShopElement element in shopElements)
        {
            if (IsLocked(element, Skin.UNLOCK_TYPE.CHALLENGE) && element.skin.type == type && value >= element.skin.Value)
            {
                Unlock(element);
                return element.skin;
            }
        }
        return null;
    }

    public void CheckIfSkinAvailable()
    {
        foreach (ShopElement element in shopElements)
        {
            if (IsLocked(element, Skin.UNLOCK_TYPE.CHALLENGE) && GetChallengeValueByType(element.skin.type) >= element.skin.Value)
            {
                Unlock(element);
            }
        }
        Refresh();
    }

    private bool IsLocked(ShopElement element, Skin.UNLOCK_TYPE type)
    {
        return element.skin != null && !element.isUnlock && element.skin.unlock_type == type;
    }

    private void Unlock(ShopElement element)
    {
        shopSave.Unlock(element.skin.GetID());
        element.Unlock();
    }

    private void UnlockAndSelect(ShopElement element)
    {
        Unlock(element);
        Select(element);
    }

    private void Select(ShopElement element)
    {
        current = element;
        shopSave.CurrentID = element.skin.GetID();
        Refresh();
        ApplySkin(element.skin);
    }

    /// <summary>
    /// Shows every element's state (ad skins show the views left) and the badge while a locked
    /// coin skin is affordable.
    /// </summary>
    private void Refresh()
    {
        bool affordable = false;
        foreach (ShopElement element in shopElements)
        {
            element.SetShopElementVisual();
            if (IsLocked(element, Skin.UNLOCK_TYPE.ADS)) element.SetNewPrice(GetAdsValueByID(element.skin.GetID()));
            element.SetSelected(element == current);

            affordable |= IsLocked(element, Skin.UNLOCK_TYPE.COINS) && scoreManager.Coins >= element.skin.Value;
        }
        skinAvailableBadge.SetActive(affordable);
    }
}
