// Stand-in for the native "rate us" dialog plugin: the dialog is reported on stderr and answered on a later frame.
using System;
using RSG;
using UnityEngine;

public enum MESSAGE_STATE { RATED, DECLINED, LATER }

public class NativeRateUS
{
    /// <summary>What the player answers; a test may set it.</summary>
    public static MESSAGE_STATE Answer = MESSAGE_STATE.LATER;

    private readonly string title;
    private readonly string message;
    private string appLink;

    public NativeRateUS(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    public void SetAppLink(string url)
    {
        appLink = url;
    }

    public IPromise<MESSAGE_STATE> InitRateUS()
    {
        Promise<MESSAGE_STATE> answer = new Promise<MESSAGE_STATE>();
        MESSAGE_STATE state = Answer;
        Console.Error.WriteLine("[rate] \"" + title + "\" \"" + message + "\" -> " + state);
        LaterFrame.Run(() =>
        {
            if (state == MESSAGE_STATE.RATED && appLink != null) Application.OpenURL(appLink);
            answer.Resolve(state);
        });
        return answer;
    }
}
