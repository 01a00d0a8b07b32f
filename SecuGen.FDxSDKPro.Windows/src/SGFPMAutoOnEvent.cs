/*
 * Finger presence states: FINGER_ON is 1 and FINGER_OFF is 0.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMAutoOnEvent
    {
        FINGER_ON = 1,
        FINGER_OFF = 0
    }
}
