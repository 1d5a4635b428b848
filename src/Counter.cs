/*
 * Runs a timed free-coin reward button whose wait grows with each claim. The last claim time and a
 * wait-step index persist in PlayerPrefs. Start restores them and sets the button state. Update
 * counts down and unlocks the button once the current step's wait has passed. RewardClick records
 * the claim, grants a random coin amount half a second later and moves on to the next wait step,
 * stopping at the last one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PeldeLix.Tools.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Counter : MonoBehaviour
{
    /// <summary>
    /// Wait length in milliseconds for each step; timerState indexes it, so it must not be empty.
    /// </summary>
    [SerializeField] private float[] msToWaitByState;
    [SerializeField] private Button rewardButton;
    [SerializeField] private GameObject textNext;
    [SerializeField] private Text textCoinsExplosion;
    [SerializeField] private Text rewardTimer;
    [SerializeField] private int rewardMin = 100;
    [SerializeField] private int rewardMax = 150;
    [SerializeField] private string textWhenReady;
    [SerializeField] private Animator rewardButtonAnimator;
    /// <summary>
    /// DateTime ticks (100 ns units) of the last claim; it stays 0 when the stored text does not
    /// parse, which makes the reward ready at once.
    /// </summary>
    private ulong lastReward;
    private int timerState;
    private int length;

    private void Start()
    {
        // LastReward is stored as a DateTime tick string and TimerState as an index, read no further
        // than the last wait. Both persist across sessions.
        string lastReward_str = PlayerPrefs.GetString("LastReward");
        timerState = Math.Min(PlayerPrefs.GetInt("TimerState"), msToWaitByState.Length - 1);
        if (lastReward_str != null)
        {
            ulong.TryParse(lastReward_str, out lastReward);
        }

        // When ready, isRewardReady also writes textWhenReady into rewardTimer.
        if (!isRewardReady())
        {
            rewardButton.interactable = false;
            textNext.SetActive(true);
            // Rebind returns the animator to its default state before it is disabled, so the
            // button does not stop mid-animation.
            rewardButtonAnimator.Rebind();
            rewardButtonAnimator.enabled = false;
        }
        else
        {
            rewardButton.interactable = true;
            textNext.SetActive(false);
            rewardButtonAnimator.enabled = true;
        }

        length = msToWaitByState.Length;

        if (timerState >= length)
        {
            timerState = length - 1;
        }
    }

    private void Update()
    {
        // The countdown only runs while the button is locked; once it is interactable, Update does
        // nothing.
        if (!rewardButton.IsInteractable())
        {
            if (isRewardReady())
            {
                rewardButtonAnimator.enabled = true;
                rewardButton.interactable = true;
                rewardTimer.text = textWhenReady;
                textNext.SetActive(false);
                return;
            }

            ulong now = (ulong) DateTime.Now.Ticks;
            // There are 10000 ticks per millisecond, so dif is the elapsed time in ms.
            ulong dif = (now - lastReward) / 10000;

            // For example, 3725 s formats as "01:02:05".
            float seconds = (msToWaitByState[timerState] - dif) / 1000.0f;

            string text = string.Empty;
            // Hours are padded by hand rather than with "00", so values of 100 hours or more still
            // print in full.
            if (((int) seconds / 3600) < 10)
                text += "0";
            text += ((int) seconds / 3600).ToString() + ":";
            // Whole hours are removed so that the minutes and seconds come from the remainder.
            seconds -= ((int) (seconds / 3600)) * 3600;
            text += ((int) seconds / 60).ToString("00") + ":";
            text += ((int) seconds % 60).ToString("00");

            rewardTimer.text = text;
        }
    }

    public void RewardClick()
    {
        // The claim time is saved first so that a restart sees the button as locked.
        lastReward = (ulong) System.DateTime.Now.Ticks;
        PlayerPrefs.SetString("LastReward", lastReward.ToString());
        rewardButton.interactable = false;
        textNext.SetActive(true);
        rewardButtonAnimator.Rebind();
        rewardButtonAnimator.enabled = false;
        ShopController.Instance.CheckIfSkinAvailable();
        // The integer Random.Range excludes the maximum, so the defaults give 100 to 149 coins.
        int amount = UnityEngine.Random.Range(rewardMin, rewardMax);
        MainThreadExecutor.executeCoroutine(WaitThenAddCoins(0.5f, amount));

        // Each claim lengthens the next wait by moving to the next entry of msToWaitByState.
        SetNewMsToWait();
    }

    IEnumerator WaitThenAddCoins(float time, int value)
    {
        yield return new WaitForSeconds(time);
        textCoinsExplosion.text = "+" + value;
        GameController.Instance.AddCoins(value, true);
    }

    /// <summary>
    /// Ready once elapsed time exceeds the current step's wait: with a wait of 60000 ms and 61 s
    /// elapsed, seconds is -1 and the result is true.
    /// </summary>
    private bool isRewardReady()
    {
        ulong now = (ulong) System.DateTime.Now.Ticks;
        ulong dif = (now - lastReward) / 10000;

        float seconds = (msToWaitByState[timerState] - dif) / 1000.0f;

        if (seconds < 0)
        {
            rewardTimer.text = textWhenReady;
            return true;
        }

        return false;
    }

    private void SetNewMsToWait()
    {
        // At the last step the same wait repeats and the stored index is not rewritten.
        if (timerState == length - 1) return;
        timerState++;
        PlayerPrefs.SetInt("TimerState", timerState);
    }

    public string GetTextReady()
    {
        return textWhenReady;
    }

    protected virtual void SetTextReady(string textWhenReady)
    {
        this.textWhenReady = textWhenReady;
    }
}
