/*
 * Keeps two purchase flags on top of the base module's saved data. Each setter stores its value
 * and calls Save. Init reads both flags after the base fields, ToJSON appends them to the base
 * object, and Reset clears both without calling Save.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.SaveModule;
using PeldeLix.Tools.Extensions;

public class IAPSave : IAPModule
{
    bool freeContinue;
    public bool FreeContinue { get => freeContinue; set { freeContinue = value; Save(); } }

    bool ultraBallUnlock;
    public bool UltraBallUnlock { get => ultraBallUnlock; set { ultraBallUnlock = value; Save(); } }

    public override void Init(JSONObject json)
    {
        base.Init(json);
        freeContinue = json["freeContinue"].AsBool;
        ultraBallUnlock = json["ultraBallUnlock"].AsBool;
    }

    public override JSONObject ToJSON()
    {
        JSONObject j = base.ToJSON();
        j.Add("freeContinue", freeContinue);
        j.Add("ultraBallUnlock", ultraBallUnlock);
        return j;
    }

    public override void Reset()
    {
        base.Reset();
        freeContinue = false;
        ultraBallUnlock = false;
    }
}
