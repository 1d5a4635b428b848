// The game scene, built in code as the editor's scene file would hold it: objects, components and serialized fields.
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using PeldeLix.API.NET;
using PeldeLix.Module.CrossPromotion;
using StandIn.Engine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the game scene in code: Build makes the camera, background, UI canvas, skin shop, ball,
/// mushroom patterns, decor and controllers, then connects them by assigning named serialized
/// fields through Set. The static fields keep handles that other code reads after Build has run.
/// Sliding is cleared at the start of each Build, so a rebuilt scene does not keep panels from the
/// previous one. Several button callbacks capture locals such as gc, endGame and element that are
/// still null when the lambda is made and are assigned further down, so those clicks only work once
/// Build has returned. The helpers at the end give every object the same defaults for parenting,
/// position and active state.
/// </summary>
public static class GameScene
{
    // What the printer looks at.
    public static Transform Canvas, Particles;
    public static GameObject GameUi;
    public static Rigidbody2D Ball;
    public static SpriteRenderer BallSprite;
    public static readonly Dictionary<GameObject, Animator> Sliding = new Dictionary<GameObject, Animator>();

    // Mushroom layout inside a pattern (x from the pattern's start trigger): heights vary, spacing 3.5.
    static readonly float[] X = { 4.2f, 7.7f, 11.2f, 14.7f };

    public static void Build()
    {
        // Sliding is static, so without this a second Build would still hold animators of panels
        // from an earlier scene.
        Sliding.Clear();

        GameObject cam = Make("Main Camera", null, 0, 0);
        // The camera sits at z -10 so that it is in front of the scene's objects, which Make
        // places at z 0.
        cam.transform.position = new Vector3(0, 0, -10);
        Camera camera = cam.AddComponent<Camera>();
        camera.orthographicSize = 10;
        ProCamera2D pro = cam.AddComponent<ProCamera2D>();
        ProCamera2DShake shake = cam.AddComponent<ProCamera2DShake>();
        ProCamera2DZoomToFitTargets fit = cam.AddComponent<ProCamera2DZoomToFitTargets>();
        ProCamera2DNumericBoundaries bounds = cam.AddComponent<ProCamera2DNumericBoundaries>();
        // The BottomLimit object that carries the water is placed at y -6, one unit below this
        // lower edge.
        bounds.BottomBoundary = -5;

        Background();

        // ---- UI ----
        Canvas = Make("Canvas", null, ui: true).AddComponent<Canvas>().transform;
        // Left null on purpose: the Play, Settings, Vibrate, Pause and Resume lambdas capture the
        // variable, not its value, so they call the GameController assigned further down; a click
        // before that assignment would throw a NullReferenceException.
        GameController gc = null;
        Text coins = Label("Coins", Canvas, "0");
        Animator coinsAnimator = coins.gameObject.AddComponent<Animator>();

        GameObject menu = Make("Menu", Canvas, ui: true);
        MenuController menuController = menu.AddComponent<MenuController>();
        Text best = Label("BestScore", menu.transform, "0");
        Btn("Play", menu.transform, () => gc.Init());
        GameObject shopPanel = Make("ShopPanel", Canvas, ui: true);
        Animator shopAnimator = Slide(shopPanel);
        // The shop opens by setting the animator bool "Open" to true; the Close button inside the
        // panel sets it back to false.
        Button shopButton = Btn("Shop", menu.transform, () => shopAnimator.SetBool("Open", true));
        // The badge starts hidden inside the Shop button and is later handed to the ShopManager as
        // skinAvailableBadge.
        GameObject badge = Picture("SkinAvailable", shopButton.transform, null, false).gameObject;
        Btn("Hub", menu.transform, () => menuController.ShowHub());
        Btn("Settings", menu.transform, () => gc.OpenSettings());
        GameObject settings = Make("SettingsPanel", menu.transform, ui: true);
        Animator settingsAnimator = Slide(settings);
        Button vibrate = Btn("Vibrate", settings.transform, () => gc.ClickOnVibrate());
        Image vibrateIcon = vibrate.gameObject.AddComponent<Image>();
        GameObject chest = Make("Chest", Canvas, ui: true, active: false);
        // The three listeners run in order: the menu is hidden, then the chest is switched off and
        // on again, so it passes through disable and enable even when it was already active.
        Button gift = Btn("Gift", menu.transform, () => menu.SetActive(false), () => chest.SetActive(false), () => chest.SetActive(true));
        Animator giftButtonAnimator = gift.gameObject.AddComponent<Animator>();
        Text giftTimer = Label("GiftTimer", gift.transform);
        GameObject nextGift = Label("NextGift", gift.transform, "NEXT GIFT IN").gameObject;
        CrossPromotionBanner banner = Make("CrossPromoBanner", menu.transform, ui: true).AddComponent<CrossPromotionBanner>();
        GameObject popUpObject = Make("CrossPromoPopUp", menu.transform, ui: true);
        CrossPromotionPopUp popUp = popUpObject.AddComponent<CrossPromotionPopUp>();
        GameObject promoPanel = Make("PromoPanel", popUpObject.transform, ui: true);
        // Closing the promo only deactivates the popup's root object, which also hides PromoPanel
        // beneath it.
        GameObject closePromo = Btn("ClosePromo", popUpObject.transform, () => popUpObject.SetActive(false)).gameObject;

        // The in-game UI starts inactive and is kept in GameUi so that other code can reach it
        // after Build has finished.
        GameUi = Make("Game", Canvas, ui: true, active: false);
        Transform g = GameUi.transform;
        Text score = Label("Score", g, "0");
        GameObject pause = Btn("Pause", g, () => gc.PauseMenu()).gameObject;
        GameObject panelPause = Make("PanelPause", g, ui: true, active: false);
        Btn("Resume", panelPause.transform, () => gc.ReturnToGame());
        Text multiplier = Label("Multiplier", g, "", false);
        GameObject feedback = Make("Feedback", g, ui: true, active: false);
        Text comboMessage = Label("ComboMessage", feedback.transform);
        Text combo = Label("Combo", feedback.transform);
        Animator comboAnimator = combo.gameObject.AddComponent<Animator>();
        Text endScore = Label("EndScore", g, "", false);
        GameObject newRecord = Label("NewRecord", g, "NEW BEST!", false).gameObject;
        GameObject tutoContinue = Label("TutoContinue", g, "TAP TO DIVE", false).gameObject;
        GameObject tutoSlowMo = Label("TutoSlowMo", g, "TAP NOW TO DIVE ON THE MUSHROOM", false).gameObject;
        GameObject tutoTrait = Make("TutoTrait", g, ui: true, active: false);
        GameObject endPanel = Make("EndGamePanel", g, ui: true, active: false);
        Image countdown = Picture("Countdown", endPanel.transform, null);
        // Null here for the same reason as gc: Continue and NoThanks call the EndGameManager that
        // is added to endPanel further down.
        EndGameManager endGame = null;
        Btn("Continue", endPanel.transform, () => endGame.Continue());
        GameObject noThanks = Btn("NoThanks", endPanel.transform, () => endGame.NoThanks()).gameObject;

        GameObject newSkinBanner = Make("BannerNewSkin", g, ui: true, active: false);
        Animator achievement = newSkinBanner.AddComponent<Animator>();
        Image newSkin = Picture("NewSkin", newSkinBanner.transform, null);
        Text newSkinText = Label("NewSkinText", newSkinBanner.transform);

        Animator giftAnimator = chest.AddComponent<Animator>();
        GameObject explosion = Make("CoinsExplosion", chest.transform, ui: true, active: false);
        Text coinsWon = Label("CoinsWon", chest.transform, "", false);
        // Fade is created last under the canvas, so it is the canvas's final child.
        Animator fade = Make("Fade", Canvas, ui: true, active: false).AddComponent<Animator>();

        // ---- The skin shop (its elements start before the GameController) ----
        ShopManager shop = shopPanel.AddComponent<ShopManager>();
        Btn("Close", shopPanel.transform, () => shopAnimator.SetBool("Open", false));
        // Classic is the only skin created unlocked, and its sprite is also the one the ball
        // starts with.
        Skin classic = MakeSkin<Skin>(0, "Classic", 0, 0, "CLASSIC", true);
        // MakeSkin takes the id, name, type, value and description; the three challenge skins use
        // types 1 to 3 with values 10, 5 and 2, which match the numbers in their descriptions.
        var skins = new List<Skin>
        {
            classic,
            MakeSkin<SkinCoin>(1, "Lava", 0, 100, "LAVA"),
            MakeSkin<SkinRewarded>(2, "Ice", 0, 2, "ICE"),
            MakeSkin<SkinPremium>(3, "Ultra", 0, 0, "ULTRA BALL"),
            MakeSkin<SkinChallenge>(4, "Star", 1, 10, "SCORE 10"),
            MakeSkin<SkinChallenge>(5, "Perfect", 2, 5, "5 PERFECTS"),
            MakeSkin<SkinChallenge>(6, "Explorer", 3, 2, "WORLD 2"),
        };
        var elements = new List<ShopElement>();
        foreach (Skin skin in skins)
        {
            // Declared before the button so that the click lambda captures it; it is assigned two
            // lines below, before any click can happen.
            ShopElement element = null;
            Button b = Btn("Skin-" + skin.name, shopPanel.transform, () => shop.ClickOnElement(element));
            Transform t = b.transform;
            element = b.gameObject.AddComponent<ShopElement>();
            element.skin = skin;
            element.sprite = Picture("Picture", t, null);
            // Free and premium skins get no price label, so textPrice is null for Classic and
            // Ultra and set for every other skin.
            element.textPrice = skin.unlock_type == Skin.UNLOCK_TYPE.FREE || skin.unlock_type == Skin.UNLOCK_TYPE.PREMIUM ? null : Label("Price", t);
            element.LockPart = Make("Lock", t, ui: true);
            element.selectedImage = Picture("Selected", t, null, false);
            element.Selected = element.selectedImage.gameObject;
            // Both selection colours are written to every element; the green one is for unlocked
            // skins and the grey one for locked skins.
            element.selectedColorUnlock = new Color(0.2f, 0.9f, 0.3f);
            element.selectedColorLock = new Color(0.6f, 0.6f, 0.6f);
            elements.Add(element);
        }

        // ---- The game ----
        gc = Make("GameController", null).AddComponent<GameController>();

        GameObject ballObject = Make("Player", null);
        Ball = ballObject.AddComponent<Rigidbody2D>();
        // A gravity scale of 0 means the physics engine never pulls the ball down; any motion it
        // has comes from code.
        Ball.gravityScale = 0;
        ballObject.AddComponent<CircleCollider2D>().radius = 0.5f;
        PlayerController player = ballObject.AddComponent<PlayerController>();
        GameObject visual = Make("Visual", ballObject.transform);
        BallSprite = visual.AddComponent<SpriteRenderer>();
        // This is the same skin that is given to the player as "skin" below, so the ball's sprite
        // and its skin agree at start.
        BallSprite.sprite = classic.sprite;
        Particles = Make("Particles", ballObject.transform).transform;
        // An instance of the Classic particle prefab goes under Particles; SetParent with false
        // keeps its local position at zero.
        GameObject fx = ParticlePrefab("Classic");
        fx.transform.SetParent(Particles, false);
        GameObject fadeSprite = Make("FadeSprite", ballObject.transform);
        GameObject effects = Make("Effects", null);
        // Combo(fx, i) reads the i-th child, which ParticlePrefab creates as Combo1 to Combo4 in
        // that order, so the indexes 0 to 3 match tiers 1 to 4.
        Set(player, ("particleSystemCombo1", Combo(fx, 0)), ("particleSystemCombo2", Combo(fx, 1)),
            ("particleSystemCombo3", Combo(fx, 2)), ("particleSystemCombo4", Combo(fx, 3)), ("skin", classic),
            ("fireBall", Make("FireBall", ballObject.transform, active: false)),
            ("HammerEffects", Make("Hammer", effects.transform, active: false)),
            ("trail", Make("Trail", ballObject.transform, active: false)),
            ("FxDive1", Pool("FxDive1", effects)), ("FxDive2", Pool("FxDive2", effects)),
            ("FxDive3", Pool("FxDive3", effects)), ("FxDive4", Pool("FxDive4", effects)),
            ("fadeSprite", fadeSprite.AddComponent<SpriteRenderer>()), ("playerRigidBody", Ball),
            ("PlayerVisual", visual.transform), ("ParticlesSystems", Particles.gameObject), ("minForce", 1.5f));

        // Two patterns on one kinematic body: their start triggers reach the PatternController;
        // every mushroom and coin has its own body, so its contacts stay its own.
        GameObject map = Make("Map", null);
        // Kinematic, so neither gravity nor collisions move the map; only code can move it.
        map.AddComponent<Rigidbody2D>().isKinematic = true;
        PatternController patterns = map.AddComponent<PatternController>();
        var lights = new List<GameObject>();
        Transform[] list1 = Pattern("Pattern1", map.transform, -1, player, lights, out CoinsManager coins1);
        // The second pattern starts 2.2 after the last mushroom of the first: that mushroom lies
        // at -1 + 14.7 = 13.7, so Pattern2 is placed at 15.9, and the same 2.2 is given to the
        // PatternController as distBetweenPattern.
        Transform[] list2 = Pattern("Pattern2", map.transform, list1[3].position.x + 2.2f, player, lights, out CoinsManager coins2);
        // The second mushroom of the first pattern is made golden; the same transform is given to
        // the GameController as GoldenMushroom.
        Host.Set(list1[1].GetComponent<MushroomController>(), "_isGolden", true);

        // The start: two onboarding layouts under the ball, a few coins on the first bounce.
        GameObject begin0 = Make("Begin0", null);
        Mushroom("Start", begin0.transform, 0, -2, player);
        // Begin1 starts inactive; both starting layouts are given to the OnBoardingController at
        // the end of Build.
        GameObject begin1 = Make("Begin1", null, active: false);
        Mushroom("StartWide", begin1.transform, 0, -2, player).transform.localScale = new Vector3(1.5f, 1, 1);
        // The start coins have no parent, so their positions are in world space, just above the
        // start mushroom at (0, -2).
        CoinsManager coins3 = Coins("StartCoins", null, new Vector3(1.2f, 0.5f), new Vector3(2f, 1.1f));

        // One row array is shared as both patternToTest and patternSimple, so a change to one also
        // shows in the other.
        Vector3[] simple = Row(-2.5f, -1.5f, -2f, -1f);
        Set(patterns, ("playerController", player), ("pattern1", list1[0].parent), ("pattern2", list2[0].parent),
            ("distBetweenPattern", 2.2f), ("lastMushroom1", list1[3]), ("lastMushroom2", list2[3]),
            ("coinsManager1", coins1), ("coinsManager2", coins2), ("coinsManager3", coins3),
            ("listMushroom1", list1), ("listMushroom2", list2), ("patternToTest", simple), ("patternSimple", simple),
            ("patternIntermediaire", new[] { Layout(1, -2.5f, -1.5f, -2f, -1f), Layout(1, -2f, -2.5f, -1.5f, -1f) }),
            ("patternHard", new[] { Layout(1.5f, -3f, -1f, -2.5f, -0.5f), Layout(1.5f, -2.5f, -0.5f, -3f, -1f) }),
            ("patternVeryHard", new[] { Layout(2f, -3f, 0f, -3f, -0.5f) }),
            ("lightsMushroom", lights.ToArray()), ("lightPlayer", Make("PlayerLight", ballObject.transform)),
            ("sizeFloors", new[] { Floor(40, 0.8f, 1f), Floor(100, 0.6f, 0.8f) }));

        // Slow motion: a trigger on the first bounce, above the first mushroom of the first pattern.
        GameObject slowMoObject = Make("SlowMo", null, list1[0].position.x + 0.4f, 1.5f);
        // A thin 0.2-wide trigger, 5 units tall, that spans y -1 to 4 around its centre at (3.6,
        // 1.5), which is 0.4 past the first mushroom at -1 + 4.2 = 3.2.
        Box(slowMoObject, 0.2f, 5, true);
        SlowMoController slowMo = slowMoObject.AddComponent<SlowMoController>();
        Set(slowMo, ("ScoreToReset", 10), ("enableSlowMo", true), ("Tuto", tutoSlowMo), ("TutoTrait", tutoTrait), ("player", player));

        // The scrolling decor and the water that ends a run, following the ball along x.
        GameObject bottom = Make("BottomLimit", null, 0, -6);
        // BottomLimitCamera is given the ball's transform, and the water, mountains and bird are
        // children of this object, so they move along with it.
        Set(bottom.AddComponent<BottomLimitCamera>(), ("_playerTransform", ballObject.transform));
        GameObject water = Make("Water", bottom.transform);
        // A 60 by 2 trigger centred on y -6, so it spans y -7 to -5 over a width of 60.
        Box(water, 60, 2, true);
        // The GameOver component on the water gets its end panel at the end of Build, once that
        // panel has its EndGameManager.
        GameOver gameOver = water.AddComponent<GameOver>();
        Set(water.AddComponent<WaterController>(), ("playerRigidbody", Ball), ("speed", 1f),
            ("waveTransf", Make("Waves", water.transform).transform), ("wavesSize", 5f));
        GameObject mountains = Make("Mountains", bottom.transform, 0, 3);
        Set(mountains.AddComponent<MountainController>(), ("playerRigidbody", Ball), ("speed", 0.1f),
            ("mountainTransf", Make("MountainLayer", mountains.transform).transform), ("xToReset", 22.5f));
        // The bird starts at (-12, 14) and is given 14 and -14 as its reset and return x values.
        Set(Make("Bird", bottom.transform, -12, 14).AddComponent<BirdController>(), ("speed", 1.5f), ("xToReset", 14f), ("xToGoBack", -14f));

        GameObject tiers = Make("Tiers", null);
        // The four tier heights 3, 5, 7 and 9 are assigned directly as fields of the controller,
        // not through Set.
        gc.hauteurPallier1 = 3;
        gc.hauteurPallier2 = 5;
        gc.hauteurPallier3 = 7;
        gc.hauteurPallier4 = 9;
        // Every named field of the GameController is set here after all the objects it points to
        // exist; GoldenMushroom and patternController refer to objects built above.
        Set(gc, ("Game", GameUi), ("Menu", menu), ("PanelPause", panelPause), ("ButtonPause", pause),
            ("BonusHauteur", multiplier.gameObject), ("DeadLine", Make("DeadLine", null, active: false)),
            ("NewRecord", newRecord), ("textMessageFeedBack", feedback), ("textCoinsExplosion", coinsWon.gameObject),
            ("fadeGameObject", fade), ("Tuto", tutoContinue), ("BannerNewSkin", newSkinBanner),
            ("CollectibleExplosion", explosion), ("vibrateIcon", vibrateIcon), ("NewSkin", newSkin),
            ("vibrateOn", Art("vibrate-on")), ("vibrateOff", Art("vibrate-off")), ("TextEndScore", endScore),
            ("textBestScore", best), ("textCoins", coins), ("textBonusHauteur", multiplier),
            ("textMessageCombo", comboMessage), ("textCombo", combo), ("scoreText", score), ("textNewSkin", newSkinText),
            ("colorTextPerfect", new Color(1f, 0.85f, 0.1f)), ("colorTextMessageCombo", new Color(1f, 0.4f, 0.7f)),
            ("textComboAnimator", comboAnimator), ("textCoinsAnimator", coinsAnimator),
            ("Pallier1", Make("Tier1", tiers.transform).transform), ("Pallier2", Make("Tier2", tiers.transform).transform),
            ("Pallier3", Make("Tier3", tiers.transform).transform), ("Pallier4", Make("Tier4", tiers.transform).transform),
            ("cameraPro", camera), ("proCamera2D", pro), ("proCamera2DShake", shake), ("cameraFitTargets", fit),
            ("cameraNumericBoundaries", bounds), ("MapControllerTransf", map.transform), ("GoldenMushroom", list1[1]),
            ("playerController", player), ("patternController", patterns), ("AchievementAnimator", achievement),
            ("SettingsAnimator", settingsAnimator), ("GiftAnimator", giftAnimator));

        // From here on the Continue and NoThanks lambdas made earlier have a target.
        endGame = endPanel.AddComponent<EndGameManager>();
        Set(endGame, ("imgToFill", countdown), ("NoThanksText", noThanks));
        Set(gameOver, ("PanelEndGame", endPanel));

        Counter counter = menu.AddComponent<Counter>();
        // The waits between gifts are in milliseconds: 5 * 60000 = 300000 for 5 minutes, then 30
        // and 120 minutes.
        Set(counter, ("msToWaitByState", new float[] { 5 * 60000, 30 * 60000, 120 * 60000 }), ("rewardButton", gift),
            ("textNext", nextGift), ("textCoinsExplosion", coinsWon), ("rewardTimer", giftTimer),
            ("textWhenReady", "READY!"), ("rewardButtonAnimator", giftButtonAnimator));
        // The counter is given to the GameController in a second Set because it only exists after
        // the first Set.
        Set(gc, ("counter", counter));
        Set(chest.AddComponent<OpenChest>(), ("Menu", menu));

        // The shop gets the list of elements built in the loop above, along with the ball's
        // SpriteRenderer so that it can change the ball's look.
        Set(shop, ("shopElements", elements), ("premiumProductId", "com.peldelix.mushroomdive.ultraball"),
            ("skinAvailableBadge", badge), ("spritePlayer", BallSprite), ("playerController", player));

        // The onboarding receives both starting layouts and the single slow-motion controller.
        Set(Make("OnBoarding", null).AddComponent<OnBoardingController>(),
            ("begins", new[] { begin0, begin1 }), ("slowMoControllers", new[] { slowMo }));
        Make("Patcher", null).AddComponent<Patcher>();

        Set(banner, ("AdsType", CROSSPROMOTION_TYPE.BANNER), ("Image", banner.GetComponent<Image>()), ("Button", banner.GetComponent<Button>()));
        Set(popUp, ("AdsType", CROSSPROMOTION_TYPE.POPUP), ("Image", popUp.GetComponent<Image>()), ("Button", popUp.GetComponent<Button>()),
            ("Panel", promoPanel), ("CrossButton", closePromo));
    }

    // ---- Parts ----

    static void Background()
    {
        // Every background layer is a child of this root, and the BackgroundController is added to
        // the root itself.
        GameObject root = Make("Background", null);
        Transform t = root.transform;
        SpriteRenderer Layer(string name) => Make(name, t).AddComponent<SpriteRenderer>();
        // Layers numbers its children from 1: Layers("Mountain", 2) makes Mountain1 and Mountain2.
        SpriteRenderer[] Layers(string name, int n)
        {
            var list = new SpriteRenderer[n];
            for (int i = 0; i < n; i++) list[i] = Layer(name + (i + 1));
            return list;
        }
        BackgroundController background = root.AddComponent<BackgroundController>();
        Set(background, ("Flash", Make("Flash", t, active: false)), ("spriteBigMountain", Layer("BigMountain")),
            ("spriteBlur", Layer("Blur")), ("spriteSky", Layer("Sky")), ("spriteSea", Layer("Sea")),
            ("spriteGradientBigMountain", Layer("BigMountainGradient")), ("spriteGradientMountains", Layer("MountainsGradient")),
            ("spriteShapeBackground", Layer("Shape")), ("spriteMountains", Layers("Mountain", 2)),
            ("spriteClouds", Layers("Cloud", 2)), ("spriteGradientSky", Layers("SkyGradient", 3)),
            ("spriteGradientSea", Layers("SeaGradient", 3)),
            ("worlds", new[] { MakeWorld(0, 0.55f), MakeWorld(40, 0.35f), MakeWorld(100, 0.15f), MakeWorld(200, 0.85f) }));
    }

    /// <summary>
    /// Each colour is c(v) = (hue, v, 1 - hue); with hue 0.55, c(0.3) is (0.55, 0.3, 0.45), and the
    /// four worlds start at distances 0, 40, 100 and 200.
    /// </summary>
    static World MakeWorld(float distance, float hue)
    {
        Color c(float v) => new Color(hue, v, 1 - hue);
        return new World
        {
            DistanceToChange = distance, ColorBigMountain = c(0.3f), ColorGradientBigMountain = c(0.35f),
            ColorShapeBackground = c(0.4f), ColorBlur = c(0.45f), ColorMountains = c(0.5f),
            ColorGradientMountains = c(0.55f), ColorClouds = c(0.9f), ColorSky = c(0.8f), ColorSea = c(0.2f),
            ColorGradientSea = new[] { c(0.2f), c(0.25f), c(0.3f) }, ColorGradientSky = new[] { c(0.8f), c(0.85f), c(0.9f) },
        };
    }

    // A pattern: its start trigger at the pattern's origin, four mushrooms, coins above the third.
    static Transform[] Pattern(string name, Transform map, float x, PlayerController player, List<GameObject> lights, out CoinsManager coins)
    {
        // The pattern's root sits at x on the map with y 0, so the mushrooms' positions are
        // relative to it.
        GameObject root = Make(name, map, x, 0);
        GameObject start = Make(name + "-Start", root.transform);
        // The start trigger is 66 tall with its centre raised by 27, so it spans y -6 to 60
        // relative to the pattern.
        Box(start, 0.2f, 66, true).offset = new Vector2(0, 27);
        var list = new Transform[X.Length];
        Vector3[] row = Row(-2.5f, -1.5f, -2f, -1f);
        for (int i = 0; i < list.Length; i++)
        {
            // The name "Pattern1" becomes "P1-M1" to "P1-M4".
            GameObject m = Mushroom(name.Replace("Pattern", "P") + "-M" + (i + 1), root.transform, row[i].x, row[i].y, player);
            // Each mushroom gets an inactive Light child, and one shared list collects them from
            // both patterns for the PatternController.
            lights.Add(Make("Light", m.transform, active: false));
            list[i] = m.transform;
        }
        // The coins sit 1.5, 2.5 and 3.5 above the third mushroom and are children of it, so they
        // move when it moves.
        coins = Coins("Coins", list[2], new Vector3(0, 1.5f), new Vector3(0, 2.5f), new Vector3(0, 3.5f));
        return list;
    }

    // A mushroom: a solid cap and, just above its centre, the narrow trigger of a perfect landing.
    static GameObject Mushroom(string name, Transform parent, float x, float y, PlayerController player)
    {
        GameObject m = Make(name, parent, x, y);
        m.AddComponent<Rigidbody2D>().isKinematic = true;
        // The perfect trigger is 0.2 by 0.4 and raised by 0.5, so it covers y 0.3 to 0.7, starting
        // where the solid 0.6-high cap (y -0.3 to 0.3) ends.
        Box(m, 0.2f, 0.4f, true).offset = new Vector2(0, 0.5f);
        Box(m, 2.4f, 0.6f, false);
        Animator animator = m.AddComponent<Animator>();
        Set(m.AddComponent<MushroomController>(), ("playerController", player), ("mushroomAnimator", animator));
        return m;
    }

    static CoinsManager Coins(string name, Transform parent, params Vector3[] at)
    {
        GameObject root = Make(name, parent);
        var coins = new GameObject[at.Length];
        // Each coin gets its own kinematic body and a trigger circle of radius 0.3; an empty at
        // gives a manager with an empty array.
        for (int i = 0; i < at.Length; i++)
        {
            coins[i] = Make("Coin" + (i + 1), root.transform, at[i].x, at[i].y);
            coins[i].AddComponent<Rigidbody2D>().isKinematic = true;
            CircleCollider2D circle = coins[i].AddComponent<CircleCollider2D>();
            circle.radius = 0.3f;
            circle.isTrigger = true;
            coins[i].AddComponent<CoinController>();
        }
        CoinsManager manager = root.AddComponent<CoinsManager>();
        Set(manager, ("Coins", coins));
        return manager;
    }

    static Vector3[] Row(params float[] heights)
    {
        var row = new Vector3[X.Length];
        // heights must hold at least X.Length values, or the loop throws an
        // IndexOutOfRangeException; any extra values are ignored.
        for (int i = 0; i < row.Length; i++) row[i] = new Vector3(X[i], heights[i], 0);
        return row;
    }

    /// <summary>
    /// The lift is stored as maxChampiHauteur next to the row of heights.
    /// </summary>
    static Pattern Layout(float lift, params float[] heights) => new Pattern { pattern = Row(heights), maxChampiHauteur = lift };

    static SizeMushroomFloor Floor(float distance, float min, float max) =>
        new SizeMushroomFloor { distance = distance, scaleMushroomMin = new Vector2(min, 1), scaleMushroomMax = new Vector2(max, 1) };

    static T MakeSkin<T>(int id, string name, int type, int value, string description, bool unlocked = false) where T : Skin
    {
        // ID and Name are set through Host.Set, while the other fields are assigned directly.
        T skin = ScriptableObject.CreateInstance<T>();
        skin.name = name;
        Host.Set(skin, "ID", id);
        Host.Set(skin, "Name", name);
        skin.type = type;
        skin.Value = value;
        skin.Description = description;
        skin.Unlock = unlocked;
        // The sprite name comes from the lowercased skin name, so "Lava" gives "ball-lava".
        skin.sprite = Art("ball-" + name.ToLowerInvariant());
        // Host.Prefab is given a builder that makes the skin's four-system particle object.
        skin.prefabParticleSystems = Host.Prefab(() => ParticlePrefab(name));
        return skin;
    }

    // A skin's particles: four systems, one per height tier.
    static GameObject ParticlePrefab(string name)
    {
        GameObject fx = new GameObject("FX_" + name);
        // The children are created in the order Combo1 to Combo4, and Combo relies on that order.
        for (int i = 1; i <= 4; i++) Make("Combo" + i, fx.transform).AddComponent<ParticleSystem>();
        return fx;
    }

    static ParticleSystem Combo(GameObject fx, int i) => fx.transform.GetChild(i).GetComponent<ParticleSystem>();

    static GameObject[] Pool(string name, GameObject parent)
    {
        var pool = new GameObject[3];
        // Three inactive objects, named name-0 to name-2.
        for (int i = 0; i < 3; i++) pool[i] = Make(name + "-" + i, parent.transform, active: false);
        return pool;
    }

    // ---- Plain building blocks ----

    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, bool ui = false, bool active = true)
    {
        // A UI object gets its RectTransform when it is created; the position is set after
        // parenting, so x and y are relative to the parent, and the active state is applied last.
        GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent, string text = "", bool active = true)
    {
        Text label = Make(name, parent, ui: true, active: active).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Image Picture(string name, Transform parent, Sprite sprite, bool active = true)
    {
        Image image = Make(name, parent, ui: true, active: active).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    // A button whose persistent calls are the given ones, in order.
    static Button Btn(string name, Transform parent, params UnityAction[] calls)
    {
        Button button = Make(name, parent, ui: true).AddComponent<Button>();
        // The calls run in array order when the button is clicked.
        foreach (UnityAction call in calls) button.onClick.AddListener(call);
        return button;
    }

    // A panel that its Animator slides in and out with the bool "Open".
    static Animator Slide(GameObject panel)
    {
        Animator animator = panel.AddComponent<Animator>();
        // The indexer overwrites an existing entry, so sliding the same panel twice keeps only the
        // latest animator.
        Sliding[panel] = animator;
        return animator;
    }

    static BoxCollider2D Box(GameObject go, float w, float h, bool trigger)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.isTrigger = trigger;
        return box;
    }

    static Sprite Art(string name)
    {
        // A blank 4 by 4 texture with a centred pivot; the sprite's name is what tells one sprite
        // from another.
        Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static void Set(object target, params (string field, object value)[] fields)
    {
        // Each name and value pair is handed to Host.Set in order, so a later pair for the same
        // field overwrites an earlier one.
        foreach (var (field, value) in fields) Host.Set(target, field, value);
    }
}
