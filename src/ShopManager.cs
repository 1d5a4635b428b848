/*
 * Game-specific shop that applies a skin to the player sprite and controller and maps challenge
 * types to score statistics.
 */
using UnityEngine;

public class ShopManager : ShopController
{
    [SerializeField] private SpriteRenderer spritePlayer;
    [SerializeField] private PlayerController playerController;

    protected override void ApplySkin(Skin newSkin)
    {
        spritePlayer.sprite = newSkin.sprite;
        playerController.SkinHasBeenChange(newSkin);
    }
    protected override int GetChallengeValueByType(int type)
    {
        switch (type)
        {
            case 1:
                return scoreManager.BestScore;

            case 2:
                return scoreManager.NbPerfect;
  
            case 3:
                return (scoreManager.NbWorldDiscover);

            // Unknown challenge types report zero progress.
            default:
                return 0;
        }
    }

    protected override int GetAdsValueByID(int ID)
    {
        // Ad-unlock progress is read from the saved shop data by ID.
        return shopSave.GetValueByID(ID);
    }
}
