/*
 * Runs one session of the game and the menus around it. Start restores the saved score, shop and
 * purchase modules, sets up ads and vibration from remote tests, and fills the menu texts; Init
 * then starts a run. During play FixedUpdate turns the player's height into a tier multiplier,
 * ShowMultiplicator arms it for the next landing, and AddToScore uses it up when a bounce is
 * scored. On death ResumeSession offers one continue per run, or LaunchGameOver runs GameOver,
 * which saves results, waits, calls ResetGame, may show an interstitial and then calls
 * ReturnToMainMenu. Other scripts reach it through the static Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Com.LuisPedroFonseca.ProCamera2D;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.AdsCenter;
using PeldeLix.Module.AnalyticsModule;
using PeldeLix.Module.Cache;
using PeldeLix.Module.Rank;
using PeldeLix.Module.SaveModule;
using PeldeLix.Tools.Extensions;
using PeldeLix.Tools.Unity;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    #region Serializable Propertys

    [Header("GameObject")]
    [Space]
    [SerializeField]
    private GameObject
        Game;

    /// <summary>
    /// Several of these (BonusHauteur, textMessageFeedBack, textCoinsExplosion) are switched off
    /// and on again to replay whatever they play when enabled; NewRecord stays visible after a new
    /// best until ReturnToMainMenu hides it.
    /// </summary>
    [SerializeField]
    private GameObject
        Menu,
        PanelPause,
        ButtonPause,
        BonusHauteur,
        DeadLine,
        NewRecord,
        textMessageFeedBack,
        textCoinsExplosion;

    /// <summary>
    /// Activated in GameOver and sent the "Out" trigger before the menu returns; Init hides it
    /// again.
    /// </summary>
    [SerializeField]
    private Animator
        fadeGameObject;

    [SerializeField]
    private GameObject
        Tuto,
        BannerNewSkin,
        CollectibleExplosion;

    [Header("Image")]
    [Space]
    [SerializeField]
    private Image
        vibrateIcon;

    [SerializeField]
    private Image
        NewSkin;

    [SerializeField]
    private Sprite
        vibrateOn;

    [SerializeField]
    private Sprite
        vibrateOff;

    [Header("Text")]
    [Space]
    [SerializeField]
    private Text
        TextEndScore;

    [SerializeField]
    private Text
        textBestScore,
        textCoins,
        textBonusHauteur,
        textMessageCombo,
        textCombo,
        scoreText,
        textNewSkin;

    [SerializeField]
    private Color
        colorTextPerfect;

    [SerializeField]
    private Color
        colorTextMessageCombo;

    [SerializeField]
    private Animator
        textComboAnimator;

    [SerializeField]
    private Animator
        textCoinsAnimator;

    /// <summary>
    /// Marker transforms that Start moves to the matching hauteurPallier heights, so changing a
    /// threshold in the inspector also moves its marker.
    /// </summary>
    [Header("Pallier")]
    [Space]
    [SerializeField]
    private Transform
        Pallier1;

    [SerializeField]
    private Transform
        Pallier2;

    [SerializeField]
    private Transform
        Pallier3;

    [SerializeField]
    private Transform
        Pallier4;

    /// <summary>
    /// Multiplier for each height tier; below hauteurPallier1 the multiplier is 1. The haptic
    /// switch in AddToScore checks the values 4 and 5, which are the defaults of tiers 3 and 4.
    /// </summary>
    [SerializeField]
    private int
        bonusPallier1 = 2,
        bonusPallier2 = 3,
        bonusPallier3 = 4,
        bonusPallier4 = 5;

    /// <summary>
    /// Height thresholds on the world Y axis, checked in ascending order by FixedUpdate; they must
    /// keep increasing or the later tiers cannot be reached.
    /// </summary>
    public float
        hauteurPallier1 = 12.5f,
        hauteurPallier2 = 25f,
        hauteurPallier3 = 37.5f,
        hauteurPallier4 = 47.5f;

    [Header("Camera")]
    [Space]
    [SerializeField]
    private Camera
        cameraPro;

    [SerializeField]
    private ProCamera2D
        proCamera2D;

    [SerializeField]
    private ProCamera2DShake
        proCamera2DShake;

    [SerializeField]
    private ProCamera2DZoomToFitTargets
        cameraFitTargets;

    [SerializeField]
    private ProCamera2DNumericBoundaries
        cameraNumericBoundaries;

    /// <summary>
    /// Pause in GameOver between showing the end score and calling ResetGame.
    /// </summary>
    [SerializeField]
    private float
        timeBeforeReset = .5f;

    [Header("Other")]
    [Space]
    [SerializeField]
    private Transform
        MapControllerTransf;

    [SerializeField]
    private Transform
        GoldenMushroom;

    [SerializeField]
    private PlayerController
        playerController;

    [SerializeField]
    private PatternController
        patternController;

    [SerializeField]
    private Counter
        counter;

    [SerializeField]
    private Animator
        AchievementAnimator;

    [SerializeField]
    private Animator
        SettingsAnimator;

    [SerializeField]
    private Animator
        GiftAnimator;

    [SerializeField]
    private float
        delayBetweenInterstitial = 30;

    [SerializeField]
    private int
        nbGameBetweenInterstitial = 3;

    #endregion

    /// <summary>
    /// _gameStarted is set by Init and cleared by GameOver; while playAfterResume is true, Update
    /// waits for the tap that resumes a continued run.
    /// </summary>
    bool
        _gameStarted,
        playAfterResume,
        _settingsOpen,
        _vibrate                            = true,
        _firstTime                          = true;

    /// <summary>
    /// _bonusHauteur follows the current height tier, while _bonusHauteurWhenDive is the multiplier
    /// armed for the next scored landing and goes back to 1 after each one; _coins is the running
    /// total and reaches the save only at GameOver or on a reward.
    /// </summary>
    int
        _score,
        _coins,
        _nbPerfect,
        _bonusHauteur           = 1,
        _bonusHauteurWhenDive = 1,
        gameCount;

    /// <summary>
    /// Allows one continue per run: Init sets it, and ResumeSession and Continue clear it.
    /// </summary>
    [HideInInspector]
    public bool
        canResume = true;

    /// <summary>
    /// Zoom read in Start, before any run changes it, and restored by ResetGame.
    /// </summary>
    float
        initSizeCamera;

    ScoreManager
        scoreManager;

    ShopSave
        shopSave;

    IAPSave
        iapModule;

    BackgroundController
        backgroundController;

    public static GameController
        Instance;

    #region Start OnLaunch
    void Start()
    {
        Instance = this;

        this.backgroundController = BackgroundController.Instance;

        // Captured here so ResetGame can undo the zoom-to-fit changes made during a run.
        initSizeCamera = this.cameraPro.orthographicSize;

        this.Pallier1.position = Vector3.up * hauteurPallier1;
        this.Pallier2.position = Vector3.up * hauteurPallier2;
        this.Pallier3.position = Vector3.up * hauteurPallier3;
        this.Pallier4.position = Vector3.up * hauteurPallier4;

        // The keys registered here are the ones GetModule uses below, and Restore loads the saved
        // data into these modules before they are read.
        PlayerSaves.Init( new Dictionary<string, SaveModule>
        {
            {
                "score", new ScoreManager()
            },
            {
                "shop", new ShopSave()
            },
            {
                "iap", new IAPSave()
            }
        } );
        PlayerSaves.Instance.Restore( false );

        // Ads take min_time, max_time, min_game and first_ads_enabled from the remote test; if the
        // request fails, the values 30, 60, 3 and true are used instead.
        ABTesting.GetGroupWithParameters( "ADS-BALANCING", 3 )
            .Then( (config) =>
            {
            AdsCenter.Init( config["min_time"].AsFloat, config["max_time"].AsFloat, config["min_game"].AsInt,
                config["first_ads_enabled"].AsBool, "ADS_APP_KEY_PLACEHOLDER", "ADS_APP_SECRET_PLACEHOLDER" );
            })
            .Catch( ( err ) =>
            {
            AdsCenter.Init( 30, 60, 3, true, "ADS_APP_KEY_PLACEHOLDER", "ADS_APP_SECRET_PLACEHOLDER" );
            } );

        patternController.ApplyLightMushroom();

        this.scoreManager = PlayerSaves.Instance.GetModule<ScoreManager>( "score" );
        this.shopSave = PlayerSaves.Instance.GetModule<ShopSave>( "shop" );
        this.iapModule = PlayerSaves.Instance.GetModule<IAPSave>( "iap" );
        // A first launch saves the default until the remote test answers; later launches show the
        // saved setting.
        if ( DataCache.GetBool( "First_Launch" , true , false ) ) this.scoreManager.Vibrate = _vibrate;
        else _vibrate = this.scoreManager.Vibrate;
        // Passing true updates the icon without firing a haptic pulse at launch.
        this.SetVibrate( _vibrate , true );

        if ( DataCache.GetBool( "First_Launch" , true , false ) )
        {
            // The flag is cleared before the request, so the VIBRATION test is only asked for
            // while the flag is still true; its answer replaces the setting, saves it and
            // refreshes the icon.
            DataCache.CacheValue( false , "First_Launch" , -1 , TIME_UNIT.Milliseconds , false );

            ABTesting.GetGroupWithParameters( "VIBRATION" , 2 )
                .ThenInMainThread( ( config ) =>
                {
                this.scoreManager.Vibrate = config["enabled"].AsBool;
                    _vibrate = scoreManager.Vibrate;
                    SetVibrate( _vibrate , true );
                } )
                .Catch( ( err ) =>
                {
                    Debug.LogError( err );
                } );
        }

        // BackgroundController reads and writes the same score module instance.
        this.backgroundController.scoreManager = this.scoreManager;

        this._coins = this.scoreManager.Coins;
        this.textBestScore.text = this.scoreManager.BestScore.ToString();
        this.textCoins.text = this._coins.ToString();
        this.textMessageCombo.color = colorTextMessageCombo;
        this.textBonusHauteur.color = colorTextPerfect;

        // The saved FirstTime flag is copied and then cleared in the save, so only the first
        // session sees it as true.
        this._firstTime = this.scoreManager.FirstTime;
        if ( this._firstTime ) this.scoreManager.FirstTime = false;

        ShopController.Instance.Init();
    }
    #endregion

    #region Update
    void Update()
    {
        // Any tap or click while waiting after a continue restarts the dive; DiveAfterResume
        // clears the flag, so only one tap is handled.
        if ( this.playAfterResume && Input.GetMouseButtonDown( 0 ) )
        {
            this.DiveAfterResume();
        }
    }
    #endregion

    #region FixedUpdate
    void FixedUpdate()
    {
        // Each branch also checks that _bonusHauteur differs, so it fires only on the step the
        // tier changes. For example, at height 30 with the defaults the second tier applies:
        // _bonusHauteur becomes 3, particle 2 plays and ShowMultiplicator arms x3 once. Falling
        // below hauteurPallier1 resets the multiplier to 1 and stops the particles without arming
        // anything.
        var hauteur = playerController.GetCurrentPosY();

        if ( hauteur < hauteurPallier1 && _bonusHauteur != 1 )
        {
            _bonusHauteur = 1;
            playerController.StopParticle();
        }
        else if ( hauteur >= hauteurPallier1 && hauteur < hauteurPallier2
                  && _bonusHauteur != bonusPallier1 )
        {
            _bonusHauteur = bonusPallier1;
            playerController.PlayParticle( 1 );
            ShowMultiplicator();
        }
        else if ( hauteur >= hauteurPallier2 && hauteur < hauteurPallier3
                  && _bonusHauteur != bonusPallier2 )
        {
            _bonusHauteur = bonusPallier2;
            playerController.PlayParticle( 2 );
            ShowMultiplicator();
        }
        else if ( hauteur >= hauteurPallier3 && hauteur < hauteurPallier4
                  && _bonusHauteur != bonusPallier3 )
        {
            _bonusHauteur = bonusPallier3;
            playerController.PlayParticle( 3 );
            ShowMultiplicator();
        }
        else if ( hauteur >= hauteurPallier4 && _bonusHauteur != bonusPallier4 )
        {
            _bonusHauteur = bonusPallier4;
            playerController.PlayParticle( 4 );
            ShowMultiplicator();
        }
    }

    /// <summary>
    /// Group 1 applies the light mushroom pattern; group 0 leaves the patterns as they are.
    /// </summary>
    void ApplyABTesting( int group )
    {
        switch ( group )
        {
            case 0:
                break;
            case 1:
                this.patternController.ApplyLightMushroom();
                break;
        }
    }
    #endregion

    void OnApplicationFocus( bool focus )
    {
    }

    #region GameController
    public void Init()
    {
        AnalyticsCenter.SendEvent( "START_GAME", new Dictionary<string, object>
        {
            {
                "SKIN", ShopController.Instance.CurrentElementName
            }
        } );

        this.BannerNewSkin.SetActive( false );

        // gameCount counts runs since launch and is handed to SlowMoController.
        gameCount++;
        this.canResume = true;

        // Starts SetOffset, which moves the camera offset out step by step and lowers its bottom
        // boundary until it cancels itself.
        InvokeRepeating( "SetOffset" , .0f , .01f );

        SlowMoController.Instance.Init( gameCount );

        Menu.SetActive( false );
        Game.SetActive( true );

        // Starting value that SetOffset then lowers.
        this.cameraNumericBoundaries.BottomBoundary = -5;

        this._gameStarted = true;
        this._bonusHauteurWhenDive = 1;
        this._nbPerfect = 0;
        this._score = 0;
        this.scoreText.text = this._score.ToString();

        this.playerController.Init();
        this.playerController.SetGravity();
        playerController.Dive( -1 );

        this.fadeGameObject.gameObject.SetActive( false );

    }

    /// <summary>
    /// Each call adds 0.005 to OffsetX and lowers BottomBoundary by 0.012. The check runs before
    /// the step, so the call that cancels still applies one last step: from 0 this takes about 81
    /// calls and ends near OffsetX 0.405 and BottomBoundary -5.97. Because ResetGame sets OffsetX
    /// back to 0, the next run repeats the same sequence.
    /// </summary>
    void SetOffset()
    {
        if ( this.proCamera2D.OffsetX >= .4f )
        {
            this.CancelInvoke( "SetOffset" );
        }

        this.cameraNumericBoundaries.BottomBoundary -= 0.012f;
        this.proCamera2D.OffsetX += .005f;
    }

    public IEnumerator GameOver()
    {
        // Coins gathered during the run are written to the save module here.
        this.scoreManager.Coins = this._coins;

        this.scoreText.gameObject.SetActive( false );
        this.playerController._gameStart = false;
        this.playerController.StopParticle();

        this.TextEndScore.text = this._score.ToString();
        this.TextEndScore.gameObject.SetActive( true );
        this.fadeGameObject.gameObject.SetActive( true );

        // Must run before ResetGame, which sets _score back to zero.
        this.CheckIfBestScore();

        this.cameraFitTargets.enabled = false;

        this._gameStarted = false;

        // NbWorldDiscover only grows; it keeps the highest world reached.
        if ( BackgroundController.Instance.currentWorld > this.scoreManager.NbWorldDiscover )
        {
            this.scoreManager.NbWorldDiscover = BackgroundController.Instance.currentWorld;
        }

        ShopController.Instance.CheckIfSkinAvailable();

        // Adds this run's perfect landings to the lifetime count.
        this.scoreManager.NbPerfect += this._nbPerfect;

        yield return new WaitForSeconds( this.timeBeforeReset );

        this.ResetGame();
        // An interstitial is tried unless NoAds is set. Whether the ad succeeds or fails, the
        // callbacks fade out and return to the menu, and the coroutine ends here.
        if ( this.iapModule == null || !this.iapModule.NoAds )
        {
            if ( AdsCenter.Instance != null )
            {
                AdsCenter.Instance.DisplayEndGameInterstitial()
                    .ThenInMainThread( ( v ) =>
                    {
                        if ( v )
                            AnalyticsCenter.PrintAds( AnalyticsCenter.ADS_TYPE.Interstitial, null, null );

                        this.fadeGameObject.SetTrigger( "Out" );
                        this.ReturnToMainMenu();
                    } )
                    .Catch( ( err ) =>
                    {
                        this.fadeGameObject.SetTrigger( "Out" );
                        this.ReturnToMainMenu();
                    } )
                    .Done();
                yield break;
            }
        }

        // Reached only when no interstitial is tried: the screen fades out, the menu returns, and
        // the fade object is hidden 0.4 s later.
        this.fadeGameObject.SetTrigger( "Out" );
        this.ReturnToMainMenu();

        yield return new WaitForSeconds( 0.4f );
        this.fadeGameObject.gameObject.SetActive( false );
    }

    public void LaunchGameOver()
    {
        // Starts the GameOver coroutine through MainThreadExecutor instead of StartCoroutine;
        // ResumeSession calls this from inside its ad callbacks.
        MainThreadExecutor.executeCoroutine( GameOver() );
    }

    /// <summary>
    /// A purchased FreeContinue skips both the ad and the canResume check. Otherwise the first
    /// death of a run shows a rewarded ad: a completed view continues the run, while a skipped
    /// view, an error or a second death ends it.
    /// </summary>
    public void ResumeSession()
    {
        this.playerController.StopParticle();

        if ( this.iapModule != null && this.iapModule.FreeContinue ) {
            Continue();
            return;
        }
        if ( this.canResume )
        {
            // Cleared before the ad is shown, so a second call during the ad goes straight to game
            // over.
            this.canResume = false;
            AdsCenter.Instance.DisplayRewarded()
                .Then( ( v ) =>
                {
                    if ( !v )
                    {
                        this.LaunchGameOver();
                        return;
                    }
                    AnalyticsCenter.PrintAds( AnalyticsCenter.ADS_TYPE.Rewarded, "Continue",
                        new Dictionary<string, object>
                        {
                            {
                                "TYPE", "Continue"
                            }
                        } );
                    Continue();
            } )
                .Catch( ( err ) =>
                {
                    this.LaunchGameOver();
                } )
                .Done();
        }
        else
        {
            this.LaunchGameOver();
        }
    }

    void Continue()
    {
        // Freezes the player at height 47 above the golden mushroom and shows the tutorial; Update
        // then waits for a tap. The pattern is triggered only if pattern 1 is not already active.
        this.playAfterResume = true;
        this.playerController.StopPlayer( 4 );
        this.playerController.transform.position = new Vector3( GoldenMushroom.position.x , 47 , 0 );

        this.Tuto.SetActive( true );
        _bonusHauteur = bonusPallier4;
        playerController.PlayParticle( 4 );

        this.canResume = false;

        if ( !this.patternController.onPattern1 )
        {
            this.patternController.TriggerIt();
        }
    }

    void DiveAfterResume()
    {
        this._bonusHauteur = bonusPallier4;
        playerController.PlayParticle( 4 );

        this.playAfterResume = false;
        this.playerController.SetGravity();
        playerController.Dive( -1 );
        this.Tuto.SetActive( false );
    }


    /// <summary>
    /// When a run ends past x 250, the DeadLine marker is placed where it ended.
    /// </summary>
    public void ResetGame()
    {
        var distance = this.playerController.transform.position.x;

        if ( distance > 250 )
        {
            this.DeadLine.SetActive( true );
            this.DeadLine.transform.position = Vector3.right * distance;
        }

        playerController.StopParticle();
        // Camera follow and boundaries are switched off here and back on only in ReturnToMainMenu.
        cameraNumericBoundaries.enabled = false;
        proCamera2D.enabled = false;
        playerController.Init();
        backgroundController.ResetWorld();

        this.MapControllerTransf.position = Vector3.zero;

        _score = 0;
        _bonusHauteur = 1;
        _bonusHauteurWhenDive = 1;

        this.scoreText.text = this._score.ToString();

        this.cameraPro.transform.position = new Vector3( 0 , 0 , -10 );
        cameraNumericBoundaries.BottomBoundary = -5;

        cameraPro.orthographicSize = initSizeCamera;

        // Restoring the zoom and setting OffsetX to 0 lets the next Init's SetOffset start from
        // the beginning.
        proCamera2D.Reset( true, true, true );
        cameraFitTargets.OnReset();

        this.proCamera2D.OffsetX = 0;
    }

    public void ReturnToMainMenu()
    {
        this._bonusHauteurWhenDive = 1;
        {
            this.cameraPro.transform.position = new Vector3( 0 , 0 , -10 );
            this.cameraFitTargets.enabled = true;
            this.cameraNumericBoundaries.enabled = true;
            this.proCamera2D.enabled = true;

            this.NewRecord.SetActive( false );
            this.playerController.StopParticle();

            TextEndScore.gameObject.SetActive( false );
            scoreText.gameObject.SetActive( true );
            Menu.SetActive( true );
            Game.SetActive( false );

            patternController.Reset();
        }
    }

    /// <summary>
    /// Only a strictly higher score counts as a record; that score is then saved, shown and sent to
    /// the ranking. The last score and the END_GAME event are recorded after every run.
    /// </summary>
    public void CheckIfBestScore()
    {
        if ( _score > scoreManager.BestScore )
        {
            this.scoreManager.BestScore = _score;
            textBestScore.text = scoreManager.BestScore.ToString();

            this.NewRecord.SetActive( true );
            Ranks.Send(this._score);
        }

        this.scoreManager.Score = _score;

        AnalyticsCenter.SendEvent( "END_GAME", new Dictionary<string, object>
        {
            {
                "SCORE", this._score
            }, {
                "BEST_SCORE", this.scoreManager.BestScore
            }
        } );
    }

    /// <summary>
    /// Arms the new tier's multiplier for the next landing and places the "X" label to the left of
    /// and below the player, scaled with the zoom: at orthographicSize 10 it sits 8 units to the
    /// left and about 3.86 units lower.
    /// </summary>
    public void ShowMultiplicator()
    {
        this._bonusHauteurWhenDive = _bonusHauteur;
        textBonusHauteur.text = "X" + _bonusHauteur;
        Vector3 placement = playerController.transform.position;
        placement.x -= 3f + cameraPro.orthographicSize / 2;
        placement.y -= 1f + cameraPro.orthographicSize / 3.5f;
        placement.z = 0;
        BonusHauteur.transform.position = placement;
        BonusHauteur.SetActive( false );
        BonusHauteur.SetActive( true );
    }

    /// <summary>
    /// A landing scores 1, or 3 if perfect, times the multiplier armed by ShowMultiplicator. For
    /// example, a perfect landing after reaching tier 2 (x3) adds 9, and a plain landing with
    /// nothing armed adds 1. The multiplier then returns to 1, so it counts only once.
    /// </summary>
    public void AddToScore( bool perfect )
    {
        var scoreVal = 1;
        // Camera shake and haptics follow the armed multiplier's value, not the tier's index.
        switch ( this._bonusHauteurWhenDive )
        {
            case 4:   //FEEDBACK HAPTIQUE 4
                proCamera2DShake.Shake( "ShakeWeak" );
                if ( this._vibrate )
                {
                    iOSHapticFeedback.Instance.Trigger(
                        iOSHapticFeedback.iOSFeedbackType.ImpactHeavy );
                }
                break;
            case 5:   //FEEDBACK HAPTIQUE 5
                proCamera2DShake.Shake( "ShakeStrong" );
                if ( this._vibrate ) Handheld.Vibrate();
                this.playerController.HammerEffect();
                break;
            default:
                // AUTRE FEEDBACK HAPTIQUE
                if ( this._vibrate )
                {
                    iOSHapticFeedback.Instance.Trigger(
                        iOSHapticFeedback.iOSFeedbackType.ImpactMedium );
                }
                break;
        }

        if ( !perfect )
        {
            this.textMessageCombo.color = Color.white;
            this.textCombo.color = Color.white;
            this.textMessageCombo.text = "OK";
        }
        else
        {
            // HAPTIQUE PERFECT
            if ( this._vibrate )
            {
                iOSHapticFeedback.Instance.Trigger(
                    iOSHapticFeedback.iOSFeedbackType.ImpactLight );
            }
            this._nbPerfect++;
            scoreVal = 3;

            this.textMessageCombo.color = colorTextMessageCombo;
            this.textCombo.color = colorTextPerfect;

            switch ( UnityEngine.Random.Range( 0 , 3 ) )
            {
                case 0:
                    this.textMessageCombo.text = "NICE!";
                    break;
                case 1:
                    this.textMessageCombo.text = "AWESOME!";
                    break;
                case 2:
                    this.textMessageCombo.text = "PERFECT!";
                    break;
                case 3:
                    this.textMessageCombo.text = "OMG!";
                    break;
            }

            // The perfect-count challenge is checked against the lifetime total plus this run,
            // because GameOver only adds the run's perfects at the end.
            var skin = ShopController.Instance.CheckChallengeByType( 2 ,
                scoreManager.NbPerfect + this._nbPerfect );
            if ( skin != null ) DeployUnlockBanner( skin );
        }

        scoreVal *= _bonusHauteurWhenDive;

        textCombo.text = "+" + scoreVal;

        this.textMessageFeedBack.SetActive( false );
        this.textMessageFeedBack.SetActive( true );

        _score += scoreVal;
        scoreText.text = _score.ToString();

        // Disabling, rebinding and enabling the animator restarts the combo animation from its
        // first frame, even if it was still playing.
        this.textComboAnimator.enabled = false;
        this.textComboAnimator.Rebind();
        this.textComboAnimator.enabled = true;

        _bonusHauteurWhenDive = 1;

        // Checked after _score is updated, so a challenge sees the score that includes this
        // landing.
        var skinScore = ShopController.Instance.CheckChallengeByType( 1 , this._score );
        if ( skinScore != null ) DeployUnlockBanner( skinScore );
    }

    public int GetBonusHauteur() { return this._bonusHauteur; }

    public void PauseMenu()
    {
        PanelPause.SetActive( true );
        ButtonPause.SetActive( false );

        // A timescale of 0 stops FixedUpdate and scaled waits until ReturnToGame sets it back to
        // 1.
        Time.timeScale = 0f;
    }

    public void ReturnToGame()
    {
        PanelPause.SetActive( false );
        ButtonPause.SetActive( true );

        Time.timeScale = 1f;
    }

    /// <summary>
    /// Toggles the setting, saves it to the score module, and refreshes the icon; turning it on
    /// also pulses a light haptic.
    /// </summary>
    public void ClickOnVibrate()
    {
        _vibrate = !_vibrate;
        this.scoreManager.Vibrate = this._vibrate;

        SetVibrate( _vibrate );
    }

    /// <summary>
    /// firstTime only suppresses the pulse; the icon is always updated.
    /// </summary>
    public void SetVibrate( bool vibrate, bool firstTime = false )
    {
        if ( vibrate )
        {
            vibrateIcon.sprite = this.vibrateOn;
            if ( !firstTime )
                iOSHapticFeedback.Instance.Trigger(
                    iOSHapticFeedback.iOSFeedbackType.ImpactLight );
        }
        else
        {
            vibrateIcon.sprite = this.vibrateOff;
        }
    }

    public void RestorePurchase()
    {
    }

    /// <summary>
    /// Adds to the running total and replays the counter animation; only rewards are written to the
    /// save at once, and other coins wait for GameOver.
    /// </summary>
    public void AddCoins( int nbCoins = 1 , bool isReward = false )
    {
        this._coins += nbCoins;
        this.textCoins.text = this._coins.ToString();

        this.textCoinsAnimator.enabled = false;
        this.textCoinsAnimator.Rebind();
        this.textCoinsAnimator.enabled = true;

        if ( isReward ) this.scoreManager.Coins = this._coins;
    }

    /// <summary>
    /// Switching the banner off and on replays its appearance for each unlocked skin.
    /// </summary>
    public void DeployUnlockBanner( Skin skin )
    {
        this.NewSkin.sprite = skin.sprite;
        this.textNewSkin.text = skin.Description + " UNLOCK";
        this.BannerNewSkin.SetActive( false );
        this.BannerNewSkin.SetActive( true );

        this.AchievementAnimator.enabled = true;
    }

    public void OpenSettings()
    {
        this._settingsOpen = !this._settingsOpen;
        this.SettingsAnimator.SetBool( "Open" , this._settingsOpen );
    }

    public void OpenChest()
    {
        this.GiftAnimator.SetBool( "Open" , true );
        this.SetCoinsExplosion();
        this.counter.RewardClick();

        AnalyticsCenter.SendEvent( "OPEN_GIFT", null );
    }

    /// <summary>
    /// Adds the coins as a reward after half a second, through WaitThenAddCoins.
    /// </summary>
    public void TempFunctionToAddCoin(int value)
    {
        StartCoroutine( this.WaitThenAddCoins( 0.5f , value ) );
    }

    IEnumerator WaitThenAddCoins( float time , int value )
    {
        yield return new WaitForSeconds( time );
        this.AddCoins( value , true );
    }

    public int GetCurrentScore()
    {
        return this._score;
    }

    public void SetCoinsExplosion()
    {
        this.CollectibleExplosion.SetActive( false );
        this.CollectibleExplosion.SetActive( true );
        this.textCoinsExplosion.SetActive( false );
        this.textCoinsExplosion.SetActive( true );
    }
    #endregion
}
