/*
 * Declares a dual COM interface through which unmanaged or script clients reach 42 operations,
 * each pinned to a fixed dispatch identifier numbered 0 through 41 without gaps. Most members take
 * only strings, ints, floats or bools and return a string, which keeps marshaling to simple COM
 * types. The others return an int, nothing, or one of two class types from the imported model
 * namespace. The interface defines only the contract, so behaviour, state and any call order live
 * in whatever class implements it.
 */
using System.Runtime.InteropServices;
using RalleNo.ZatcaApiModel;

namespace RalleNo.ElectronicInvoice
{
    /// <summary>
    /// Dual means callers may bind early through the vtable, whose slot order follows declaration
    /// order, or late through IDispatch by DispId. Reordering members therefore breaks compiled
    /// clients, and renumbering DispIds breaks script clients.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IProbaDll
    {
        /// <summary>
        /// DispId 0 is the COM default-member identifier, so an IDispatch caller that invokes the
        /// object without naming a member reaches TLVutf8.
        /// </summary>
        [DispId(0)]
        string TLVutf8(string sellerName, string vatRegistrationNumber, string timeStampOfInvoice, string invoiceTotal, string vatTotal);
        /// <summary>
        /// Has the same five-string signature as DispId 0; only the name and identifier differ.
        /// </summary>
        [DispId(1)]
        string TLVasci(string sellerName, string vatRegistrationNumber, string timeStampOfInvoice, string invoiceTotal, string vatTotal);
        [DispId(2)]
        string GetUbl(string xmlString);
        [DispId(3)]
        string GetHash(string ubl);
        [DispId(4)]
        string SendRequest(string urlToken, string urlAuthorization, string grant_type, string scope, string client_id, string client_secret, string merchantToken, string mobile, float amount);
        [DispId(5)]
        string SendOtpAmount(string urlCustomerAmount, string merchantToken, string Authorization, string OTPValue, string OTPToken, float amount);
        [DispId(6)]
        string IntersoftGetLastTrans(string port);
        [DispId(7)]
        string IntersoftSendAmnt(string port, string amnt);
        [DispId(8)]
        string CheckSmsBalance(string username, string password, string comp);
        /// <summary>
        /// Returns an int rather than a string, as DispId 40 does; nothing shown here defines what
        /// the values mean.
        /// </summary>
        [DispId(9)]
        int IntersoftCheckPort(string port);
        [DispId(10)]
        string LiceData();

        /// <summary>
        /// The bool isProduction marshals as a COM VARIANT_BOOL by default, so scripting callers
        /// pass their native true or false.
        /// </summary>
        [DispId(11)]
        string CreateTaxInvoiceUBL(string servername, string companyid, string yrcode, string branch, string salecenter,string invtype, string pih, string icv, int invno, int sysno, string privatekey, string certificate,string binarySecurityToken, string secret, bool isProduction);
        [DispId(12)]
        string SaveCert(string path, string servername, string companyid);
        [DispId(13)]
        string GetCert(string servername, string companyid, string yrcode);
        [DispId(14)]
        string SavePrivateKey(string path, string servername, string companyid);
        [DispId(15)]
        string GetPrivateKey(string servername, string companyid, string yrcode);
        [DispId(16)]
        string zatca_clearance(string servername, string companycode, string yrcode, string branch, string salecenter, string invtype, string pih, int invno);
        [DispId(17)]
        string LoginTeldedor(string UserCode, string CashierCode, string Password, string system);
        [DispId(18)]
        string CheckBalanceTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CashierCode, string TerminalCode, string PortOperationNumber, string CardID, string Swipe);
        [DispId(19)]
        string SendOtpTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CardID, string Swipe, string ItemCode);
        [DispId(20)]
        string MakeTransactionTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CashierCode, string TerminalCode, string PortOperatringNumber, string CardID, string Swipe, string ItemCode, string InvoiceValue, string CardPin, string Otp);
        [DispId(21)]
        string TransactionApproveTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CashierCode, string TerminalCode, string PortOperatringNumber, string PortInvoiceID, string TeldedorTrID, string system);
        [DispId(22)]
        string CheckCustomerStatus(string cu_code);
        [DispId(23)]
        string SendSms(string username, string token, string src, string dests, string body, string comp);
        /// <summary>
        /// Takes no arguments, so late-bound callers can invoke it without building a parameter
        /// list.
        /// </summary>
        [DispId(24)]
        string GetDLLVersion();
        [DispId(25)]
        string GetDeviceVersion(string servername, string systype);
        [DispId(26)]
        string DownloadUBL(string serverName, string dbName, string path, string company, string invtype, int reff);
        /// <summary>
        /// Returns a class instance rather than a string; COM clients receive it as an interface
        /// pointer, so its type must itself be COM-visible for late-bound callers to read its
        /// members.
        /// </summary>
        [DispId(27)]
        ComplianceResponse GenerateCSID(string encodedCSR, string otp, bool isProduction);
        [DispId(28)]
        string ZatcaReporting(string servername, string dbName, string branch, string salecenter, string invtype, int invno, string binarySecurityToken, string secret, bool isProduction);
        [DispId(29)]
        string ZatcaClearanceM(string servername, string dbName, string branch, string salecenter, string invtype, int invno, string binarySecurityToken, string secret, bool isProduction);
        [DispId(30)]
        string ZatcaComplianceInvoice(string invoiceHash, string uuid, string ubl, string username, string pass, bool isProduction);
        /// <summary>
        /// Like DispId 27, returns a model object rather than text, and takes a file path, a UBL
        /// XML string, a certificate and a private key, all as strings.
        /// </summary>
        [DispId(31)]
        zatcaDllResponsModel ZatcaDll(string filePath, string ublXml, string cert, string privateKey);
        [DispId(32)]
        ComplianceResponse productionCsid(string request_id, string authoriz, bool isProduction);
        [DispId(33)]
        string GetFpTemplate(string mainFp, string secFp, string check);
        [DispId(34)]
        string CreateCSID(string privatekey, string zatcacert, string servername, string dbname, string otp, string folio, string deviceSN, bool isProduction);
        [DispId(35)]
        string CreatePrivateKey(string calcomp, string servername);
        /// <summary>
        /// Returns nothing, so a COM caller learns of a failure only through a failing HRESULT
        /// raised from an exception in the implementation.
        /// </summary>
        [DispId(36)]
        void SecuGen(string servername, string dbname, string slpcompany, int slpcode);

        [DispId(37)]
        string CreateTaxInvoiceUBLPos(string serverName, string DBname, string branch, int contr,int reff, string pih, string icv,string postal_code, string city_text, string district, string street_name, string bldg_no, string taxcode, string calname, string privatekey, string certificate);
        [DispId(38)]
        string ZatcaReportingPos(string servername, string dbName, string branch, int contr, int invno, string binarySecurityToken, string secret, bool isProduction);
        [DispId(39)]
        string SendWhatsOtp(string url, string token, string toMobile, string tmpName, string language, string code, string secret, bool isProduction);

        [DispId(40)]
        int DalmetraAndroidCheckPort(string port);
        /// <summary>
        /// Every argument, including invno and amnt, is passed as text, so any numeric parsing has
        /// to happen inside the implementation.
        /// </summary>
        [DispId(41)]
        string DalmetraAndroidSendAmnt(string posid,string invno, string port, string amnt);
    }
}
