/*
 * Exposes a COM-visible class whose public methods mostly return delimited strings, with "0" or a
 * payload for success and a negative code for failure. The main flow generates a UBL invoice,
 * signs it, and then either sends it to the ZATCA clearance endpoint or keeps the locally signed
 * simplified version. It stores the resulting XML, hash, QR value, counter and previous hash in
 * sales_ei or pos_ei together with an einv_is_sent status. The reporting and clearance methods
 * later read CurrentInvoiceHash, uuid and ubl back from those rows. CreatePrivateKey stores an
 * encrypted key pair in glcalend, and CreateCSID takes encrypted key strings, builds a CSR with
 * openssl, and chains GenerateCSID, ZatcaDll, ZatcaComplianceInvoice and productionCsid. The other
 * methods wrap serial-port card terminals, a card gateway, an SMS provider, a fingerprint reader,
 * a payment OTP flow and license checks.
 */
using Dapper;
using RalleNo.ElectronicInvoiceHelper;
using RalleNo.Frm;
using static RalleNo.InterSoftModel.InterSoftCheckStatus;
using RalleNo.UblService;
using RalleNo.UBLModel;
using RalleNo.TeldedorModel;
using RalleNo.SmsModel;
using RalleNo.ZatcaApiModel;
using RalleNo.Rajhi;
using Teldedor.Model;
using Newtonsoft.Json;
using RestSharp;
using SDKNETFrameWorkLib.BLL;
using SDKNETFrameWorkLib.GeneralLogic;
using SecuGen.FDxSDKPro.Windows;
using SpanapiWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace RalleNo.ElectronicInvoice
{
    /// <summary>
    /// The class has no fields, so each method builds its own HTTP clients, connections and helpers
    /// on every call. CreateCSID even creates a second ElectronicInvoice to call its sibling
    /// methods. With ClassInterfaceType.AutoDual the COM class interface follows the public
    /// members. Adding, removing or reordering public methods therefore changes the interface that
    /// COM callers bind to.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IProbaDll))]
    [ProgId("RalleNo")]
    [ComVisible(true)]
    public class ElectronicInvoice : IProbaDll
    {
        /// <summary>
        /// Writes five tag-length-value records in fixed order: tag 1 seller name, 2 VAT number, 3
        /// timestamp, 4 invoice total, 5 VAT total. The bytes are returned as Base64. Each length
        /// is a UTF-8 byte count, not a character count, so a four-letter Arabic name takes 8 bytes
        /// and its length field carries 8.
        /// </summary>
        public string TLVutf8(string sellerName, string vatRegistrationNumber, string timeStampOfInvoice, string invoiceTotal, string vatTotal)
        {
            // No argument is checked, so a null string makes GetBytes throw ArgumentNullException
            // before anything is written.
            UTF8Encoding encoding = new UTF8Encoding();

            using (var mem = new MemoryStream(500))
            {
                // The records are appended back to back with no separators, so the output is
                // exactly the five records concatenated in tag order.
                byte[] nameBytes = encoding.GetBytes(sellerName);
                TlvEncoding.WriteTag(mem, 1);
                TlvEncoding.WriteLength(mem, nameBytes.Length);
                TlvEncoding.WriteValue(mem, nameBytes, nameBytes.Length);

                byte[] vatBytes = encoding.GetBytes(vatRegistrationNumber);
                TlvEncoding.WriteTag(mem, 2);
                TlvEncoding.WriteLength(mem, vatBytes.Length);
                TlvEncoding.WriteValue(mem, vatBytes, vatBytes.Length);

                byte[] timeBytes = encoding.GetBytes(timeStampOfInvoice);
                TlvEncoding.WriteTag(mem, 3);
                TlvEncoding.WriteLength(mem, timeBytes.Length);
                TlvEncoding.WriteValue(mem, timeBytes, timeBytes.Length);

                byte[] totalBytes = encoding.GetBytes(invoiceTotal);
                TlvEncoding.WriteTag(mem, 4);
                TlvEncoding.WriteLength(mem, totalBytes.Length);
                TlvEncoding.WriteValue(mem, totalBytes, totalBytes.Length);

                byte[] vatTotalBytes = encoding.GetBytes(vatTotal);
                TlvEncoding.WriteTag(mem, 5);
                TlvEncoding.WriteLength(mem, vatTotalBytes.Length);
                TlvEncoding.WriteValue(mem, vatTotalBytes, vatTotalBytes.Length);

                // ToArray copies only the bytes actually written, not the 500-byte preallocated
                // capacity, so the Base64 text covers the records alone.
                byte[] bytes = mem.ToArray();
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Builds the same five records as TLVutf8 but with ASCIIEncoding, which replaces each
        /// non-ASCII character with '?'. A four-letter Arabic name therefore becomes '????' with
        /// length 4. The result is hex pairs joined by hyphens, not Base64.
        /// </summary>
        public string TLVasci(string sellerName, string vatRegistrationNumber, string timeStampOfInvoice, string invoiceTotal, string vatTotal)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

            using (var mem = new MemoryStream(500))
            {
                byte[] nameBytes = encoding.GetBytes(sellerName);
                TlvEncoding.WriteTag(mem, 1);
                TlvEncoding.WriteLength(mem, nameBytes.Length);
                TlvEncoding.WriteValue(mem, nameBytes, nameBytes.Length);

                byte[] vatBytes = encoding.GetBytes(vatRegistrationNumber);
                TlvEncoding.WriteTag(mem, 2);
                TlvEncoding.WriteLength(mem, vatBytes.Length);
                TlvEncoding.WriteValue(mem, vatBytes, vatBytes.Length);

                byte[] timeBytes = encoding.GetBytes(timeStampOfInvoice);
                TlvEncoding.WriteTag(mem, 3);
                TlvEncoding.WriteLength(mem, timeBytes.Length);
                TlvEncoding.WriteValue(mem, timeBytes, timeBytes.Length);

                byte[] totalBytes = encoding.GetBytes(invoiceTotal);
                TlvEncoding.WriteTag(mem, 4);
                TlvEncoding.WriteLength(mem, totalBytes.Length);
                TlvEncoding.WriteValue(mem, totalBytes, totalBytes.Length);

                byte[] vatTotalBytes = encoding.GetBytes(vatTotal);
                TlvEncoding.WriteTag(mem, 5);
                TlvEncoding.WriteLength(mem, vatTotalBytes.Length);
                TlvEncoding.WriteValue(mem, vatTotalBytes, vatTotalBytes.Length);

                byte[] bytes = mem.ToArray();
                // BitConverter.ToString turns N bytes into 3N-1 characters. For example, the bytes
                // 0x01 and 0x41 give '01-41', and 10 bytes give 29 characters.
                return BitConverter.ToString(bytes);
            }
        }

        public string GetUbl(string xmlString)
        {
            return "";

        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes of ubl as exactly 64 lowercase hex characters.
        /// The hash covers the string as given, so any change in whitespace or attribute order
        /// changes the result. A null ubl makes GetBytes throw.
        /// </summary>
        public string GetHash(string ubl)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                // Compute the hash   
                var hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(ubl));

                // Create a new Stringbuilder to collect the bytes   
                // and create a string.  
                var sBuilder = new StringBuilder();
                // Loop through each byte of the hashed data    
                // and format each one as a hexadecimal string.  
                for (var i = 0; i < hash.Length; i++)
                {
                    // The x2 format pads each byte to two lowercase digits (10 becomes '0a', 255
                    // becomes 'ff'), which keeps the output at 32 bytes × 2 = 64 characters.
                    sBuilder.Append(hash[i].ToString("x2"));
                }
                // Return the hexadecimal string.  
                return sBuilder.ToString();
            }
        }

        /// <summary>
        /// Two-step payment request. First it POSTs client-credentials form fields to urlToken for
        /// an access token. Then it POSTs mobile and amount to urlAuthorization, with that token
        /// and merchantToken as bearer headers. Success returns the access token and the OTP token
        /// joined by '#', which match the Authorization and OTPToken parameters of SendOtpAmount.
        /// Failures return the transport error text, the token error, the response message, or
        /// 'Error'. There is no try/catch, so a non-JSON body throws to the caller.
        /// </summary>
        public string SendRequest(string urlToken, string urlAuthorization, string grant_type, string scope, string client_id, string client_secret, string merchantToken, string mobile, float amount)
        {

            // ServicePointManager.SecurityProtocol is a process-wide setting, so forcing TLS 1.2
            // here affects every later connection in the host process, not just this call.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var resToken = new TokenResponseModel();
            var resAmount = new RequestResponseModel();
            var access_token = "";

            #region access_token

            var client1 = new RestClient(urlToken);
            var request1 = new RestRequest(Method.POST);

            request1.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            // Each form value is URL-encoded on its own, so an '&' or '=' inside the secret or
            // scope cannot split the body into extra fields.
            request1.AddParameter("undefined", string.Format("grant_type={0}&scope={1}&client_id={2}&client_secret={3}", WebUtility.UrlEncode(grant_type), WebUtility.UrlEncode(scope), WebUtility.UrlEncode(client_id), WebUtility.UrlEncode(client_secret)), ParameterType.RequestBody);

            IRestResponse response1 = client1.Execute(request1);

            // IsSuccessful requires both a completed transfer and a 2xx status. When RestSharp
            // gives no ErrorMessage, as with a plain HTTP error status, the caller gets 'Error'.
            if (!response1.IsSuccessful)
            {

                if (string.IsNullOrEmpty(response1.ErrorMessage))
                {
                    return "Error";
                }
                else
                {
                    return response1.ErrorMessage;
                }
            }



            // The body is parsed only after the success check. If it is not JSON, JsonConvert
            // throws and the exception leaves this method unhandled.
            resToken = JsonConvert.DeserializeObject<TokenResponseModel>(response1.Content);


            // The token model's error field decides the outcome: null keeps the access token, and
            // any other value is returned as the result text.
            if (resToken.error == null)
            {
                access_token = resToken.access_token;
            }
            else
            {
                return resToken.error;
            }

            #endregion

            var client = new RestClient(urlAuthorization);
            var request = new RestRequest(Method.POST);

            request.AddHeader("merchantToken", "Bearer " + merchantToken);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + resToken.access_token);

            // The JSON is built by interpolation, so mobile must not contain quotes or
            // backslashes. amount is formatted with the current culture inside quotes; for
            // example, 12.5 is sent as "12.5" where the decimal separator is a dot.
            string body = $@"{{
    ""mobile"": ""{mobile}"",
    ""amount"": ""{amount}"",
    ""currency"": ""SAR"",
    ""lang"": ""ar""
}}";

            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);


            // The second reply is parsed with no HTTP status check. Success is judged only from
            // the body: message must be 'OK' and status must be 200.
            resAmount = JsonConvert.DeserializeObject<RequestResponseModel>(response.Content);

            if (resAmount.message == "OK" && resAmount.status == 200)
            {
                // For example, access token 'abc' and otp_token 'xyz' give 'abc#xyz'. A caller can
                // split on the first '#' only if the token itself contains none.
                return access_token + '#' + resAmount.otp.otp_token;
            }
            else
            {

                if (resAmount.message == null)
                {
                    return "Error";
                }
                else
                {
                    return resAmount.message;
                }
            }
        }
        /// <summary>
        /// Confirms a payment by posting the OTP value, the OTP token and the amount with the
        /// merchant and bearer headers. A body message of exactly 'Success' returns the transaction
        /// ID wrapped in '#' on both sides; for example, T1 gives '#T1#'. Any other message is
        /// returned as text, and a missing message returns 'Error'. Unlike SendRequest, the amount
        /// is written as a bare JSON number, formatted with the current culture.
        /// </summary>
        public string SendOtpAmount(string urlCustomerAmount, string merchantToken, string Authorization, string OTPValue, string OTPToken, float amount)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var resAmount = new CustomerAmount();


            var client = new RestClient(urlCustomerAmount);
            var request = new RestRequest(Method.POST);

            request.AddHeader("merchantToken", "Bearer " + merchantToken);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + Authorization);

            string body = $@"{{
    ""OTPValue"": ""{OTPValue}"",
    ""OTPToken"": ""{OTPToken}"",
    ""amount"": {amount},
    ""language"": ""ar""
}}";

            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            // There is no status check and no catch: a non-JSON body throws to the caller, and an
            // empty body makes DeserializeObject return null.
            resAmount = JsonConvert.DeserializeObject<CustomerAmount>(response.Content);


            // The comparison is exact and case-sensitive, and the HTTP status code plays no part
            // in the decision.
            if (resAmount.message == "Success")
            {

                return "#" + resAmount.transactionID + "#";


            }
            else
            {

                if (resAmount.message == null)
                {
                    return "Error";
                }
                else
                {
                    return resAmount.message;
                }
            }


        }

        /// <summary>
        /// Returns the CheckExistance code for the trimmed port name; IntersoftSendAmnt treats 0 as
        /// present. Any exception, including the one from Trim on a null port, becomes -1.
        /// </summary>
        public int IntersoftCheckPort(string port)
        {
            try
            {
                SpanInteg spanInteg = new SpanInteg();
                int result = -1;
                string COMPort = port.Trim();
                result = spanInteg.CheckExistance(COMPort);
                return result;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Maps the device check to 0 when found and -2 when not found, and keeps -1 for
        /// exceptions. This lets a caller tell an absent device from a failed call.
        /// </summary>
        public int DalmetraAndroidCheckPort(string port)
        {
            try
            {
                var result = ECRTestCSharp.CUSTOMDLLNET.checkDevice(port);
                if (result)
                {
                    return 0;
                }
                else
                {
                    return -2;
                }
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads the last transaction from the terminal on port as XML and returns nine fields
        /// joined by '#': approval code, scheme ID, scheme English name, EMV response code, RRN,
        /// terminal ID, end time, amount and PAN. A non-zero reader result r returns '-' followed
        /// by r, so 3 gives '-3'. A terminal status other than '00' returns '-2#' plus that status.
        /// There is no try/catch here, so XML errors reach the caller.
        /// </summary>
        public string IntersoftGetLastTrans(string port)
        {
            // The 10240-character capacity presizes the buffer that the native call fills. RS
            // receives a second status value that this method never reads.
            StringBuilder transXML = new StringBuilder(10240);
            int RS = 0;
            SpanInteg SPI = new SpanInteg();
            long res = SPI.GetMadaTransactionResult(port, ref transXML, ref RS);
            if (res == 0)
            {
                // The same XML is deserialized twice into two model types: the first only for
                // TerminalStatusCode, the second for the returned fields. Both types must accept
                // the same document.
                XmlSerializer x = new XmlSerializer(typeof(MadaTransactionResult));

                MadaTransactionResult Response;

                using (TextReader reader = new StringReader(transXML.ToString()))
                {
                    Response = (MadaTransactionResult)x.Deserialize(reader);
                }

                // '00' is the only accepted status. For example, '05' returns '-2#05' without
                // reading any other field.
                if (Response.EMVTags.TerminalStatusCode != "00")
                {
                    return "-2" + "#" + Response.EMVTags.TerminalStatusCode;
                }

                XmlSerializer serializer = new XmlSerializer(typeof(InterSoftModel.InterSoftXml.MadaTransactionResult));

                InterSoftModel.InterSoftXml.MadaTransactionResult load;

                using (TextReader reader = new StringReader(transXML.ToString()))
                {
                    load = (InterSoftModel.InterSoftXml.MadaTransactionResult)serializer.Deserialize(reader);
                }

                // Each nested element is dereferenced without a null check, so a reply missing
                // ApprovalCode, CardScheme, EMVTags, Performance or Amounts throws
                // NullReferenceException here.
                return load.ApprovalCode.Text + "#" + load.CardScheme.ID + "#" + load.CardScheme.English + "#" + load.EMVTags.ResponseCode + "#" + load.RRN + "#" + load.TerminalID + "#" + load.Performance.EndDateTime + "#" + load.Amounts.Amount.Text + "#" + load.PAN;
            }
            else
            { return "-" + res.ToString(); }
        }

        /// <summary>
        /// Runs a SALE of amnt on the terminal at port after confirming the port with
        /// CheckExistance. It then parses the returned XML exactly as IntersoftGetLastTrans does
        /// and returns the same nine '#'-separated fields. It returns '-1' when the port check is
        /// non-zero, '-2#' plus the code for a terminal status other than '00', and '-3 ' plus the
        /// message for any exception.
        /// </summary>
        public string IntersoftSendAmnt(string port, string amnt)
        {
            try
            {
                SpanInteg SPI = new SpanInteg();
                int result = -1;
                string COMPort = port.Trim();
                result = SPI.CheckExistance(COMPort.Trim());
                if (result == 0)
                {
                    StringBuilder transXML = new StringBuilder(10240);
                    int RS = 0;
                    // The call blocks until the terminal answers. Its integer result goes into
                    // result, but the outcome is judged afterwards from TerminalStatusCode in the
                    // XML.
                    result = SPI.PerformMadaEcrTrx(COMPort, "SALE", "  ", amnt, "", ref transXML, ref RS);

                    XmlSerializer x = new XmlSerializer(typeof(MadaTransactionResult));

                    MadaTransactionResult Response;

                    using (TextReader reader = new StringReader(transXML.ToString()))
                    {
                        Response = (MadaTransactionResult)x.Deserialize(reader);
                    }

                    if (Response.EMVTags.TerminalStatusCode != "00")
                    {
                        return "-2" + "#" + Response.EMVTags.TerminalStatusCode;
                    }

                    XmlSerializer serializer = new XmlSerializer(typeof(InterSoftModel.InterSoftXml.MadaTransactionResult));

                    InterSoftModel.InterSoftXml.MadaTransactionResult load;

                    using (TextReader reader = new StringReader(transXML.ToString()))
                    {
                        load = (InterSoftModel.InterSoftXml.MadaTransactionResult)serializer.Deserialize(reader);
                    }

                    return load.ApprovalCode.Text + "#" + load.CardScheme.ID + "#" + load.CardScheme.English + "#" + load.EMVTags.ResponseCode + "#" + load.RRN + "#" + load.TerminalID + "#" + load.Performance.EndDateTime + "#" + load.Amounts.Amount.Text + "#" + load.PAN;
                }
                else
                {
                    return "-1";
                }
            }
            catch (Exception ex)
            {
                return "-3 " + ex.Message;
            }
        }

        /// <summary>
        /// Starts a purchase on the device at port and slices its fixed-width ASCII reply into
        /// twelve fields joined by '#'. The reply must hold at least 108 bytes, because the last
        /// field covers bytes 92 to 107. A shorter reply makes GetString throw
        /// ArgumentOutOfRangeException, which returns '-3 ' plus the message.
        /// </summary>
        public string DalmetraAndroidSendAmnt(string posid, string invno, string port, string amnt)
        {
            try
            {
                // The fixed option values are one-byte ASCII arrays; only posid, invno and amnt
                // change per call. ASCII encoding turns any non-ASCII character in them into '?'.
                Byte[] SimPin = System.Text.Encoding.ASCII.GetBytes("E");
                Byte[] CardSlot = System.Text.Encoding.ASCII.GetBytes(" ");
                Byte[] BeepUse = System.Text.Encoding.ASCII.GetBytes(" ");
                Byte[] PowerCut = System.Text.Encoding.ASCII.GetBytes(" ");
                Byte[] HeaderMsg = System.Text.Encoding.ASCII.GetBytes(" ");
                Byte[] Trantype = System.Text.Encoding.ASCII.GetBytes("PUR");
                Byte[] PosId = System.Text.Encoding.ASCII.GetBytes(posid);
                Byte[] InvNo = System.Text.Encoding.ASCII.GetBytes(invno);
                Byte[] Amount = System.Text.Encoding.ASCII.GetBytes(amnt);

                var value = ECRTestCSharp.CUSTOMDLLNET.StartAUCECRTran(Trantype, PosId, InvNo, Amount
                , SimPin, CardSlot, BeepUse, PowerCut, HeaderMsg, port, 1);

                // Bytes 0 and 1 are skipped, and the fields are contiguous: 2+3=5, 5+10=15,
                // 15+12=27, 27+3=30, and so on up to 92+16=108. Changing one width therefore
                // shifts every later offset.
                var firstRes = System.Text.Encoding.ASCII.GetString(value, 2, 3);

                var transactionStatus = System.Text.Encoding.ASCII.GetString(value, 5, 10);

                var InvoiceTotalAmount = System.Text.Encoding.ASCII.GetString(value, 15, 12);

                var Currency = System.Text.Encoding.ASCII.GetString(value, 27, 3);

                var AvailableBalance = System.Text.Encoding.ASCII.GetString(value, 30, 20);

                var BalanceSign = System.Text.Encoding.ASCII.GetString(value, 50, 4);

                var Rrn = System.Text.Encoding.ASCII.GetString(value, 54, 10);

                var AuthorizationCode = System.Text.Encoding.ASCII.GetString(value, 64, 6);

                var RightPadToColumnCount = System.Text.Encoding.ASCII.GetString(value, 70, 4);

                var TraceId = System.Text.Encoding.ASCII.GetString(value, 74, 6);

                var HostReference = System.Text.Encoding.ASCII.GetString(value, 80, 12);

                var MessageOnScreen = System.Text.Encoding.ASCII.GetString(value, 92, 16);

                var result = firstRes + "#" + transactionStatus + "#" + InvoiceTotalAmount + "#" + Currency + "#" + AvailableBalance + "#" + BalanceSign + "#" + Rrn + "#" + AuthorizationCode + "#" + RightPadToColumnCount + "#" + TraceId + "#" + HostReference + "#" + MessageOnScreen;


                // A reply whose first field is three NUL bytes counts as no result and gives '-1'.
                // Any other reply is returned whole, whatever its status text says.
                if (!result.StartsWith("\0\0\0", StringComparison.Ordinal))
                {
                    return result;
                }
                else
                {
                    return "-1";
                }

            }
            catch (Exception ex)
            {
                return "-3 " + ex.Message;
            }
        }

        /// <summary>
        /// Calls the license object through dynamic, so a missing data member or a non-string value
        /// fails only at run time with a RuntimeBinderException. CheckCustomerStatus and
        /// GetDeviceVersion split the comma-separated result and read fields by position.
        /// </summary>
        public string LiceData()
        {
            dynamic lic = new prinofen.info_details();

            return lic.data;
        }

        /// <summary>
        /// Generates the UBL for one sales invoice, signs it, and records the outcome in the
        /// sales_ei row keyed by branch, invtype and invno. Type '01' hashes, signs and posts the
        /// invoice to the clearance endpoint, then stores the XML the server returns. Other types
        /// are signed locally and stored with einv_is_sent 0, with no network call. Generation,
        /// signing and unexpected simplified errors set status 5, a missing QR or hash sets 4, and
        /// server rejections set 1. Returns '0' or a '#'-separated code.
        /// </summary>
        public string CreateTaxInvoiceUBL(string servername, string companyid, string yrcode, string branch, string salecenter, string invtype, string pih, string icv, int invno, int sysno, string privatekey, string certificate, string binarySecurityToken, string secret, bool isProduction)
        {
            try
            {
                string result = "";



                string updatequery = "";




                // The path comes from the process working directory, not the assembly folder.
                // Every call rewrites the same ZatcaXml\Invoice.xml, so calls sharing a working
                // directory must not run at the same time.
                string path = Directory.GetCurrentDirectory() + "\\ZatcaXml";



                UBLGenerator _UBLGenerator = new UBLGenerator();

                // Item1 carries the XML model and Item2 a status text, where '0' means success.
                // pih and icv go to the generator here and are stored later as previousInvoiceHash
                // and InvoiceCounterValue.
                var ubl = _UBLGenerator.CreateTaxInvoiceUBL(servername, companyid, yrcode, branch, salecenter, invtype, pih, icv, invno, sysno);

                // A generation failure is written to reason_not_sent with status 5 and returned
                // unchanged, before any file is created.
                if (ubl.Item2 != "0")
                {
                    updatequery = "update sales_ei set einv_is_sent = 5 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                    // Every status update in this method uses the generator's dbCon connection
                    // string, so all of them target the same database.
                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = ubl.Item2, Branch = branch, Invtype = invtype, Invno = invno });

                    return ubl.Item2;
                }

                // Directory.CreateDirectory also creates any missing parent folders and does
                // nothing when the folder exists, so the Exists check only skips a redundant call.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path += "\\Invoice.xml";

                // StreamWriter overwrites the file and writes UTF-8 without a byte-order mark. The
                // hashing and signing steps below read this file, not the in-memory string.
                using (var file = new StreamWriter(path))
                {
                    file.Write(ubl.Item1.xml);
                }


                // Only the exact string '01' selects clearance; every other value, including null,
                // takes the simplified branch.
                if (ubl.Item1.taxInvoiceType == "01")
                {
                    #region Fatora

                    HashingValidator hashingValidator = new HashingValidator();

                    EInvoiceSigningLogic eInvoiceSigningLogic = new EInvoiceSigningLogic();


                    Result resultHash = new Result();
                    Result resultSigning = new Result();


                    // The hash is computed from the file before SignDocument runs. If hashing
                    // fails, invoiceHash stays empty and is still sent in the request body.
                    resultHash = hashingValidator.GenerateEInvoiceHashing(path);

                    string invoiceHash = "";
                    string fatoraException = "";
                    if (resultHash.IsValid)
                    {
                        invoiceHash = resultHash.ResultedValue;
                    }


                    //to sign XML using certificate base 64 and hash

                    string cert = InfoHelper.DecryptZatca(certificate);//base 64 of binarySecurityToken X509Certificate in openssl.cnf
                    string privetkey = InfoHelper.DecryptZatca(privatekey);// PrivateKey

                    resultSigning = eInvoiceSigningLogic.SignDocument(path, cert, privetkey);


                    // Each failed signing step adds one 'Operation === message' line, so the
                    // stored reason lists every failed step, not only the first.
                    foreach (var item in resultSigning.lstSteps)
                    {
                        if (!item.IsValid)
                        {
                            fatoraException += item.Operation + " === " + item.ErrorMessage + "\n";
                        }
                    }

                    if (!resultSigning.IsValid)
                    {
                        fatoraException += resultSigning.ErrorMessage + "\n";
                    }


                    // If any non-whitespace text was collected, the method stops with status 5
                    // before anything is sent. A lone newline from a null ErrorMessage does not
                    // stop it.
                    if (!String.IsNullOrWhiteSpace(fatoraException))
                    {
                        result = "-999#CreateTaxInvoiceUBL#SignDocument#" + fatoraException + resultSigning.ErrorMessage ?? "";

                        updatequery = "update sales_ei set einv_is_sent = 5 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                        return result;
                    }



                    #region sdk2

                    try
                    {

                        #region invoice fatora

                        string ubl2 = resultSigning.ResultedValue;
                        // The request carries the signed XML returned by SignDocument,
                        // Base64-encoded from its UTF-8 bytes, not the unsigned file on disk.
                        string base64Signedinvoice = Convert.ToBase64String(Encoding.UTF8.GetBytes(ubl2));

                        // HTTP Basic credentials: the decrypted token and secret are joined by ':'
                        // and Base64-encoded.
                        var base64SignedInvoiceString = Convert.ToBase64String(Encoding.UTF8.GetBytes(InfoHelper.DecryptZatca(binarySecurityToken) + ":" + InfoHelper.DecryptZatca(secret)));

                        string urlSimulation = "";

                        // isProduction selects the core endpoint; otherwise the simulation
                        // endpoint is used. Both pass through InfoHelper.Gateway before the client
                        // is built.
                        if (isProduction)
                        {
                            urlSimulation = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/core/invoices/clearance/single");

                        }
                        else
                        {

                            urlSimulation = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation/invoices/clearance/single");


                        }

                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                        var clientSimulation = new RestClient(urlSimulation);
                        clientSimulation.Timeout = -1;
                        var requestSimulation = new RestRequest(Method.POST);

                        requestSimulation.AddHeader("accept-language", "ar");
                        // Clearance-Status is '1' on every clearance call in this class and '0' on
                        // the reporting calls.
                        requestSimulation.AddHeader("Clearance-Status", "1");
                        requestSimulation.AddHeader("Accept-Version", "V2");
                        requestSimulation.AddHeader("Authorization", "Basic " + base64SignedInvoiceString);
                        requestSimulation.AddHeader("Content-Type", "application/json");


                        // The JSON is assembled by hand, with no escaping. Hash, uuid and Base64
                        // values work as long as they contain no quotes or backslashes.
                        var bodySimulation = @"{" + "\n" +
                        String.Format(@"  ""invoiceHash"": ""{0}"",", invoiceHash) + "\n" +
                        String.Format(@"  ""uuid"": ""{0}"",", ubl.Item1.uuid) + "\n" +
                        String.Format(@"  ""invoice"": ""{0}""", base64Signedinvoice) + "\n" +
                        @"}";

                        requestSimulation.AddParameter("application/json", bodySimulation, ParameterType.RequestBody);
                        // RestSharp's Execute does not throw on HTTP or network errors. If the
                        // connection fails, Content is empty, DeserializeObject returns null and
                        // StatusCode is 0. The code then reaches the final else, storing
                        // '-999#ZatcaClearance#ResponseStatus:0' with status 1.
                        IRestResponse responseSimulation = clientSimulation.Execute(requestSimulation);


                        var result_ = new ClearedInvoiceResultModel();
                        // The body is parsed before the status check, so non-JSON content throws
                        // into the catch below: status 1 and code -9991.
                        result_ = JsonConvert.DeserializeObject<ClearedInvoiceResultModel>(responseSimulation.Content);
                        // 200, 201 and 202 all count as a delivered request. clearanceStatus then
                        // decides between storing the cleared XML and recording a rejection.
                        if (responseSimulation.StatusCode == System.Net.HttpStatusCode.OK || responseSimulation.StatusCode == System.Net.HttpStatusCode.Accepted || responseSimulation.StatusCode == System.Net.HttpStatusCode.Created)
                        {
                            // Null-conditional access sends a null result or a null status into
                            // the not-cleared branch instead of throwing. The comparison ignores
                            // case.
                            if (result_?.clearanceStatus?.ToUpper() == "CLEARED")
                            {

                                // The stored XML is the server's clearedInvoice decoded from
                                // Base64 to UTF-8, so hash and QR are read from the server's
                                // version, not the locally signed one.
                                string fullubl = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(result_.clearedInvoice));


                                var XMLInformation = InfoHelper.GetHashAndQrFrmUbl(fullubl);

                                // A status other than '0' from GetHashAndQrFrmUbl returns at once
                                // and leaves sales_ei unchanged.
                                if (XMLInformation.Item3 != "0")
                                {
                                    return "-999#GetHashAndQrFrmUbl#" + XMLInformation.Item3;
                                }

                                // A missing or blank QR node is stored with status 4 and returned.
                                // The hash node below follows the same rule.
                                if (XMLInformation.Item1 == null || String.IsNullOrWhiteSpace(XMLInformation.Item1.InnerText))
                                {
                                    result = "-999#ZatcaClearance#Cant Get QRcode From Zatca Ubl";

                                    updatequery = "update sales_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                                    return result;
                                }

                                string qrcodevalue = XMLInformation.Item1.InnerText;

                                if (XMLInformation.Item2 == null || String.IsNullOrWhiteSpace(XMLInformation.Item2.InnerText))
                                {

                                    result = "-999#ZatcaClearance#Cant Get Hash From Zatca Ubl";

                                    updatequery = "update sales_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                                    return result;


                                }

                                string ciphValue = XMLInformation.Item2.InnerText;


                                // One UPDATE writes the cleared XML, hash, QR, icv and pih
                                // together with the status and reason. The branches below differ
                                // only in the status value and the reason.
                                updatequery = "update dbo.sales_ei set ubl =@FullUbl , CurrentInvoiceHash =@CIH , QRvalue = @QrcodeValue , InvoiceCounterValue = @ICV , previousInvoiceHash = @previousHash, einv_is_sent = @sent , reason_not_sent = @reason where company =@Branch and invtype =@Invtype and ref =@Invno;";


                                // meg starts as '0' and may be overwritten by both checks below;
                                // the warning check runs second, so it wins when both lists have
                                // entries.
                                string meg = "0";

                                // If only errors are present, meg becomes '-9997…', status 1 is
                                // stored and meg is returned. If warnings are present, with or
                                // without errors, meg becomes '-9998…', status 2 is stored and '0'
                                // is returned. If neither is present, status 3 is stored with an
                                // empty reason and '0' is returned.
                                if (result_?.validationResults?.errorMessages != null && result_?.validationResults?.errorMessages?.Count > 0)
                                {
                                    meg = "-9997#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(result_.validationResults.errorMessages, result_.validationResults.warningMessages);

                                }
                                if (result_?.validationResults?.warningMessages != null && result_?.validationResults?.warningMessages?.Count > 0)
                                {
                                    meg = "-9998#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(result_.validationResults.errorMessages, result_.validationResults.warningMessages);

                                }

                                if (meg.StartsWith("-9997"))
                                {
                                    // Dapper's Execute opens the closed connection itself, and the
                                    // using statement disposes it after this single statement.
                                    using (var db = new System.Data.SqlClient.SqlConnection(_UBLGenerator.dbCon))

                                        db.Execute(updatequery, new
                                        {
                                            FullUbl = fullubl,
                                            CIH = ciphValue,
                                            QrcodeValue = qrcodevalue,
                                            ICV = icv,
                                            previousHash = pih,
                                            sent = 1,
                                            reason = meg,
                                            Branch = branch,
                                            Invtype = invtype,
                                            Invno = invno
                                        });
                                    return meg;
                                }
                                else if (meg.StartsWith("-9998"))
                                {
                                    using (var db = new System.Data.SqlClient.SqlConnection(_UBLGenerator.dbCon))

                                        db.Execute(updatequery, new
                                        {
                                            FullUbl = fullubl,
                                            CIH = ciphValue,
                                            QrcodeValue = qrcodevalue,
                                            ICV = icv,
                                            previousHash = pih,
                                            sent = 2,
                                            reason = meg,
                                            Branch = branch,
                                            Invtype = invtype,
                                            Invno = invno
                                        });

                                    return "0";

                                }
                                else if (meg.StartsWith("0"))
                                {
                                    using (var db = new System.Data.SqlClient.SqlConnection(_UBLGenerator.dbCon))

                                        db.Execute(updatequery, new
                                        {
                                            FullUbl = fullubl,
                                            CIH = ciphValue,
                                            QrcodeValue = qrcodevalue,
                                            ICV = icv,
                                            previousHash = pih,
                                            sent = 3,
                                            reason = "",
                                            Branch = branch,
                                            Invtype = invtype,
                                            Invno = invno
                                        });

                                    return "0";
                                }
                                else
                                {
                                    return "0";
                                }
                            }
                            else
                            {

                                // The request was delivered but the invoice was not cleared.
                                // Errors, warnings, or just the status code are stored with status
                                // 1 and returned. Errors are checked first, so their text wins.
                                string meg = "";
                                if (result_?.validationResults?.errorMessages != null && result_?.validationResults?.errorMessages?.Count > 0)
                                {
                                    meg = "-999#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(result_.validationResults.errorMessages, result_.validationResults.warningMessages);

                                    updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = meg, Branch = branch, Invtype = invtype, Invno = invno });

                                    return meg;

                                }
                                if (result_?.validationResults?.warningMessages != null && result_?.validationResults?.warningMessages?.Count > 0)
                                {
                                    meg = "-999#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(result_.validationResults.errorMessages, result_.validationResults.warningMessages);

                                    updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = meg, Branch = branch, Invtype = invtype, Invno = invno });

                                    return meg;

                                }
                                else
                                {
                                    meg = "-999#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString();

                                    updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = meg, Branch = branch, Invtype = invtype, Invno = invno });

                                    return meg;

                                }
                            }
                        }
                        else
                        {
                            // A rejected HTTP status is handled like the not-cleared case: every
                            // outcome is stored with status 1 and returned as a
                            // '-999#ZatcaClearance#' code.
                            string meg = "";

                            if (result_?.validationResults?.errorMessages != null && result_?.validationResults?.errorMessages?.Count > 0)
                            {
                                meg = "-999#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(result_.validationResults.errorMessages, result_.validationResults.warningMessages);

                                updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = meg, Branch = branch, Invtype = invtype, Invno = invno });

                                return meg;

                            }
                            if (result_?.validationResults?.warningMessages != null && result_?.validationResults?.warningMessages?.Count > 0)
                            {
                                meg = "-999#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(result_.validationResults.errorMessages, result_.validationResults.warningMessages);

                                updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = meg, Branch = branch, Invtype = invtype, Invno = invno });

                                return meg;

                            }
                            else
                            {
                                meg = "-999#ZatcaClearance#ResponseStatus:" + responseSimulation.StatusCode.ToString();

                                updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                                InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = meg, Branch = branch, Invtype = invtype, Invno = invno });

                                return meg;

                            }
                        }

                        #endregion

                    }
                    catch (Exception ex)
                    {
                        // Any exception during sending, parsing or decoding is stored with status
                        // 1 and returned as '-9991#ZatcaClearance#' plus the message.
                        var m = "-9991#ZatcaClearance#" + ex.Message;
                        updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = m, Branch = branch, Invtype = invtype, Invno = invno });
                        return m;
                    }


                    #endregion




                    #endregion

                }
                else
                {
                    #region Simplifed

                    try
                    {
                        // Simplified branch: signs locally and stores the result with einv_is_sent
                        // 0 and no network call. ZatcaReporting later reads the CurrentInvoiceHash
                        // and ubl written here from the same row.
                        EInvoiceSigningLogic eInvoiceSigningLogic = new EInvoiceSigningLogic();

                        Result resultSigning = new Result();

                        string updatequery1 = "";
                        string fatoraException = "";

                        //to sign XML using certificate base 64 and hash

                        string cert = InfoHelper.DecryptZatca(certificate);//base 64 of binarySecurityToken X509Certificate in openssl.cnf

                        string privetkey = InfoHelper.DecryptZatca(privatekey);// PrivateKey

                        resultSigning = eInvoiceSigningLogic.SignDocument(path, cert, privetkey);


                        foreach (var item in resultSigning.lstSteps)
                        {
                            if (!item.IsValid)
                            {

                                fatoraException += item.Operation + " === " + item.ErrorMessage + "\n";
                            }
                        }

                        if (!resultSigning.IsValid)
                        {

                            fatoraException += resultSigning.ErrorMessage + "\n";
                        }


                        // The extra IsValid test stops the method even when the collected text is
                        // only whitespace, such as the single newline produced when ErrorMessage
                        // is null.
                        if (!String.IsNullOrWhiteSpace(fatoraException) || !resultSigning.IsValid)
                        {
                            result = "-999#CreateTaxInvoiceUBL#S#SignDocument#" + fatoraException;

                            updatequery1 = "update sales_ei set einv_is_sent = 5 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery1, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                            return result;
                        }

                        //OutPut
                        var signedubl = resultSigning.ResultedValue;



                        // GetHashAndQrFrmUbl returns the QR node, the hash node and a status text.
                        // A status other than '0' returns without updating sales_ei.
                        var XMLInformation = InfoHelper.GetHashAndQrFrmUbl(signedubl);

                        if (XMLInformation.Item3 != "0")
                        {
                            return "-999#CreateTaxInvoiceUBL#S#GetHashAndQrFrmUbl#" + XMLInformation.Item3;
                        }

                        // A missing or blank QR or hash node is stored with status 4 and returned,
                        // so the row carries the reason.
                        if (XMLInformation.Item1 == null || String.IsNullOrWhiteSpace(XMLInformation.Item1.InnerText))
                        {
                            result = "-999#Simplified#Cant Get QRcode From Ubl";

                            updatequery = "update sales_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                            return result;
                        }

                        string qrcodevalue = XMLInformation.Item1.InnerText;

                        if (XMLInformation.Item2 == null || String.IsNullOrWhiteSpace(XMLInformation.Item2.InnerText))
                        {

                            result = "-999#Simplified#Cant Get Hash From Ubl";

                            updatequery = "update sales_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                            return result;


                        }

                        string ciphValue = XMLInformation.Item2.InnerText;

                        // sent = 0 with an empty reason marks a locally signed invoice.
                        // CurrentInvoiceHash gets the hash read from the signed XML, and that
                        // value is what the reporting methods send as invoiceHash.
                        updatequery = "update dbo.sales_ei set ubl =@FullUbl , CurrentInvoiceHash =@CIH , QRvalue = @QrcodeValue , InvoiceCounterValue = @ICV ,previousInvoiceHash = @previousHash, einv_is_sent = @sent , reason_not_sent = @reason where company =@Branch and invtype =@Invtype and ref =@Invno;";


                        using (var db = new System.Data.SqlClient.SqlConnection(_UBLGenerator.dbCon))

                            db.Execute(updatequery, new
                            {
                                FullUbl = signedubl,
                                CIH = ciphValue,
                                QrcodeValue = qrcodevalue,
                                ICV = icv,
                                previousHash = pih,
                                sent = 0,
                                reason = "",
                                Branch = branch,
                                Invtype = invtype,
                                Invno = invno
                            });

                        return "0";

                    }
                    catch (Exception ex)
                    {
                        // Exceptions in this branch are stored with status 5, like signing
                        // failures. The clearance branch uses status 1 instead.
                        result = "-9993#CreateTaxInvoiceUBL#Simplify#" + ex.Message;

                        updatequery = "update sales_ei set einv_is_sent = 5 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                        return result;
                    }

                    #endregion

                }
            }
            catch (Exception ex)
            {
                // Reached, for example, by a file-system error while writing Invoice.xml. It
                // returns the message without updating sales_ei.
                return "-9999#CreateTaxInvoiceUBL#" + ex.Message;
            }
        }

        /// <summary>
        /// Point-of-sale version of the simplified branch. It builds the UBL from the given address
        /// and tax fields, signs it locally, and stores it in the pos_ei row keyed by branch, contr
        /// and reff with status 0. There is no clearance path. Generation, signing and unexpected
        /// errors store status 5, and a missing QR or hash stores 4.
        /// </summary>
        public string CreateTaxInvoiceUBLPos(string serverName, string DBname, string branch, int contr, int reff, string pih, string icv, string postal_code, string city_text, string district, string street_name, string bldg_no, string taxcode, string calname, string privatekey, string certificate)
        {
            try
            {
                string result = "";
                string updatequery = "";
                string path = Directory.GetCurrentDirectory() + "\\ZatcaXml";

                UBLGenerator _UBLGenerator = new UBLGenerator();

                var ubl = _UBLGenerator.CreateTaxInvoiceUblPos(serverName, DBname, branch, contr, reff, pih, icv, postal_code, city_text, district, street_name, bldg_no, taxcode, calname);

                // A generation failure is stored in pos_ei with status 5 and returned before any
                // file is written. Calls that share a working directory reuse the same
                // ZatcaXml\Invoice.xml path.
                if (ubl.Item2 != "0")
                {
                    updatequery = "update pos_ei set einv_is_sent = 5 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = ubl.Item2, Branch = branch, Contr = contr, Invno = reff });

                    return ubl.Item2;
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path += "\\Invoice.xml";

                using (var file = new StreamWriter(path))
                {
                    file.Write(ubl.Item1.xml);
                }


                #region Fatora

                try
                {
                    EInvoiceSigningLogic eInvoiceSigningLogic = new EInvoiceSigningLogic();


                    Result resultSigning = new Result();

                    string fatoraException = "";

                    //to sign XML using certificate base 64 and hash

                    string cert = InfoHelper.DecryptZatca(certificate);//base 64 of binarySecurityToken X509Certificate in openssl.cnf
                    string privetkey = InfoHelper.DecryptZatca(privatekey);// PrivateKey

                    // No hash is computed before signing here. The hash stored later comes from
                    // the signed XML.
                    resultSigning = eInvoiceSigningLogic.SignDocument(path, cert, privetkey);


                    foreach (var item in resultSigning.lstSteps)
                    {
                        if (!item.IsValid)
                        {
                            fatoraException += item.Operation + " === " + item.ErrorMessage + "\n";
                        }
                    }

                    // Unlike the sales version, the signing ErrorMessage is not added to the text.
                    // An invalid result with no failed steps therefore stores a reason that ends
                    // in 'SignDocument#' with nothing after it.
                    if (!String.IsNullOrWhiteSpace(fatoraException) || !resultSigning.IsValid)
                    {
                        result = "-999#CreateTaxInvoiceUBL#S#SignDocument#" + fatoraException;

                        updatequery = "update pos_ei set einv_is_sent = 5 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = reff });

                        return result;
                    }

                    //OutPut
                    var signedubl = resultSigning.ResultedValue;



                    // The QR and hash are read from the locally signed XML, the same way as in the
                    // sales simplified branch.
                    var XMLInformation = InfoHelper.GetHashAndQrFrmUbl(signedubl);

                    if (XMLInformation.Item3 != "0")
                    {
                        return "-999#CreateTaxInvoiceUBL#S#GetHashAndQrFrmUbl#" + XMLInformation.Item3;
                    }

                    if (XMLInformation.Item1 == null || String.IsNullOrWhiteSpace(XMLInformation.Item1.InnerText))
                    {
                        result = "-999#Simplified#Cant Get QRcode From Ubl";

                        updatequery = "update pos_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = reff });

                        return result;
                    }

                    string qrcodevalue = XMLInformation.Item1.InnerText;

                    if (XMLInformation.Item2 == null || String.IsNullOrWhiteSpace(XMLInformation.Item2.InnerText))
                    {

                        result = "-999#Simplified#Cant Get Hash From Ubl";

                        updatequery = "update pos_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = reff });

                        return result;


                    }

                    string ciphValue = XMLInformation.Item2.InnerText;


                    // sent = 0 and an empty reason; icv and pih are stored exactly as passed in.
                    updatequery = "update dbo.pos_ei set ubl =@FullUbl , CurrentInvoiceHash =@CIH , QRvalue = @QrcodeValue , InvoiceCounterValue = @ICV ,previousInvoiceHash = @previousHash, einv_is_sent = @sent , reason_not_sent = @reason where company =@Branch and contr =@Contr and ref =@Invno;";


                    using (var db = new System.Data.SqlClient.SqlConnection(_UBLGenerator.dbCon))

                        db.Execute(updatequery, new
                        {
                            FullUbl = signedubl,
                            CIH = ciphValue,
                            QrcodeValue = qrcodevalue,
                            ICV = icv,
                            previousHash = pih,
                            sent = 0,
                            reason = "",
                            Branch = branch,
                            Contr = contr,
                            Invno = reff
                        });

                    return "0";
                }
                catch (Exception ex)
                {
                    // Unexpected errors after the file is written are stored with status 5 under
                    // code -9993.
                    result = "-9993#CreateTaxInvoiceUBL#Simplify#" + ex.Message;

                    updatequery = "update pos_ei set einv_is_sent = 5 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                    InfoHelper.UpdateInvStatusInDatabase(_UBLGenerator.dbCon, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = reff });

                    return result;
                }
                #endregion

            }
            catch (Exception ex)
            {
                return "-9999#CreateTaxInvoiceUBL#" + ex.Message;
            }
        }

        /// <summary>
        /// Delegates to ElectronicHelper with a sysdb connection on servername and passes
        /// 'zatcacert' as the field selector. SavePrivateKey makes the same call with 'privatekey'.
        /// </summary>
        public string SaveCert(string path, string servername, string companyid)
        {
            ElectronicHelper helper = new ElectronicHelper();
            return helper.SaveToGlcalend(helper.GetConnectionString(servername, "sysdb"), companyid, "zatcacert", path);
        }

        /// <summary>
        /// Reads through ElectronicHelper with a sysdb connection, selecting by companyid and
        /// yrcode.
        /// </summary>
        public string GetCert(string servername, string companyid, string yrcode)
        {
            ElectronicHelper helper = new ElectronicHelper();
            return helper.Getcert(helper.GetConnectionString(servername, "sysdb"), companyid, yrcode);
        }

        /// <summary>
        /// Same call as SaveCert, with 'privatekey' as the field selector.
        /// </summary>
        public string SavePrivateKey(string path, string servername, string companyid)
        {
            ElectronicHelper helper = new ElectronicHelper();
            return helper.SaveToGlcalend(helper.GetConnectionString(servername, "sysdb"), companyid, "privatekey", path);
        }

        public string GetPrivateKey(string servername, string companyid, string yrcode)
        {
            ElectronicHelper helper = new ElectronicHelper();
            return helper.GetPrivateKey(helper.GetConnectionString(servername, "sysdb"), companyid, yrcode);
        }

        /// <summary>
        /// Resubmits a stored sales_ei row to a fixed developer-portal clearance URL with fixed
        /// Basic credentials, and writes nothing back. Success requires HTTP 200, both message
        /// lists null and status CLEARED. Codes: -100 no row, -101 messages on a 200, -103 not
        /// cleared, -104 messages on another status, -106 plus the RestSharp ResponseStatus, -110
        /// any exception.
        /// </summary>
        public string zatca_clearance(string servername, string companycode, string yrcode, string branch, string salecenter, string invtype, string pih, int invno)
        {
            try
            {
                requestModel requestModel = new requestModel();
                // The database name is 'dbc' + companycode + 'y' + two characters of yrcode
                // starting at index 2, so companycode '7' and yrcode '1234' give 'dbc7y34'. A
                // trimmed yrcode shorter than 4 characters throws and returns -110.
                using (var db = new System.Data.SqlClient.SqlConnection(new ElectronicHelper().GetConnectionString(servername, "dbc" + companycode + "y" + yrcode.Trim().Substring(2, 2))))
                {
                    requestModel = db.Query<requestModel>("select CurrentInvoiceHash,uuid,ubl from sales_ei where company = @Branch and invtype = @Invtype and ref = @Invno", new { Branch = branch, Invtype = invtype, Invno = invno }).FirstOrDefault();
                }
                if (requestModel == null)
                {
                    return "-100" + "#" + "No Data to Send";
                }
                // A null uuid throws here and returns -110.
                var uuid = requestModel.uuid.ToString();
                var client = new RestClient("https://gw-apic-gov.gazt.gov.sa/e-invoicing/developer-portal/invoices/clearance/single");
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);

                request.AddHeader("accept-language", "ar");
                request.AddHeader("Clearance-Status", "1");
                request.AddHeader("Accept-Version", "V2");
                request.AddHeader("Authorization", "Basic " + "<ZATCA_BASIC_CREDENTIALS>");


                request.AddHeader("Content-Type", "application/json");

                var invoiceHash = requestModel.CurrentInvoiceHash;

                var body = @"{" + "\n" +
                                String.Format(@"  ""invoiceHash"": ""{0}"",", invoiceHash) + "\n" +
                                String.Format(@"  ""uuid"": ""{0}"",", uuid) + "\n" +
                                String.Format(@"  ""invoice"": ""{0}""", Convert.ToBase64String(Encoding.UTF8.GetBytes(requestModel.ubl))) + "\n" +
                              @"}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);


                var result = new ClearedInvoiceResultModel();

                // The body is parsed before the status check. If the server is unreachable,
                // Content is empty, result is null, and reading validationResults in the else
                // branch throws, which returns -110.
                result = JsonConvert.DeserializeObject<ClearedInvoiceResultModel>(response.Content);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // Empty but non-null message lists do not count as clean here. They lead to
                    // -101 with whatever text GetErrors builds from them.
                    if (result.validationResults.errorMessages == null && result.validationResults.warningMessages == null && result.clearanceStatus.ToUpper() == "CLEARED")
                    {
                        return "0";
                    }
                    else
                    {
                        if (result.validationResults.errorMessages != null || result.validationResults.warningMessages != null)
                        {
                            return "-101#" + ElectronicHelper.GetErrors(result.validationResults.errorMessages, result.validationResults.warningMessages);
                        }
                        else
                        {
                            return "-103#Invoice Not Cleared";
                        }
                    }
                }

                else
                {
                    if (result.validationResults.errorMessages != null || result.validationResults.warningMessages != null)
                    {
                        return "-104#" + ElectronicHelper.GetErrors(result.validationResults.errorMessages, result.validationResults.warningMessages);
                    }
                    else
                    {
                        // ResponseStatus is RestSharp's transport state, such as Completed or
                        // TimedOut, not the HTTP status code.
                        return "-106#" + response.ResponseStatus;
                    }
                }

            }
            catch (Exception ex)
            {
                return "-110" + "#" + ex.Message;
            }
        }

        /// <summary>
        /// Submits a previously signed sales_ei row to the reporting endpoint and writes the result
        /// back to the same row. Reported with no errors stores status 3; warnings alone do not
        /// change that. Reported with errors stores 2. Not reported, or any non-2xx status, stores
        /// 1, and a missing row stores 4. Returns '0' on the clean path and
        /// '-999x#ZatcaReporting#…' otherwise.
        /// </summary>
        public string ZatcaReporting(string servername, string dbName, string branch, string salecenter, string invtype, int invno, string binarySecurityToken, string secret, bool isProduction)
        {
            try
            {

                var result = "0";
                var updatequery = "";

                requestModel requestModel = new requestModel();
                ElectronicHelper _ElectronicHelper = new ElectronicHelper();
                string con = _ElectronicHelper.GetConnectionString(servername, dbName);

                using (var db = new System.Data.SqlClient.SqlConnection(con))
                {
                    // FirstOrDefault takes the first matching row; with no match, requestModel is
                    // null and the method goes to the status-4 branch.
                    requestModel = db.Query<requestModel>("select CurrentInvoiceHash,uuid,ubl from sales_ei with(nolock) where company = @Branch and invtype = @Invtype and ref = @Invno", new { Branch = branch, Invtype = invtype, Invno = invno }).FirstOrDefault();
                }
                if (requestModel == null)
                {
                    result = "-9991" + "#" + "ZatcaReporting" + "#" + "No Data to Send";

                    updatequery = "update sales_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                    InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                    return result;
                }

                #region Send

                var InvoiceHash = requestModel.CurrentInvoiceHash;

                // A null uuid throws here, and the catch returns -9999 without writing a status.
                var uuid = requestModel.uuid.ToString();

                // The stored ubl is re-encoded as UTF-8 and Base64. The invoiceHash sent is the
                // stored CurrentInvoiceHash, so both columns must come from the same signing run.
                var ubl = Convert.ToBase64String(Encoding.UTF8.GetBytes(requestModel.ubl));

                // The decrypted token and secret are joined by ':' and Base64-encoded for HTTP
                // Basic.
                var signedInvoiceString = Convert.ToBase64String(Encoding.UTF8.GetBytes(InfoHelper.DecryptZatca(binarySecurityToken) + ":" + InfoHelper.DecryptZatca(secret)));

                string url = "";

                if (isProduction)
                {
                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/core/invoices/reporting/single");

                }
                else
                {

                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation/invoices/reporting/single");


                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new RestClient(url);
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);

                request.AddHeader("accept-language", "ar");
                request.AddHeader("Clearance-Status", "0");
                request.AddHeader("Accept-Version", "V2");
                request.AddHeader("Authorization", "Basic " + signedInvoiceString);
                request.AddHeader("Content-Type", "application/json");

                var body = @"{" + "\n" +
                 String.Format(@"  ""invoiceHash"": ""{0}"",", InvoiceHash) + "\n" +
                 String.Format(@"  ""uuid"": ""{0}"",", uuid) + "\n" +
                 String.Format(@"  ""invoice"": ""{0}""", ubl) + "\n" +
                @"}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                var res = new ClearedInvoiceResultModel();

                // The body is parsed before the status check. A failed connection gives empty
                // Content and a null res, and the non-2xx branch then throws, returning -9999
                // without a status update.
                res = JsonConvert.DeserializeObject<ClearedInvoiceResultModel>(response.Content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created || response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {

                    // A null reportingStatus throws here, and the catch returns without writing a
                    // status.
                    if (res.reportingStatus.ToUpper() == "REPORTED")
                    {
                        // Only a non-empty error list turns a reported invoice into status 2.
                        // Warnings are not checked on this path.
                        if (res.validationResults.errorMessages != null && res.validationResults.errorMessages.Count > 0)
                        {

                            result = "-9992" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                            updatequery = "update sales_ei set einv_is_sent = 2 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                            return result;

                        }

                        // result is still '0' here, so the stored reason on the clean path is the
                        // text '0', not an empty string.
                        updatequery = "update sales_ei set einv_is_sent = 3 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                        return result;
                    }
                    else
                    {
                        // When not reported, any non-null list, even an empty one, gives -9994.
                        // Only both lists null gives -9995.
                        if (res.validationResults.errorMessages != null || res.validationResults.warningMessages != null)
                        {

                            result = "-9994" + "#" + "ZatcaReporting" + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                            updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                            return result;

                        }
                        else
                        {

                            result = "-9995" + "#" + "ZatcaReporting" + "#" + "Invoice Not Cleared";

                            updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                            return result;

                        }
                    }
                }
                else
                {
                    // Errors are checked before warnings, so when both are present the row gets
                    // the -9996 text. Every non-2xx outcome stores status 1.
                    if (res.validationResults.errorMessages != null && res.validationResults.errorMessages.Count > 0)
                    {
                        result = "-9996" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                        updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                        return result;

                    }
                    if (res.validationResults.warningMessages != null && res.validationResults.warningMessages.Count > 0)
                    {
                        result = "-9997" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                        updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                        return result;

                    }
                    else
                    {
                        result = "-9998" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString();

                        updatequery = "update sales_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and invtype = @Invtype and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Invtype = invtype, Invno = invno });

                        return result;

                    }
                }

                #endregion

            }

            catch (Exception ex)
            {
                // The exception text follows the method name with no '#' between them, so the
                // message 'boom' gives '-9999#ZatcaReportingboom'. No status is written.
                return "-9999" + "#" + "ZatcaReporting" + ex.Message;
            }
        }

        /// <summary>
        /// Same flow as ZatcaReporting, against pos_ei keyed by branch, contr and invno, with the
        /// same codes and status values. The uuid is used as read, without ToString, and the
        /// not-reported text reads 'Invoice Not REPORTED'.
        /// </summary>
        public string ZatcaReportingPos(string servername, string dbName, string branch, int contr, int invno, string binarySecurityToken, string secret, bool isProduction)
        {
            try
            {

                var result = "0";
                var updatequery = "";

                requestModelPos requestModel = new requestModelPos();
                ElectronicHelper _ElectronicHelper = new ElectronicHelper();
                string con = _ElectronicHelper.GetConnectionString(servername, dbName);

                using (var db = new System.Data.SqlClient.SqlConnection(con))
                {
                    // The query reads without shared locks because of with(nolock). A missing row
                    // returns null and is recorded with status 4.
                    requestModel = db.Query<requestModelPos>("select CurrentInvoiceHash,uuid,ubl from pos_ei with(nolock) where company = @Branch and contr = @Contr and ref = @Invno", new { Branch = branch, Contr = contr, Invno = invno }).FirstOrDefault();
                }
                if (requestModel == null)
                {
                    result = "-9991" + "#" + "ZatcaReporting" + "#" + "No Data to Send";

                    updatequery = "update pos_ei set einv_is_sent = 4 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                    InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                    return result;
                }

                #region Send

                var InvoiceHash = requestModel.CurrentInvoiceHash;

                var uuid = requestModel.uuid;

                var ubl = Convert.ToBase64String(Encoding.UTF8.GetBytes(requestModel.ubl));

                var signedInvoiceString = Convert.ToBase64String(Encoding.UTF8.GetBytes(InfoHelper.DecryptZatca(binarySecurityToken) + ":" + InfoHelper.DecryptZatca(secret)));

                string url = "";

                if (isProduction)
                {
                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/core/invoices/reporting/single");

                }
                else
                {

                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation/invoices/reporting/single");


                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new RestClient(url);
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);

                request.AddHeader("accept-language", "ar");
                request.AddHeader("Clearance-Status", "0");
                request.AddHeader("Accept-Version", "V2");
                request.AddHeader("Authorization", "Basic " + signedInvoiceString);
                request.AddHeader("Content-Type", "application/json");

                var body = @"{" + "\n" +
                 String.Format(@"  ""invoiceHash"": ""{0}"",", InvoiceHash) + "\n" +
                 String.Format(@"  ""uuid"": ""{0}"",", uuid) + "\n" +
                 String.Format(@"  ""invoice"": ""{0}""", ubl) + "\n" +
                @"}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                var res = new ClearedInvoiceResultModel();

                // As in ZatcaReporting, parsing comes before the status check, and a null res or
                // null reportingStatus ends in -9999 without a status update.
                res = JsonConvert.DeserializeObject<ClearedInvoiceResultModel>(response.Content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created || response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {

                    if (res.reportingStatus.ToUpper() == "REPORTED")
                    {
                        if (res.validationResults.errorMessages != null && res.validationResults.errorMessages.Count > 0)
                        {

                            result = "-9992" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                            updatequery = "update pos_ei set einv_is_sent = 2 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                            return result;

                        }

                        // The clean path stores reason '0' with status 3, as the sales version
                        // does.
                        updatequery = "update pos_ei set einv_is_sent = 3 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                        return result;
                    }
                    else
                    {
                        if (res.validationResults.errorMessages != null || res.validationResults.warningMessages != null)
                        {

                            result = "-9994" + "#" + "ZatcaReporting" + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                            updatequery = "update pos_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                            return result;

                        }
                        else
                        {

                            result = "-9995" + "#" + "ZatcaReporting" + "#" + "Invoice Not REPORTED";

                            updatequery = "update pos_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                            InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                            return result;

                        }
                    }
                }
                else
                {
                    if (res.validationResults.errorMessages != null && res.validationResults.errorMessages.Count > 0)
                    {
                        result = "-9996" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                        updatequery = "update pos_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                        return result;

                    }
                    if (res.validationResults.warningMessages != null && res.validationResults.warningMessages.Count > 0)
                    {
                        result = "-9997" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);

                        updatequery = "update pos_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                        return result;

                    }
                    else
                    {
                        result = "-9998" + "#" + "ZatcaReporting" + "#" + response.StatusCode.ToString();

                        updatequery = "update pos_ei set einv_is_sent = 1 , reason_not_sent = @Reason where company = @Branch and contr = @Contr and ref = @Invno";

                        InfoHelper.UpdateInvStatusInDatabase(con, updatequery, new { Reason = result, Branch = branch, Contr = contr, Invno = invno });

                        return result;

                    }
                }

                #endregion

            }

            catch (Exception ex)
            {
                return "-9999" + "#" + "ZatcaReporting" + ex.Message;
            }
        }

        /// <summary>
        /// Submits a stored sales_ei row to the clearance endpoint chosen by isProduction and
        /// returns the outcome, without writing any status back. On HTTP 200, non-empty errors or
        /// warnings return '-999#ZatcaClearance#OK#…' before clearanceStatus is checked, so a
        /// cleared invoice with warnings does not return '0'.
        /// </summary>
        public string ZatcaClearanceM(string servername, string dbName, string branch, string salecenter, string invtype, int invno, string binarySecurityToken, string secret, bool isProduction)
        {
            try
            {


                requestModel requestModel = new requestModel();
                ElectronicHelper _ElectronicHelper = new ElectronicHelper();
                string con = _ElectronicHelper.GetConnectionString(servername, dbName);

                using (var db = new System.Data.SqlClient.SqlConnection(con))
                {
                    requestModel = db.Query<requestModel>("select CurrentInvoiceHash,uuid,ubl from sales_ei with(nolock) where company = @Branch and invtype = @Invtype and ref = @Invno", new { Branch = branch, Invtype = invtype, Invno = invno }).FirstOrDefault();
                }
                if (requestModel == null)
                {
                    return "-100" + "#" + "No Data to Send";
                }


                #region Send

                var InvoiceHash = requestModel.CurrentInvoiceHash;

                var uuid = requestModel.uuid.ToString();

                var ubl = Convert.ToBase64String(Encoding.UTF8.GetBytes(requestModel.ubl));

                // The decrypted token and secret are joined by ':' and Base64-encoded for HTTP
                // Basic, as in the reporting methods.
                string signedInvoiceString = Convert.ToBase64String(Encoding.UTF8.GetBytes(InfoHelper.DecryptZatca(binarySecurityToken) + ":" + InfoHelper.DecryptZatca(secret)));

                string url = "";

                if (isProduction)
                {
                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/core/invoices/clearance/single");

                }
                else
                {

                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation/invoices/clearance/single");


                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new RestClient(url);
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);

                request.AddHeader("accept-language", "ar");
                request.AddHeader("Clearance-Status", "1");
                request.AddHeader("Accept-Version", "V2");
                request.AddHeader("Authorization", "Basic " + signedInvoiceString);
                request.AddHeader("Content-Type", "application/json");

                var body = @"{" + "\n" +
                 String.Format(@"  ""invoiceHash"": ""{0}"",", InvoiceHash) + "\n" +
                 String.Format(@"  ""uuid"": ""{0}"",", uuid) + "\n" +
                 String.Format(@"  ""invoice"": ""{0}""", ubl) + "\n" +
                @"}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                var res = new ClearedInvoiceResultModel();

                res = JsonConvert.DeserializeObject<ClearedInvoiceResultModel>(response.Content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (res?.validationResults?.errorMessages != null && res?.validationResults?.errorMessages?.Count > 0)
                    {
                        return "-999#ZatcaClearance#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);
                    }
                    if (res?.validationResults?.warningMessages != null && res?.validationResults?.warningMessages?.Count > 0)
                    {
                        return "-999#ZatcaClearance#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);
                    }

                    // clearanceStatus is read without a null check; a null value throws and
                    // returns -110.
                    if (res.clearanceStatus.ToUpper() == "CLEARED")
                    {
                        return "0";
                    }
                    else
                    {
                        if (res?.validationResults?.errorMessages != null || res?.validationResults?.warningMessages != null)
                        {
                            return "-101" + "#" + ElectronicHelper.GetErrors(res?.validationResults?.errorMessages, res?.validationResults?.warningMessages);
                        }
                        else
                        {
                            return "-103#Invoice Not Cleared";
                        }
                    }
                }

                else
                {
                    // On any other status, errors are checked before warnings, then the bare
                    // status code is returned. For example, a 400 with neither list gives
                    // '-999#ZatcaClearance#BadRequest'.
                    if (res?.validationResults?.errorMessages != null && res?.validationResults?.errorMessages?.Count > 0)
                    {
                        return "-999#ZatcaClearance#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);
                    }
                    if (res?.validationResults?.warningMessages != null && res?.validationResults?.warningMessages?.Count > 0)
                    {
                        return "-999#ZatcaClearance#" + response.StatusCode.ToString() + "#" + ElectronicHelper.GetErrors(res.validationResults.errorMessages, res.validationResults.warningMessages);
                    }

                    return "-999#ZatcaClearance#" + response.StatusCode.ToString();
                }

                #endregion

            }
            catch (Exception ex)
            {
                return "-110" + "#" + ex.Message;
            }
        }

        #region Teldedor

        /// <summary>
        /// Logs in through a GET whose query values are each URL-encoded. It returns port number,
        /// branch external ID and port security key joined by '$'. A non-200 status returns '-2'
        /// followed directly by the text. There is no catch, so malformed XML throws to the caller.
        /// </summary>
        public string LoginTeldedor(string UserCode, string CashierCode, string Password, string system)
        {
            var client = new RestClient(InfoHelper.Gateway($@"https://gateway.teldedor.sa/api.asmx/login?UserCode={WebUtility.UrlEncode(UserCode)}&CashierCode={WebUtility.UrlEncode(CashierCode)}&Password={WebUtility.UrlEncode(Password)}&system={WebUtility.UrlEncode(system)}"));
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            // The content-type header goes out on a bodiless GET. The reply is parsed as XML
            // whatever type the server declares.
            request.AddHeader("Content-Type", "text/xml; charset=utf-8");

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                LoginResponse Response = new LoginResponse();
                XmlSerializer x = new XmlSerializer(typeof(LoginResponse));
                using (TextReader reader = new StringReader(response.Content))
                {
                    Response = (LoginResponse)x.Deserialize(reader);
                }
                return Response.Portno + "$" + Response.Branchexternalid + "$" + Response.Portsecuritykey;
            }
            else
            {
                return "-2" + "Failed to connect to Teldedor";
            }
        }

        /// <summary>
        /// Returns card ID, organisation name, tax number, invoice type and the groups, joined by
        /// '$'. Each group is ten fields joined by '^', and groups are separated by '#'. For
        /// example, two groups give 'card$org$tax$type$a^…#b^…'. With no groups the last part is
        /// empty.
        /// </summary>
        public string CheckBalanceTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CashierCode, string TerminalCode, string PortOperationNumber, string CardID, string Swipe)
        {
            var client = new RestClient(InfoHelper.Gateway($@"https://gateway.teldedor.sa/api.asmx/checkbalance?PortContractCode={WebUtility.UrlEncode(PortContractCode)}&Securitykey={WebUtility.UrlEncode(Securitykey)}&BranchCode={WebUtility.UrlEncode(BranchCode)}&CashierCode={WebUtility.UrlEncode(CashierCode)}&TerminalCode={WebUtility.UrlEncode(TerminalCode)}&PortOperationNumber={WebUtility.UrlEncode(PortOperationNumber)}&CardID={WebUtility.UrlEncode(CardID)}&Swipe={WebUtility.UrlEncode(Swipe)}"));
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "text/xml; charset=utf-8");

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                Checkbalance Response = new Checkbalance();
                XmlSerializer x = new XmlSerializer(typeof(Checkbalance));
                // The reply names its items I1, I2 and so on. Renaming each open and close tag to
                // 'group' lets the serializer read them as one repeated element. The pattern
                // allows one to three digits, so <I12> becomes <group> but <I1000> stays as it is.
                response.Content = Regex.Replace(response.Content, @"<I[0-9]{1,3}>", @"<group>");
                response.Content = Regex.Replace(response.Content, @"<\/I[0-9]{1,3}>", @"</group>");
                using (TextReader reader = new StringReader(response.Content))
                {
                    Response = (Checkbalance)x.Deserialize(reader);
                }
                string Groups = "";
                foreach (TeldedorModel.Group obj in Response.Groups)
                {
                    Groups += "#" + obj.Itemcode + "^" + obj.Balance + "^" + obj.Familynotear + "^" + obj.Familynoteen + "^" + obj.Itemnamear + "^" + obj.Itemnameen + "^" + obj.Kindofvalueen + "^" + obj.Notear + "^" + obj.Noteen + "^" + obj.Requestid;
                }
                // Removes the leading '#' added before the first group. An empty string is left as
                // it is.
                if (Groups.Trim().Length > 1)
                {
                    Groups = Groups.Remove(0, 1);
                }
                return Response.Cardid + "$" + Response.Invoiceorgname + "$" + Response.Invoiceorgtaxno + "$" + Response.Invoicetype + "$" + Groups;
            }
            else
            {
                return "-2" + "Failed to connect to Teldedor";
            }
        }

        /// <summary>
        /// Returns the parsed response only when Valid is '1'. An invalid answer and a non-200
        /// status both return null, so the caller cannot tell them apart.
        /// </summary>
        public VerifyPinOrOtpResponse VerifyPinOrOtpTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CardID, string Swipe, string CardPin, string ItemCode, string Otp)
        {
            var client = new RestClient(InfoHelper.Gateway($@"https://gateway.teldedor.sa/api.asmx/verifypinorotp?PortContractCode={WebUtility.UrlEncode(PortContractCode)}&Securitykey={WebUtility.UrlEncode(Securitykey)}&BranchCode={WebUtility.UrlEncode(BranchCode)}&CardID={WebUtility.UrlEncode(CardID)}&Swipe={WebUtility.UrlEncode(Swipe)}&CardPin={WebUtility.UrlEncode(CardPin)}&ItemCode={WebUtility.UrlEncode(ItemCode)}&OTP={WebUtility.UrlEncode(Otp)}"));

            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "text/xml; charset=utf-8");

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                VerifyPinOrOtpResponse Response = new VerifyPinOrOtpResponse();
                XmlSerializer x = new XmlSerializer(typeof(VerifyPinOrOtpResponse));
                using (TextReader reader = new StringReader(response.Content))
                {
                    Response = (VerifyPinOrOtpResponse)x.Deserialize(reader);
                }
                if (Response.Valid == "1")
                {
                    return Response;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns '1' when Valid is '1'. Otherwise it returns '-1' followed directly by the Arabic
        /// error text, or '-2' plus a fixed message for a non-200 status.
        /// </summary>
        public string SendOtpTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CardID, string Swipe, string ItemCode)
        {
            var client = new RestClient(InfoHelper.Gateway($@"https://gateway.teldedor.sa/api.asmx/sendotp?PortContractCode={WebUtility.UrlEncode(PortContractCode)}&Securitykey={WebUtility.UrlEncode(Securitykey)}&BranchCode={WebUtility.UrlEncode(BranchCode)}&CardID={WebUtility.UrlEncode(CardID)}&Swipe={WebUtility.UrlEncode(Swipe)}&ItemCode={WebUtility.UrlEncode(ItemCode)}"));
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "text/xml; charset=utf-8");

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                SendOTPResponse Response = new SendOTPResponse();
                XmlSerializer x = new XmlSerializer(typeof(SendOTPResponse));
                using (TextReader reader = new StringReader(response.Content))
                {
                    Response = (SendOTPResponse)x.Deserialize(reader);
                }
                if (Response.Valid == "1")
                {
                    return "1";
                }
                else
                {
                    return "-1" + Response.Errinfoar;
                }
            }
            else
            {
                return "-2" + "Failed to connect to Teldedor";
            }
        }

        /// <summary>
        /// Verifies the PIN or OTP first and passes the returned Token to the transaction call. If
        /// verification returns null, WebUtility.UrlEncode(null) returns null and Token is sent
        /// empty. Success returns gateway transaction ID, amount, item code and request ID joined
        /// by '$'. A refusal returns '-1' followed by the error code, then the Arabic and English
        /// texts joined by '$'.
        /// </summary>
        public string MakeTransactionTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CashierCode, string TerminalCode, string PortOperatringNumber, string CardID, string Swipe, string ItemCode, string InvoiceValue, string CardPin, string Otp)
        {
            VerifyPinOrOtpResponse verifyResp = new VerifyPinOrOtpResponse();
            verifyResp = VerifyPinOrOtpTeldedor(PortContractCode, Securitykey, BranchCode, CardID, Swipe, CardPin, ItemCode, Otp);
            var client = new RestClient(InfoHelper.Gateway($@"https://gateway.teldedor.sa/api.asmx/maketransaction?PortContractCode={WebUtility.UrlEncode(PortContractCode)}&Securitykey={WebUtility.UrlEncode(Securitykey)}&BranchCode={WebUtility.UrlEncode(BranchCode)}&CashierCode={WebUtility.UrlEncode(CashierCode)}&TerminalCode={WebUtility.UrlEncode(TerminalCode)}&PortOperationNumber={WebUtility.UrlEncode(PortOperatringNumber)}&CardID={WebUtility.UrlEncode(CardID)}&Swipe={WebUtility.UrlEncode(Swipe)}&ItemCode={WebUtility.UrlEncode(ItemCode)}&InvoiceValue={WebUtility.UrlEncode(InvoiceValue)}&Token={WebUtility.UrlEncode(verifyResp?.Token)}"));
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "text/xml; charset=utf-8");

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                MakeTransactionResponse Response = new MakeTransactionResponse();
                XmlSerializer x = new XmlSerializer(typeof(MakeTransactionResponse));
                using (TextReader reader = new StringReader(response.Content))
                {
                    Response = (MakeTransactionResponse)x.Deserialize(reader);
                }
                if (Response.Valid == "1")
                {
                    return Response.Teldedortrid + "$" + Response.Tramount + "$" + Response.Itemcode + "$" + Response.Requestid;
                }
                else
                {
                    return "-1" + Response.Errcode + "$" + Response.Errinfoar + "$" + Response.Errinfoen;
                }
            }
            else
            {
                return "-2 فشل الاتصال بمنافذ ";
            }
        }

        /// <summary>
        /// Approves a gateway transaction against the caller's invoice ID. Success returns
        /// transaction ID, amount and invoice ID joined by '$'. A refusal uses the same '-1' layout
        /// as MakeTransactionTeldedor, and a non-200 status returns a fixed '-2' message.
        /// </summary>
        public string TransactionApproveTeldedor(string PortContractCode, string Securitykey, string BranchCode, string CashierCode, string TerminalCode, string PortOperatringNumber, string PortInvoiceID, string TeldedorTrID, string system)
        {
            var client = new RestClient(InfoHelper.Gateway($@"https://gateway.teldedor.sa/api.asmx/transactionapprove?PortContractCode={WebUtility.UrlEncode(PortContractCode)}&Securitykey={WebUtility.UrlEncode(Securitykey)}&BranchCode={WebUtility.UrlEncode(BranchCode)}&CashierCode={WebUtility.UrlEncode(CashierCode)}&TerminalCode={WebUtility.UrlEncode(TerminalCode)}&PortOperationNumber={WebUtility.UrlEncode(PortOperatringNumber)}&PortInvoiceID={WebUtility.UrlEncode(PortInvoiceID)}&TeldedorTrID={WebUtility.UrlEncode(TeldedorTrID)}&system={WebUtility.UrlEncode(system)}"));
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "text/xml; charset=utf-8");

            IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                TransactionApproveResponse Response = new TransactionApproveResponse();
                XmlSerializer x = new XmlSerializer(typeof(TransactionApproveResponse));
                using (TextReader reader = new StringReader(response.Content))
                {
                    Response = (TransactionApproveResponse)x.Deserialize(reader);
                }
                if (Response.Valid == "1")
                {
                    return Response.Teldedortrid + "$" + Response.Tramount + "$" + Response.Invoiceid;
                }
                else
                {
                    return "-1" + Response.Errcode + "$" + Response.Errinfoar + "$" + Response.Errinfoen;
                }
            }
            else
            {
                return "-2 فشل الاتصال بمنافذ ";
            }
        }


        #endregion

        #region CheckClouds

        /// <summary>
        /// Asks the license service whether a customer code is active. For a blank cu_code, the
        /// first 46 comma-separated license fields are parsed as integers and summed. A positive
        /// sum uses field 50 as the code, and a zero sum returns '-3'. For example, fields
        /// '0,0,1,…' sum to 1, so spt[50] is used. Non-numeric fields, or fewer than 51 fields,
        /// throw; there is no catch here.
        /// </summary>
        public string CheckCustomerStatus(string cu_code)
        {
            if (String.IsNullOrWhiteSpace(cu_code))
            {
                dynamic lic = new prinofen.info_details();
                string[] spt = (string[])lic.data.Split(',');

                int x = 0;
                for (int i = 0; i < 46; i++)
                {
                    x += int.Parse(spt[i]);
                }
                if (x > 0)
                {

                    cu_code = spt[50].Trim();
                }
                else
                {
                    return "-3";
                }
            }

            var client = new RestClient();
            client.BaseUrl = new Uri("https://api.license-server.example/Api/MainFiles/CheckCustomerStatus");
            client.Timeout = -1;
            var request = new RestRequest();
            request.Method = Method.GET;
            request.AddHeader("Content-Type", "application/json");
            // On a GET, RestSharp puts a default-type parameter in the query string.
            request.AddParameter("cu_code", cu_code);

            // Content 'false' returns '-1' whatever the status. A 200 with 'true' returns '1'.
            // Anything else, such as 'True' or an error page, returns '-2'. The raw text decides;
            // the typed bool result is never read.
            IRestResponse<bool> response = client.Execute<bool>(request);

            if (response.Content == "false")
            {
                return "-1";
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Content == "true")
            {
                return "1";
            }
            else
            {
                return "-2";
            }

        }

        #endregion

        #region Sms
        /// <summary>
        /// Only comp '1' selects a provider; any other value returns '-1'. A 200 reply returns '#'
        /// plus the credits field, so 150 gives '#150'. Other statuses return '-2', and exceptions
        /// return '-3 ' plus the message. The password goes out as the token query value.
        /// </summary>
        public string CheckSmsBalance(string username, string password, string comp)
        {
            try
            {
                if (comp == "1")
                {
                    var client = new RestClient(InfoHelper.Gateway($"https://api.oursms.com/api-a/billing/credits?username={WebUtility.UrlEncode(username)}&token={WebUtility.UrlEncode(password)}"));
                    client.Timeout = -1;
                    var request = new RestRequest(Method.GET);
                    IRestResponse response = client.Execute(request);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        OurSmsModel res = new OurSmsModel();
                        res = JsonConvert.DeserializeObject<OurSmsModel>(response.Content);
                        return "#" + res.credits;
                    }
                    else
                    {
                        return "-2";
                    }
                }
                else
                {
                    return "-1";
                }
            }
            catch (Exception ex)
            {
                return "-3 " + ex.Message;
            }
        }

        /// <summary>
        /// Posts a form-encoded message for provider '1' with fixed zero values for priority,
        /// delay, validity, parts, delivery reports and duplicate prevention. A 200 reply returns
        /// job ID, total, accepted, rejected, duplicates and cost joined by '#'. 401 returns a
        /// credentials message, other statuses '-2', and other comp values '-1'.
        /// </summary>
        public string SendSms(string username, string token, string src, string dests, string body, string comp)
        {
            try
            {
                if (comp == "1")
                {
                    var client = new RestClient(InfoHelper.Gateway("https://api.oursms.com/api-a/msgs"));
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    request.AddParameter("username", username);
                    request.AddParameter("token", token);
                    request.AddParameter("src", src);
                    request.AddParameter("dests", dests);
                    request.AddParameter("body", body);
                    request.AddParameter("priority", "0");
                    request.AddParameter("delay", "0");
                    request.AddParameter("validity", "0");
                    request.AddParameter("max Parts", "0");
                    request.AddParameter("dlr", "0");
                    request.AddParameter("prevDups", "0");
                    IRestResponse response = client.Execute(request);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        OurSmsModel res = new OurSmsModel();
                        res = JsonConvert.DeserializeObject<OurSmsModel>(response.Content);
                        return res.jobId + "#" + res.total + "#" + res.accepted + "#" + res.rejected + "#" + res.duplicates + "#" + res.cost;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        return "-3 Plz Check UserName and Password !";
                    }
                    else
                    {
                        return "-2";
                    }
                }
                else
                {
                    return "-1";
                }
            }
            catch (Exception ex)
            {
                return "-3 " + ex.Message;
            }
        }

        #endregion
        /// <summary>
        /// Returns a fixed build string; nothing is read from assembly metadata.
        /// </summary>
        public string GetDLLVersion()
        {
            return "231023";
        }
        /// <summary>
        /// Finds the version text stored for this installation. The device serial is license fields
        /// 52, 53 and 54, each trimmed, concatenated in that order. systype '1' reads the first
        /// taxinfo row in posysdb with no filter. Any other value reads the sysdb taxlog row whose
        /// s column equals the encrypted serial. The decrypted text after 'vrsn' is returned. No
        /// row gives an empty string; exceptions give '-' plus the message.
        /// </summary>
        public string GetDeviceVersion(string servername, string systype)
        {
            try
            {


                // The license data must have at least 55 comma-separated fields. Fewer throw
                // IndexOutOfRangeException, which returns '-' plus the message.
                string[] data = LiceData().Split(',');


                string devsn = data[52].Trim() + data[53].Trim() + data[54].Trim();
                string Query = "";
                string taxlog = "";
                string vrsn = "";
                // Connects to sysdb on servername with a fixed SQL login and a 60-second connect
                // timeout. Both queries name their database, so Initial Catalog only sets the
                // default.
                string CON = new System.Data.SqlClient.SqlConnectionStringBuilder(@"Persist Security Info=False; User ID=sa; password=<DB_PASSWORD>; Connection Timeout=60;") { InitialCatalog = "sysdb", DataSource = servername }.ConnectionString;
                using (var db = new System.Data.SqlClient.SqlConnection(CON))
                {
                    object queryParams = null;

                    if (systype == "1")
                    {
                        Query = @"select d from posysdb.dbo.taxinfo with(nolock)";
                    }
                    else
                    {
                        Query = @"select d from sysdb.dbo.taxlog with(nolock) where s = @S";
                        // The filter compares s with InfoHelper.Crypt of the serial. A row matches
                        // only if the stored value was produced by the same Crypt.
                        queryParams = new { S = InfoHelper.Crypt(devsn) };
                    }
                    // FirstOrDefault returns null when no row matches, which leaves vrsn as an
                    // empty string.
                    taxlog = db.Query<string>(Query, queryParams).FirstOrDefault();
                }
                if (!String.IsNullOrWhiteSpace(taxlog))
                {
                    var taxlogx = InfoHelper.Decrypt(taxlog);
                    // For example, the decrypted text 'abc;vrsn5.1' has 'vrsn' at index 4, so
                    // Substring(8) returns '5.1'. Without 'vrsn', IndexOf returns -1 and
                    // Substring(3) returns the text from its fourth character onward.
                    int index = taxlogx.IndexOf("vrsn");
                    vrsn = taxlogx.Substring(index + 4);
                }
                return vrsn;
            }
            catch (Exception ex)
            {

                return "-" + ex.Message;
            }

        }
        /// <summary>
        /// Writes the ubl of one sales_ei row to path and returns '0'. With no matching row, ubl is
        /// null. TextWriter.Write writes nothing for a null string, so an empty file is created and
        /// '0' is still returned. Database and file errors return '-999#' plus the message.
        /// </summary>
        public string DownloadUBL(string serverName, string dbName, string path, string company, string invtype, int reff)
        {
            try
            {

                ElectronicHelper _ElectronicHelper = new ElectronicHelper();
                string con = _ElectronicHelper.GetConnectionString(serverName, dbName);

                var query = @"select ubl from sales_ei where company = @Company and invtype = @Invtype and ref = @Reff";

                string ubl;

                using (var dbSrv = new System.Data.SqlClient.SqlConnection(con))
                {
                    ubl = dbSrv.Query<string>(query, new { Company = company, Invtype = invtype, Reff = reff }).FirstOrDefault();
                }

                using (var fil = new StreamWriter(path))
                {
                    fil.Write(ubl);
                }

                return "0";

            }
            catch (Exception ex)
            {

                return "-999#" + ex.Message;
            }

        }
        /// <summary>
        /// Requests a compliance CSID by posting the Base64 CSR with the one-time OTP header. A 200
        /// reply is deserialized into the response. Any other status keeps an empty model with
        /// unHandelError set to the raw body, and an exception stores its message there. CreateCSID
        /// checks errors first, then unHandelError.
        /// </summary>
        public ComplianceResponse GenerateCSID(string encodedCSR, string otp, bool isProduction)
        {

            var response = new ComplianceResponse();
            try
            {
                string urlSimulation = "";

                if (isProduction)
                {
                    urlSimulation = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/core/compliance");

                }
                else
                {

                    urlSimulation = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation/compliance");


                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new RestClient(urlSimulation);
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);

                request.AddHeader("accept", "application/json");
                request.AddHeader("OTP", $"{otp}");
                request.AddHeader("Accept-Version", "V2");
                request.AddHeader("Content-Type", "application/json");

                // The CSR is inserted unescaped; Base64 text contains no characters that need
                // escaping inside a JSON string.
                var body = @"{" + "\n" +
                $@"  ""csr"": ""{encodedCSR}"" " + "\n" +
                @"}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                IRestResponse res = client.Execute(request);

                if (res.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    response = JsonConvert.DeserializeObject<ComplianceResponse>(res.Content);
                    return response;
                }
                else
                {
                    response.unHandelError = res.Content.ToString();

                    return response;
                }
            }
            catch (Exception ex)
            {
                response.unHandelError = ex.Message;

                return response;
            }
        }
        /// <summary>
        /// Posts one signed sample invoice to the compliance-invoices endpoint using Basic
        /// credentials from username and pass. HTTP 200 with both message lists null and either
        /// CLEARED or REPORTED returns '0', so standard and simplified samples can both pass. A
        /// non-200 reply that parses to null returns an empty string, and CreateCSID treats that as
        /// failure because it is not '0'.
        /// </summary>
        public string ZatcaComplianceInvoice(string invoiceHash, string uuid, string ubl, string username, string pass, bool isProduction)
        {

            try
            {

                string url = "";

                if (isProduction)
                {
                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/core/compliance/invoices");

                }
                else
                {

                    url = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation/compliance/invoices");


                }


                var base64FullUbl = Convert.ToBase64String(Encoding.UTF8.GetBytes(ubl));


                // In CreateCSID's call, username and pass are the compliance token and secret,
                // joined by ':' and Base64-encoded for HTTP Basic.
                var signedInvoiceString = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + pass));

                var client = new RestClient(url);

                client.Timeout = -1;
                var request = new RestRequest(Method.POST);

                request.AddHeader("accept", "application/json");
                request.AddHeader("Accept-Language", "ar");
                request.AddHeader("Accept-Version", "V2");
                request.AddHeader("Authorization", "Basic " + signedInvoiceString);
                request.AddHeader("Content-Type", "application/json");

                var body = @"{" + "\n" +
                $@"  ""invoiceHash"": ""{invoiceHash}""," + "\n" +
                $@"  ""uuid"": ""{uuid}""," + "\n" +
                $@"  ""invoice"": ""{base64FullUbl}"" " + "\n" +
                @"}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);

                IRestResponse res = client.Execute(request);




                var result = new ClearedInvoiceResultModel();

                result = JsonConvert.DeserializeObject<ClearedInvoiceResultModel>(res.Content);

                if (res.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // A 200 reply with null validationResults throws here and returns -110.
                    // Null-conditional access on the status fields lets either one be absent.
                    if (result.validationResults.errorMessages == null && result.validationResults.warningMessages == null && (result.clearanceStatus?.ToUpper() == "CLEARED" || result.reportingStatus?.ToUpper() == "REPORTED"))
                    {
                        return "0";
                    }
                    else
                    {
                        if (result.validationResults.errorMessages != null || result.validationResults.warningMessages != null)
                        {
                            return "-101" + "#" + ElectronicHelper.GetErrors(result.validationResults.errorMessages, result.validationResults.warningMessages);
                        }
                        else
                        {
                            return "-103#Invoice Not Cleared";
                        }
                    }
                }

                else
                {
                    if (result == null)
                    {
                        return "";
                    }
                    if (result.validationResults.errorMessages != null || result.validationResults.warningMessages != null)
                    {
                        return "-104#" + ElectronicHelper.GetErrors(result.validationResults.errorMessages, result.validationResults.warningMessages);
                    }
                    else
                    {
                        return "-106#" + res.ResponseStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                return "-110" + "#" + ex.Message;
            }
        }
        /// <summary>
        /// Signs ublXml and returns hash, signed XML and QR in one model. The raw XML is written to
        /// filePath and signed from that file. The file is hashed after SignDocument but before the
        /// signed text is written back. The signed XML then overwrites filePath, and the QR is
        /// built from it. response.error keeps only the last failure, because each check assigns
        /// rather than appends.
        /// </summary>
        public zatcaDllResponsModel ZatcaDll(string filePath, string ublXml, string cert, string privateKey)
        {

            var response = new zatcaDllResponsModel();
            try
            {

                // cert arrives as Base64 of the certificate text and is decoded once to UTF-8.
                // CreateCSID passes the binarySecurityToken from GenerateCSID here.
                string cert2 = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(cert));


                using (var file = new StreamWriter(filePath))
                {
                    file.Write(ublXml);
                }


                HashingValidator hashingValidator = new HashingValidator();

                QRValidator _QRValidator = new QRValidator();

                EInvoiceSigningLogic eInvoiceSigningLogic = new EInvoiceSigningLogic();


                Result resulthash = new Result();
                Result resultqr = new Result();
                Result resultSigning = new Result();

                resultSigning = eInvoiceSigningLogic.SignDocument(filePath, cert2, privateKey);

                resulthash = hashingValidator.GenerateEInvoiceHashing(filePath);

                if (resulthash.IsValid)
                {
                    response.hash = resulthash.ResultedValue;
                }


                foreach (var item in resultSigning.lstSteps)
                {
                    if (!item.IsValid)
                    {
                        response.error = item.Operation + " === " + item.ErrorMessage + "\n";

                    }
                }

                if (!resultSigning.IsValid)
                {
                    response.error = resultSigning.ErrorMessage;


                }

                var signedubl = resultSigning.ResultedValue;

                response.singUbl = resultSigning.ResultedValue;



                using (var file = new StreamWriter(filePath))
                {
                    file.Write(signedubl);
                }


                // The QR generator reads filePath, so it sees the signed XML only because of the
                // write just above.
                resultqr = _QRValidator.GenerateEInvoiceQRCode(filePath);

                if (!resultqr.IsValid)
                {
                    response.error = resultqr.ErrorMessage;
                }

                response.qrcode = resultqr.ResultedValue;

                return response;

            }
            catch (Exception ex)
            {
                response.error = ex.Message;
                return response;
            }

        }
        /// <summary>
        /// Exchanges a compliance request ID for a production CSID. authoriz must already be Base64
        /// of 'token:secret'; CreateCSID builds it with InfoHelper.Base64Encode. The body is parsed
        /// before the status check, so non-JSON content throws and the message lands in
        /// unHandelError of the fresh model. A non-200 JSON body keeps its parsed fields and adds
        /// the raw content.
        /// </summary>
        public ComplianceResponse productionCsid(string request_id, string authoriz, bool isProduction)
        {

            var response = new ComplianceResponse();
            try
            {
                string urlSimulation = "";

                if (isProduction)
                {
                    urlSimulation = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/core/production/csids");

                }
                else
                {

                    urlSimulation = InfoHelper.Gateway("https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation/production/csids");


                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new RestClient(urlSimulation);
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);

                request.AddHeader("accept", "application/json");
                request.AddHeader("Accept-Version", "V2");
                request.AddHeader("Authorization", "Basic " + authoriz);
                request.AddHeader("Content-Type", "application/json");

                // The extra spaces and newlines in the verbatim strings are JSON whitespace and do
                // not change the payload.
                var body = @"{
                " + "\n" +

                $@"   ""compliance_request_id"": ""{request_id}""
                " + "\n" +
                @"}";

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                IRestResponse res = client.Execute(request);

                response = JsonConvert.DeserializeObject<ComplianceResponse>(res.Content);

                if (res.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response;
                }
                else
                {
                    response.unHandelError = res.Content.ToString();
                    return response;
                }

            }
            catch (Exception ex)
            {
                response.unHandelError = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Captures a fingerprint from the first attached reader and either returns it or matches
        /// it against stored templates. check '1' matches against mainFp, check '2' against mainFp
        /// and secFp, and other values skip matching. Stored templates are comma-separated decimal
        /// bytes. SDK failures return '-' plus the SDK code and a step suffix such as '_102#' that
        /// identifies the failing step.
        /// </summary>
        public string GetFpTemplate(string mainFp, string secFp, string check)
        {
            try
            {
                byte[] mainTemp;
                byte[] newTemplate;
                SGFingerPrintManager mFPM = new SGFingerPrintManager();
                // NumberOfDevice is read only after EnumerateDevice succeeds. When several readers
                // are attached, only index 0 is used.
                int error = mFPM.EnumerateDevice();
                if (error == (int)SGFPMError.ERROR_NONE)
                {
                    SGFPMDeviceList devInfo = new SGFPMDeviceList();
                    if (mFPM.NumberOfDevice > 0)
                    {
                        error = mFPM.GetEnumDeviceInfo(0, devInfo);
                        // Setup failures return their own suffixes: _102 for GetEnumDeviceInfo,
                        // _103 for Init, _104 for OpenDevice.
                        if (error != (int)SGFPMError.ERROR_NONE) return "-" + error.ToString() + "_102#";
                        error = mFPM.Init(devInfo.DevName);
                        if (error != (int)SGFPMError.ERROR_NONE) return "-" + error.ToString() + "_103#";
                        error = mFPM.OpenDevice(devInfo.DevID);
                        if (error != (int)SGFPMError.ERROR_NONE) return "-" + error.ToString() + "_104#";
                        int mstempsize = 0;
                        mFPM.GetMaxTemplateSize(ref mstempsize);
                        // The image buffer is 300 × 400 = 120000 bytes, the same size passed to
                        // GetImageQuality. newTemplate is sized from the SDK's maximum template
                        // size.
                        mainTemp = new byte[120000];
                        newTemplate = new byte[mstempsize];
                    }
                    else
                    {
                        return "-205# There is no connected fingerprint device.";
                    }
                    int imageQuality = 0;
                    bool templateCreated = false;
                    Stopwatch getImageSW = new Stopwatch();
                    getImageSW.Start();
                    mFPM.SetLedOn(true);
                    mFPM.EnableSmartCapture(true);
                    mFPM.BeginGetImage();
                    // Polls until a template is created or 5000 ms pass. Failed captures and
                    // images below quality 60 are discarded and retried. For example, qualities
                    // 40, 55 and then 72 create the template on the third image.
                    do
                    {
                        error = mFPM.GetImage(mainTemp);
                        if (error == (int)SGFPMError.ERROR_NONE)
                        {
                            mFPM.GetImageQuality(300, 400, mainTemp, ref imageQuality);
                            if (imageQuality >= 60)
                            {
                                error = mFPM.CreateTemplate(mainTemp, newTemplate);
                                if (error != (int)SGFPMError.ERROR_NONE) { return "-" + error.ToString() + "_107#"; }
                                else
                                {
                                    templateCreated = true;
                                }
                            }
                        }
                    }
                    while (!templateCreated && getImageSW.ElapsedMilliseconds <= 5000);
                    mFPM.SetLedOn(false);
                    mFPM.EndGetImage();
                    // -208 covers both a timeout and the case where no image ever reached quality
                    // 60.
                    if (templateCreated == false) { return "-208# Can not create Template or TimeOut"; }
                    if (check == "1" || check == "2")
                    {
                        // byte.Parse throws for non-numeric parts or values outside 0 to 255. The
                        // outer catch turns that into '-999' plus the message.
                        byte[] Mainmat = mainFp.Split(',').Select(byte.Parse).ToArray();
                        // The same array is passed as input and output, so the stored bytes are
                        // rewritten in place before matching. A failure returns _111, or _112 for
                        // the second template.
                        error = mFPM.CreateTemplate(Mainmat, Mainmat);
                        if (error != (int)SGFPMError.ERROR_NONE) return "-" + error.ToString() + "_111#";
                        byte[] Secmat = null;
                        if (check == "2")
                        {
                            Secmat = secFp.Split(',').Select(byte.Parse).ToArray();
                            error = mFPM.CreateTemplate(Secmat, Secmat);
                            if (error != (int)SGFPMError.ERROR_NONE) return "-" + error.ToString() + "_112#";
                        }
                        bool Matchedmain = false;
                        bool Matchedsec = false;
                        if (check == "2")
                        {
                            error = mFPM.MatchTemplate(newTemplate, Secmat, SGFPMSecurityLevel.NORMAL, ref Matchedsec);
                        }
                        error = mFPM.MatchTemplate(newTemplate, Mainmat, SGFPMSecurityLevel.NORMAL, ref Matchedmain);
                        // Only the error code of the main match is checked, and it is reported as
                        // _108.
                        if (error != (int)SGFPMError.ERROR_NONE) { return "-" + error.ToString() + "_108#"; }
                        // Either match is enough. With check '1', Matchedsec stays false, so only
                        // the main template decides.
                        if (Matchedmain || Matchedsec)
                        {
                            // The reply carries the captured image buffer as comma-separated
                            // decimals, all 120000 entries, behind '0#'. For example, bytes 0 and
                            // 255 appear as '0,255'.
                            return "0#" + string.Join(",", mainTemp.Select(b => b.ToString()).ToArray());
                        }
                        else
                        { return "-333# not match"; }
                    }
                    // Without matching, the same comma-separated buffer is returned with no '0#'
                    // prefix.
                    return string.Join(",", mainTemp.Select(b => b.ToString()).ToArray());
                }
                else return "-" + error.ToString() + "_101#";
            }
            catch (Exception ex)
            {
                // The exception text sits between '-999' and a trailing '#', so the message 'x'
                // gives '-999x#'.
                return "-999" + ex.Message + "#";
            }
        }
        /// <summary>
        /// Onboards a device. It builds a CSR with openssl from the CSID_TBL row for folio and
        /// deviceSN, and gets a compliance CSID with otp. It then submits the required sample
        /// invoices, requests the production CSID, and saves the token, secret, certificate, dates
        /// and serial in that row. Temporary CSR, key, config and XML files sit in the working
        /// directory and are deleted in finally. Returns '0' when exactly one row is updated; -9991
        /// to -9994, -401 and -101 mark the failing stage.
        /// </summary>
        public string CreateCSID(string privatekey, string zatcacert, string servername, string dbname, string otp, string folio, string deviceSN, bool isProduction)
        {
            string doc = InfoHelper.copyDLL("openssl.exe");
            string doc1 = InfoHelper.copyDLL("msys-2.0.dll");
            string doc2 = InfoHelper.copyDLL("msys-crypto-1.1.dll");
            string doc3 = InfoHelper.copyDLL("msys-ssl-1.1.dll");
            string doc4 = InfoHelper.copyDLL("msys-z.dll");
            // copyDLL returns '0' for each file it placed. Any other result returns all five
            // results joined by '&', such as '0&0&err&0&0', before the try block starts.
            if (doc != "0" || doc1 != "0" || doc2 != "0" || doc3 != "0" || doc4 != "0")
            {
                return doc + "&" + doc1 + "&" + doc2 + "&" + doc3 + "&" + doc4;
            }

            CsrModel csr = new CsrModel();
            string con = new System.Data.SqlClient.SqlConnectionStringBuilder(@"Persist Security Info=False; User ID=sa; password=<DB_PASSWORD>; Connection Timeout=60;") { InitialCatalog = "sysdb", DataSource = servername }.ConnectionString;

            string fold = System.IO.Directory.GetCurrentDirectory();
            string cert = fold + "\\InfoCSR.csr";
            string key = fold + "\\InfoPrivateKey.pem";
            string cnf = fold + "\\config.cnf";
            string xml = fold + "\\InfoXmlTst.xml";
            try
            {

                // Leftovers from an earlier run are deleted first, so openssl and the signer never
                // read stale files.
                if (File.Exists(cert))
                {
                    File.Delete(cert);

                }
                if (File.Exists(key))
                {
                    File.Delete(key);

                }
                if (File.Exists(cnf))
                {
                    File.Delete(cnf);

                }
                if (File.Exists(xml))
                {
                    File.Delete(xml);
                }
                string msgcreatecsr = "";
                string certx = "";
                string pvtkey = "";
                // Both inputs are decrypted here. The decrypted zatcacert is written below as the
                // PEM key that openssl signs the CSR with, and pvtkey is the key used to sign the
                // sample invoices. CreatePrivateKey stores the full private-key PEM in zatcacert
                // and the one-line private key in privatekey.
                pvtkey = InfoHelper.DecryptZatca(privatekey);
                certx = InfoHelper.DecryptZatca(zatcacert);


                using (var dbx = new System.Data.SqlClient.SqlConnection(con))
                {

                    string query1 = @"SELECT [emailAddress], 'SA' as C,[OU],[O],[CN],[SN],[UID],[title],[registeredAddress],[businessCategory] FROM [CSID_TBL] with(nolock) Where [Folio] = @Folio and [DeviceSN] = @DeviceSN";
                    // No matching row leaves csr null, so the first field read below throws and
                    // the method returns '-9993#'.
                    csr = dbx.Query<CsrModel>(query1, new { Folio = folio, DeviceSN = deviceSN }).FirstOrDefault();

                }

                // WriteAllText starts the config file fresh. Each later InfoHelper.Write call
                // takes key, value, section and file in that order.
                File.WriteAllText(cnf, "oid_section = OIDs");// بداية ملف الاعداد
                
                InfoHelper.Write("certificateTemplateName", "1.3.6.1.4.1.311.20.2", "OIDs", cnf);//custom OID
                
                InfoHelper.Write("default_bits", "2048", "req", cnf); //تحديد حجم الشهادة
                InfoHelper.Write("emailAddress", csr.emailAddress, "req", cnf);//ادخال الايميل
                InfoHelper.Write("x509_extensions", "v3_ca", "req", cnf); // نوع الصيغة
                InfoHelper.Write("prompt", "no", "req", cnf);//المطالبة بحقوق الكيان
                InfoHelper.Write("default_md", "sha256", "req", cnf);//خوارزمية الهاش البد انها تكون  sha256
                InfoHelper.Write("req_extensions", "req_ext", "req", cnf);//امتدادات الطلب
                InfoHelper.Write("distinguished_name", "dn", "req", cnf);//slection distinguished_name to dn
                //Options to dn
                InfoHelper.Write("C", csr.C, "dn", cnf);
                // The dn section supplies the subject. alt_names, linked through subjectAltName
                // dirName, carries SN, UID, title, registeredAddress and businessCategory from the
                // same row.
                InfoHelper.Write("OU", csr.OU, "dn", cnf);
                InfoHelper.Write("O", csr.O, "dn", cnf);
                InfoHelper.Write("CN", csr.CN, "dn", cnf);
                InfoHelper.Write("basicConstraints", "CA:FALSE", "v3_req", cnf); // بعض المحددات عن الشهادة مثلا انها غير قابلة للاستخدام لتوقيع الشهادات الأخرى
                InfoHelper.Write("keyUsage", "digitalSignature, nonRepudiation, keyEncipherment", "v3_req", cnf); // ملحوظة لوصف الاستخدام
                
                //options to req_ext

                if (isProduction)
                {

                    // isProduction decides which template name goes into the req_ext section; the
                    // two values differ only by their prefix.
                    InfoHelper.Write("certificateTemplateName", "ASN1:PRINTABLESTRING:ZATCA-Code-Signing", "req_ext", cnf);

                }
                else
                {
                    InfoHelper.Write("certificateTemplateName", "ASN1:PRINTABLESTRING:PREZATCA-Code-Signing", "req_ext", cnf);

                }

                //Options to alt_names
                InfoHelper.Write("subjectAltName", "dirName:alt_names", "req_ext", cnf);// subjectAltName
                InfoHelper.Write("SN", csr.SN, "alt_names", cnf);
                InfoHelper.Write("UID", csr.UID, "alt_names", cnf);
                InfoHelper.Write("title", csr.title, "alt_names", cnf);
                InfoHelper.Write("registeredAddress", csr.registeredAddress, "alt_names", cnf);
                InfoHelper.Write("businessCategory", csr.businessCategory, "alt_names", cnf);
                
                // The decrypted zatcacert becomes the key file named by -key in the openssl req
                // command.
                File.WriteAllText(key, certx);


                //command generate csr
                msgcreatecsr = InfoHelper.ExecuteOpenSSL("req -new -sha256 -key " + fold + "\\InfoPrivateKey.pem -extensions v3_req "
                   + " -config " + fold + "\\config.cnf -out " + fold + "\\InfoCSR.csr", key);

                // ExecuteOpenSSL must return 'ok'. Any other text is returned after '-9991#', and
                // finally still deletes the temporary files.
                if (msgcreatecsr != "ok")
                {
                    return "-9991#" + msgcreatecsr;
                }

                // The key file is deleted as soon as the CSR exists; finally deletes it again.
                File.Delete(key);



                string csrPem = File.ReadAllText(cert, Encoding.UTF8);
                File.Delete(cert);

                // The CSR PEM text, header lines included, is Base64-encoded once more for the
                // JSON body.
                string encodedCSR = InfoHelper.Base64Encode(csrPem);

                var CSIDmethods = new ElectronicInvoice();

                var response = new ComplianceResponse();

                response = CSIDmethods.GenerateCSID(encodedCSR, otp, isProduction);

                // A populated errors object wins over unHandelError and returns '-401#' plus its
                // category and code.
                if (response.errors != null)
                {
                    return "-401" + "#" + response.errors.category + " " + response.errors.code;
                }
                if (response.unHandelError != null)
                {
                    return "-9992#" + response.unHandelError;
                }

                #region simulating compliance check

                // Loops over six samples: indices 0 to 2 are the T set and 3 to 5 the S set. title
                // '1000' skips 3 to 5, '0100' skips 0 to 2, and any other title submits all six;
                // for example, '1100' runs every sample.
                for (int i = 0; i < 6; i++)
                {
                    if (csr.title == "1000" && (i == 3 || i == 4 || i == 5))
                    {
                        //Standard

                        continue;

                    }
                    if (csr.title == "0100" && (i == 0 || i == 1 || i == 2))
                    {
                        continue;
                    }


                    string invoiceHash = "";
                    string ublUuid = "";
                    string ublXml = "";

                    switch (i)
                    {

                        case 0:
                            ublXml = InvoiceSimple.TI;
                            ublUuid = InvoiceSimple.TIU;
                            break;
                        case 1:
                            ublXml = InvoiceSimple.TC;
                            ublUuid = InvoiceSimple.TCU;


                            break;
                        case 2:
                            ublXml = InvoiceSimple.TD;
                            ublUuid = InvoiceSimple.TDU;
                            break;
                        case 3:
                            ublXml = InvoiceSimple.SI;
                            ublUuid = InvoiceSimple.SIU;
                            break;
                        case 4:
                            ublXml = InvoiceSimple.SC;
                            ublUuid = InvoiceSimple.SCU;
                            break;
                        case 5:
                            ublXml = InvoiceSimple.SD;
                            ublUuid = InvoiceSimple.SDU;
                            break;
                        default:
                            break;

                    }

                    // A fixed number inside each sample XML is replaced by csr.UID, so every
                    // submitted sample carries this device's UID.
                    ublXml = ublXml.Replace("310042652800003", csr.UID);


                    // Each sample is written, signed, hashed and QR-coded through the
                    // InfoXmlTst.xml temp file. The compliance binarySecurityToken serves as the
                    // certificate and pvtkey as the key.
                    var simulatingHash = CSIDmethods.ZatcaDll(xml, ublXml, response.binarySecurityToken, pvtkey);

                    invoiceHash = simulatingHash.hash;
                    ublXml = simulatingHash.singUbl;

                    string res = CSIDmethods.ZatcaComplianceInvoice(invoiceHash, ublUuid, ublXml, response.binarySecurityToken,
                    response.secret, isProduction);

                    // The first sample the server does not accept stops onboarding with '-9994#'
                    // plus its code; later samples are not sent.
                    if (res != "0")
                    {
                        return "-9994#" + res;
                    }

                    // The temp XML is deleted after each accepted sample, so the next sample
                    // starts from a new file.
                    File.Delete(xml);
                }


                #endregion

                #region Production CSIDs
                // Authorization is Base64 of the compliance token and secret joined by ':'. The
                // decoding below runs on whatever the reply holds, and a reply without a token
                // makes it throw, returning '-9993#'.
                var productioncsid = CSIDmethods.productionCsid(response.requestID, InfoHelper.Base64Encode(response.binarySecurityToken + ":" + response.secret), isProduction);

                // The token is Base64 of the certificate's Base64 text: the first decode gives
                // Base64 DER, and FromBase64String then gives the certificate bytes.
                var binarySecurityTokenDecodeBase64 = InfoHelper.Base64Decode(productioncsid.binarySecurityToken);

                byte[] certDataBytes = Convert.FromBase64String(binarySecurityTokenDecodeBase64);
                var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(certDataBytes);

                // NotAfter and NotBefore are local times, formatted with a fixed 24-hour pattern
                // that does not depend on the current culture's date layout.
                var expireDate = certificate.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
                var issueDate = certificate.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");

                var serialno = certificate.SerialNumber.ToString();
                #endregion

                #region save to db
                using (var db = new System.Data.SqlClient.SqlConnection(con))
                {
                    // The UPDATE and SELECT @@ROWCOUNT run in one batch, so the count belongs to
                    // this update. The private and public key columns get the still-encrypted
                    // inputs, while token, secret and certificate are encrypted with CryptZatca
                    // first.
                    int res = db.Query<int>(@"update CSID_TBL set [binarySecurityToken] = @BinarySecurityToken , [Secret] = @Secret , [Cert] = @Cert , [RequestID] = @RequestID , [PrivateKey] = @PrivateKey , [PublicKey] = @PublicKey , [IssueDate] = @IssueDate , [ExpirDate] = @ExpirDate , [serialno] = @Serialno , [csr] = @Csr where DeviceSN = @DeviceSN and Folio = @Folio ; select @@ROWCOUNT;",
                        new
                        {
                            BinarySecurityToken = InfoHelper.CryptZatca(productioncsid.binarySecurityToken),
                            Secret = InfoHelper.CryptZatca(productioncsid.secret),
                            Cert = InfoHelper.CryptZatca(InfoHelper.Base64Decode(productioncsid.binarySecurityToken)),
                            RequestID = productioncsid.requestID,
                            PrivateKey = privatekey,
                            PublicKey = zatcacert,
                            IssueDate = issueDate,
                            ExpirDate = expireDate,
                            Serialno = serialno,
                            Csr = encodedCSR,
                            DeviceSN = deviceSN,
                            Folio = folio
                        }).FirstOrDefault();

                    // Exactly one updated row counts as success; zero or several return '-101'.
                    if (res == 1)
                    {
                        return "0";
                    }
                    else
                    {
                        return "-101";
                    }

                }
                #endregion


            }



            catch (Exception ex)
            {
                // File.Delete does not throw for a file that does not exist, so the catch and
                // finally blocks can both delete paths that may never have been created.
                File.Delete(key);
                return "-9993#" + ex.Message;
            }
            finally
            {

                File.Delete(key);
                File.Delete(cert);
                File.Delete(cnf);
                File.Delete(xml);
            }
        }
        /// <summary>
        /// Creates a secp256k1 key pair with openssl, encrypts both PEMs with CryptZatca, and
        /// stores them in the glcalend rows for calcomp in sysdb. If any of those rows already has
        /// a non-blank privatekey, it stops with '-104#' before updating. Returns '0' when at least
        /// one row is updated and '-105#' when none match. '-101', '-103' and '-999' mark earlier
        /// failures.
        /// </summary>
        public string CreatePrivateKey(string calcomp, string servername)
        {
            string fold = Directory.GetCurrentDirectory();
            string key = fold + "\\InfoPrivateKey.pem";
            string pub = fold + "\\InfoPublicKey.pem";

            string doc = InfoHelper.copyDLL("openssl.exe");
            string doc1 = InfoHelper.copyDLL("msys-2.0.dll");
            string doc2 = InfoHelper.copyDLL("msys-crypto-1.1.dll");
            string doc3 = InfoHelper.copyDLL("msys-ssl-1.1.dll");
            string doc4 = InfoHelper.copyDLL("msys-z.dll");
            // copyDLL results other than '0' are returned joined by '&', before any key file is
            // touched.
            if (doc != "0" || doc1 != "0" || doc2 != "0" || doc3 != "0" || doc4 != "0")
            {
                return doc + "&" + doc1 + "&" + doc2 + "&" + doc3 + "&" + doc4;
            }

            string con = new System.Data.SqlClient.SqlConnectionStringBuilder(@"Persist Security Info=False; User ID=sa; password=<DB_PASSWORD>; Connection Timeout=60;") { InitialCatalog = "sysdb", DataSource = servername }.ConnectionString;
            try
            {

                // openSslRuns is reset so the check below counts only this call's two commands;
                // the check expects 2 afterwards.
                InfoHelper.openSslRuns = 0;
                if (File.Exists(key))
                {
                    File.Delete(key);

                }
                if (File.Exists(pub))
                {
                    File.Delete(pub);
                }
                // ecparam with -noout writes only the private key, without the curve parameter
                // block. The next command derives the public key from that file.
                var commsg = InfoHelper.ExecuteOpenSSL("ecparam -name secp256k1 -genkey -noout -out " + key, key);
                if (commsg != "ok")
                {
                    return "-101#failed Create PrivateKey  " + commsg;
                }
                commsg = InfoHelper.ExecuteOpenSSL("ec -in " + key + " -pubout -out " + pub, key);
                if (commsg != "ok")
                {
                    return "-101#failed Create PublicKey  " + commsg;
                }


                if (InfoHelper.openSslRuns != 2) { return "-103#failed Create PrivateKey Or PublicKey"; }


                keysData keysPri = new keysData();
                var pemPri = InfoHelper.ReadPrivateAndPublicKeyOneLine(key);
                // Each key is kept in two encrypted forms, full PEM text and a single line. The
                // columns receive: privatekey = private one-line, zatcacert = private full PEM,
                // publickey = public one-line, pass = public full PEM.
                keysPri.keyFullData = InfoHelper.CryptZatca(pemPri.keyFullData);
                keysPri.keyOneLine = InfoHelper.CryptZatca(pemPri.keyOneLine);

                keysData keysPub = new keysData();
                var pemPub = InfoHelper.ReadPrivateAndPublicKeyOneLine(pub);
                keysPub.keyFullData = InfoHelper.CryptZatca(pemPub.keyFullData);
                keysPub.keyOneLine = InfoHelper.CryptZatca(pemPub.keyOneLine);

                short results = 0;

                using (var db = new System.Data.SqlClient.SqlConnection(con))
                {
                    // All rows for calcomp are read. A non-blank privatekey in any of them stops
                    // the method; null or blank values allow the update.
                    var data = db.Query<string>(@"select privatekey from glcalend with(nolock) where calcomp = @Calcomp", new { Calcomp = calcomp }).ToList();

                    foreach (var d in data)
                    {
                        if (!String.IsNullOrWhiteSpace(d))
                        {
                            return "-104#" + " There is a private key before.";
                        }
                    }

                    results = db.Query<short>(@"update glcalend set privatekey = @PrivateKey, zatcacert = @ZatcaCert, publickey = @PublicKey, pass = @Pass where calcomp = @Calcomp; select @@ROWCOUNT;",
                        new { PrivateKey = keysPri.keyOneLine, ZatcaCert = keysPri.keyFullData, PublicKey = keysPub.keyOneLine, Pass = keysPub.keyFullData, Calcomp = calcomp }).FirstOrDefault();

                }


                // results is the @@ROWCOUNT of the update. For example, two glcalend rows for the
                // company give 2 and '0'; none gives the -105 text.
                return results > 0 ? "0" : "-105#No glcalend row for company " + calcomp;

            }
            catch (Exception ex)
            {

                File.Delete(key);
                File.Delete(pub);
                return "-999" + ex.Message;
            }
            finally
            {
                File.Delete(key);
                File.Delete(pub);
            }
        }
        /// <summary>
        /// Opens the fingerprint form modally for the given server, database, slpcompany and
        /// slpcode, and blocks until the form closes. Nothing is returned to the COM caller.
        /// </summary>
        public void SecuGen(string servername, string dbname, string slpcompany, int slpcode)
        {
            frmSecuGenFingerPrint frm = new frmSecuGenFingerPrint(servername, dbname, slpcompany, slpcode);
            frm.ShowDialog();
        }

        /// <summary>
        /// Sends a template message to toMobile using tmpName and the language code, authenticated
        /// with a bearer token. code fills both the body text parameter and the URL button
        /// parameter. The JSON is built by interpolation, so the inserted values must not contain
        /// quotes. The method returns an empty string whatever the response.
        /// </summary>
        public string SendWhatsOtp(string url, string token, string toMobile, string tmpName, string language, string code, string secret, bool isProduction)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var resToken = new TokenResponseModel();
            var resAmount = new RequestResponseModel();


            var client = new RestClient(url);
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("application/json", $@"{{
        ""messaging_product"": ""whatsapp"",
        ""recipient_type"": ""individual"",
        ""to"": ""{toMobile}"",
        ""type"": ""template"",
        ""template"": {{
            ""name"": ""{tmpName}"",
            ""language"": {{
                ""code"": ""{language}""
            }},
            ""components"": [
                {{
                    ""type"": ""body"",
                    ""parameters"": [
                        {{
                            ""type"": ""text"",
                            ""text"": ""{code}""
                        }}
                    ]
                }},
                {{
                    ""type"": ""button"",
                    ""sub_type"": ""url"",
                    ""index"": ""0"",
                    ""parameters"": [
                        {{
                            ""type"": ""text"",
                            ""text"": ""{code}""
                        }}
                    ]
                }}
            ]
        }}
    }}", ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);

            return "";
        }




    }




}
