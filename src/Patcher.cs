/*
 * Runs one-off data patches once the SDK is ready. Start builds a table of actions keyed by
 * version string. When SDK init resolves, a coroutine polls every 0.1 s until PlayerSaves exists,
 * then passes the table and "1.2.0" to PatchingApplier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PeldeLix.API;
using PeldeLix.Module.Rank;
using PeldeLix.Module.SaveModule;
using PeldeLix.Module.Patching;

public class Patcher : MonoBehaviour
{
    private Dictionary<string, Action> patches;

    private void Start()
    {
        InitPatches();
        SDK.Instance.Init().Then(res => {
            StartCoroutine(WaitingAndApply());
        });
    }

    void InitPatches()
    {
        patches = new Dictionary<string, Action>();
        // Re-sends the stored best score to Ranks; a best score of 0 is skipped.
        patches.Add("1.2.1", () => {
            var scoreManager = PlayerSaves.Instance.GetModule<ScoreManager>("score");
            int lastBestScore = scoreManager.BestScore;
            if(lastBestScore == 0) return;
            PeldeLix.Module.Rank.Ranks.Send(lastBestScore, -1);
        });
    }

    IEnumerator WaitingAndApply()
    {
        WaitForSeconds waiting = new WaitForSeconds(0.1f);
        while(PlayerSaves.Instance == null) yield return waiting;
        PatchingApplier.RegisterPatches(patches, "1.2.0");
    }
}
