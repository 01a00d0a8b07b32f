/*
 * Callback kinds: live capture is 1 and auto-on event is 2.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMCallBackFuntion
    {
        CALLBACK_LIVE_CAPTURE = 1,
        CALLBACK_AUTO_ON_EVENT = 2
    }
}
