/*
 * Tests for WebMod, driven on Host's loop thread and reached through Page clients, against the
 * stub terminal that declines each approval after two seconds. xUnit creates a new instance for
 * each test, so each test gets its own pair of ports: port serves ws and port + 1 serves wss.
 * Dispose stops the module after each test. Replies are checked only for the echoed transaction
 * code and amount.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrineNo.Tests
{
    public class WebModTests : IDisposable
    {
        /// <summary>
        /// Requests name one function as the only key, with its arguments as an object. AssertOut
        /// expects D1 and 1004 to come back as outTranCode and outTranAmt.
        /// </summary>
        const string Approval = "{\"KIS_Approval\":{\"inTranCode\":\"D1\",\"inTranAmt\":1004}}";
        const string AgentStop = "{\"KIS_Agent_Stop\":{}}";

        static int lastPort = 47100;

        /// <summary>
        /// The first instance gets 47102 and 47103, the next 47104 and 47105, so a port that
        /// lingers from an earlier test is never reused.
        /// </summary>
        readonly int port = Interlocked.Add(ref lastPort, 2);
        readonly WebMod webMod = new WebMod();

        bool Start(bool isTestMode = false)
        {
            return Host.Run(() => webMod.Start("127.0.0.1", port, isTestMode));
        }

        public void Dispose()
        {
            Host.Run(webMod.Stop);
        }

        static void AssertOut(string reply)
        {
            var json = JObject.Parse(reply);
            Assert.Equal("D1", (string)json["outTranCode"]);
            Assert.Equal(1004, (int)json["outTranAmt"]);
        }

        static Control Window()
        {
            // Finds the module's form by name. When no form has that name, the result is null.
            return Host.Run(() => Application.OpenForms["WebAgent"]);
        }

        [Fact]
        public void Start_serves_ws_and_wss_once_and_not_on_a_taken_port()
        {
            Assert.True(Start());
            Assert.True(Host.Listening(port));
            Assert.True(Host.Listening(port + 1));
            // A second Start on a running module fails, and so does a different module on a port
            // that is already taken.
            Assert.False(Start());

            var other = new WebMod();
            Assert.False(Host.Run(() => other.Start("127.0.0.1", port)));
            Host.Run(other.Stop);
        }

        [Fact]
        public void Stop_closes_both_servers_and_the_window()
        {
            Assert.True(Start());
            Host.Run(webMod.Stop);

            Assert.False(Host.Listening(port));
            Assert.False(Host.Listening(port + 1));
            Assert.Null(Window());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Approval_returns_the_out_properties(bool secure)
        {
            Assert.True(Start());
            using (var page = new Page(secure ? port + 1 : port, secure))
                AssertOut(page.Ask(Approval));
        }

        [Fact]
        public void Bad_requests_and_a_second_approval_get_error_replies()
        {
            Assert.True(Start());
            using (var first = new Page(port))
            using (var second = new Page(port))
            {
                // Text that is not JSON and an unknown function name both give FunctionNameError.
                // A known name with arguments that are not an object, are null or have the wrong
                // type, such as the string "1,004" for an int, gives JsonError.
                Assert.Equal("{\"message\":\"FunctionNameError\"}", first.Ask("not json"));
                Assert.Equal("{\"message\":\"FunctionNameError\"}", first.Ask("{\"NoSuchFunction\":{}}"));
                Assert.Equal("{\"message\":\"JsonError\"}", first.Ask("{\"KIS_Approval\":1004}"));
                Assert.Equal("{\"message\":\"JsonError\"}", first.Ask("{\"KIS_Approval\":null}"));
                Assert.Equal("{\"message\":\"JsonError\"}", first.Ask("{\"KIS_Approval\":{\"inTranAmt\":\"1,004\"}}"));

                // Only the agent's own functions are served, not those it inherits as a control.
                Assert.Equal("{\"message\":\"FunctionNameError\"}", first.Ask("{\"Refresh\":{}}"));

                // A null inTranCode is still accepted and the amount still comes back.
                var reply = JObject.Parse(first.Ask("{\"KIS_Approval\":{\"inTranCode\":null,\"inTranAmt\":1004}}"));
                Assert.Equal(1004, (int)reply["outTranAmt"]);

                // While the first page's approval is pending, another page's approval gets IsRun,
                // and the first page still gets its result afterwards.
                first.Begin(Approval);
                Assert.Equal("{\"message\":\"IsRun\"}", second.Ask(Approval));
                AssertOut(first.Reply());
            }
        }

        [Fact]
        public void Only_the_requesting_page_can_stop_its_approval()
        {
            Assert.True(Start());
            using (var owner = new Page(port))
            using (var other = new Page(port))
            {
                // The stub takes two seconds to decline, so staying under 1500 ms, including
                // Begin's 300 ms pause, shows that the stop ended the approval.
                var clock = Stopwatch.StartNew();
                owner.Begin(Approval);
                Assert.Equal("{\"message\":\"No Permission\"}", other.Ask(AgentStop));

                // The owner's stop is answered with the ended approval's out properties.
                AssertOut(owner.Ask(AgentStop));
                Assert.True(clock.ElapsedMilliseconds < 1500, "the approval ran to its end instead of stopping");
            }
        }

        [Fact]
        public void A_page_that_leaves_stops_its_approval_and_the_next_is_served()
        {
            Assert.True(Start());
            using (var next = new Page(port))
            {
                using (var leaving = new Page(port))
                {
                    leaving.Begin(Approval);
                    Assert.Equal("{\"message\":\"IsRun\"}", next.Ask(Approval));
                }
                // Gives the closed socket time to reach the module before the next page asks.
                Thread.Sleep(300);

                AssertOut(next.Ask(Approval));
            }
        }

        [Fact]
        public void Start_imports_the_certificate_when_the_store_lacks_it()
        {
            string thumbprint = new X509Certificate2(Path.Combine(Application.StartupPath, "agtserver.crt")).Thumbprint;
            // Deletes this folder so the module has to import the certificate again, and takes the
            // log length first so only entries from this run are searched.
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".certstore");
            if (Directory.Exists(store))
                Directory.Delete(store, true);
            int logged = Host.Log().Length;

            Assert.True(Start());

            Assert.Contains("localhost", Certutil("-verifystore ROOT " + thumbprint));
            Assert.Contains("인증서 체크 성공", Host.Log().Substring(logged));
        }

        static string Certutil(string arguments)
        {
            var certutil = Process.Start(new ProcessStartInfo("certutil", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to its end before waiting, so a full pipe cannot block
            // certutil.
            string output = certutil.StandardOutput.ReadToEnd();
            certutil.WaitForExit();
            return output;
        }

        [Fact]
        public void Each_log_entry_stands_on_its_own_line()
        {
            int logged = Host.Log().Length;
            Assert.True(Start());
            Host.Run(webMod.Stop);

            string[] lines = Host.Log().Substring(logged).Split('\n');
            // Splitting on '\n' leaves an empty last element only when the log ends with a
            // newline. Both markers must also end their own lines.
            Assert.Equal("", lines.Last());
            Assert.Contains(lines, line => line.EndsWith("] : ====== Start ======"));
            Assert.Contains(lines, line => line.EndsWith("] : ====== Stop ======"));
        }

        [Fact]
        public void Test_mode_label_shows_whether_an_approval_runs()
        {
            Assert.True(Start(true));
            Func<string> label = () => Host.Run(() => Window().Controls["lbState"].Text);
            using (var page = new Page(port))
            {
                page.Send(Approval);
                // The pause is long enough for the label to change but well short of the
                // two-second decline. The second pause lets the label return to its idle text.
                Thread.Sleep(500);
                Assert.Equal("승인중", label());

                AssertOut(page.Reply());
                Thread.Sleep(500);
                Assert.Equal("대기중", label());
            }
        }

        [Fact]
        public void Test_mode_buttons_stop_and_start_both_servers()
        {
            Assert.True(Start(true));
            Action<string> click = name => Host.Run(() => ((Button)Window().Controls[name]).PerformClick());

            click("btnStop");
            Assert.False(Host.Listening(port));
            Assert.False(Host.Listening(port + 1));

            click("btnStart");
            // After restart, the wss port is probed and the ws port is used by a real approval.
            Assert.True(Host.Listening(port + 1));
            using (var page = new Page(port))
                AssertOut(page.Ask(Approval));
        }
    }
}
