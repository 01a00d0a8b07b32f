/*
 * One enumerated device entry: a model name marshalled as a 4-byte integer, a numeric ID, a short
 * type and an inline 16-byte serial.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualC; 


namespace SecuGen.FDxSDKPro.Windows
{
    public class SGFPMDeviceList
    {
        #region Public Members Declaration

        [MarshalAs(UnmanagedType.I4)]
        public SGFPMDeviceName DevName;
        [MarshalAs(UnmanagedType.I4)]
        public int DevID;
        [MarshalAs(UnmanagedType.I2)]
        public short DevType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] DevSN;
    
        #endregion

        public SGFPMDeviceList()
        {
            // The defaults give DEV_UNKNOWN, ID and type 0, and an all-zero serial sized to
            // SizeConst.
            DevName = SGFPMDeviceName.DEV_UNKNOWN;
            DevID = 0;
            DevType = 0;
            DevSN = new byte[16];
            for (int i=0; i < 16; i++)
                DevSN[i] = 0;
        }
    }
}
