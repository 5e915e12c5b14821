/*
 * Base popup that holds a Deferred; the COPPA and GDPR popups resolve it on acceptance.
 */
using WelsaRix;
using uPromise;

public class ProtectRulePopup : ControllerView
{
    protected Deferred _defered;

    public void SetPromise(Deferred defered)
    {
        _defered = defered;
    }

}
