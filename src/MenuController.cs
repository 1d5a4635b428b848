/*
 * Starts an async load of the hub scene from a menu call, with a flag that drops repeat calls
 * while one is pending.
 */
using PeldeLix.Module;
using PeldeLix.Module.AdsCenter;
using PeldeLix.Module.IAPModule;
using PeldeLix.Module.Invoke;
using PeldeLix.Tools.Unity;
using UnityEngine;

public class MenuController : MonoBehaviour
{
    private bool alreadyClicked;

    public void ShowHub()
    {
        if(alreadyClicked)
        {
            return;
        }

        alreadyClicked = true;

        ASceneController.LoadSceneAsync("PeldeLixHub-Landscape");

        // The flag is cleared only inside this callback, so clicks before it runs are ignored.
        Sequence.Run(() => {
            alreadyClicked = false;
        }, 1f);

    }
}
