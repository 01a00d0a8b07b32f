/*
 * Four private int fields with marshalling attributes and a private, empty constructor, so no
 * outside code can create an instance or read the fields.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public class SGFPMCBLiveCaptureParam
    {
        [MarshalAs(UnmanagedType.I1)]
        private int ImageWidth;
        [MarshalAs(UnmanagedType.I1)]
        private int ImageHeight;
        [MarshalAs(UnmanagedType.I1)]
        private int Quality;
        [MarshalAs(UnmanagedType.I1)]
        private int ErrorCode;

        private SGFPMCBLiveCaptureParam()
        {
        }
    }
}
