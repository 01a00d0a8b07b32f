/*
 * Drives ElectronicInvoice's calls to the Mokafa points, Teldedor card, SMS and WhatsApp services,
 * and its licence checks, against the fixture's gateway server. Answers come back as strings split
 * on '#' or '$', or as bare error codes. Codes the services send out are read back through
 * Gateways.LastMessage, keyed by phone or card number, which is how each OTP reaches a test. The
 * gateway keeps its records across tests, so a test that spends points, balance or credits first
 * adds its own customer, card or user.
 */
using System;
using System.Linq;
using RalleNo.ElectronicInvoice;
using Xunit;

namespace RalleNo.Tests
{
    [Collection("StandIns")]
    public class ServiceTests
    {
        /// <summary>
        /// Only the Mokafa and WhatsApp calls take endpoint URLs built on this base. The Teldedor
        /// and SMS calls take none, and the gateway-down test steers them through RALLENO_GATEWAY
        /// instead.
        /// </summary>
        private const string Url = StandInsFixture.Gateway;
        private readonly StandInsFixture standIns;

        public ServiceTests(StandInsFixture standIns)
        {
            this.standIns = standIns;
        }

        [Fact]
        public void Mokafa_requests_an_otp_then_redeems_the_points_once()
        {
            // This adds a fresh client and an 80-point customer, so the spending below neither
            // depends on nor changes the seeded records.
            standIns.Gateways.AddMokafaClient("mkc", "mks", "mkm");
            standIns.Gateways.AddMokafaCustomer("966522222222", 80);
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();

            // The two '#'-separated parts go back, in order, as the third and fifth arguments of
            // every SendOtpAmount call.
            string[] sent = invoice.SendRequest(Url + "/mokafa/token", Url + "/mokafa/otp", "client_credentials", "redeem", "mkc", "mks", "mkm", "966522222222", 30.5f).Split('#');
            Assert.Equal(2, sent.Length);
            string otp = standIns.Gateways.LastMessage("966522222222");
            // This picks a code that always differs from the real one.
            Assert.Equal("Invalid OTP", invoice.SendOtpAmount(Url + "/mokafa/redeem", "mkm", sent[0], otp == "0000" ? "1111" : "0000", sent[1], 30.5f));
            // An amount of 30 against the requested 30.5 is refused. The OTP survives both
            // failures, since the next call succeeds with it.
            Assert.Equal("Amount does not match the OTP request", invoice.SendOtpAmount(Url + "/mokafa/redeem", "mkm", sent[0], otp, sent[1], 30f));
            Assert.Matches("^#[0-9]+#$", invoice.SendOtpAmount(Url + "/mokafa/redeem", "mkm", sent[0], otp, sent[1], 30.5f));
            // The same OTP after a successful redemption is refused, so it is good for one
            // redemption only.
            Assert.Equal("Invalid OTP", invoice.SendOtpAmount(Url + "/mokafa/redeem", "mkm", sent[0], otp, sent[1], 30.5f));

            // 49.5 points are left.
            Assert.Equal("Insufficient points", invoice.SendRequest(Url + "/mokafa/token", Url + "/mokafa/otp", "client_credentials", "redeem", "mkc", "mks", "mkm", "966522222222", 50f));
        }

        [Fact]
        public void Mokafa_answers_the_services_refusal()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // A wrong secret gives a bare "Error", while an unknown customer gives the service's
            // own message. mc1, ms1 and mt1 are not added here, so they come from gateways.json.
            Assert.Equal("Error", invoice.SendRequest(Url + "/mokafa/token", Url + "/mokafa/otp", "client_credentials", "redeem", "mc1", "wrong", "mt1", "966511111111", 5f));
            Assert.Equal("Customer not found", invoice.SendRequest(Url + "/mokafa/token", Url + "/mokafa/otp", "client_credentials", "redeem", "mc1", "ms1", "mt1", "966500000000", 5f));
        }

        [Fact]
        public void Teldedor_pays_from_a_card_item_by_otp_and_approves_the_transaction_once()
        {
            standIns.Gateways.AddCard("C300", "4321", "Org3", "300000000000004");
            standIns.Gateways.AddCardItem("C300", "MEAT", 120, "لحم", "Meat");
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();

            // Login answers P1$B1$K1, but every later call takes these values in the order P, K,
            // B.
            Assert.Equal("P1$B1$K1", invoice.LoginTeldedor("u1", "c1", "pw", "1"));
            string balance = invoice.CheckBalanceTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "C300", "0");
            // The answer holds the card's fields as added above, then the item as '^'-separated
            // fields, with its balance of 120 written as 120.00.
            Assert.StartsWith("C300$Org3$300000000000004$1$MEAT^120.00^^^لحم^Meat^SAR^^^", balance);
            Assert.Equal("1", invoice.SendOtpTeldedor("P1", "K1", "B1", "C300", "0", "MEAT"));
            string otp = standIns.Gateways.LastMessage("C300");

            // This pays by OTP with an empty PIN. Field 0 is the transaction id that approval
            // takes, and the amount comes back as 45.5, not 45.50.
            string[] made = invoice.MakeTransactionTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "C300", "0", "MEAT", "45.50", "", otp).Split('$');
            Assert.Equal(new[] { "45.5", "MEAT" }, made.Skip(1).Take(2));
            // 120.00 less 45.50 leaves 74.50 on the item.
            Assert.Contains("^74.50^", invoice.CheckBalanceTeldedor("P1", "K1", "B1", "c1", "t1", "op2", "C300", "0"));

            Assert.Equal(made[0] + "$45.5$INV7", invoice.TransactionApproveTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "INV7", made[0], "1"));
            // A second approval of the same transaction gives -18, as a '$'-separated code, Arabic
            // text and English text.
            Assert.Equal("-18$العملية معتمدة مسبقا$transaction already approved", invoice.TransactionApproveTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "INV7", made[0], "1"));
        }

        [Fact]
        public void Teldedor_answers_its_error_codes_for_wrong_credentials_pin_item_and_balance()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Both wrong credentials give -2 with the message appended directly, without a
            // separator.
            Assert.Equal("-2Failed to connect to Teldedor", invoice.LoginTeldedor("u1", "c1", "wrong", "1"));
            Assert.Equal("-2Failed to connect to Teldedor", invoice.CheckBalanceTeldedor("P1", "wrong", "B1", "c1", "t1", "op1", "C100", "0"));
            Assert.Equal("-1الصنف غير موجود على البطاقة", invoice.SendOtpTeldedor("P1", "K1", "B1", "C100", "0", "NONE"));
            // A refused PIN gives no token, so the transaction is refused, not sent without one.
            Assert.Equal("-16$رمز التفويض غير صحيح$invalid token", invoice.MakeTransactionTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "C100", "0", "FOOD", "10", "9999", ""));
            // PIN 1234 passes, so the amount check is reached, and 100000 is more than the FOOD
            // item holds.
            Assert.Equal("-15$الرصيد غير كاف$insufficient balance", invoice.MakeTransactionTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "C100", "0", "FOOD", "100000", "1234", ""));
            Assert.StartsWith("-17$", invoice.TransactionApproveTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "INV1", "nosuch", "1"));
        }

        [Fact]
        public void Sms_sends_to_each_valid_number_and_deducts_one_credit_each()
        {
            standIns.Gateways.AddSmsUser("smsa", "toka", 5);
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();

            Assert.Equal("#5", invoice.CheckSmsBalance("smsa", "toka", "1"));
            // These are four comma-separated entries: two well-formed numbers, one of them
            // repeated, and "12".
            string[] sent = invoice.SendSms("smsa", "toka", "Shop", "966500000001,966500000002,12,966500000001", "رمزك 55", "1").Split('#');
            Assert.Equal(new[] { "4", "2", "1", "1", "2" }, sent.Skip(1));
            Assert.Equal("رمزك 55", standIns.Gateways.LastMessage("966500000002"));
            // The balance falls from 5 to 3, two credits for three well-formed entries.
            Assert.Equal("#3", invoice.CheckSmsBalance("smsa", "toka", "1"));
        }

        [Fact]
        public void Sms_answers_its_codes_for_a_wrong_token_and_another_provider()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            Assert.Equal("-2", invoice.CheckSmsBalance("smsu", "wrong", "1"));
            // The balance call and the send call word a wrong token differently, and nothing
            // reaches the number.
            Assert.Equal("-3 Plz Check UserName and Password !", invoice.SendSms("smsu", "wrong", "Shop", "966500000009", "x", "1"));
            Assert.Null(standIns.Gateways.LastMessage("966500000009"));
            // The last argument picks the provider. With "2", both calls answer -1 and again
            // nothing is sent.
            Assert.Equal("-1", invoice.CheckSmsBalance("smsu", "smst", "2"));
            Assert.Equal("-1", invoice.SendSms("smsu", "smst", "Shop", "966500000009", "x", "2"));
            Assert.Null(standIns.Gateways.LastMessage("966500000009"));
        }

        [Fact]
        public void SendWhatsOtp_sends_the_named_template_with_the_code()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            invoice.SendWhatsOtp(Url + "/v17.0/1234/messages", "wat", "966533333333", "login_code", "ar", "4821", "s", false);
            // The gateway records the template name, a colon and the values it received, here the
            // code twice.
            Assert.Equal("login_code:4821,4821", standIns.Gateways.LastMessage("966533333333"));
        }

        [Fact]
        public void Licence_jobs_answer_unlicensed_and_unreachable()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Even unlicensed, LiceData answers 55 comma-separated fields, the first 46 of them
            // all "0".
            string[] licence = invoice.LiceData().Split(',');
            Assert.Equal(55, licence.Length);
            Assert.All(licence.Take(46), flag => Assert.Equal("0", flag));
            Assert.Equal("-3", invoice.CheckCustomerStatus(""));
            Assert.Equal("-2", invoice.CheckCustomerStatus("C0001"));
        }

        [Fact]
        public void Service_jobs_answer_their_no_connection_codes_when_the_gateway_is_down()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Port 1 on the loopback address has nothing listening, so every call fails to
            // connect. The finally block restores the fixture's gateway for the tests that follow.
            Environment.SetEnvironmentVariable("RALLENO_GATEWAY", "http://127.0.0.1:1");
            try
            {
                Assert.Equal("-2", invoice.CheckSmsBalance("smsu", "smst", "1"));
                Assert.Equal("-2Failed to connect to Teldedor", invoice.SendOtpTeldedor("P1", "K1", "B1", "C100", "0", "FOOD"));
                // Each service words its no-connection answer in its own way, so each string is
                // compared in full.
                Assert.Equal("-2 فشل الاتصال بمنافذ ", invoice.TransactionApproveTeldedor("P1", "K1", "B1", "c1", "t1", "op1", "INV1", "1", "1"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALLENO_GATEWAY", StandInsFixture.Gateway);
            }
        }
    }
}
