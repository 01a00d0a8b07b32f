using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Dapper;
using RalleNo.ElectronicInvoice;
using Xunit;

namespace RalleNo.Tests
{
    // The reader's finger is the PGM named by RALLENO_FINGER: synthetic ridge patterns made here. A2 is another
    // impression of finger A (other noise); B runs across A.
    [Collection("StandIns")]
    public class FingerprintTests : IDisposable
    {
        private readonly StandInsFixture standIns;

        public FingerprintTests(StandInsFixture standIns)
        {
            this.standIns = standIns;
        }

        public void Dispose()
        {
            // Each test gets a new instance, so this lifts the finger after every test; the
            // timeout test relies on no finger being left.
            Environment.SetEnvironmentVariable("RALLENO_FINGER", null);
        }

        private static byte[] Finger(string name)
        {
            // Names starting with "A" share one ridge angle and every other name is turned a
            // quarter turn, so the ridges of B cross those of A.
            double angle = name.StartsWith("A") ? 0.4 : 0.4 + Math.PI / 2;
            // The seed is the sum of the characters ("A" is 65, "A2" is 115), so a name always
            // gives the same bytes, while A and A2 differ in noise.
            var random = new Random(name.Sum(c => c));
            byte[] image = new byte[300 * 400];
            for (int y = 0; y < 400; y++)
            {
                for (int x = 0; x < 300; x++)
                {
                    // The phase advances one unit per pixel across the ridges, so with the period
                    // of 9 below a ridge repeats every 9 pixels; the sine term bends them.
                    double phase = x * Math.Cos(angle) + y * Math.Sin(angle) + 12 * Math.Sin((x + 2 * y) / 70.0);
                    double value = 128 + 100 * Math.Cos(2 * Math.PI * phase / 9) + random.Next(-25, 26);
                    // Pixels outside the ellipse centred at (150, 200), with half-axes 140 and
                    // 190, are white background.
                    bool outside = Math.Pow((x - 150) / 140.0, 2) + Math.Pow((y - 200) / 190.0, 2) > 1;
                    image[y * 300 + x] = (byte)(outside ? 255 : Math.Max(0, Math.Min(255, value)));
                }
            }
            return image;
        }

        private static string Joined(string name)
        {
            return string.Join(",", Finger(name));
        }

        // puts the finger on the reader
        private void Place(string name)
        {
            string file = Path.Combine(standIns.Work, "finger" + name + ".pgm");
            if (!File.Exists(file))
            {
                // Binary PGM: the header gives width 300, height 400 and maximum 255, then the
                // 120000 row-major grey bytes.
                File.WriteAllBytes(file, Encoding.ASCII.GetBytes("P5 300 400 255\n").Concat(Finger(name)).ToArray());
            }
            Environment.SetEnvironmentVariable("RALLENO_FINGER", file);
        }

        [Fact]
        public void GetFpTemplate_check_0_returns_the_captured_image()
        {
            Place("A");
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Check "0" returns the captured image alone, without the "0#" prefix.
            Assert.Equal(Joined("A"), invoice.GetFpTemplate("", "", "0"));
        }

        [Theory]
        [InlineData("1", "A", "", "0#")]
        [InlineData("1", "B", "", "-333# not match")]
        [InlineData("2", "B", "A", "0#")]
        [InlineData("2", "B", "B", "-333# not match")]
        [InlineData("1", "1,2,3", "", "-3_111#")]
        [InlineData("2", "A", "1,2,3", "-3_112#")]
        public void GetFpTemplate_matches_the_finger_on_the_reader_against_the_stored_ones(string check, string main, string sec, string expected)
        {
            Place("A2");
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Only one-letter names become images; longer strings such as "1,2,3" go through as
            // malformed templates.
            string result = invoice.GetFpTemplate(main.Length == 1 ? Joined(main) : main, sec.Length == 1 ? Joined(sec) : sec, check);
            Assert.Equal(expected == "0#" ? "0#" + Joined("A2") : expected, result);
        }

        [Fact]
        public void GetFpTemplate_without_a_finger_gives_up_after_five_seconds()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.Equal("-208# Can not create Template or TimeOut", invoice.GetFpTemplate(Joined("A"), "", "1"));
            // The upper bound leaves slack above the five-second limit.
            Assert.InRange(watch.ElapsedMilliseconds, 5000, 15000);
        }

        // The salesperson's window driven as a user would: capture finger A as main, B as second, save, close.
        [Fact]
        public void SecuGen_stores_both_fingers_in_slpfinger_as_GetFpTemplate_matches_them()
        {
            // Passing true makes a missing assembly throw here rather than return null.
            Type application = Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true);
            EventInfo idle = application.GetEvent("Idle");
            var seen = new List<string>();
            EventHandler user = null;
            user = (sender, e) =>
            {
                dynamic form = ((IEnumerable)application.GetProperty("OpenForms").GetValue(null)).Cast<object>().LastOrDefault();
                // Idle fires before the window is shown, so the steps wait for a visible form.
                if (form == null || !form.Visible)
                {
                    return;
                }
                // The handler removes itself first so that the clicks and the closing cannot start
                // the steps again.
                idle.RemoveEventHandler(null, user);
                try
                {
                    foreach (string[] step in new[] { new[] { "Capture main finger", "A" }, new[] { "Capture second finger", "B" }, new[] { "Save", null } })
                    {
                        if (step[1] != null)
                        {
                            Place(step[1]);
                        }
                        foreach (dynamic control in form.Controls)
                        {
                            if (control.Text == step[0])
                            {
                                control.PerformClick();
                            }
                        }
                    }
                    foreach (dynamic control in form.Controls)
                    {
                        seen.Add((string)control.Text);
                    }
                }
                finally
                {
                    // Closing the form lets SecuGen return even if a step throws.
                    form.Close();
                }
            };
            using (var db = new SqlConnection(standIns.Connection("dbc01y24")))
            {
                // The old row makes Assert.Single prove that Save replaces the row instead of
                // adding one.
                db.Execute("delete from slpfinger where slpcompany = '01' and slpcode = 7");
                db.Execute("insert into slpfinger (slpcompany, slpcode, mainfp, secfp) values ('01', 7, 'old', 'old')");
            }
            idle.AddEventHandler(null, user);
            try
            {
                IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
                invoice.SecuGen(StandInsFixture.Server, "dbc01y24", "01", 7);
            }
            finally
            {
                idle.RemoveEventHandler(null, user);
            }

            Assert.Contains("0# Saved", seen);
            using (var db = new SqlConnection(standIns.Connection("dbc01y24")))
            {
                var rows = db.Query("select mainfp, secfp from slpfinger where slpcompany = '01' and slpcode = 7").ToList();
                Assert.Single(rows);
                Assert.Equal(Joined("A"), (string)rows[0].mainfp);
                Assert.Equal(Joined("B"), (string)rows[0].secfp);
                Place("A2");
                IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
                Assert.StartsWith("0#", invoice.GetFpTemplate((string)rows[0].mainfp, (string)rows[0].secfp, "2"));
            }
        }
    }
}
