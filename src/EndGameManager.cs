/*
 * Shows a countdown offer when a run ends. A fill image drains over delay seconds, and the decline
 * option appears after timeBeforeNoThanks seconds. When time runs out, the game over is launched
 * unless Continue was chosen. Each enable restarts the countdown, and either choice hides the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndGameManager : MonoBehaviour
{
    [SerializeField] private Image imgToFill;
    [SerializeField] private float delay = 5;
    [SerializeField] private float timeBeforeNoThanks = 1;
    [SerializeField] private GameObject NoThanksText;
    private float time;
    private bool stop;
    private bool canClick;
    private GameController gameController;

    private void Start()
    {
        gameController = GameController.Instance;
        time = delay;
    }

    private void OnEnable()
    {
        time = delay;
        stop = false;
        canClick = false;
        NoThanksText.SetActive(canClick);
    }

    private void FixedUpdate()
    {
        if(time > 0)
        {
            time -= Time.deltaTime;
            imgToFill.fillAmount = time / delay;

            // With delay 5 and timeBeforeNoThanks 1, the option appears once time drops under 4.
            if (!canClick && time < (delay - timeBeforeNoThanks))
            {
                canClick = true;
                NoThanksText.SetActive(canClick);
            }
            
        }
        else if (!stop)
        {
            NoThanks();
        }
    }

    public void NoThanks()
    {
        // Declining is ignored until the option is shown, and that includes the automatic call at
        // timeout.
        if (!canClick) return;

        gameController.LaunchGameOver();
        stop = true;
        imgToFill.fillAmount = 1;
        this.gameObject.SetActive(false);
    }

    public void Continue()
    {
        gameController.ResumeSession();
        stop = true;
        imgToFill.fillAmount = 1;
        this.gameObject.SetActive(false);
    }
}
