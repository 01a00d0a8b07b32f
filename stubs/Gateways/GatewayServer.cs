// Stand-in for the outside HTTP services RalleNo calls: ZATCA's Fatoora API, Teldedor, OurSMS,
// Mokafa and the WhatsApp Cloud API. One HttpListener on 127.0.0.1, routed by path; state lives in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace GatewaysStandIn
{
    public sealed partial class GatewayServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        /// <summary>
        /// All service state lives only in these in-memory fields and is lost when the process
        /// ends, unlike in the real services.
        /// </summary>
        readonly Dictionary<string, string> outbox = new Dictionary<string, string>();
        long counter = 1000;

        public GatewayServer(int port)
        {
            // This listens only on the loopback address over plain HTTP, whereas the real services
            // are reached over HTTPS.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            var t = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try
                    {
                        c = listener.GetContext();
                    }
                    catch
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => Handle(c));
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        public void Dispose()
        {
            try
            {
                listener.Close();
            }
            catch
            {
            }
        }

        /// <summary>The last message (OTP, SMS, WhatsApp template) the services delivered to a mobile number or card id, or null. Also GET /outbox?to=...</summary>
        public string LastMessage(string to)
        {
            lock (gate)
            {
                return outbox.TryGetValue(to ?? "", out var m) ? m : null;
            }
        }

        /// <summary>Seeds state from a JSON file (format: see README.md in this folder).</summary>
        public void Seed(string jsonPath)
        {
            var s = JsonConvert.DeserializeObject<SeedFile>(File.ReadAllText(jsonPath));
            foreach (var o in s.zatcaOtps ?? new List<string>()) AddZatcaOtp(o);
            foreach (var p in s.teldedorPorts ?? new List<SeedPort>()) AddTeldedorPort(p.portNo, p.securityKey, p.branchCode, p.userCode, p.password);
            foreach (var c in s.cards ?? new List<SeedCard>())
            {
                AddCard(c.cardId, c.pin, c.orgName, c.orgTaxNo);
                foreach (var i in c.items ?? new List<SeedItem>()) AddCardItem(c.cardId, i.itemCode, i.balance, i.nameAr, i.nameEn);
            }
            foreach (var u in s.smsUsers ?? new List<SeedSms>()) AddSmsUser(u.user, u.token, u.credits);
            foreach (var m in s.mokafaClients ?? new List<SeedMokafa>()) AddMokafaClient(m.clientId, m.clientSecret, m.merchantToken);
            foreach (var m in s.mokafaCustomers ?? new List<SeedCustomer>()) AddMokafaCustomer(m.mobile, m.points);
            foreach (var w in s.whatsAppTokens ?? new List<string>()) AddWhatsAppToken(w);
        }

        class SeedFile
        {
            public List<string> zatcaOtps, whatsAppTokens;
            public List<SeedPort> teldedorPorts;
            public List<SeedCard> cards;
            public List<SeedSms> smsUsers;
            public List<SeedMokafa> mokafaClients;
            public List<SeedCustomer> mokafaCustomers;
        }
        class SeedPort { public string portNo, securityKey, branchCode, userCode, password; }
        class SeedCard { public string cardId, pin, orgName, orgTaxNo; public List<SeedItem> items; }
        class SeedItem { public string itemCode, nameAr, nameEn; public decimal balance; }
        class SeedSms { public string user, token; public int credits; }
        class SeedMokafa { public string clientId, clientSecret, merchantToken; }
        class SeedCustomer { public string mobile; public decimal points; }

        // One request in, one answer out.
        class Reply
        {
            public int Status = 200;
            public string Type = "application/json; charset=utf-8";
            public string Body = "";
        }

        void Handle(HttpListenerContext c)
        {
            Reply r;
            try
            {
                string body;
                using (var sr = new StreamReader(c.Request.InputStream, Encoding.UTF8))
                {
                    body = sr.ReadToEnd();
                }
                r = Route(c.Request, c.Request.Url.AbsolutePath.TrimEnd('/'), body);
            }
            catch (Exception ex)
            {
                r = new Reply { Status = 500, Type = "text/plain", Body = ex.Message };
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(r.Body);
                c.Response.StatusCode = r.Status;
                c.Response.ContentType = r.Type;
                c.Response.ContentLength64 = bytes.Length;
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
            catch
            {
            }
        }

        Reply Route(HttpListenerRequest q, string path, string body)
        {
            var p = path.ToLowerInvariant();
            var a = p.Split('/');
            lock (gate)
            {
                if (p.StartsWith("/e-invoicing/simulation/") || p.StartsWith("/e-invoicing/core/"))
                    return Zatca(q, a[2], p.Substring(p.IndexOf('/', 13) + 1), body);
                if (p.StartsWith("/api.asmx/"))
                    return Teldedor(a[2], q.QueryString);
                if (p == "/api-a/billing/credits")
                    return SmsCredits(q.QueryString["username"], q.QueryString["token"]);
                if (p == "/api-a/msgs" && q.HttpMethod == "POST")
                    return SmsSend(Form(body));
                if (p == "/mokafa/token" && q.HttpMethod == "POST")
                    return MokafaToken(Form(body));
                if (p == "/mokafa/otp" && q.HttpMethod == "POST")
                    return MokafaOtp(q, body);
                if (p == "/mokafa/redeem" && q.HttpMethod == "POST")
                    return MokafaRedeem(q, body);
                if (a.Length == 4 && a[1].StartsWith("v") && a[3] == "messages" && q.HttpMethod == "POST")
                    return WhatsApp(q, body);
                // /outbox has no counterpart in the real services. It lets a test read the last
                // OTP, SMS or WhatsApp message delivered to a mobile number or card id.
                if (p == "/outbox")
                {
                    var m = LastMessage(q.QueryString["to"]);
                    return new Reply { Status = m == null ? 404 : 200, Type = "text/plain; charset=utf-8", Body = m ?? "" };
                }
            }
            return new Reply { Status = 404, Type = "text/plain", Body = "no such route: " + path };
        }

        static Dictionary<string, string> Form(string body)
        {
            var d = new Dictionary<string, string>();
            foreach (var kv in body.Split('&'))
            {
                var i = kv.IndexOf('=');
                if (i > 0)
                    d[Unescape(kv.Substring(0, i))] = Unescape(kv.Substring(i + 1));
            }
            return d;
        }

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        static string Get(Dictionary<string, string> d, string k) => d.TryGetValue(k, out var v) ? v : null;

        static Reply Json(int status, object o) =>
            new Reply { Status = status, Body = JsonConvert.SerializeObject(o, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) };

        static string Bearer(HttpListenerRequest q, string header)
        {
            var h = q.Headers[header] ?? "";
            return h.StartsWith("Bearer ") ? h.Substring(7).Trim() : null;
        }

        static string Random(int bytes)
        {
            var b = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b);
            }
            return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static string Digits(int n)
        {
            var b = new byte[n];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b);
            }
            return new string(b.Select(x => (char)('0' + x % 10)).ToArray());
        }

        string Next() => (++counter).ToString();

        void Deliver(string to, string text) => outbox[to ?? ""] = text;
    }
}
