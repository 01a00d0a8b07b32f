using System.Runtime.InteropServices;

namespace SecuGen.FDxSDKPro.Windows
{
    // The reader's native object, owned by the driver (sgfplib); the manager holds a pointer to it.
    internal struct SGFPM
    {
    }

    // The driver's module handle; the driver is bound by DllImport, so the manager keeps none.
    internal struct HINSTANCE__
    {
    }

    // The reader's native driver: libsgfplib.so (stubs/sgfplib stands in for it).
    unsafe internal static class SGFPMDriver
    {
        [DllImport("sgfplib")]
        internal static extern SGFPM* SGFPM_Create();

        /// <summary>
        /// Call once per handle; ReleaseResources nulls its pointer afterwards.
        /// </summary>
        [DllImport("sgfplib")]
        internal static extern void SGFPM_Destroy(SGFPM* h);

        /// <summary>
        /// max caps count; the caller gives devName and devId max entries each and devSN 16 bytes
        /// per entry.
        /// </summary>
        [DllImport("sgfplib")]
        internal static extern int SGFPM_EnumerateDevice(SGFPM* h, int max, ref int count, int[] devName, int[] devId, byte[] devSN);

        [DllImport("sgfplib")]
        internal static extern int SGFPM_Init(SGFPM* h, int devName);

        [DllImport("sgfplib")]
        internal static extern int SGFPM_OpenDevice(SGFPM* h, int devId);

        [DllImport("sgfplib")]
        internal static extern int SGFPM_GetMaxTemplateSize(SGFPM* h, ref int size);

        // which: 0 LED, 1 smart capture, 2 capturing
        [DllImport("sgfplib")]
        internal static extern int SGFPM_SetFlag(SGFPM* h, int which, int on);

        /// <summary>
        /// Each byte[] is followed by its size; the manager always passes the array's Length.
        /// </summary>
        [DllImport("sgfplib")]
        internal static extern int SGFPM_GetImage(SGFPM* h, byte[] image, int size);

        [DllImport("sgfplib")]
        internal static extern int SGFPM_GetImageQuality(SGFPM* h, int width, int height, byte[] image, int size, ref int quality);

        [DllImport("sgfplib")]
        internal static extern int SGFPM_CreateTemplate(SGFPM* h, byte[] image, int size, byte[] template, int templateSize);

        /// <summary>
        /// matched comes back as an int; the manager treats any nonzero value as a match.
        /// </summary>
        [DllImport("sgfplib")]
        internal static extern int SGFPM_MatchTemplate(SGFPM* h, byte[] template1, int size1, byte[] template2, int size2, int level, ref int matched);
    }
}
