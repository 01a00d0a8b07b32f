/*
 * Mutable description of one device: ID, a 16-byte serial, port, speed, image size, contrast,
 * brightness, gain, resolution and firmware version. Every field except the serial is marked to
 * marshal as a 4-byte integer, and the serial is an inline 16-byte array.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public class SGFPMDeviceInfoParam
    {
        #region Public Members Declaration

        [MarshalAs(UnmanagedType.I4)]
        public int DeviceID;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] DeviceSN;
        [MarshalAs(UnmanagedType.I4)]
        public int ComPort;
        [MarshalAs(UnmanagedType.I4)]
        public int ComSpeed;
        [MarshalAs(UnmanagedType.I4)]
        public int ImageWidth;
        [MarshalAs(UnmanagedType.I4)]
        public int ImageHeight;
        [MarshalAs(UnmanagedType.I4)]
        public int Contrast;
        [MarshalAs(UnmanagedType.I4)]
        public int Brightness;
        [MarshalAs(UnmanagedType.I4)]
        public int Gain;
        [MarshalAs(UnmanagedType.I4)]
        public int ImageDPI;
        [MarshalAs(UnmanagedType.I4)]
        public int FWVersion;

        #endregion

        public SGFPMDeviceInfoParam()
        {
            DeviceID = 0;
            // Allocating exactly 16 bytes matches SizeConst, so a new instance has a non-null
            // serial of the marshalled length; the array starts zeroed and the loop leaves every
            // byte at 0.
            DeviceSN = new byte[16];
            for (int i= 0; i < 16; i++)
                DeviceSN[i] = 0;
            ComPort = 0;
            ComSpeed = 0;
            ImageWidth = 0;
            ImageHeight = 0;
            Contrast = 0;
            Brightness = 0;
            Gain = 0;
            ImageDPI = 0;
            FWVersion = 0;        
        }

    }
}
