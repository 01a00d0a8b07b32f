// Stand-in for Teldedor's benefit-card gateway (/api.asmx/...): ports with security keys, cards with a balance per item,
// OTPs, tokens from a right PIN or OTP, transactions that deduct and wait for approval. Answers in the XML the callers read.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace GatewaysStandIn
{
    public sealed partial class GatewayServer
    {
        class Port { public string No, Key, Branch, User, Password; }
        class Item { public string Code, NameAr, NameEn, Otp; public decimal Balance; }
        class Card { public string Id, Pin, OrgName, OrgTaxNo; public List<Item> Items = new List<Item>(); }
        class Grant { public string Card, Item; }
        class Transaction { public string Id, Port, Card, Item, Request, Invoice; public decimal Amount; public bool Approved; }

        readonly List<Port> ports = new List<Port>();
        readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
        readonly Dictionary<string, Grant> grants = new Dictionary<string, Grant>();
        readonly Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();

        /// <summary>A merchant port (PortContractCode = portNo) with its security key, branch and the user/password that logs in to it.</summary>
        public void AddTeldedorPort(string portNo, string securityKey, string branchCode, string userCode, string password)
        {
            lock (gate)
            {
                ports.Add(new Port { No = portNo, Key = securityKey, Branch = branchCode, User = userCode, Password = password });
            }
        }

        /// <summary>A benefit card with its PIN and the organisation the invoice goes to.</summary>
        public void AddCard(string cardId, string pin, string orgName, string orgTaxNo)
        {
            lock (gate)
            {
                cards[cardId] = new Card { Id = cardId, Pin = pin, OrgName = orgName, OrgTaxNo = orgTaxNo };
            }
        }

        /// <summary>An item (benefit group) on a card, with its balance.</summary>
        public void AddCardItem(string cardId, string itemCode, decimal balance, string nameAr, string nameEn)
        {
            lock (gate)
            {
                cards[cardId].Items.Add(new Item { Code = itemCode, Balance = balance, NameAr = nameAr, NameEn = nameEn });
            }
        }

        Reply Teldedor(string op, NameValueCollection q)
        {
            if (op == "login")
            {
                var u = ports.FirstOrDefault(x => x.User == q["UserCode"] && x.Password == q["Password"]);
                if (u == null)
                    return new Reply { Status = 500, Type = "text/plain", Body = "login failed: wrong user code or password" };
                XNamespace ns = "http://www.cpandl.com";
                var x = new XElement(ns + "login", new XElement(ns + "usernamepass", "1"), new XElement(ns + "userstatus", "1"),
                    new XElement(ns + "portno", u.No), new XElement(ns + "portsecuritykey", u.Key), new XElement(ns + "branchexternalid", u.Branch),
                    new XElement(ns + "barnchcode", u.Branch), new XElement(ns + "system", q["system"]));
                return Xml(x);
            }
            var port = ports.FirstOrDefault(x => x.No == q["PortContractCode"] && x.Key == q["Securitykey"]);
            cards.TryGetValue(q["CardID"] ?? "", out var card);
            var item = card?.Items.FirstOrDefault(x => x.Code == q["ItemCode"]);
            string root = op == "maketransaction" ? "transaction" : op;
            if (op == "checkbalance")
            {
                if (port == null || card == null)
                    return new Reply { Status = 500, Type = "text/plain", Body = port == null ? "invalid port or security key" : "unknown card" };
                var x = new XElement("checkbalance", new XElement("valid", "1"), new XElement("cardid", card.Id),
                    new XElement("invoicetype", "1"), new XElement("invoiceorgname", card.OrgName), new XElement("invoiceorgtaxno", card.OrgTaxNo));
                int n = 0;
                foreach (var i in card.Items)
                {
                    x.Add(new XElement("I" + ++n, new XElement("balance", Num(i.Balance)), new XElement("itemcode", i.Code),
                        new XElement("itemnamear", i.NameAr), new XElement("itemnameen", i.NameEn), new XElement("kindofvalueen", "SAR"),
                        new XElement("requestid", Next())));
                }
                x.Add(new XElement("system", "1"));
                return Xml(x);
            }
            if (op != "sendotp" && op != "verifypinorotp" && op != "maketransaction" && op != "transactionapprove")
                return new Reply { Status = 404, Type = "text/plain", Body = "no such method" };
            if (port == null)
                return Fail(root, "1", "بيانات المنفذ غير صحيحة", "invalid port or security key");
            if (op == "transactionapprove")
            {
                if (!transactions.TryGetValue(q["TeldedorTrID"] ?? "", out var t) || t.Port != port.No)
                    return Fail(root, "7", "العملية غير موجودة", "unknown transaction");
                if (t.Approved)
                    return Fail(root, "8", "العملية معتمدة مسبقا", "transaction already approved");
                t.Approved = true;
                t.Invoice = q["PortInvoiceID"];
                return Xml(new XElement(root, new XElement("valid", "1"), new XElement("cardid", t.Card), new XElement("teldedortrid", t.Id),
                    new XElement("invoiceid", t.Invoice), new XElement("tramount", Num(t.Amount)), new XElement("requestid", t.Request),
                    new XElement("action", "approve"), new XElement("PortOperationNumber", q["PortOperationNumber"])));
            }
            if (card == null)
                return Fail(root, "2", "البطاقة غير موجودة", "unknown card");
            if (item == null)
                return Fail(root, "3", "الصنف غير موجود على البطاقة", "item not on this card");
            if (op == "sendotp")
            {
                item.Otp = Digits(6);
                Deliver(card.Id, item.Otp);
                return Xml(new XElement(root, new XElement("valid", "1"), new XElement("requestid", Next())));
            }
            if (op == "verifypinorotp")
            {
                bool pin = !string.IsNullOrEmpty(q["CardPin"]) && q["CardPin"] == card.Pin;
                bool otp = !string.IsNullOrEmpty(q["OTP"]) && q["OTP"] == item.Otp;
                if (!pin && !otp)
                    return Fail(root, "4", "الرقم السري أو رمز التحقق غير صحيح", "wrong PIN or OTP");
                if (otp)
                    item.Otp = null;
                var token = Random(16);
                grants[token] = new Grant { Card = card.Id, Item = item.Code };
                return Xml(new XElement(root, new XElement("valid", "1"), new XElement("token", token), new XElement("cardid", card.Id),
                    new XElement("issuedate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), new XElement("expiredate", DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss"))));
            }
            if (!grants.TryGetValue(q["Token"] ?? "", out var g) || g.Card != card.Id || g.Item != item.Code)
                return Fail(root, "6", "رمز التفويض غير صحيح", "invalid token");
            if (!decimal.TryParse(q["InvoiceValue"], NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
                return Fail(root, "9", "قيمة الفاتورة غير صحيحة", "invalid invoice value");
            if (amount > item.Balance)
                return Fail(root, "5", "الرصيد غير كاف", "insufficient balance");
            grants.Remove(q["Token"]);
            item.Balance -= amount;
            var tr = new Transaction { Id = Next(), Port = port.No, Card = card.Id, Item = item.Code, Amount = amount, Request = Next() };
            transactions[tr.Id] = tr;
            return Xml(new XElement(root, new XElement("valid", "1"), new XElement("cardid", card.Id), new XElement("teldedortrid", tr.Id),
                new XElement("tramount", Num(amount)), new XElement("itemcode", item.Code), new XElement("itemnamear", item.NameAr),
                new XElement("itemnameen", item.NameEn), new XElement("balance", Num(item.Balance)), new XElement("requestid", tr.Request),
                new XElement("PortOperationNumber", q["PortOperationNumber"])));
        }

        static Reply Fail(string root, string code, string ar, string en) =>
            Xml(new XElement(root, new XElement("valid", "0"), new XElement("errcode", code), new XElement("errinfoar", ar), new XElement("errinfoen", en)));

        static Reply Xml(XElement x) =>
            new Reply { Type = "text/xml; charset=utf-8", Body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + x.ToString() };

        static string Num(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
