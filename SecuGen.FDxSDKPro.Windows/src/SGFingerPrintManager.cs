/*
 * Holds the manager's cached state with simple accessors for the enumerated device entries, the
 * WSQ image settings and an encoded WSQ buffer, plus the dispose pattern. The device lookups check
 * the index against m_NumberOfDevice before reading m_EnumDevices or m_DevicesFound. The WSQ
 * setters only store their arguments and report ERROR_NONE. GetWSQData copies from m_WSQbuffer
 * only when the caller's size equals m_WSQbufferSize.
 */
using System;
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    unsafe public partial class SGFingerPrintManager : IDisposable
    {
        #region Private Member Declaration

        /// <summary>
        /// These are raw pointers, which is why the class is declared unsafe.
        /// </summary>
        private SGFPM* m_SGFPM;
        private HINSTANCE__* m_hLib;
        private int m_NumberOfDevice;
        private SGFPMDeviceList[] m_EnumDevices;
        private float m_WSQbitrate;
        private int m_WSQwidth;
        private int m_WSQheight;
        private int m_WSQdepth;
        private int m_WSQppi;
        private string m_WSQcomment;
        private byte[] m_WSQbuffer;
        private int m_WSQbufferSize;
        /// <summary>
        /// The field is static, so the cap of 30 is shared by every instance.
        /// </summary>
        private static int MAX_DEVICES = 30;
        private SGFPMDeviceInfo[] m_DevicesFound; 
        #endregion

        #region Public Methods Declaration

        public int NumberOfDevice                    
        {
            get
            {
                return m_NumberOfDevice;
            }
        }

        public int GetEnumDeviceInfo(int nDevs, SGFPMDeviceList devList)
        {
            // With 2 devices, indices 0 and 1 copy an entry, and 2 or more returns
            // ERROR_INVALID_PARAM.
            if (nDevs >= m_NumberOfDevice)
            {
                return (int)SGFPMError.ERROR_INVALID_PARAM;
            }

            devList.DevName = m_EnumDevices[nDevs].DevName;
            devList.DevID = m_EnumDevices[nDevs].DevID;
            devList.DevType = (short)m_EnumDevices[nDevs].DevID;
            // This assigns the array reference, so the caller's DevSN and the stored entry share
            // one array.
            devList.DevSN = m_EnumDevices[nDevs].DevSN;

            return (int)SGFPMError.ERROR_NONE;
        }

        public int SetWSQImageInfo(int width, int height, int pixelDepth, int ppi)
        {
            m_WSQwidth = width;
            m_WSQheight = height;
            m_WSQdepth = pixelDepth;
            m_WSQppi = ppi;
            return (int)SGFPMError.ERROR_NONE;
        }

        public int GetWSQImageInfo(ref int width, ref int height, ref int pixelDepth, ref int ppi)
        {
            width = m_WSQwidth;
            height = m_WSQheight;
            pixelDepth = m_WSQdepth;
            ppi = m_WSQppi;

            return (int)SGFPMError.ERROR_NONE;
        }

        public int SetWSQBitrate(float bitrate)
        {
            m_WSQbitrate = bitrate;
            return (int)SGFPMError.ERROR_NONE;
        }

        public int SetWSQComment(string commentText)
        {
            m_WSQcomment = commentText;
            return (int)SGFPMError.ERROR_NONE;
        }


        /// <summary>
        /// Returns the number of bytes copied, or 0 when size differs from m_WSQbufferSize. For
        /// example, with 5000 bytes stored, size 5000 returns 5000, while size 4096 returns 0 and
        /// leaves imgBuffer untouched.
        /// </summary>
        public int GetWSQData(byte[] imgBuffer, int size)
        {
            // the caller passes in a buffer that is already sized to hold the image data
            if (size != m_WSQbufferSize)
            {
                return 0;
            }
            else
            {
                Buffer.BlockCopy(m_WSQbuffer, 0, imgBuffer, 0, size);
            }

            return size;
        }


        public int GetDeviceInfoFound(int ndev, SGFPMDeviceInfo devInfo)
        {
            if (ndev >= m_NumberOfDevice)
                return (int)SGFPMError.ERROR_INVALID_PARAM;                         

            // Name and ID are copied by reference, so devInfo shares the stored arrays.
            devInfo.Name = m_DevicesFound[ndev].Name;
            devInfo.ID = m_DevicesFound[ndev].ID;

            return (int)SGFPMError.ERROR_NONE;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A call with false releases nothing.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the runtime from finalizing an object that has already been
            // released.
            GC.SuppressFinalize(this);
        }
        #endregion

        
    }
}
