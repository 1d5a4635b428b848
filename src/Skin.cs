/*
 * Skin is a ScriptableObject asset describing a player look and how it unlocks. Each subclass only
 * sets unlock_type in its constructor, so an asset created from that subclass's menu entry carries
 * the matching unlock way.
 */
using UnityEngine;

public class Skin : ScriptableObject
{
    /// <summary>
    /// ADS is the value that SkinRewarded assets carry.
    /// </summary>
    public enum UNLOCK_TYPE { FREE, COINS, PREMIUM, CHALLENGE, ADS }

    [SerializeField] private int ID;
    [SerializeField] private new string Name;
    public int type = 1;
    /// <summary>
    /// Set by the subclass constructors rather than in the Inspector.
    /// </summary>
    [HideInInspector] public UNLOCK_TYPE unlock_type;
    public string Description;
    public int Value;
    public Sprite sprite;
    public bool Unlock;
    public GameObject prefabParticleSystems;
    public Animator animator1;
    public Animator animator2;

    public int GetID()
    {
        return ID;
    }
}


[CreateAssetMenu(fileName = "SkinCoin", menuName = "Skins/SkinCoin")]
public class SkinCoin : Skin
{
    public SkinCoin()
    {
        unlock_type = UNLOCK_TYPE.COINS;
    }
}

[CreateAssetMenu(fileName = "SkinPremium", menuName = "Skins/SkinPremium")]
public class SkinPremium : Skin
{
    public SkinPremium()
    {
        unlock_type = UNLOCK_TYPE.PREMIUM;
    }
}

[CreateAssetMenu(fileName = "SkinChallenge", menuName = "Skins/SkinChallenge")]
public class SkinChallenge : Skin
{
    public SkinChallenge()
    {
        unlock_type = UNLOCK_TYPE.CHALLENGE;
    }
}

[CreateAssetMenu(fileName = "SkinRewarded", menuName = "Skins/SkinRewarded")]
public class SkinRewarded : Skin
{
    public SkinRewarded()
    {
        unlock_type = UNLOCK_TYPE.ADS;
    }
}
