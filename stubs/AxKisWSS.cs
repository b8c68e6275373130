// Stand-in for the KisWSS ActiveX WebSocket server control that BrineNo hosts (AxKisWSSLib), written
// from its callers in src/. It serves WebSocket for real through the websocket-sharp package; text
// crosses the control's interface base64-encoded, as the control's callers expect.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace AxKisWSSLib
{
    public delegate void _DKisWSSEvents_OnMessageEventHandler(object sender, _DKisWSSEvents_OnMessageEvent e);
    public delegate void _DKisWSSEvents_OnClientSocketClosedEventHandler(object sender, _DKisWSSEvents_OnClientSocketClosedEvent e);
    public delegate void _DKisWSSEvents_OnClientSocketConnectedEventHandler(object sender, _DKisWSSEvents_OnClientSocketConnectedEvent e);

    public class _DKisWSSEvents_OnMessageEvent
    {
        public int fd;
        public string message;
        public int messageLen;

        public _DKisWSSEvents_OnMessageEvent(int fd, string message, int messageLen)
        {
            this.fd = fd;
            this.message = message;
            this.messageLen = messageLen;
        }
    }

    public class _DKisWSSEvents_OnClientSocketClosedEvent
    {
        public int fd;

        public _DKisWSSEvents_OnClientSocketClosedEvent(int fd)
        {
            this.fd = fd;
        }
    }

    public class _DKisWSSEvents_OnClientSocketConnectedEvent
    {
        public int fd;

        public _DKisWSSEvents_OnClientSocketConnectedEvent(int fd)
        {
            this.fd = fd;
        }
    }

    public class AxKisWSS : Control, ISupportInitialize
    {
        /// <summary>
        /// This property is only stored here. In AxHost, from which ActiveX wrappers derive,
        /// setting OcxState hands the saved state to the control.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public string inIPAddress { get; set; }
        public int inPort { get; set; }
        public string inSslYN { get; set; }
        public string inSSLCertFileName { get; set; }
        public string inSSLKeyFileName { get; set; }

        public event _DKisWSSEvents_OnMessageEventHandler OnMessage;
        public event _DKisWSSEvents_OnClientSocketClosedEventHandler OnClientSocketClosed;
        public event _DKisWSSEvents_OnClientSocketConnectedEventHandler OnClientSocketConnected;

        private WebSocketServer server;
        private readonly ConcurrentDictionary<int, Session> sessions = new ConcurrentDictionary<int, Session>();
        // Shared by every server in the process, as socket descriptors are: no two clients get one number.
        private static int lastFd;

        public void Init()
        {
            inIPAddress = "127.0.0.1";
            inPort = 0;
            inSslYN = "N";
            inSSLCertFileName = "";
            inSSLKeyFileName = "";
        }

        /// <summary>Returns 0 when listening; any other value leaves a running server as it is.</summary>
        public int Start()
        {
            if (server != null)
                return 1;

            bool secure = inSslYN == "Y";
            try
            {
                var candidate = new WebSocketServer(IPAddress.Parse(inIPAddress), inPort, secure);
                candidate.Log.Output = (data, file) => { };
                if (secure)
                {
                    candidate.SslConfiguration.ServerCertificate = LoadCertificate();
                    candidate.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                }
                candidate.AddWebSocketService<Session>("/", session => session.owner = this);
                candidate.Start();
                server = candidate;
                return 0;
            }
            catch (Exception)
            {
                return 2;
            }
        }

        public void Stop()
        {
            if (server != null)
            {
                server.Stop();
                server = null;
            }
        }

        public int WriteMessage(int fd, string message, int messageLen)
        {
            Session session;
            if (!sessions.TryGetValue(fd, out session) || session.State != WebSocketState.Open)
                return 1;

            try
            {
                session.SendText(Encoding.UTF8.GetString(Convert.FromBase64String(message.Substring(0, messageLen))));
                return 0;
            }
            catch (Exception)
            {
                return 2;
            }
        }

        // The PEM pair is handed to the TLS stack as one PKCS#12 blob, the form every runtime loads.
        private X509Certificate2 LoadCertificate()
        {
            object pem;
            using (var reader = new StreamReader(inSSLKeyFileName))
                pem = new PemReader(reader).ReadObject();

            var key = (AsymmetricKeyParameter)((pem as AsymmetricCipherKeyPair)?.Private ?? pem);
            var certificate = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(inSSLCertFileName));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("server", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(certificate) });
            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, new char[0], new SecureRandom());
                return new X509Certificate2(pfx.ToArray(), "");
            }
        }

        // Events reach the host on this control's UI thread, as an ActiveX control's do.
        private void Raise(Action raise)
        {
            try
            {
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(raise);
            }
            catch (InvalidOperationException)
            {
            }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        private class Session : WebSocketBehavior
        {
            public AxKisWSS owner;
            private int fd;

            public void SendText(string text)
            {
                Send(text);
            }

            protected override void OnOpen()
            {
                fd = System.Threading.Interlocked.Increment(ref lastFd);
                owner.sessions[fd] = this;
                owner.Raise(() => owner.OnClientSocketConnected?.Invoke(owner, new _DKisWSSEvents_OnClientSocketConnectedEvent(fd)));
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (!e.IsText)
                    return;

                string message = Convert.ToBase64String(Encoding.UTF8.GetBytes(e.Data));
                owner.Raise(() => owner.OnMessage?.Invoke(owner, new _DKisWSSEvents_OnMessageEvent(fd, message, message.Length)));
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Session removed;
                owner.sessions.TryRemove(fd, out removed);
                owner.Raise(() => owner.OnClientSocketClosed?.Invoke(owner, new _DKisWSSEvents_OnClientSocketClosedEvent(fd)));
            }
        }
    }
}
