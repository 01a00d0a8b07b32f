/*
 * Finger position codes: 0 is unknown, 1 to 5 carry the R-prefixed names and 6 to 10 carry the
 * L-prefixed ones.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMFingerPosition
    {
        FINGPOS_UK = 0,
        FINGPOS_RT = 1,
        FINGPOS_RI = 2,
        FINGPOS_RM = 3,
        FINGPOS_RR = 4,
        FINGPOS_RL = 5,
        FINGPOS_LT = 6,
        FINGPOS_LI = 7,
        FINGPOS_LM = 8,
        FINGPOS_LR = 9,
        FINGPOS_LL = 10
    }
}
