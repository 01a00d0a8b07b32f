/*
 * Same layout as the ANSI template info: a 4-byte sample count, then an inline 225-entry array of
 * finger details whose slots the constructor fills, so none is null.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public class SGFPMISOTemplateInfo
    {
        [MarshalAs(UnmanagedType.I4)]
        public int TotalSamples;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst =225)]
        public SGFPMFingerInfo[] SampleInfo;
        public SGFPMISOTemplateInfo()
        {
            SampleInfo = new SGFPMFingerInfo[225];
            for (int i=0; i < 225; i++)
                SampleInfo[i] = new SGFPMFingerInfo();
        }
    }
}
