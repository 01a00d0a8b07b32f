/*
 * A device name and ID as char arrays, each marshalled as a fixed 20-element block; nothing here
 * allocates them, so both start null.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public class SGFPMDeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] Name;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] ID;
    }
} 
