/*
 * Four impression kinds, numbered consecutively from 0 to 3.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMImpressionType
    {
        IMPTYPE_LP = 0,
        IMPTYPE_LR = 1,
        IMPTYPE_NP = 2,
        IMPTYPE_NR = 3
    }
}
