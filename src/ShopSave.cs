/*
 * Holds the shop state, persisted through the SaveModule base: the current id, a rewarded-ad view
 * count and one unlock/value record per skin id. Every property setter and mutating method calls
 * Save at once, so there is no separate flush step. Init and ToJSON use the same keys and must
 * stay in step. Skin records are created lazily by GetShopElementBySkin, while the id-based
 * methods only touch records that already exist.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using PeldeLix.Module.SaveModule;
using System.Collections.Generic;

public class ShopSave : SaveModule
{
    private int _currentID;
    private int _currentAdsRewardViewCount;

    private List<ShopElementSave> _shopElements;

    public ShopSave() : base(-1, TIME_UNIT.Seconds, false)
    {
        _shopElements = new List<ShopElementSave>();
    }

    #region PUBLIC

    public int CurrentID
    {
        set { _currentID = value; Save(); }
        get { return _currentID; }
    }

    public int CurrentAdsRewardViewCount
    {
        set { _currentAdsRewardViewCount = value; Save(); }
        get { return _currentAdsRewardViewCount; }
    }

    /// <summary>
    /// The setter replaces the whole list and saves, but editing items of the returned list does
    /// not save on its own.
    /// </summary>
    public List<ShopElementSave> ShopElements
    {
        set { _shopElements = value; Save(); }
        get { return _shopElements; }
    }

    #endregion PUBLIC


    #region OVERRIDE
    public override void Init(JSONObject json)
    {
        // The list is recreated so that a second Init does not append to records that were already
        // loaded.
        _shopElements = new List<ShopElementSave>();

        _currentID = json["currentID"].AsInt;
        _currentAdsRewardViewCount = json["currentAdsRewardViewCount"].AsInt;

        var shopElements = json["shopElements"].AsArray;

        for (int i = 0; i < shopElements.Count; i++)
        {
            var e = new ShopElementSave();
            e.Init(shopElements[i].AsObject);

            _shopElements.Add(e);
        }

        Save();
    }

    public override JSONObject ToJSON()
    {
        // These keys must match the ones read in Init, or saved values load back under the wrong
        // names.
        var out_Json = new JSONObject()
        {
            {"currentID", _currentID},
            {"currentAdsRewardViewCount", _currentAdsRewardViewCount},
        };

        var shopElements = new JSONArray();

        foreach (var shopElement in _shopElements)
        {
            shopElements.Add(shopElement.ToJSON());
        }

        out_Json.Add("shopElements", shopElements);

        return out_Json;
    }

    #endregion OVERRIDE

    #region METHOD

    public ShopElementSave GetShopElementBySkin(Skin skin)
    {
        if (skin == null)
        {
            return null;
        }

        var skinId = skin.GetID();

        foreach (var element in _shopElements)
        {
            if (element._id == skinId)
            {
                return element;
            }
        }

        // A missing skin gets a new locked record. Non-free skins start with their Value and free
        // ones start at 0, so a paid skin with Value 500 starts at 500.
        int value = 0;

        if (skin.unlock_type != Skin.UNLOCK_TYPE.FREE)
        {
            value = skin.Value;
        }

        var newElement = new ShopElementSave(skinId, false, value);
        _shopElements.Add(newElement);
        Save();

        return newElement;
    }

    /// <summary>
    /// Returns 0 for an id with no record, the same result as a stored value of 0.
    /// </summary>
    public int GetValueByID(int id)
    {
        foreach (var element in _shopElements)
        {
            if (element._id == id)
            {
                return element._value;
            }
        }
        return 0;
    }

    public bool IsUnlockByID(int id)
    {
        foreach (var element in _shopElements)
        {
            if (element._id == id)
            {
                return element._unlock;
            }
        }
        return false;
    }

    /// <summary>
    /// Every record with a matching id is updated. An unknown id changes nothing, yet Save still
    /// runs.
    /// </summary>
    public void Unlock(int id)
    {
        foreach (var element in _shopElements)
        {
            if (element._id == id)
            {
                element._unlock = true;
            }
        }
        Save();
    }

    /// <summary>
    /// Adds value to each matching record, so with the default of 1 a stored 3 becomes 4. Unknown
    /// ids are skipped.
    /// </summary>
    public void IncreaseValueById(int id, int value = 1)
    {
        foreach (var element in _shopElements)
        {
            if (element._id == id)
            {
                element._value += value;
            }
        }
        Save();
    }

    #endregion METHOD

    #region ABSTRACT
    /// <summary>
    /// Only the current id is cleared here, while the ad count and the skin records keep their
    /// values.
    /// </summary>
    public override void Reset()
    {
        _currentID = 0;
    }
    #endregion ABSTRACT


    public string GetStats ()
    {
        return " currentID : " + _currentID;
    }

    /// <summary>
    /// One record per skin id, holding whether it is unlocked and an integer value, stored under
    /// the keys unlock, id and value.
    /// </summary>
    public class ShopElementSave : JSONBasedClass
    {
        public int _id;
        public bool _unlock;
        public int _value;

        public ShopElementSave() { }

        public ShopElementSave(int ID, bool UNLOCK, int VALUE)
        {
            _id = ID;
            _unlock = UNLOCK;
            _value = VALUE;
        }

        public void Init(JSONObject json)
        {
            _unlock = json["unlock"].AsBool;
            _id = json["id"].AsInt;
            _value = json["value"].AsInt;
        }

        public JSONObject ToJSON()
        {
            return new JSONObject()
            {
                {"unlock", _unlock},
                {"id", _id },
                {"value", _value }
            };
        }
    }
}
