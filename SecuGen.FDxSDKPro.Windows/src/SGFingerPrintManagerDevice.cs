/*
 * Wraps one native fingerprint-reader handle, created in the constructor and kept in m_SGFPM, and
 * forwards each call to SGFPMDriver with that handle, returning the driver's error code unchanged.
 * EnumerateDevice alone turns driver output into managed state: it fills m_NumberOfDevice and the
 * parallel arrays m_EnumDevices and m_DevicesFound. A capture runs as BeginGetImage, GetImage,
 * EndGetImage; the first and last set the same driver flag to 1 and back to 0. ReleaseResources
 * clears that state and destroys the handle at most once.
 */
using System;
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    unsafe public partial class SGFingerPrintManager
    {
        #region Public Methods Declaration

        public SGFingerPrintManager()
        {
            m_SGFPM = SGFPMDriver.SGFPM_Create();
        }

        public int EnumerateDevice()
        {
            int count = 0;
            int[] devName = new int[MAX_DEVICES];
            int[] devId = new int[MAX_DEVICES];
            // Serial numbers arrive packed at 16 bytes per device, so device i owns bytes 16*i to
            // 16*i+15 (i = 2 gives bytes 32 to 47).
            byte[] devSN = new byte[16 * MAX_DEVICES];

            int error = SGFPMDriver.SGFPM_EnumerateDevice(m_SGFPM, MAX_DEVICES, ref count, devName, devId, devSN);
            // On failure the count and device lists from the previous call stay as they were.
            if (error != (int)SGFPMError.ERROR_NONE)
                return error;

            m_NumberOfDevice = count;
            m_EnumDevices = new SGFPMDeviceList[count];
            m_DevicesFound = new SGFPMDeviceInfo[count];
            // The loop relies on the reported count not exceeding MAX_DEVICES, the size of the
            // buffers. BlockCopy also needs each DevSN to hold at least 16 bytes.
            for (int i = 0; i < count; i++)
            {
                m_EnumDevices[i] = new SGFPMDeviceList();
                m_EnumDevices[i].DevName = (SGFPMDeviceName)devName[i];
                m_EnumDevices[i].DevID = devId[i];
                Buffer.BlockCopy(devSN, 16 * i, m_EnumDevices[i].DevSN, 0, 16);

                m_DevicesFound[i] = new SGFPMDeviceInfo();
                // Name and ID always end up exactly 20 chars: shorter text is padded with '\0',
                // and longer text keeps only its first 20 chars. For example, ID 3 becomes "3"
                // followed by 19 '\0'.
                m_DevicesFound[i].Name = m_EnumDevices[i].DevName.ToString().PadRight(20, '\0').ToCharArray(0, 20);
                m_DevicesFound[i].ID = devId[i].ToString().PadRight(20, '\0').ToCharArray(0, 20);
            }

            return (int)SGFPMError.ERROR_NONE;
        }

        public int Init(SGFPMDeviceName devName)
        {
            return SGFPMDriver.SGFPM_Init(m_SGFPM, (int)devName);
        }

        public int OpenDevice(int devId)
        {
            return SGFPMDriver.SGFPM_OpenDevice(m_SGFPM, devId);
        }

        public int GetMaxTemplateSize(ref int size)
        {
            return SGFPMDriver.SGFPM_GetMaxTemplateSize(m_SGFPM, ref size);
        }

        public int SetLedOn(bool on)
        {
            return SGFPMDriver.SGFPM_SetFlag(m_SGFPM, 0, on ? 1 : 0);
        }

        public int EnableSmartCapture(bool enable)
        {
            return SGFPMDriver.SGFPM_SetFlag(m_SGFPM, 1, enable ? 1 : 0);
        }

        public int BeginGetImage()
        {
            return SGFPMDriver.SGFPM_SetFlag(m_SGFPM, 2, 1);
        }

        public int GetImage(byte[] imgBuffer)
        {
            return SGFPMDriver.SGFPM_GetImage(m_SGFPM, imgBuffer, imgBuffer.Length);
        }

        public int EndGetImage()
        {
            return SGFPMDriver.SGFPM_SetFlag(m_SGFPM, 2, 0);
        }

        public int GetImageQuality(int width, int height, byte[] imgBuffer, ref int quality)
        {
            return SGFPMDriver.SGFPM_GetImageQuality(m_SGFPM, width, height, imgBuffer, imgBuffer.Length, ref quality);
        }

        // rawImage and minTemplate may be one array: the template is written over the image
        public int CreateTemplate(byte[] rawImage, byte[] minTemplate)
        {
            return SGFPMDriver.SGFPM_CreateTemplate(m_SGFPM, rawImage, rawImage.Length, minTemplate, minTemplate.Length);
        }

        public int MatchTemplate(byte[] minTemplate1, byte[] minTemplate2, SGFPMSecurityLevel secuLevel, ref bool matched)
        {
            int result = 0;
            int error = SGFPMDriver.SGFPM_MatchTemplate(m_SGFPM, minTemplate1, minTemplate1.Length, minTemplate2, minTemplate2.Length, (int)secuLevel, ref result);
            // result starts at 0, and any nonzero value counts as a match. matched is written even
            // when error is not ERROR_NONE, so callers must check the return code first.
            matched = result != 0;
            return error;
        }

        #endregion

        #region Private Methods Declaration

        private void ReleaseResources()
        {
            m_NumberOfDevice = 0;
            m_EnumDevices = null;
            m_DevicesFound = null;
            // Resetting m_SGFPM to null makes a repeated call skip SGFPM_Destroy.
            if (m_SGFPM != null)
            {
                SGFPMDriver.SGFPM_Destroy(m_SGFPM);
                m_SGFPM = null;
            }
        }

        #endregion
    }
}
