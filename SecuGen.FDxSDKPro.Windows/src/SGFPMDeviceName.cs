/*
 * Device model codes: DEV_UNKNOWN is 0 and DEV_FDP02 is 1, no name has 2, the rest run
 * consecutively from 3 to 19, and DEV_AUTO is 255.
 */
using Microsoft.VisualC;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMDeviceName
    {
        DEV_UNKNOWN = 0,
        DEV_FDP02 = 1,
        DEV_FDU02 = 3,
        DEV_FDU03 = 4,
        DEV_FDU04 = 5,
        DEV_FDU05 = 6,
        DEV_FDU06 = 7,
        DEV_FDU07 = 8,
        DEV_FDU07A = 9,
        DEV_FDU08 = 10,
        DEV_FDU08P = 11,
        DEV_FDU06P = 12,
        DEV_FDUSDA = 13,
        DEV_FDUSDA_BLE = 14,
        DEV_FDU08X = 15,
        DEV_FDU09 = 16,
        DEV_FDU08A = 17,
        DEV_FDU09A = 18,
        DEV_FDU10A = 19,
        DEV_AUTO = 255
    }
}
