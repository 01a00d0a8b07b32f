/*
 * Declares a security-level enum whose only value, NORMAL, is 5.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMSecurityLevel
    {
        NORMAL = 5
    }
}
