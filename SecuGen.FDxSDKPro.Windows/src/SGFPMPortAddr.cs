/*
 * Port selectors: 0 means auto-detect, and the other entries carry fixed hexadecimal codes.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMPortAddr
    {
        AUTO_DETECT = 0,
        LPT1 = 0x378,
        LPT2 = 0x278,
        LPT3 = 0x3bc,
        USB_AUTO_DETECT = 0x255
    }
}
