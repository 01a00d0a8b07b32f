// Stand-in for OurSMS (/api-a/...), Mokafa points payment (/mokafa/token, /mokafa/otp, /mokafa/redeem) and the WhatsApp
// Cloud API (/vNN.N/{phone-number-id}/messages): credits, tokens, OTPs and points kept in memory; messages go to the outbox.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace GatewaysStandIn
{
    public sealed partial class GatewayServer
    {
        class SmsUser { public string Token; public int Credits; }
        class MokafaClient { public string Secret, MerchantToken; }
        class MokafaOtpRequest { public string Mobile, Otp; public decimal Amount; }

        readonly Dictionary<string, SmsUser> smsUsers = new Dictionary<string, SmsUser>();
        readonly Dictionary<string, MokafaClient> mokafaClients = new Dictionary<string, MokafaClient>();
        readonly Dictionary<string, string> mokafaAccess = new Dictionary<string, string>();
        readonly Dictionary<string, decimal> mokafaPoints = new Dictionary<string, decimal>();
        readonly Dictionary<string, MokafaOtpRequest> mokafaOtps = new Dictionary<string, MokafaOtpRequest>();
        readonly HashSet<string> whatsAppTokens = new HashSet<string>();

        /// <summary>An OurSMS account: user name, API token and its credits (one credit per accepted recipient).</summary>
        public void AddSmsUser(string user, string token, int credits)
        {
            lock (gate)
            {
                smsUsers[user] = new SmsUser { Token = token, Credits = credits };
            }
        }

        /// <summary>A Mokafa merchant: OAuth client credentials and the merchantToken sent with each call.</summary>
        public void AddMokafaClient(string clientId, string clientSecret, string merchantToken)
        {
            lock (gate)
            {
                mokafaClients[clientId] = new MokafaClient { Secret = clientSecret, MerchantToken = merchantToken };
            }
        }

        /// <summary>A Mokafa customer's mobile and points balance (in SAR).</summary>
        public void AddMokafaCustomer(string mobile, decimal points)
        {
            lock (gate)
            {
                mokafaPoints[mobile] = points;
            }
        }

        /// <summary>A bearer token the WhatsApp Cloud API accepts.</summary>
        public void AddWhatsAppToken(string token)
        {
            lock (gate)
            {
                whatsAppTokens.Add(token);
            }
        }

        SmsUser SmsAuth(string user, string token) =>
            user != null && smsUsers.TryGetValue(user, out var u) && u.Token == token ? u : null;

        Reply SmsCredits(string user, string token)
        {
            var u = SmsAuth(user, token);
            return u == null ? Json(401, new { message = "Unauthorized" }) : Json(200, new { credits = u.Credits });
        }

        Reply SmsSend(Dictionary<string, string> f)
        {
            var u = SmsAuth(Get(f, "username"), Get(f, "token"));
            if (u == null)
                return Json(401, new { message = "Unauthorized" });
            var body = Get(f, "body");
            if (string.IsNullOrEmpty(body) || string.IsNullOrEmpty(Get(f, "dests")))
                return Json(400, new { message = "dests and body are required" });
            var all = Get(f, "dests").Split(',').Select(d => d.Trim()).Where(d => d.Length > 0).ToList();
            var unique = all.Distinct().ToList();
            int accepted = 0, rejected = 0;
            foreach (var d in unique)
            {
                if (d.Length < 9 || d.Length > 15 || !d.All(char.IsDigit) || u.Credits < 1)
                {
                    rejected++;
                    continue;
                }
                u.Credits--;
                accepted++;
                Deliver(d, body);
            }
            return Json(200, new { jobId = Guid.NewGuid().ToString(), total = all.Count, accepted, rejected, duplicates = all.Count - unique.Count, cost = accepted, credits = u.Credits });
        }

        Reply MokafaToken(Dictionary<string, string> f)
        {
            var id = Get(f, "client_id");
            if (Get(f, "grant_type") != "client_credentials")
                return Json(400, new { error = "unsupported_grant_type" });
            if (id == null || !mokafaClients.TryGetValue(id, out var c) || c.Secret != Get(f, "client_secret"))
                return Json(401, new { error = "invalid_client" });
            var token = Random(24);
            mokafaAccess[token] = id;
            return Json(200, new { access_token = token });
        }

        // The merchant's access token and merchantToken must belong together.
        bool MokafaAuth(HttpListenerRequest q)
        {
            var a = Bearer(q, "Authorization");
            return a != null && mokafaAccess.TryGetValue(a, out var id) && mokafaClients[id].MerchantToken == Bearer(q, "merchantToken");
        }

        Reply MokafaOtp(HttpListenerRequest q, string body)
        {
            if (!MokafaAuth(q))
                return Json(401, new { status = 401, message = "Unauthorized" });
            var j = JObject.Parse(body);
            var mobile = (string)j["mobile"];
            if (!decimal.TryParse((string)j["amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
                return Json(400, new { status = 400, message = "Invalid amount" });
            if (mobile == null || !mokafaPoints.TryGetValue(mobile, out var points))
                return Json(404, new { status = 404, message = "Customer not found" });
            if (points < amount)
                return Json(400, new { status = 400, message = "Insufficient points" });
            var r = new MokafaOtpRequest { Mobile = mobile, Amount = amount, Otp = Digits(4) };
            var token = Random(16);
            mokafaOtps[token] = r;
            Deliver(mobile, r.Otp);
            return Json(200, new { status = 200, message = "OK", otp = new { otp_token = token } });
        }

        Reply MokafaRedeem(HttpListenerRequest q, string body)
        {
            if (!MokafaAuth(q))
                return Json(401, new { message = "Unauthorized" });
            var j = JObject.Parse(body);
            var token = (string)j["OTPToken"] ?? "";
            if (!mokafaOtps.TryGetValue(token, out var r) || r.Otp != (string)j["OTPValue"])
                return Json(400, new { message = "Invalid OTP" });
            var amount = (decimal?)j["amount"];
            if (amount != r.Amount)
                return Json(400, new { message = "Amount does not match the OTP request" });
            if (mokafaPoints[r.Mobile] < r.Amount)
                return Json(400, new { message = "Insufficient points" });
            mokafaOtps.Remove(token);
            mokafaPoints[r.Mobile] -= r.Amount;
            return Json(200, new { message = "Success", transactionID = Next(), balance = mokafaPoints[r.Mobile] });
        }

        Reply WhatsApp(HttpListenerRequest q, string body)
        {
            var t = Bearer(q, "Authorization");
            if (t == null || !whatsAppTokens.Contains(t))
                return Json(401, new { error = new { message = "Invalid OAuth access token.", type = "OAuthException", code = 190 } });
            JObject j;
            try
            {
                j = JObject.Parse(body);
            }
            catch (Exception ex)
            {
                return Json(400, new { error = new { message = ex.Message, type = "OAuthException", code = 100 } });
            }
            var to = (string)j["to"];
            var name = (string)j.SelectToken("template.name");
            // Only template messages with a template name get through here; the WhatsApp Cloud API
            // also sends other message types, such as text, which this stub answers with error
            // code 100 instead.
            if ((string)j["messaging_product"] != "whatsapp" || string.IsNullOrEmpty(to) || (string)j["type"] != "template" || string.IsNullOrEmpty(name))
                return Json(400, new { error = new { message = "(#100) Invalid parameter", type = "OAuthException", code = 100 } });
            var texts = j.SelectTokens("template.components[*].parameters[*].text").Select(x => (string)x);
            Deliver(to, name + ":" + string.Join(",", texts));
            return Json(200, new { messaging_product = "whatsapp", contacts = new[] { new { input = to, wa_id = to } }, messages = new[] { new { id = "wamid." + Random(24) } } });
        }
    }
}
