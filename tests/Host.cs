/*
 * Test fixtures that play both ends of the module. Host runs one STA thread with a Windows Forms
 * message loop, started on first use, and hands work to it synchronously, so WebMod is created,
 * started and stopped on a thread whose controls can receive their events. Host also probes ports
 * with a TCP connect and reads the day's log file. Page is one WebSocket client whose incoming
 * text frames queue up until Reply or Ask takes them. The assembly attribute turns off xUnit's
 * parallel runs, so the tests, which share this thread, the log and the certificate store, run one
 * at a time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrineNo.Tests
{
    /// <summary>The point-of-sale program's side: one UI thread with a message loop that WebMod runs on.</summary>
    static class Host
    {
        /// <summary>
        /// Set up the first time Host is used, so every later Run goes to the same loop thread.
        /// </summary>
        static readonly SynchronizationContext ui = StartLoop();

        static SynchronizationContext StartLoop()
        {
            // The new thread passes its context back through this collection, and Take blocks
            // until it arrives. The context is installed before Add, so Current is the Windows
            // Forms one. The thread is STA for Windows Forms, and background so it does not keep
            // the test process alive.
            var ready = new BlockingCollection<SynchronizationContext>();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                ready.Add(SynchronizationContext.Current);
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return ready.Take();
        }

        public static T Run<T>(Func<T> work)
        {
            T result = default(T);
            // Send blocks the caller until work has finished on the loop thread, so the result is
            // set before it is returned.
            ui.Send(state => result = work(), null);
            return result;
        }

        public static void Run(Action work)
        {
            ui.Send(state => work(), null);
        }

        public static bool Listening(int port)
        {
            try
            {
                // A refused connection throws SocketException, so false means nothing accepts on
                // that port of 127.0.0.1.
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>All that the module has logged today.</summary>
        public static string Log()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "KISLOG", "WEBLOG-" + DateTime.Now.ToString("yyyyMMdd") + ".DAT");
            // A missing file gives an empty string, so a caller's Substring(earlierLength) still
            // works when it started at 0.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }

    /// <summary>A web page's side: a WebSocket connection to the agent.</summary>
    sealed class Page : IDisposable
    {
        readonly WebSocket socket;
        /// <summary>
        /// Filled on websocket-sharp's receiving thread and drained by Reply on the test thread.
        /// </summary>
        readonly BlockingCollection<string> replies = new BlockingCollection<string>();

        public Page(int port, bool secure = false)
        {
            socket = new WebSocket((secure ? "wss" : "ws") + "://127.0.0.1:" + port);
            if (secure)
            {
                socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                // Any server certificate is accepted, so the wss tests do not depend on what this
                // machine trusts.
                socket.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            socket.Log.Output = (data, file) => { };
            socket.OnMessage += (sender, e) => replies.Add(e.Data);
            socket.Connect();
            // Connect returns only after the handshake, so a failed connection fails the test
            // here.
            Assert.Equal(WebSocketState.Open, socket.ReadyState);
        }

        public void Send(string message)
        {
            socket.Send(message);
        }

        /// <summary>Sends a request and gives the agent time to take it before another page speaks.</summary>
        public void Begin(string message)
        {
            Send(message);
            Thread.Sleep(300);
        }

        public string Reply()
        {
            string reply;
            // Five seconds is longer than the stub terminal's two-second decline, so a normal
            // approval always has time to reply.
            Assert.True(replies.TryTake(out reply, 5000), "no reply");
            return reply;
        }

        public string Ask(string message)
        {
            Send(message);
            return Reply();
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
