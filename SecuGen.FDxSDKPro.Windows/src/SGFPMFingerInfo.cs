/*
 * One sample's details: a finger position marshalled as a 4-byte integer, then the view number,
 * impression type and image quality as 2-byte shorts.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public class SGFPMFingerInfo
    {
        [MarshalAs(UnmanagedType.I4)]
        public SGFPMFingerPosition FingerNumber;
        [MarshalAs(UnmanagedType.I2)]
        public short ViewNumber;
        [MarshalAs(UnmanagedType.I2)]
        public short ImpressionType;
        [MarshalAs(UnmanagedType.I2)]
        public short ImageQuality;
    }
}
