/*
 * Plain property classes with no behaviour hold keys, invoice requests, validation results, output
 * strings and compliance responses. The only nesting runs from ClearedInvoiceResultModel through
 * ValidationResults to three message lists, and from ComplianceResponse to ComplianceError.
 */
using System;
using System.Collections.Generic;

namespace RalleNo.ZatcaApiModel
{
    public class keysData
    {
        public string keyOneLine { get; set; }
        public string keyFullData { get; set; }
    }
    public class requestModel
    {
        public string CurrentInvoiceHash { get; set; }
        /// <summary>
        /// Here uuid is a Guid, while requestModelPos has the same three properties but keeps uuid
        /// as a string.
        /// </summary>
        public Guid uuid { get; set; }
        public string ubl { get; set; }
    }
    public class requestModelPos
    {
        public string CurrentInvoiceHash { get; set; }
        public string uuid { get; set; }
        public string ubl { get; set; }
    }
    public class ClearedInvoiceResultModel
    {
        /// <summary>
        /// Holds the per-message detail, while clearanceStatus and reportingStatus sit beside it as
        /// plain strings.
        /// </summary>
        public ValidationResults validationResults { get; set; }
        public string clearanceStatus { get; set; }
        public string reportingStatus { get; set; }
        public string clearedInvoice { get; set; }
    }
    public class ValidationResults
    {
        /// <summary>
        /// These lists have no initializer, so each stays null until assigned; callers must check
        /// before iterating.
        /// </summary>
        public List<InfoMessage> infoMessages { get; set; }
        public List<WarningMessage> warningMessages { get; set; }
        public List<ErrorMessage> errorMessages { get; set; }
        public string status { get; set; }
    }
    public class zatcaDllResponsModel
    {
        public string singUbl { get; set; }
        public string hash { get; set; }
        public string qrcode { get; set; }
        public string error { get; set; }
    }
    /// <summary>
    /// InfoMessage, WarningMessage and ErrorMessage have identical fields but are distinct types,
    /// so one list cannot hold another's items.
    /// </summary>
    public class InfoMessage
    {
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
    }
    public class WarningMessage
    {
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
    }
    public class ErrorMessage
    {
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
    }
    public class ComplianceResponse
    {
        public string requestID { get; set; }
        public string dispositionMessage { get; set; }
        public string binarySecurityToken { get; set; }
        public string secret { get; set; }
        /// <summary>
        /// A single object rather than a list, so it holds at most one category and code pair.
        /// </summary>
        public ComplianceError errors { get; set; }
        public string unHandelError { get; set; }
    }
    public class ComplianceError
    {
        public string category { get; set; }
        public string code { get; set; }
    }
}
