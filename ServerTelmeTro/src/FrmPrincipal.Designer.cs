namespace ServerTelmeTro
{
    partial class FrmPrincipal
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Windows Form Designer

        /// <summary>
        /// Método necessário para o suporte do Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPrincipal));
            this.BtnIniciar = new System.Windows.Forms.Button();
            this.BtnConfig = new System.Windows.Forms.Button();
            this.BtnMinimizar = new System.Windows.Forms.Button();
            this.ListBoxStatus = new System.Windows.Forms.ListBox();
            this.LbSair = new System.Windows.Forms.Label();
            this.pBar = new System.Windows.Forms.ProgressBar();
            this.lbPerc = new System.Windows.Forms.Label();
            this.lbVersao = new System.Windows.Forms.Label();
            this.NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // BtnIniciar
            // 
            this.BtnIniciar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BtnIniciar.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.BtnIniciar.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.BtnIniciar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnIniciar.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.BtnIniciar.Location = new System.Drawing.Point(12, 329);
            this.BtnIniciar.Name = "BtnIniciar";
            this.BtnIniciar.Size = new System.Drawing.Size(75, 23);
            this.BtnIniciar.TabIndex = 0;
            this.BtnIniciar.Text = "Iniciar";
            this.BtnIniciar.UseVisualStyleBackColor = false;
            this.BtnIniciar.Click += new System.EventHandler(this.BtnIniciar_Click);
            // 
            // BtnConfig
            // 
            this.BtnConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BtnConfig.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.BtnConfig.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnConfig.ForeColor = System.Drawing.SystemColors.Control;
            this.BtnConfig.Location = new System.Drawing.Point(110, 329);
            this.BtnConfig.Name = "BtnConfig";
            this.BtnConfig.Size = new System.Drawing.Size(89, 23);
            this.BtnConfig.TabIndex = 2;
            this.BtnConfig.Text = "Configurações";
            this.BtnConfig.UseVisualStyleBackColor = true;
            this.BtnConfig.Click += new System.EventHandler(this.BtnConfig_Click);
            // 
            // BtnMinimizar
            // 
            this.BtnMinimizar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnMinimizar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(36)))), ((int)(((byte)(31)))));
            this.BtnMinimizar.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.BtnMinimizar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnMinimizar.ForeColor = System.Drawing.SystemColors.Control;
            this.BtnMinimizar.Location = new System.Drawing.Point(503, 329);
            this.BtnMinimizar.Name = "BtnMinimizar";
            this.BtnMinimizar.Size = new System.Drawing.Size(75, 23);
            this.BtnMinimizar.TabIndex = 3;
            this.BtnMinimizar.Text = "Minimizar";
            this.BtnMinimizar.UseVisualStyleBackColor = false;
            this.BtnMinimizar.Click += new System.EventHandler(this.BtnMinimizar_Click);
            // 
            // ListBoxStatus
            // 
            this.ListBoxStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ListBoxStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(36)))), ((int)(((byte)(31)))));
            this.ListBoxStatus.ForeColor = System.Drawing.SystemColors.Window;
            this.ListBoxStatus.FormattingEnabled = true;
            this.ListBoxStatus.Location = new System.Drawing.Point(12, 25);
            this.ListBoxStatus.Name = "ListBoxStatus";
            this.ListBoxStatus.Size = new System.Drawing.Size(568, 290);
            this.ListBoxStatus.TabIndex = 4;
            // 
            // LbSair
            // 
            this.LbSair.AutoSize = true;
            this.LbSair.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LbSair.ForeColor = System.Drawing.Color.Red;
            this.LbSair.Location = new System.Drawing.Point(563, 6);
            this.LbSair.Name = "LbSair";
            this.LbSair.Size = new System.Drawing.Size(14, 13);
            this.LbSair.TabIndex = 5;
            this.LbSair.Text = "X";
            this.LbSair.Click += new System.EventHandler(this.LbSair_Click);
            // 
            // pBar
            // 
            this.pBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pBar.Location = new System.Drawing.Point(205, 345);
            this.pBar.Name = "pBar";
            this.pBar.Size = new System.Drawing.Size(190, 7);
            this.pBar.TabIndex = 7;
            this.pBar.Visible = false;
            // 
            // lbPerc
            // 
            this.lbPerc.AutoSize = true;
            this.lbPerc.ForeColor = System.Drawing.Color.Snow;
            this.lbPerc.Location = new System.Drawing.Point(383, 294);
            this.lbPerc.Name = "lbPerc";
            this.lbPerc.Size = new System.Drawing.Size(0, 13);
            this.lbPerc.TabIndex = 8;
            // 
            // lbVersao
            // 
            this.lbVersao.AutoSize = true;
            this.lbVersao.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.lbVersao.Location = new System.Drawing.Point(12, 9);
            this.lbVersao.Name = "lbVersao";
            this.lbVersao.Size = new System.Drawing.Size(48, 13);
            this.lbVersao.TabIndex = 9;
            this.lbVersao.Text = "lbVersao";
            // 
            // NotifyIcon
            // 
            this.NotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("NotifyIcon.Icon")));
            this.NotifyIcon.Visible = true;
            this.NotifyIcon.DoubleClick += new System.EventHandler(this.NotifyIcon_DoubleClick);
            // 
            // FrmPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(36)))), ((int)(((byte)(31)))));
            this.ClientSize = new System.Drawing.Size(592, 362);
            this.Controls.Add(this.lbVersao);
            this.Controls.Add(this.lbPerc);
            this.Controls.Add(this.pBar);
            this.Controls.Add(this.LbSair);
            this.Controls.Add(this.ListBoxStatus);
            this.Controls.Add(this.BtnMinimizar);
            this.Controls.Add(this.BtnConfig);
            this.Controls.Add(this.BtnIniciar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmPrincipal";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Principal";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmPrincipal_FormClosing);
            this.Load += new System.EventHandler(this.FrmPrincipal_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FrmPrincipal_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FrmPrincipal_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FrmPrincipal_MouseUp);
            this.Resize += new System.EventHandler(this.FrmPrincipal_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button BtnIniciar;
        private System.Windows.Forms.Button BtnConfig;
        private System.Windows.Forms.Button BtnMinimizar;

        private System.Windows.Forms.ListBox ListBoxStatus;
        private System.Windows.Forms.Label LbSair;
        private System.Windows.Forms.ProgressBar pBar;
        private System.Windows.Forms.Label lbPerc;
        private System.Windows.Forms.Label lbVersao;

        private bool bClicouIniciar = false;
        private System.Windows.Forms.NotifyIcon NotifyIcon;
    }
}
