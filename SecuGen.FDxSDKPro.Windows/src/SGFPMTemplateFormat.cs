/*
 * Template format codes, each a multiple of 0x0100, running from ANSI378 to ISO19794_COMPACT.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMTemplateFormat
    {
        ANSI378 = 0x0100,
        SG400 = 0x0200,
        ISO19794 = 0x0300,
        ISO19794_COMPACT = 0x0400
    }
}
