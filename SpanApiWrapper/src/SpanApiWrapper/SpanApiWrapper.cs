/*
 * Exposes a native payment-terminal library to .NET callers through thin instance methods, each
 * forwarding its arguments to one P/Invoke entry point and returning the native status as an int.
 * Each operation that takes a port-or-IP string maps to a separate "WithCom" entry, and the
 * overload without one calls the plain entry. Text results come back in caller-supplied
 * StringBuilder buffers that the native side fills in. The Mada, GetVersion and reconciliation
 * calls also receive a native length through a four-byte unmanaged cell, which the wrapper
 * allocates, reads only on API_OK, and always frees. Status values are compared against
 * ReturnCode, where API_OK is zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic;

namespace SpanapiWrapper
{
    /// <summary>
    /// Holds no fields, so instances share nothing and each call depends only on its arguments and
    /// on whatever state the native library keeps.
    /// </summary>
    public class SpanInteg
    {
        /// <summary>
        /// No CharSet or CallingConvention is given, so these imports use the default ANSI
        /// marshaling for string and StringBuilder and the platform's default calling convention.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_CheckExistance")]
        private static extern int api_CheckExistance();

        /// <summary>
        /// The WithCom variants take the port or IP address as an ANSI string on every call, so the
        /// wrapper itself remembers no connection target between calls.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_CheckExistanceWithCom")]
        private static extern int api_CheckExistanceWithCom(string argPortorIpAddress);

        /// <summary>
        /// StringBuilder arguments are marshaled as native buffers sized by their Capacity, so
        /// callers must preallocate enough room before the call or the result is cut to fit.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_GetTerminalParams")]
        private static extern int api_GetTerminalParams([Out] StringBuilder argTerminalID, [Out] StringBuilder argRetailerID);

        [DllImport("Spanapi.dll", EntryPoint = "api_GetTerminalParamsWithCom")]
        private static extern int api_GetTerminalParamsWithCom(string argPortOrIpAddress, [Out] StringBuilder argTerminalID, [Out] StringBuilder argRetailerID);

        [DllImport("Spanapi.dll", EntryPoint = "api_GetCardHolderName")]
        private static extern int api_GetCardHolderName([Out] StringBuilder argCHN);

        /// <summary>
        /// Declared as returning IntPtr but turned into an int by the public wrapper; on a 64-bit
        /// process that explicit cast throws OverflowException if the value does not fit in 32
        /// bits.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_TriggerTrxTrack2")]
        private static extern IntPtr api_TriggerTrxTrack2(string argCommand, string argTrack2, string argAmount, string argSubNumber);


        /// <summary>
        /// pCallBack is a raw function pointer handed straight to native code; nothing here holds a
        /// reference to its source, so keeping it valid for as long as the library may call it is
        /// the caller's job.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_TriggerTrxWithListener")]
        private static extern IntPtr api_TriggerTrxWithListener(IntPtr pCallBack, string argCommand, string argTrack2, string argAmount, string argSubNumber);

        /// <summary>
        /// The eleven [In, Out] buffers are filled in the order listed, so the public overloads
        /// must keep the same argument order when forwarding.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_PerformEcrTrx")]
        private static extern IntPtr api_PerformEcrTrx(string argCommand, string argTrack2, string argAmount, string argSubNumber, [In, Out] StringBuilder argCardNumber, [In, Out] StringBuilder argRRN, [In, Out] StringBuilder argStatusCode, [In, Out] StringBuilder argHostErrorCode, [In, Out] StringBuilder argAuthCode, [In, Out] StringBuilder argCardSchemes, [In, Out] StringBuilder argDate, [In, Out] StringBuilder argTime, [In, Out] StringBuilder argAID, [In, Out] StringBuilder argSTAN, [In, Out] StringBuilder argTermID);

        [DllImport("Spanapi.dll", EntryPoint = "api_PerformEcrTrxWithCom")]
        private static extern IntPtr api_PerformEcrTrxWithCom(string argPortOrIpAddress, string argCommand, string argTrack2, string argAmount, string argSubNumber, [In, Out] StringBuilder argCardNumber, [In, Out] StringBuilder argRRN, [In, Out] StringBuilder argStatusCode, [In, Out] StringBuilder argHostErrorCode, [In, Out] StringBuilder argAuthCode, [In, Out] StringBuilder argCardSchemes, [In, Out] StringBuilder argDate, [In, Out] StringBuilder argTime, [In, Out] StringBuilder argAID, [In, Out] StringBuilder argSTAN, [In, Out] StringBuilder argTermID);

        /// <summary>
        /// The final IntPtr is the address of an unmanaged int that receives the result length; it
        /// is not a length passed in.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_PerformMadaEcrTrx")]
        private static extern IntPtr api_PerformMadaEcrTrx(string argCommand, string argTrack2, string argAmount, string argSubNumber, [In, Out] StringBuilder argXmlResult, IntPtr argXmlResultLen);

        [DllImport("Spanapi.dll", EntryPoint = "api_PerformMadaEcrTrxWithCom")]
        private static extern IntPtr api_PerformMadaEcrTrxWithCom(string argPortOrIpAddress, string argCommand, string argTrack2, string argAmount, string argSubNumber, [In, Out] StringBuilder argXmlResult, IntPtr argXmlResultLen);

        [DllImport("Spanapi.dll", EntryPoint = "api_GetMadaTransactionResultWithCom")]
        private static extern IntPtr api_GetMadaTransactionResultWithCom(string argPortOrIpAddress, [In, Out] StringBuilder argXmlResult, IntPtr argXmlResultLen);

        [DllImport("Spanapi.dll", EntryPoint = "api_GetMadaTransactionResult")]
        private static extern IntPtr api_GetMadaTransactionResult([In, Out] StringBuilder argXmlResult, IntPtr argXmlResultLen);

        /// <summary>
        /// The recon entries share the buffer-plus-length-cell signature of the Mada transaction
        /// entries and are wrapped the same way.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_GetMadaRecon")]
        private static extern IntPtr api_GetMadaRecon([In, Out] StringBuilder argXmlResult, IntPtr argXmlResultLen);

        [DllImport("Spanapi.dll", EntryPoint = "api_GetMadaReconWithCom")]
        private static extern IntPtr api_GetMadaReconWithCom(string argPortOrIpAddress, [In, Out] StringBuilder argXmlResult, IntPtr argXmlResultLen);

        /// <summary>
        /// Returns int directly, unlike the Mada entries, so the wrapper needs no cast.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_GetTransactionResult")]
        private static extern int api_GetTransactionResult([In, Out] StringBuilder argCardNumber, [In, Out] StringBuilder argRRN, [In, Out] StringBuilder argStatusCode, [In, Out] StringBuilder argResponseCode, [In, Out] StringBuilder argAuthCode, [In, Out] StringBuilder argCardSchemes, [In, Out] StringBuilder argDate, [In, Out] StringBuilder argTime, [In, Out] StringBuilder argAid, [In, Out] StringBuilder argStan, [In, Out] StringBuilder argExpirationDate);

        [DllImport("Spanapi.dll", EntryPoint = "api_CheckClaim")]
        private static extern int api_CheckClaim([Out] StringBuilder argClaimCount);

        /// <summary>
        /// argID is the only input here and comes last; every StringBuilder before it is an output
        /// buffer.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_GetClaimCopyByNumber")]
        private static extern int api_GetClaimCopyByNumber([Out] StringBuilder argCardNumber, [Out] StringBuilder argRRN, [Out] StringBuilder argStatusCode, [Out] StringBuilder argResponseCode, [Out] StringBuilder argAuthCode, [Out] StringBuilder argCardSchemes, [Out] StringBuilder argDate, [Out] StringBuilder argTime, [Out] StringBuilder argAid, [Out] StringBuilder argStan, string argID);

        [DllImport("Spanapi.dll", EntryPoint = "api_GetRecResult")]
        private static extern int api_GetRecResult([Out] StringBuilder argStatusCode, [Out] StringBuilder argStan);

        /// <summary>
        /// Uses the same length-cell pattern as the Mada calls, but its return value is already an
        /// int.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_GetVersion")]
        private static extern int api_GetVersion([Out] StringBuilder argVersionNumber, [Out] IntPtr argVersionNumberLen);

        /// <summary>
        /// The language is sent as one unsigned byte; the wrapper does not check its range.
        /// </summary>
        [DllImport("Spanapi.dll", EntryPoint = "api_SetLang")]
        private static extern int api_SetLang([In] byte argLang);

        /// <summary>
        /// Returns the native status unchanged, so callers compare it with ReturnCode themselves.
        /// </summary>
        public int CheckExistance()
        {
            return api_CheckExistance();
        }
        public int CheckExistance(string PortorIpAddress)
        {
            return api_CheckExistanceWithCom(PortorIpAddress);
        }
        /// <summary>
        /// The ref modifiers on the StringBuilders are never used to reassign them; the same
        /// objects the caller passed are handed to native code and filled in place.
        /// </summary>
        public int GetTerminalParams(ref StringBuilder terminalID, ref StringBuilder retailerID)
        {
            return api_GetTerminalParams(terminalID, retailerID);
        }

        public int GetTerminalParams(string PortOrIpAddress, ref StringBuilder terminalID, ref StringBuilder retailerID)
        {
            return api_GetTerminalParamsWithCom(PortOrIpAddress, terminalID, retailerID);
        }

        public int GetCardHolderName(ref StringBuilder argCHN)
        {
            return api_GetCardHolderName(argCHN);
        }
        /// <summary>
        /// The IntPtr result is cast to int, so a return value outside the int range throws on a
        /// 64-bit process instead of being returned.
        /// </summary>
        public int TriggerTrxTrack2(string Command, string Track2, string Amount, string SubNumber)
        {
            return (int)api_TriggerTrxTrack2(Command, Track2, Amount, SubNumber);
        }
        /// <summary>
        /// Forwards the callback pointer unchanged, apart from the IntPtr-to-int cast on the result
        /// shared with TriggerTrxTrack2.
        /// </summary>
        public int TriggerTrxTrack2WithListener(IntPtr pCallback, string Command, string Track2, string Amount, string SubNumber)
        {
            return (int)api_TriggerTrxWithListener(pCallback, Command, Track2, Amount, SubNumber);
        }
        /// <summary>
        /// The parameter named DateTime fills the native argDate slot; the name comes from the
        /// parameter and does not refer to System.DateTime.
        /// </summary>
        public int PerformEcrTrx(string Command, string Track2, string Amount, string SubNumber, ref StringBuilder CardNumber, ref StringBuilder RRN, ref StringBuilder StatusCode, ref StringBuilder HostErrorCode, ref StringBuilder AuthCode, ref StringBuilder CardSchemes, ref StringBuilder DateTime, ref StringBuilder Time, ref StringBuilder AID, ref StringBuilder STAN, ref StringBuilder TermID)
        {
            return (int)api_PerformEcrTrx(Command, Track2, Amount, SubNumber, CardNumber, RRN, StatusCode, HostErrorCode, AuthCode, CardSchemes, DateTime, Time, AID, STAN, TermID);
        }
        /// <summary>
        /// Differs from the other overload only by sending argPortOrIpAddress first to the WithCom
        /// entry.
        /// </summary>
        public int PerformEcrTrx(string argPortOrIpAddress, string Command, string Track2, string Amount, string SubNumber, ref StringBuilder CardNumber, ref StringBuilder RRN, ref StringBuilder StatusCode, ref StringBuilder HostErrorCode, ref StringBuilder AuthCode, ref StringBuilder CardSchemes, ref StringBuilder DateTime, ref StringBuilder Time, ref StringBuilder AID, ref StringBuilder STAN, ref StringBuilder TermID)
        {
            return (int)api_PerformEcrTrxWithCom(argPortOrIpAddress, Command, Track2, Amount, SubNumber, CardNumber, RRN, StatusCode, HostErrorCode, AuthCode, CardSchemes, DateTime, Time, AID, STAN, TermID);
        }
        /// <summary>
        /// Gets the XML through XmlResult and its length through a temporary unmanaged int;
        /// XmlResultLen is written only when the call returns API_OK and keeps the caller's value
        /// otherwise.
        /// </summary>
        public int PerformMadaEcrTrx(string Command, string Track2, string Amount, string SubNumber, ref StringBuilder XmlResult, ref int XmlResultLen)
        {
            int IntResult;
            // Only the size of XmlResultLen matters here: Marshal.SizeOf on an int gives 4, and
            // the incoming value is never copied into the cell.
            IntPtr Intpt_XmlResultLen = Marshal.AllocHGlobal(Marshal.SizeOf(XmlResultLen));
            try
            {
                // The native side writes the result length into the four-byte cell whose address
                // it receives.
                IntResult = (int)api_PerformMadaEcrTrx(Command, Track2, Amount, SubNumber, XmlResult, Intpt_XmlResultLen);
                // On any non-OK status the cell is never read, and the early return still passes
                // through finally, so the cell is freed on every path.
                if (IntResult != (int)ReturnCode.API_OK)
                {
                    return IntResult;
                }
                else
                {
                    // BitConverter.ToInt32 reads only the first four bytes, in machine byte order,
                    // which matches how native code on the same machine stored the int; for
                    // example, the bytes 2C 01 00 00 on a little-endian host become 300.
                    byte[] arrLen = new byte[5];
                    Marshal.Copy(Intpt_XmlResultLen, arrLen, 0, 4);
                    XmlResultLen = BitConverter.ToInt32(arrLen, 0);
                }
            }
            finally
            {
                // Frees the cell on success, on a failing status and on exceptions alike, so none
                // of these paths leaks the allocation.
                Marshal.FreeHGlobal(Intpt_XmlResultLen);
            }
            return IntResult;
        }
        /// <summary>
        /// Same steps as the overload above, using the WithCom entry with PortOrIpAddress.
        /// </summary>
        public int PerformMadaEcrTrx(string PortOrIpAddress, string Command, string Track2, string Amount, string SubNumber, ref StringBuilder XmlResult, ref int XmlResultLen)
        {
            int IntResult;
            IntPtr Intpt_XmlResultLen = Marshal.AllocHGlobal(Marshal.SizeOf(XmlResultLen));
            try
            {
                IntResult = (int)api_PerformMadaEcrTrxWithCom(PortOrIpAddress, Command, Track2, Amount, SubNumber, XmlResult, Intpt_XmlResultLen);
                if (IntResult != (int)ReturnCode.API_OK)
                {
                    return IntResult;
                }
                else
                {
                    byte[] arrLen = new byte[5];
                    Marshal.Copy(Intpt_XmlResultLen, arrLen, 0, 4);
                    XmlResultLen = BitConverter.ToInt32(arrLen, 0);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(Intpt_XmlResultLen);
            }
            return IntResult;
        }
        /// <summary>
        /// Reads back a Mada transaction result through the given port or IP, using the same
        /// allocate, check, copy and free steps as PerformMadaEcrTrx.
        /// </summary>
        public int GetMadaTransactionResult(string PortOrIpAddress, ref StringBuilder XmlResult, ref int XmlResultLen)
        {
            int IntResult;
            IntPtr Intpt_XmlResultLen = Marshal.AllocHGlobal(Marshal.SizeOf(XmlResultLen));
            try
            {
                IntResult = (int)api_GetMadaTransactionResultWithCom(PortOrIpAddress, XmlResult, Intpt_XmlResultLen);
                if (IntResult != (int)ReturnCode.API_OK)
                {
                    return IntResult;
                }
                else
                {
                    byte[] arrLen = new byte[5];
                    Marshal.Copy(Intpt_XmlResultLen, arrLen, 0, 4);
                    XmlResultLen = BitConverter.ToInt32(arrLen, 0);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(Intpt_XmlResultLen);
            }
            return IntResult;
        }
        /// <summary>
        /// Same as the port overload but calls the entry that takes no address.
        /// </summary>
        public int GetMadaTransactionResult(ref StringBuilder XmlResult, ref int XmlResultLen)
        {
            int IntResult;
            IntPtr Intpt_XmlResultLen = Marshal.AllocHGlobal(Marshal.SizeOf(XmlResultLen));
            try
            {
                IntResult = (int)api_GetMadaTransactionResult(XmlResult, Intpt_XmlResultLen);
                if (IntResult != (int)ReturnCode.API_OK)
                {
                    return IntResult;
                }
                else
                {
                    byte[] arrLen = new byte[5];
                    Marshal.Copy(Intpt_XmlResultLen, arrLen, 0, 4);
                    XmlResultLen = BitConverter.ToInt32(arrLen, 0);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(Intpt_XmlResultLen);
            }
            return IntResult;
        }
        /// <summary>
        /// Fetches the recon XML and its length; XmlResultLen changes only when the status is
        /// API_OK.
        /// </summary>
        public int GetMadaRecon(ref StringBuilder XmlResult, ref int XmlResultLen)
        {
            int IntResult;
            IntPtr Intpt_XmlResultLen = Marshal.AllocHGlobal(Marshal.SizeOf(XmlResultLen));
            try
            {
                IntResult = (int)api_GetMadaRecon(XmlResult, Intpt_XmlResultLen);
                if (IntResult != (int)ReturnCode.API_OK)
                {
                    return IntResult;
                }
                else
                {
                    byte[] arrLen = new byte[5];
                    Marshal.Copy(Intpt_XmlResultLen, arrLen, 0, 4);
                    XmlResultLen = BitConverter.ToInt32(arrLen, 0);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(Intpt_XmlResultLen);
            }
            return IntResult;
        }
        /// <summary>
        /// Port or IP variant of GetMadaRecon, with the same length handling.
        /// </summary>
        public int GetMadaRecon(string PortOrIpAddress, ref StringBuilder XmlResult, ref int XmlResultLen)
        {
            int IntResult;
            IntPtr Intpt_XmlResultLen = Marshal.AllocHGlobal(Marshal.SizeOf(XmlResultLen));
            try
            {
                IntResult = (int)api_GetMadaReconWithCom(PortOrIpAddress, XmlResult, Intpt_XmlResultLen);
                if (IntResult != (int)ReturnCode.API_OK)
                {
                    return IntResult;
                }
                else
                {
                    byte[] arrLen = new byte[5];
                    Marshal.Copy(Intpt_XmlResultLen, arrLen, 0, 4);
                    XmlResultLen = BitConverter.ToInt32(arrLen, 0);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(Intpt_XmlResultLen);
            }
            return IntResult;
        }
        /// <summary>
        /// All eleven buffers are outputs, and the status comes straight from native code with no
        /// cast.
        /// </summary>
        public int GetTransactionResult(ref StringBuilder argCardNumber, ref StringBuilder argRRN, ref StringBuilder argStatusCode, ref StringBuilder argResponseCode, ref StringBuilder argAuthCode, ref StringBuilder argCardSchemes, ref StringBuilder argDate, ref StringBuilder argTime, ref StringBuilder argAid, ref StringBuilder argStan, ref StringBuilder argExpirationDate)
        {
            return api_GetTransactionResult(argCardNumber, argRRN, argStatusCode, argResponseCode, argAuthCode, argCardSchemes, argDate, argTime, argAid, argStan, argExpirationDate);
        }
        public int CheckClaim(ref StringBuilder argClaimCount)
        {
            return api_CheckClaim(argClaimCount);
        }
        /// <summary>
        /// The call's only input is argID, forwarded last.
        /// </summary>
        public int GetClaimCopyByNumber(ref StringBuilder argCardNumber, ref StringBuilder argRRN, ref StringBuilder argStatusCode, ref StringBuilder argResponseCode, ref StringBuilder argAuthCode, ref StringBuilder argCardSchemes, ref StringBuilder argDate, ref StringBuilder argTime, ref StringBuilder argAid, ref StringBuilder argStan, string argID)
        {
            return api_GetClaimCopyByNumber(argCardNumber, argRRN, argStatusCode, argResponseCode, argAuthCode, argCardSchemes, argDate, argTime, argAid, argStan, argID);
        }
        /// <summary>
        /// Fills the status code and STAN buffers and returns the native status unchanged.
        /// </summary>
        public int GetRecResult(ref StringBuilder argStatusCode, ref StringBuilder argStan)
        {
            return api_GetRecResult(argStatusCode, argStan);
        }
        /// <summary>
        /// Like the Mada methods, VersionNumberLen is set only when the status is API_OK; on
        /// failure the caller's value stays as it was.
        /// </summary>
        public int GetVersion(ref StringBuilder VersionNumber, ref int VersionNumberLen)
        {
            int IntResult;
            // Allocates four bytes for the native version length; the caller's current
            // VersionNumberLen is used only for its size.
            IntPtr Intpt_VersionNumberLen = Marshal.AllocHGlobal(Marshal.SizeOf(VersionNumberLen));
            try
            {
                IntResult = api_GetVersion(VersionNumber, Intpt_VersionNumberLen);
                if (IntResult != (int)ReturnCode.API_OK)
                {
                    return IntResult;
                }
                else
                {
                    // Copies the four written bytes and decodes them as a machine-order int, the
                    // same way as the Mada methods.
                    byte[] arrLen = new byte[5];
                    Marshal.Copy(Intpt_VersionNumberLen, arrLen, 0, 4);
                    VersionNumberLen = BitConverter.ToInt32(arrLen, 0);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(Intpt_VersionNumberLen);
            }
            return IntResult;
        }
        /// <summary>
        /// Returns the native status from setting the language.
        /// </summary>
        public int SetLang(byte lang)
        {
            return api_SetLang(lang);
        }
    }
    /// <summary>
    /// The status codes the wrappers compare against; only API_OK is checked in this class, and
    /// every other value is passed back to the caller unchanged.
    /// </summary>
    public enum ReturnCode
    {
        /// <summary>
        /// Zero means success, and only then are the length cells read.
        /// </summary>
        API_OK = 0,
        API_LIBRARY_FAILED = 1,
        API_NO_RESPONSE = 2,
        API_PORT_OPEN_FAILED = 3,
        API_FAILED = 4,
        API_TIMEOUT = 5
    }
}
