/*
 * Result codes that the manager's methods return cast to int, where ERROR_NONE (0) means success.
 * The values fall in bands: 1 to 9 for general and load failures, 51 to 63 for device errors, 101
 * to 106 for algorithm errors, 501 to 504 for license errors, and 600 for ERROR_NO_IMAGE.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMError
    {
        ERROR_NONE = 0,
        ERROR_CREATION_FAILED = 1,
        ERROR_FUNCTION_FAILED = 2,
        /// <summary>
        /// GetEnumDeviceInfo and GetDeviceInfoFound return this code when the device index is at or
        /// past the device count.
        /// </summary>
        ERROR_INVALID_PARAM = 3,
        ERROR_NOT_USED = 4,
        ERROR_DLLLOAD_FAILED = 5,
        ERROR_DLLLOAD_FAILED_DRV = 6,
        ERROR_DLLLOAD_FAILED_ALGO = 7,
        ERROR_NO_LONGER_SUPPORTED = 8,
        ERROR_DLLLOAD_FAILED_WSQ = 9,

	    // Device Error
        ERROR_SYSLOAD_FAILED = 51,
        ERROR_INITIALIZE_FAILED = 52,
        ERROR_LINE_DROPPED = 53,
        ERROR_TIME_OUT = 54,
        ERROR_DEVICE_NOT_FOUND = 55,
        ERROR_DRVLOAD_FAILED = 56,
        ERROR_WRONG_IMAGE = 57,
        ERROR_LACK_OF_BANDWIDTH = 58,
        ERROR_DEV_ALREADY_OPEN = 59,
        ERROR_GETSN_FAILED = 60,
        ERROR_UNSUPPORTED_DEV = 61,
        ERROR_FAKE_FINGER = 62,
        ERROR_FAKE_INITIALIZED = 63,

	    // Algorithm Error
        ERROR_FEAT_NUMBER =	101,
        ERROR_INVALID_TEMPLATE_TYPE = 102,
        ERROR_INVALID_TEMPLATE1 = 103,
        ERROR_INVALID_TEMPLATE2 = 104,  
        ERROR_EXTRACT_FAIL = 105,
        ERROR_MATCH_FAIL = 106,

	    // License Error
        ERROR_LICENSE_LOAD        = 501,
        ERROR_LICENSE_KEY         = 502,
        ERROR_LICENSE_EXPIRED     = 503,
        ERROR_LICENSE_WRITE       = 504,
        ERROR_NO_IMAGE            = 600

    }
}
