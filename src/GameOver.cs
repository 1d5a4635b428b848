/*
 * Reacts to something entering this trigger by offering the end-game panel when a resume is
 * allowed and a rewarded ad is ready. Otherwise it ends the game through the controller.
 */
using PeldeLix.Module.AdsCenter;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameOver : MonoBehaviour
{
    [SerializeField] private GameObject PanelEndGame;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (GameController.Instance != null && AdsCenter.Instance != null && PanelEndGame != null && GameController.Instance.canResume && AdsCenter.Instance.IsRewardedReady)
        {
            PanelEndGame.SetActive(true);
        } else if (GameController.Instance != null)
        {
            GameController.Instance.LaunchGameOver();
        } else
        {
            // Scene index 0 is loaded only as the fallback when no GameController instance exists.
            SceneManager.LoadScene(0);
        }

    }
}
