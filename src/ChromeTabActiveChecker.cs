/*
 * Keeps a static flag saying whether the browser tab is active. Whenever setTabActive or
 * setTabInactive is called, it passes the new state to every active MonoBehaviour that implements
 * ChromeTabActiveChange, even if the state did not change.
 */
using UnityEngine;

public class ChromeTabActiveChecker : MonoBehaviour
{
    public interface ChromeTabActiveChange
    {
        void OnTabActiveStateChange(bool state);
    }

    public static bool tabIsActive = true;

    public void setTabActive()
    {
        Debug.Log("Setting tab active");
        tabIsActive = true;
        TriggerEvent(tabIsActive);
    }

    public void setTabInactive()
    {
        Debug.Log("Setting tab inactive");
        tabIsActive = false;
        TriggerEvent(tabIsActive);
    }

    private void TriggerEvent(bool state)
    {
        HelperFunction.InvokeInterfaceMethod<ChromeTabActiveChange>((ChromeTabActiveChange obj) =>
        {
            obj.OnTabActiveStateChange(state);
        });
    }
}
