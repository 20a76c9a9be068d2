/*
 * Calls FB.Init on Start, then FB.ActivateApp from its completion callback.
 */
using UnityEngine;

public class MarketingTrackerManager : MonoBehaviour
{
    void Start()
    {
        FB.Init(this.OnFBInitComplete);
    }

    private void OnFBInitComplete()
    {
        FB.ActivateApp();
    }
}
