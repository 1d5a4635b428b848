/*
 * Stores score, best score, coins, two counters and two flags as a save module. Every property
 * setter writes its field and calls Save. Init loads all seven values from JSON, with vibrate
 * defaulting to true when absent, and then saves once. ToJSON writes the same seven keys that Init
 * reads.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using PeldeLix.Module.SaveModule;
using UnityEngine;

public class ScoreManager : SaveModule
{
    public ScoreManager() : base(-1, TIME_UNIT.Seconds, false)
    {

    }

    private int _score;
    private int _bestScore;
    private int _coins;
    private int _nbWorldDiscover;
    private int _nbPerfect;
    private bool _firstTime;
    private bool _vibrate;

    public bool Vibrate { get => _vibrate; set { _vibrate = value; Save(); } }
    public bool FirstTime { get => _firstTime; set { _firstTime = value; Save(); } }
    public int Score { get => _score; set { _score = value; Save(); } }
    public int BestScore { get => _bestScore; set { _bestScore = value; Save(); } }
    public int Coins { get => _coins; set { _coins = value; Save(); } }
    public int NbWorldDiscover { get => _nbWorldDiscover; set { _nbWorldDiscover = value; Save(); } }
    public int NbPerfect { get => _nbPerfect; set { _nbPerfect = value; Save(); } }

    public override void Init(JSONObject json)
    {
        _vibrate = json.GetBool("vibrate", true);
        _firstTime = json["firstTime"].AsBool;
        _score = json["score"].AsInt;
        _bestScore = json["bestScore"].AsInt;
        _coins = json["coins"].AsInt;
        _nbWorldDiscover = json["nbWorldDiscover"].AsInt;
        _nbPerfect = json["nbPerfect"].AsInt;
        // Calling Save once after loading sends any default filled in above through the same save
        // path as a setter change.
        Save();
    }

    public override JSONObject ToJSON()
    {
        return new JSONObject
        {
            { "vibrate", _vibrate },
            { "firstTime", _firstTime },
            { "score", _score },
            { "bestScore", _bestScore },
            { "coins", _coins },
            { "nbWorldDiscover", _nbWorldDiscover },
            { "nbPerfect", _nbPerfect }
        };
    }

    /// <summary>
    /// Sets vibrate to false, unlike the true default Init uses for a missing key. Reset does not
    /// call Save itself.
    /// </summary>
    public override void Reset()
    {
        _vibrate = false;
        _firstTime = false;
        _score = 0;
        _bestScore = 0;
        _coins = 0;
        _nbWorldDiscover = 0;
        _nbPerfect = 0;
    }

    /// <summary>
    /// Summarises score, best score and coins in one string.
    /// </summary>
    public string GetStats()
    {
        return " score : " + _score + " best : " + _bestScore + " coins : " + _coins;
    }
}
