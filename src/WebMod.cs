/*
 * Creates, shows and starts a single WebAgent form for an IP and port, and stops and closes it on
 * request.
 */
using System.Windows.Forms;

namespace BrineNo
{
    public class WebMod
    {
        WebAgent webAgent = null;

        public bool Start(string ip, int port, bool isTestMode = false)
        {
            // Only the first call creates an agent. Later calls return false, even after Stop,
            // because the field keeps the closed agent.
            if (webAgent == null)
            {
                webAgent = new WebAgent(ip, port, isTestMode);
                webAgent.Show();
                return webAgent.Start();
            }

            return false;
        }

        public void Stop()
        {
            if (webAgent != null && webAgent.Visible)
            {
                webAgent.Stop();
                webAgent.Close();
            }
        }
    }
}
