using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMPortAddr
    {
        AUTO_DETECT = (int)0,
        LPT1 = (int)0x378,
        LPT2 = (int)0x278,
        LPT3 = (int)0x3bc,
        USB_AUTO_DETECT = (int)0x255
    }
}
