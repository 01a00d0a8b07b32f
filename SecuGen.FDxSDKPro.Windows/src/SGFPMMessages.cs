/*
 * A single message code, DEV_AUTOONEVENT, with the value 33024.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMMessages
    {
        DEV_AUTOONEVENT = 33024
    }
}
