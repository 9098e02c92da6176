namespace ServerTelmeTro
{
    partial class FrmConfig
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
            this.LbCaminhoBanco = new System.Windows.Forms.Label();
            this.TxtCaminhoBanco = new System.Windows.Forms.TextBox();
            this.ChkIniciaAuto = new System.Windows.Forms.CheckBox();
            this.BtnSalvar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LbCaminhoBanco
            // 
            this.LbCaminhoBanco.AutoSize = true;
            this.LbCaminhoBanco.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.LbCaminhoBanco.Location = new System.Drawing.Point(12, 15);
            this.LbCaminhoBanco.Name = "LbCaminhoBanco";
            this.LbCaminhoBanco.Size = new System.Drawing.Size(112, 13);
            this.LbCaminhoBanco.TabIndex = 0;
            this.LbCaminhoBanco.Text = "Caminho do banco :";
            // 
            // TxtCaminhoBanco
            // 
            this.TxtCaminhoBanco.Location = new System.Drawing.Point(12, 34);
            this.TxtCaminhoBanco.Name = "TxtCaminhoBanco";
            this.TxtCaminhoBanco.Size = new System.Drawing.Size(400, 20);
            this.TxtCaminhoBanco.TabIndex = 1;
            // 
            // ChkIniciaAuto
            // 
            this.ChkIniciaAuto.AutoSize = true;
            this.ChkIniciaAuto.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.ChkIniciaAuto.Location = new System.Drawing.Point(12, 66);
            this.ChkIniciaAuto.Name = "ChkIniciaAuto";
            this.ChkIniciaAuto.Size = new System.Drawing.Size(175, 17);
            this.ChkIniciaAuto.TabIndex = 2;
            this.ChkIniciaAuto.Text = "Iniciar automaticamente";
            // 
            // BtnSalvar
            // 
            this.BtnSalvar.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.BtnSalvar.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.BtnSalvar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnSalvar.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.BtnSalvar.Location = new System.Drawing.Point(337, 96);
            this.BtnSalvar.Name = "BtnSalvar";
            this.BtnSalvar.Size = new System.Drawing.Size(75, 23);
            this.BtnSalvar.TabIndex = 3;
            this.BtnSalvar.Text = "Salvar";
            this.BtnSalvar.UseVisualStyleBackColor = false;
            this.BtnSalvar.Click += new System.EventHandler(this.BtnSalvar_Click);
            // 
            // FrmConfig
            // 
            this.AcceptButton = this.BtnSalvar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(36)))), ((int)(((byte)(31)))));
            this.ClientSize = new System.Drawing.Size(424, 131);
            this.Controls.Add(this.BtnSalvar);
            this.Controls.Add(this.ChkIniciaAuto);
            this.Controls.Add(this.TxtCaminhoBanco);
            this.Controls.Add(this.LbCaminhoBanco);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configurações";
            this.Load += new System.EventHandler(this.FrmConfig_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label LbCaminhoBanco;
        private System.Windows.Forms.TextBox TxtCaminhoBanco;
        private System.Windows.Forms.CheckBox ChkIniciaAuto;
        private System.Windows.Forms.Button BtnSalvar;
    }
}
