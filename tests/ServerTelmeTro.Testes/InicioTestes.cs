using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ServerTelmeTro.FireBird;
using Xunit;

namespace ServerTelmeTro.Testes
{
    /// <summary>O início do programa: a configuração pelo FrmConfig, a janela e a escuta.</summary>
    public class InicioTestes
    {
        [Fact]
        public void SemIniOFrmConfigAbrePrimeiroEAJanelaMostraAVersao()
        {
            var processo = Ambiente.IniciaMono(Ambiente.NovaPastaSistema(), "ServerTelmeTro.exe");
            try
            {
                // O botão Salvar só existe no FrmConfig; as duas janelas são do mesmo cliente X.
                Assert.True(Ambiente.Espera(() => JanelasDeUmCliente("Salvar", "Versão : 1.0.0"), 90));
            }
            finally
            {
                processo.Kill();
                processo.WaitForExit();
            }
        }

        static bool JanelasDeUmCliente(params string[] pNomes)
        {
            var janelas = Ambiente.SaidaDe("xwininfo", "-root -tree").Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("0x"));
            return janelas.GroupBy(l => Convert.ToInt64(l.Split(' ')[0], 16) & 0xFFE00000)
                          .Any(cliente => pNomes.All(n => cliente.Any(l => l.Contains("\"" + n + "\""))));
        }

        [Fact]
        public void OQueOFrmConfigSalvaEhOQueGetConEOLoadLeem()
        {
            string pasta = Ambiente.NovaPastaSistema();
            string banco = Ambiente.NovoBanco();
            Ambiente.Executa(banco, "INSERT INTO LABORATORIO VALUES (7, 'SOBREMESAS')");
            string atual = Environment.CurrentDirectory;
            Environment.CurrentDirectory = pasta;
            try
            {
                using (var conf = new FrmConfig())
                {
                    conf.Show();
                    ((TextBox)conf.Controls["TxtCaminhoBanco"]).Text = banco;
                    ((CheckBox)conf.Controls["ChkIniciaAuto"]).Checked = true;
                    ((Button)conf.Controls["BtnSalvar"]).PerformClick();
                }
                Assert.Contains("Database = localhost:" + banco + ";", AcessoFb.GetCon());
                using (var conf = new FrmConfig())
                {
                    conf.Show();
                    Assert.Equal(banco, conf.Controls["TxtCaminhoBanco"].Text);
                    Assert.True(((CheckBox)conf.Controls["ChkIniciaAuto"]).Checked);
                }
            }
            finally
            {
                Environment.CurrentDirectory = atual;
            }

            // O programa, iniciado nessa pasta, escuta sozinho (IniciaAuto) e lê aquele banco.
            var processo = Ambiente.IniciaMono(pasta, "ServerTelmeTro.exe");
            try
            {
                Assert.True(Ambiente.EsperaPorta(90));
                Assert.Equal("7;SOBREMESAS|", Ambiente.Envia("GetListaGrupos"));
            }
            finally
            {
                processo.Kill();
                processo.WaitForExit();
            }
        }
    }
}
