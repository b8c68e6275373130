/*
 * Bridges websocket clients to the hosted POS agent control: two socket servers (plain on the
 * given port, SSL on the next port) deliver base64 messages, which are decoded and queued onto the
 * UI thread into Approval. Approval takes the request's function name by matching top-level JSON
 * keys against the agent's parameterless methods found by reflection, copies the nested object's
 * fields onto same-named agent properties, and invokes that method. A static isRun flag and
 * approval_ws track the single in-flight request. When the agent raises OnApprovalEnd, every
 * property starting with "out" is sent back to that client and the flag is cleared. ocxMethods and
 * ocxPropertys stay null until the form's Load handler runs LoadModule, so message handling
 * depends on that having happened.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AxKisWSSLib;
using AxKisPosAgentLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BrineNo
{
    partial class WebAgent : Form
    {
        /// <summary>
        /// Public instance properties of the agent control, filled by LoadModule; AgentDataSet
        /// writes request values into them by name and GetResphonse reads those whose names start
        /// with "out".
        /// </summary>
        private PropertyInfo[] ocxPropertys;
        /// <summary>
        /// Parameterless, non-accessor public methods declared on the agent type; their names are
        /// both the accepted request keys and the actions that can be invoked.
        /// </summary>
        private MethodInfo[] ocxMethods;

        private Boolean isTestMode;
        private String ip;
        private Int32 port;

        /// <summary>
        /// Certificate and key paths beside the executable, handed to the SSL server in Start.
        /// </summary>
        public static String PATH_SSL_CERTFILE = System.IO.Path.Combine(Application.StartupPath, "agtserver.crt");
        public static String PATH_SSL_KEYFILE = System.IO.Path.Combine(Application.StartupPath, "agtserver.key");

        /// <summary>
        /// Client of the request being processed: OnApprovalEnd replies to it, and KIS_Agent_Stop
        /// is accepted only from its fd. Before any request it holds the default struct, with fd 0.
        /// </summary>
        private WSCallback approval_ws;
        /// <summary>
        /// Static, so shared by every WebAgent instance; set when a request is accepted and cleared
        /// when the agent reports the end or no method can be invoked.
        /// </summary>
        private static Boolean isRun = false;

        private delegate void APPROVAL_DELE(WSCallback wSCallback);

        /// <summary>
        /// One received message plus its socket fd and the server control that received it, so a
        /// reply goes out through the same server.
        /// </summary>
        private struct WSCallback
        {
            public Int32 fd;
            public String message;
            public AxKisWSS handler;
        }

        public WebAgent(String ip, Int32 port, Boolean isTest = false)
        {
            InitializeComponent();

            this.ip = ip;
            this.port = port;
            this.isTestMode = isTest;

            // Outside test mode the form is minimized and fully transparent, so it runs unseen.
            if (!isTest)
            {
                WindowState = FormWindowState.Minimized;
                Opacity = 0;
            }
        }

        public Boolean Start()
        {
            Util.call_websocket_log_print_rtn("====== Start ======", "STAT");

            axKisWSS1.Init();
            axKisWSS1.inIPAddress = this.ip;
            axKisWSS1.inPort = this.port;

            // A return of 0 counts as success. The SSL server starts only if the plain one did,
            // and the result is that of the last Start attempted; the certificate check is only
            // logged and never blocks the SSL start.
            Boolean ret = axKisWSS1.Start().Equals(0);
            if (ret)
            {
                if(Util.CheckCertificate())
                {
                    Util.call_websocket_log_print_rtn("인증서 체크 성공", "STAT");
                }
                else
                {
                    Util.call_websocket_log_print_rtn("인증서 체크 실패", "STAT");
                }

                axKisWSS2.Init();
                axKisWSS2.inIPAddress = this.ip;
                // For example, port 8080 gives plain 8080 and SSL 8081.
                axKisWSS2.inPort = this.port + 1;
                axKisWSS2.inSslYN = "Y";
                axKisWSS2.inSSLCertFileName = PATH_SSL_CERTFILE;
                axKisWSS2.inSSLKeyFileName = PATH_SSL_KEYFILE;
                ret = axKisWSS2.Start().Equals(0);
            }

            return ret;
        }

        public void Stop()
        {
            Util.call_websocket_log_print_rtn("====== Stop ======", "STAT");
            
            this.axKisWSS1.Stop();
            this.axKisWSS2.Stop();
        }

        private void LoadModule()
        {
            Util.call_websocket_log_print_rtn("LoadModule", "STAT");

            Type agentType = typeof(AxKisPosAgentLib.AxKisPosAgent);

            ocxPropertys = agentType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // IsSpecialName drops property accessors and event add/remove methods; DeclaredOnly
            // drops methods inherited from AxHost and Control.
            ocxMethods = agentType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(method => !method.IsSpecialName && method.GetParameters().Length == 0).ToArray();
        }


        private void btnStart_Click(object sender, EventArgs e)
        {
            Start();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            this.axKisWSS1.Stop();
            this.axKisWSS2.Stop();
        }

        private void Approval(WSCallback ws)
        {
            Util.call_websocket_log_print_rtn("Approval", "STAT");

            // Order matters: name check, then permission or busy check and data copy, then marking
            // busy, then invoking.
            String functionName = GetFunctionName(ws.message);
            if (String.IsNullOrWhiteSpace(functionName))
            {
                SendWebSocket(ws, "{\"message\":\"FunctionNameError\"}");
                return;
            }

            // A stop request skips the busy check and data copy so it can interrupt the running
            // request, but only from the client that owns it.
            if (functionName.Equals("KIS_Agent_Stop"))
            {
                if(!ws.fd.Equals(approval_ws.fd))
                {
                    SendWebSocket(ws, "{\"message\":\"No Permission\"}");
                    return;
                }
            }
            else      
            {
                if (isRun == true)
                {
                    SendWebSocket(ws, "{\"message\":\"IsRun\"}");
                    return;
                }

                if (AgentDataSet(ws.message, functionName) == false)
                {
                    SendWebSocket(ws, "{\"message\":\"JsonError\"}");
                    return;
                }
            }

            // A stop request leaves approval_ws and isRun untouched, so the eventual result still
            // goes to the original requester.
            if (functionName.Equals("KIS_Agent_Stop") == false)
            {
                approval_ws = ws;
                isRun = true;
            }

            // False only when no method carries the name; isRun is reset so later requests are not
            // refused as IsRun.
            if (AgentApproval(functionName) == false)
            {
                isRun = false;
                SendWebSocket(ws, "{\"message\":\"FunctionError\"}");
                return;
            }
        }

        /// <summary>
        /// Returns the first name, in ocxMethods order, present as a top-level key; invalid JSON or
        /// no match yields "". For example, {"KIS_Approval":{...}} yields "KIS_Approval".
        /// </summary>
        private String GetFunctionName(String root)
        {
            JObject jobject;

            try
            {
                jobject = JObject.Parse(root);
            }
            catch (Exception e)
            {
                return "";
            }

            foreach (var method in ocxMethods)
            {
                if (jobject.ContainsKey(method.Name))
                {
                    return method.Name;
                }
            }

            return "";
        }

        private Boolean AgentDataSet(String root, String funcName)
        {
            Util.call_websocket_log_print_rtn("AgentDataSet", "STAT");

            String log = Environment.NewLine;
            JObject jobject;

            try
            {
                jobject = JObject.Parse(root);

                // The cast throws when the value under the function name is not a JSON object,
                // which Approval reports as JsonError.
                jobject = (JObject)jobject[funcName];
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }

            axKisPosAgent1.Init();
            
            foreach (var prop in ocxPropertys)
            {
                if( jobject.ContainsKey(prop.Name) )
                {
                    try
                    {
                        // Dispatch is by the CLR type name; properties of any other type are
                        // skipped without setting but are still logged. A value that cannot
                        // convert makes the whole request fail as JsonError.
                        switch (prop.PropertyType.Name)
                        {
                            case "String":
                            case "string":
                                prop.SetValue(axKisPosAgent1, jobject.Value<String>(prop.Name), null);
                                break;

                            case "int":
                            case "Int32":
                                prop.SetValue(axKisPosAgent1, jobject.Value<Int32>(prop.Name), null);
                                break;

                            case "Int16":
                            case "short":
                                prop.SetValue(axKisPosAgent1, jobject.Value<Int16>(prop.Name), null);
                                break;

                            case "Int64":
                            case "long":
                                prop.SetValue(axKisPosAgent1, jobject.Value<Int64>(prop.Name), null);
                                break;

                            case "double":
                            case "Double":
                                prop.SetValue(axKisPosAgent1, jobject.Value<Double>(prop.Name), null);
                                break;

                            case "bool":
                            case "Boolean":
                                prop.SetValue(axKisPosAgent1, jobject.Value<Boolean>(prop.Name), null);
                                break;

                            default:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return false;
                    }

                    // Logs the value read back from the control after it was set.
                    log += String.Format("  \"{0}\": \"{1}\"{2}", prop.Name, prop.GetValue(axKisPosAgent1, null), Environment.NewLine);
                }
            }

            // Forced to "N" after the copy, overriding any value the client sent.
            axKisPosAgent1.inUnitLockYN = "N";

            Util.call_websocket_log_print_rtn(log, "STAT");
            return true;
        }

        private Boolean AgentApproval(String funcName)
        {
            Util.call_websocket_log_print_rtn("AgentApproval", "STAT");

            // A KIS_Approval request runs KIS_Approval_Event instead.
            if (funcName.Equals("KIS_Approval"))
            {
                funcName = "KIS_Approval_Event";
            }

            foreach (var method in ocxMethods)
            {
                if (funcName.Equals(method.Name))
                {
                    method.Invoke(axKisPosAgent1, null);

                    return true;
                }
            }

            return false;
        }

        private void SendWebSocket(WSCallback ws, String message)
        {
            Util.call_websocket_log_print_rtn("SendWebSocket", "STAT");

            // Payloads travel base64-encoded in both directions; the length passed is the base64
            // character count.
            String bsMessage = Convert.ToBase64String(Encoding.UTF8.GetBytes(message));
            ws.handler.WriteMessage(ws.fd, bsMessage, bsMessage.Length);
        }

        private String GetResphonse()
        {
            Util.call_websocket_log_print_rtn("GetResphonse", "STAT");
            
            JObject jobj = new JObject();

            foreach (var prop in ocxPropertys)
            {
                try
                {
                    String name = prop.Name;

                    // Only names longer than "out" itself qualify; a getter or JValue conversion
                    // that throws just leaves that field out of the reply.
                    if (name.Length > 3 && name.Substring(0, 3).Equals("out"))
                    {
                        jobj.Add(name, new JValue(prop.GetValue(axKisPosAgent1, null)));
                    }
                }
                catch (Exception e)
                {

                }
            }

            String result = jobj.ToString();

            Util.call_websocket_log_print_rtn(String.Format("Reseult : {0}", result), "STAT");
            return result;
        }

        private void AgentStop(int client)
        {
            // Only a socket close from the client owning the running request stops the agent;
            // isRun is not cleared here.
            if( isRun == true && approval_ws.fd.Equals(client) )
            {
                Util.call_websocket_log_print_rtn("AgentStop", "STAT");
                
                axKisPosAgent1.KIS_Agent_Stop();
            }
        }

        private void tmStateCheck_Tick(object sender, EventArgs e)
        {
            lbState.Text = isRun ? "승인중" : "대기중";
        }

        private void WebMod_Load(object sender, EventArgs e)
        {
            Util.call_websocket_log_print_rtn("WebMod_Load", "STAT");

            this.LoadModule();
            if (isTestMode)
            {
                // Test mode only: the status label is refreshed every 100 ms from isRun.
                tmStateCheck.Interval = 100;
                tmStateCheck.Start();
            }
        }

        private void WebMod_FormClosed(object sender, FormClosedEventArgs e)
        {
            Util.call_websocket_log_print_rtn("WebMod_FormClosed", "STAT");

            if (tmStateCheck.Enabled)
            {
                tmStateCheck.Stop();
            }

            this.axKisWSS1.Stop();
            this.axKisWSS2.Stop();
        }

        private void axKisPosAgent1_OnApprovalEnd(object sender, EventArgs e)
        {
            Util.call_websocket_log_print_rtn("Agent 응답 수신", "STAT");

            // Uses the handler stored with the request, so the reply returns through the server
            // that received it.
            this.SendWebSocket(approval_ws, GetResphonse());

            isRun = false;
        }

        private void axKisWSS1_OnMessage(object sender, _DKisWSSEvents_OnMessageEvent e)
        {
            Util.call_websocket_log_print_rtn(String.Format("socket : {0}", e.fd), "STAT");
            
            WSCallback ws = new WSCallback();

            try
            {
                // messageLen bounds the decode; invalid base64 or an empty payload is dropped with
                // no reply.
                Byte[] bmessage = Convert.FromBase64CharArray(e.message.ToCharArray(), 0, e.messageLen);

                if(bmessage.Length != 0)
                {
                    ws.fd = e.fd;
                    ws.message = Encoding.UTF8.GetString(bmessage);
                    ws.handler = (AxKisWSS)sender;

                    // BeginInvoke queues Approval on the UI thread, so requests run one at a time
                    // in arrival order while this handler returns at once.
                    this.BeginInvoke(new APPROVAL_DELE(Approval), new object[] { ws });
                }
            }
            catch (Exception err)
            {

            }
        }

        /// <summary>
        /// Both servers share this handler and the message and connect handlers.
        /// </summary>
        private void axKisWSS1_OnClientSocketClosed(object sender, _DKisWSSEvents_OnClientSocketClosedEvent e)
        {
            Util.call_websocket_log_print_rtn(String.Format("socket : {0}", e.fd), "STAT");

            AgentStop(e.fd);
        }

        private void axKisWSS1_OnClientSocketConnected(object sender, _DKisWSSEvents_OnClientSocketConnectedEvent e)
        {
            Util.call_websocket_log_print_rtn(String.Format("ssl {0}, socket : {1}", ((AxKisWSS)sender).inSslYN, e.fd), "STAT");
        }
    }
}
