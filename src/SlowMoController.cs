/*
 * Runs a tutorial pause. It is active when enabled and when both of the last two recorded scores
 * are at most ScoreToReset. Entering its trigger stops the player and shows the tutorial. The next
 * tap, through PlayerController.Dive, or leaving the trigger calls UnSlow, which restores gravity
 * and launches a 1.7 dive. After two pauses in one run it turns itself off.
 */
using UnityEngine;
using PeldeLix.Module.SaveModule;

public class SlowMoController : MonoBehaviour
{
    [SerializeField] private int ScoreToReset;
    [SerializeField] private bool enableSlowMo;
    [SerializeField] private GameObject Tuto, TutoTrait;
    [SerializeField] private PlayerController player;
    public static SlowMoController Instance;
    private ScoreManager scoreManager;

    private int counter;
    private int previousPreviousScore;
    private int previousScore;

    private float fixedDeltatime;
    private bool slowMoEnabled;
    private bool activate = true;

    private void Start()
    {
        Instance = this;
        fixedDeltatime = Time.fixedDeltaTime;
    }

    public void ActiveSlowMotion(bool value)
    {
        activate = value;
        player.ActivateTuto(activate);
    }

    public void Init(int gameCount = 0)
    {
        counter = 0;
        // The first Init seeds both scores with the saved score, and each later Init shifts
        // previous into previousPrevious. For example, scores 5 then 30 with ScoreToReset 20
        // disable the pause on the second Init.
        if (scoreManager == null)
        {
            scoreManager = PlayerSaves.Instance.GetModule<ScoreManager>("score");
            previousScore = scoreManager.Score;
            previousPreviousScore = scoreManager.Score;
        }
        else
        {
            previousPreviousScore = previousScore;
            previousScore = scoreManager.Score;
        }

        if (!enableSlowMo || ScoreToReset < previousScore || ScoreToReset < previousPreviousScore)
        {
            activate = false;
        }
        else
        {
            activate = true;
			// The player's tutorial flag blocks taps until the trigger clears it.
			player.ActivateTuto(true);
		}
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!activate) return;
		player.StopPlayer();
		player.ActivateTuto(false);
		Tuto.SetActive(true);
        TutoTrait.SetActive(true);
        slowMoEnabled = true;
        // Counts pauses in this run; UnSlow reads it.
        counter++;
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (!activate && !slowMoEnabled) return;
        UnSlow();
    }

    public void UnSlow()
	{
		if (!activate && !slowMoEnabled) return;
		if (slowMoEnabled)
        {
            // Cleared before Dive, because Dive calls UnSlow again and that nested call must skip
            // the launch.
            slowMoEnabled = false;
			player.SetGravity();
			player.Dive(1.7f);
        }

		Tuto.SetActive(false);
        TutoTrait.SetActive(false);
		// After the second pause, the pause stays off until the next Init.
		if (counter == 2) activate = false;
	}

    public void SetPreviousPrevious(int previousprevious)
    {
        previousPreviousScore = previousprevious;
    }

    public void SetPrevious(int previous)
    {
        previousScore = previous;
    }

    public bool IsSlowMowEnable()
    {
        return enableSlowMo;
    }

}
