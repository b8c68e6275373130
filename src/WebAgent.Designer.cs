using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrineNo
{
    partial class WebAgent
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebAgent));
            this.lbState = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.axKisPosAgent1 = new AxKisPosAgentLib.AxKisPosAgent();
            this.tmStateCheck = new System.Windows.Forms.Timer(this.components);
            this.axKisWSS1 = new AxKisWSSLib.AxKisWSS();
            this.axKisWSS2 = new AxKisWSSLib.AxKisWSS();
            ((System.ComponentModel.ISupportInitialize)(this.axKisPosAgent1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axKisWSS1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axKisWSS2)).BeginInit();
            this.SuspendLayout();
            // 
            // lbState
            // 
            this.lbState.BackColor = System.Drawing.SystemColors.Control;
            this.lbState.Font = new System.Drawing.Font("굴림", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lbState.Location = new System.Drawing.Point(36, 26);
            this.lbState.Name = "lbState";
            this.lbState.Size = new System.Drawing.Size(100, 23);
            this.lbState.TabIndex = 6;
            this.lbState.Text = "상태체크";
            this.lbState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(9, 65);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 63);
            this.btnStart.TabIndex = 5;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(90, 65);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 63);
            this.btnStop.TabIndex = 4;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // axKisPosAgent1
            // 
            this.axKisPosAgent1.Enabled = true;
            this.axKisPosAgent1.Location = new System.Drawing.Point(12, 6);
            this.axKisPosAgent1.Name = "axKisPosAgent1";
            this.axKisPosAgent1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axKisPosAgent1.OcxState")));
            this.axKisPosAgent1.Size = new System.Drawing.Size(35, 27);
            this.axKisPosAgent1.TabIndex = 7;
            this.axKisPosAgent1.Visible = false;
            this.axKisPosAgent1.OnApprovalEnd += new System.EventHandler(this.axKisPosAgent1_OnApprovalEnd);
            // 
            // tmStateCheck
            // 
            this.tmStateCheck.Tick += new System.EventHandler(this.tmStateCheck_Tick);
            // 
            // axKisWSS1
            // 
            this.axKisWSS1.Enabled = true;
            this.axKisWSS1.Location = new System.Drawing.Point(137, 7);
            this.axKisWSS1.Name = "axKisWSS1";
            this.axKisWSS1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axKisWSS1.OcxState")));
            this.axKisWSS1.Size = new System.Drawing.Size(28, 26);
            this.axKisWSS1.TabIndex = 8;
            this.axKisWSS1.OnMessage += new AxKisWSSLib._DKisWSSEvents_OnMessageEventHandler(this.axKisWSS1_OnMessage);
            this.axKisWSS1.OnClientSocketClosed += new AxKisWSSLib._DKisWSSEvents_OnClientSocketClosedEventHandler(this.axKisWSS1_OnClientSocketClosed);
            this.axKisWSS1.OnClientSocketConnected += new AxKisWSSLib._DKisWSSEvents_OnClientSocketConnectedEventHandler(this.axKisWSS1_OnClientSocketConnected);
            // 
            // axKisWSS2
            // 
            this.axKisWSS2.Enabled = true;
            this.axKisWSS2.Location = new System.Drawing.Point(137, 36);
            this.axKisWSS2.Name = "axKisWSS2";
            this.axKisWSS2.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axKisWSS2.OcxState")));
            this.axKisWSS2.Size = new System.Drawing.Size(28, 23);
            this.axKisWSS2.TabIndex = 9;
            this.axKisWSS2.OnMessage += new AxKisWSSLib._DKisWSSEvents_OnMessageEventHandler(this.axKisWSS1_OnMessage);
            this.axKisWSS2.OnClientSocketClosed += new AxKisWSSLib._DKisWSSEvents_OnClientSocketClosedEventHandler(this.axKisWSS1_OnClientSocketClosed);
            this.axKisWSS2.OnClientSocketConnected += new AxKisWSSLib._DKisWSSEvents_OnClientSocketConnectedEventHandler(this.axKisWSS1_OnClientSocketConnected);
            // 
            // WebAgent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(181, 148);
            this.Controls.Add(this.axKisWSS2);
            this.Controls.Add(this.axKisWSS1);
            this.Controls.Add(this.axKisPosAgent1);
            this.Controls.Add(this.lbState);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnStop);
            this.Name = "WebAgent";
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.WebMod_FormClosed);
            this.Load += new System.EventHandler(this.WebMod_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axKisPosAgent1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axKisWSS1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axKisWSS2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lbState;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private AxKisPosAgentLib.AxKisPosAgent axKisPosAgent1;
        private System.Windows.Forms.Timer tmStateCheck;
        private AxKisWSSLib.AxKisWSS axKisWSS1;
        private AxKisWSSLib.AxKisWSS axKisWSS2;
    }
}
