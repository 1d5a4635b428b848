/*
 * Recolours every background sprite layer from a list of World palettes as the player travels
 * further, moving one stage per successful call. ChangeWorld tentatively advances currentWorld. It
 * applies that palette only if the player's distance has reached its DistanceToChange, and
 * otherwise steps back. After a switch it replays the flash and asks the shop for a skin challenge
 * tied to the world number. Start must run before ChangeWorld, because it sets countWorld and the
 * static Instance.
 */
using System;
using UnityEngine;

[Serializable]
public class World
{
    /// <summary>
    /// Player distance needed for this palette; ChangeWorld skips the palette while this is
    /// strictly greater than the distance passed in.
    /// </summary>
    public float DistanceToChange;
    public Color ColorBigMountain;
    public Color ColorGradientBigMountain;
    public Color ColorShapeBackground;
    public Color ColorBlur;
    public Color ColorMountains;
    public Color ColorGradientMountains;
    public Color ColorClouds;
    public Color ColorSky;
    public Color ColorSea;
    /// <summary>
    /// These gradients are read by position, so each needs at least as many entries as the matching
    /// renderer array (spriteGradientSea or spriteGradientSky).
    /// </summary>
    public Color[] ColorGradientSea;
    public Color[] ColorGradientSky;
}

public class BackgroundController : MonoBehaviour
{
    [SerializeField] private GameObject Flash;
    [SerializeField] private SpriteRenderer spriteBigMountain;
    [SerializeField] private SpriteRenderer spriteBlur;
    [SerializeField] private SpriteRenderer spriteSky;
    [SerializeField] private SpriteRenderer spriteSea;
    [SerializeField] private SpriteRenderer spriteGradientBigMountain;
    [SerializeField] private SpriteRenderer spriteGradientMountains;
    [SerializeField] private SpriteRenderer spriteShapeBackground;

    [SerializeField] private SpriteRenderer[] spriteMountains;
    [SerializeField] private SpriteRenderer[] spriteClouds;
    [SerializeField] private SpriteRenderer[] spriteGradientSky;
    [SerializeField] private SpriteRenderer[] spriteGradientSea;
    
    [SerializeField] private World[] worlds;
    /// <summary>
    /// Cursor that walks the gradient arrays inside ChangeWorld; it is put back to 0 after each
    /// loop so the next loop starts at the first colour.
    /// </summary>
    private int index;
    /// <summary>
    /// Highest valid worlds index, so 3 worlds give 2.
    /// </summary>
    private int countWorld;
    [HideInInspector]
    public int currentWorld;

    public static BackgroundController Instance;
    public ScoreManager scoreManager;

    private void Start()
    {
        Instance = this;
        countWorld = worlds.Length;
        countWorld--;
        currentWorld = 0;
    }

    public void ChangeWorld(float playerDistance, bool reset = false)
    {
        // The increment is undone below if the player has not gone far enough; on reset it is
        // overridden to 0.
        currentWorld++;

        if (reset)
            currentWorld = 0;

        // With 3 worlds, a call at currentWorld 2 makes it 3 and returns here without recolouring,
        // leaving currentWorld at 3.
        if (currentWorld > countWorld)
        {
            return;
        }

        World world = worlds[currentWorld];
        
        // Example: at world 0 with the next palette needing 500, a distance of 320 moves
        // currentWorld to 1 and straight back to 0.
        if (world.DistanceToChange > playerDistance)
        {
            currentWorld--;
            return;
        }
        // Turning Flash off and then on makes its disable and enable callbacks run again even if
        // it was still active.
        Flash.SetActive(false);
        Flash.SetActive(true);

        spriteBigMountain.color = world.ColorBigMountain;
        spriteShapeBackground.color = world.ColorShapeBackground;
        
        spriteBlur.color = world.ColorBlur;
        spriteSky.color = world.ColorSky;
        spriteSea.color = world.ColorSea;
        spriteGradientBigMountain.color = world.ColorGradientBigMountain;
        spriteGradientMountains.color = world.ColorGradientMountains;

        foreach (SpriteRenderer sprite in spriteMountains)
        {
            sprite.color = world.ColorMountains;
        }
        
        foreach (SpriteRenderer sprite in spriteClouds)
        {
            sprite.color = world.ColorClouds;
        }
        
        // Renderer i gets ColorGradientSky[i].
        foreach (SpriteRenderer sprite in spriteGradientSky)
        {
            sprite.color = world.ColorGradientSky[index];
            index++;
        }
        index = 0;
        foreach (SpriteRenderer sprite in spriteGradientSea)
        {
            sprite.color = world.ColorGradientSea[index];
            index++;
        }
        index = 0;

        // The query passes 3 and the 1-based world number, so reaching the second palette passes
        // 2; a returned skin triggers the unlock banner.
        Skin skin = ShopController.Instance.CheckChallengeByType(3, currentWorld + 1);
        if (skin != null)
        {
            GameController.Instance.DeployUnlockBanner(skin);
        }
    }

    public void ResetWorld()
    {
        ChangeWorld(0, true);
        // If world 0 has a DistanceToChange above 0, the reset call steps currentWorld back to -1;
        // this line restores it to 0.
        currentWorld = 0;
    }

}
