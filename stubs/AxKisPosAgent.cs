// Stand-in for the KisPosAgent ActiveX card-terminal control that BrineNo hosts (AxKisPosAgentLib),
// written from its callers in src/. No terminal or payment network is attached: an approval stays
// pending about two seconds and then ends declined; KIS_Agent_Stop cancels it at once.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxKisPosAgentLib
{
    public class AxKisPosAgent : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public string inTranCode { get; set; }
        public int inTranAmt { get; set; }
        public string inUnitLockYN { get; set; }

        public string outTranCode { get; set; }
        public int outTranAmt { get; set; }
        public string outReplyCode { get; set; }
        public string outReplyMsg { get; set; }

        public event EventHandler OnApprovalEnd;

        // Ticks on the thread that hosts the control, never inside the call that started it.
        private readonly Timer pending = new Timer { Interval = 2000 };

        public AxKisPosAgent()
        {
            pending.Tick += (sender, e) => End("9999", "Declined: no card terminal attached");
        }

        public void Init()
        {
            inTranCode = outTranCode = outReplyCode = outReplyMsg = "";
            inTranAmt = outTranAmt = 0;
            inUnitLockYN = "";
        }

        public void KIS_Approval()
        {
            KIS_Approval_Event();
        }

        public void KIS_Approval_Event()
        {
            pending.Start();
        }

        public void KIS_Agent_Stop()
        {
            if (pending.Enabled)
                End("9998", "Cancelled");
        }

        private void End(string replyCode, string replyMsg)
        {
            pending.Stop();
            outTranCode = inTranCode;
            outTranAmt = inTranAmt;
            outReplyCode = replyCode;
            outReplyMsg = replyMsg;
            OnApprovalEnd?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                pending.Dispose();
            base.Dispose(disposing);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
