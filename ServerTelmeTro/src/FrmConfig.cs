/*
 * Edits the database path and auto-start flag in the [Config] section of ConfigServerTelmeTro.ini:
 * Load copies them into the controls, and Save writes them back and closes the form.
 */
using System;
using System.Windows.Forms;

namespace ServerTelmeTro
{
    public partial class FrmConfig : Form
    {
        // O mesmo arquivo que AcessoFb.GetCon e FrmPrincipal_Load leem.
        private readonly INIFile ini = new INIFile(Environment.CurrentDirectory + "\\ConfigServerTelmeTro.ini");

        public FrmConfig()
        {
            InitializeComponent();
        }

        private void FrmConfig_Load(object sender, EventArgs e)
        {
            TxtCaminhoBanco.Text = ini.Read("Config", "CaminhoBanco");
            // Only the exact value "S" checks the box; a missing key reads as "", so the box stays
            // unchecked.
            ChkIniciaAuto.Checked = ini.Read("Config", "IniciaAuto") == "S";
        }

        private void BtnSalvar_Click(object sender, EventArgs e)
        {
            ini.Write("Config", "CaminhoBanco", TxtCaminhoBanco.Text.Trim());
            ini.Write("Config", "IniciaAuto", ChkIniciaAuto.Checked ? "S" : "N");
            this.Close();
        }
    }
}
