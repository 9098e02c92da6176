using System;
using System.IO;
using System.Linq;
using System.Threading;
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
            return janelas.GroupBy(l => Cliente(Convert.ToInt64(l.Split(' ')[0], 16)))
                          .Any(cliente => pNomes.All(n => cliente.Any(l => l.Contains("\"" + n + "\""))));
        }

        /// <summary>O cliente X dono da janela: as janelas de um programa têm a mesma base de id.</summary>
        static long Cliente(long pJanela) => pJanela & 0xFFE00000;

        [Fact]
        public void MinimizarEscondeNaBandejaEDeLaAJanelaVoltaEFecha()
        {
            string pasta = Ambiente.NovaPastaSistema();
            Ambiente.GravaIni(pasta, "/tmp/nao-existe.GDB", "N");
            var processo = Ambiente.IniciaMono(pasta, "ServerTelmeTro.exe");
            try
            {
                // Começa escondida, com o ícone na bandeja do icewm.
                Assert.True(Ambiente.Espera(() => Janela("YXTrayEmbedder") != null && Janela("Principal") != null, 90));
                EsperaEAssenta(() => !PrincipalVisivel(), "A janela não começou escondida.");
                string icone = Janela("YXTrayEmbedder");
                Xdotool($"mousemove --window {icone} 12 12 click --repeat 2 --delay 100 1");
                EsperaEAssenta(PrincipalVisivel, "O duplo clique no ícone não mostrou a janela.");

                Xdotool($"mousemove --window {Janela("Minimizar", "--onlyvisible")} 10 10 click 1");
                EsperaEAssenta(() => !PrincipalVisivel(), "Minimizar não escondeu a janela.");

                ItemDoMenu(icone, 0); // Abrir
                EsperaEAssenta(PrincipalVisivel, "Abrir não mostrou a janela.");
                ItemDoMenu(icone, 1); // Fechar
                Assert.True(processo.WaitForExit(10000), "Fechar não encerrou o programa.");
            }
            finally
            {
                if (!processo.HasExited) processo.Kill();
                processo.WaitForExit();
            }
        }

        /// <summary>Os ids das janelas que o "xdotool search" acha.</summary>
        static string[] Janelas(string pBusca) =>
            Xdotool("search " + pBusca).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

        static string Janela(string pNome, string pOpcao = "") => Janelas($"{pOpcao} --name ^{pNome}$").FirstOrDefault();

        static bool PrincipalVisivel() => Janela("Principal", "--onlyvisible") != null;

        /// <summary>Espera uma janela mostrar ou esconder e dá um segundo para ela assentar antes do próximo clique.</summary>
        static void EsperaEAssenta(Func<bool> pCondicao, string pErro)
        {
            Assert.True(Ambiente.Espera(pCondicao, 10), pErro);
            Thread.Sleep(1000);
        }

        static string Xdotool(string pArgs) => Ambiente.SaidaDe("xdotool", pArgs);

        /// <summary>Abre o menu do ícone (ele abre no ponteiro, sem nome, do mesmo cliente X da janela) e, assentado, clica no item.</summary>
        static void ItemDoMenu(string pIcone, int pItem)
        {
            long cliente = Cliente(Convert.ToInt64(Janela("Principal")));
            Xdotool($"mousemove --window {pIcone} 12 12 click 3");
            string menu = null;
            EsperaEAssenta(() => (menu = Janelas("--onlyvisible --maxdepth 1 --name ^$")
                .FirstOrDefault(j => Cliente(Convert.ToInt64(j)) == cliente)) != null, "O menu do ícone não abriu.");
            Xdotool($"mousemove --window {menu} 20 {12 + 22 * pItem} click 1");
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
