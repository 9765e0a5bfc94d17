/*
 * Raises the jetty tap event with no payload and reports the tap handled.
 */
using UnityEngine;

public class FishingJetty : MonoBehaviour
{
    public bool OnTap()
    {
        EventManager.Instance().TriggerEvent("jtyclik", null);
        return true;
    }

}
