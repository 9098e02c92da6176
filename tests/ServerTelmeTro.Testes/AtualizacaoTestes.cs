/*
 * Runs the built server under Mono against the update site folder and checks the startup update
 * end to end: the site's version file names a new exe, the program downloads it, and
 * RestartServerFood swaps it in. Test parallelization is disabled for the assembly, so editing or
 * moving the shared version file for a while does not race other tests. The last test runs
 * RestartServerFood alone, with one of the two exes it swaps missing.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ServerTelmeTro.Testes
{
    /// <summary>
    /// A atualização no início (FrmPrincipal_Load) pelo site stand-in, e a troca de exe que o
    /// RestartServerFood faz.
    /// </summary>
    public class AtualizacaoTestes
    {
        [Fact]
        public void VersaoNovaNoSiteEhBaixadaETrocadaPeloRestartServerFood()
        {
            string pasta = Ambiente.NovaPastaSistema();
            string sistema = Path.GetDirectoryName(pasta);
            Directory.CreateDirectory(Path.Combine(sistema, "Database"));
            // The parent of the exe folder gets a Database folder with an empty BANCO.GDB,
            // matching the system layout the program expects above it.
            File.WriteAllText(Path.Combine(sistema, "Database", "BANCO.GDB"), "");
            // IniciaAuto "S" makes the swapped-in exe listen by itself, which is what EsperaPorta
            // below waits for.
            Ambiente.GravaIni(pasta, Ambiente.NovoBanco(), "S");
            byte[] exeAntigo = File.ReadAllBytes(Path.Combine(pasta, "ServerTelmeTro.exe"));

            string versaoSite = Path.Combine(Ambiente.SiteAtualizacao, "updateservertelmetro.txt");
            string original = File.ReadAllText(versaoSite);
            // The site now offers ServerTelmeTro1.0.1.exe; the finally block puts the original
            // text back.
            File.WriteAllText(versaoSite, "ServerTelmeTro1.0.1.exe");
            try
            {
                Ambiente.IniciaMono(pasta, "ServerTelmeTro.exe");
                // O exe novo baixa a mesma versão que o site oferece, inicia e escuta (IniciaAuto).
                Assert.True(Ambiente.EsperaPorta(120), "O exe novo não começou a escutar.");

                // Exactly one backup of the old exe must exist, named with a 14-digit suffix and
                // holding the old bytes.
                string backup = Directory.GetFiles(pasta, "ServerTelmeTro.e_x_e*").Single();
                Assert.Matches(@"ServerTelmeTro\.e_x_e\d{14}$", backup);
                Assert.Equal(exeAntigo, File.ReadAllBytes(backup));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Ambiente.SiteAtualizacao, "ServerTelmeTro1.0.1.exe")),
                             File.ReadAllBytes(Path.Combine(pasta, "ServerTelmeTro.exe")));
                // RestartServerFood swaps ServerTelmeTro_Now.exe into place (see the last test),
                // so none may remain afterwards.
                Assert.False(File.Exists(Path.Combine(pasta, "ServerTelmeTro_Now.exe")));
                // The log gains a line per run, so this checks that the updater ran once, with the
                // single argument AUTO.
                Assert.Equal("AUTO", File.ReadAllText(Path.Combine(pasta, "CylaliaAtualiza.log")).Trim());
                Assert.Equal(File.ReadAllBytes(Path.Combine(Ambiente.SiteAtualizacao, "BANCO.GDB")),
                             File.ReadAllBytes(Path.Combine(sistema, "BaseNova", "BANCO.GDB")));
            }
            finally
            {
                File.WriteAllText(versaoSite, original);
                // O exe novo é filho do RestartServerFood: acha-se pela pasta em que roda.
                Ambiente.Processo("sh", $"-c 'for p in /proc/[0-9]*; do [ \"$(readlink $p/cwd)\" = {pasta} ] && kill ${{p#/proc/}}; done'", null).WaitForExit();
            }
        }

        [Fact]
        public void SiteSemOArquivoDeVersaoNaoImpedeAEscuta()
        {
            string pasta = Ambiente.NovaPastaSistema();
            Ambiente.GravaIni(pasta, "/tmp/nao-existe.GDB", "S");
            string versaoSite = Path.Combine(Ambiente.SiteAtualizacao, "updateservertelmetro.txt");
            File.Move(versaoSite, versaoSite + ".fora");
            var processo = Ambiente.IniciaMono(pasta, "ServerTelmeTro.exe");
            try
            {
                Assert.True(Ambiente.EsperaPorta(90), "Sem a versão no site o servidor não escutou.");
            }
            finally
            {
                File.Move(versaoSite + ".fora", versaoSite);
                processo.Kill();
                processo.WaitForExit();
            }
        }

        [Fact]
        public void RestartServerFoodSemOsDoisExesGravaLogENaoMoveNada()
        {
            // A bare folder: RestartServerFood and a placeholder ServerTelmeTro.exe, but no
            // ServerTelmeTro_Now.exe.
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            File.Copy(Path.Combine(Ambiente.Raiz, "RestartServerFood/bin/Debug/net48/RestartServerFood.exe"), Path.Combine(pasta, "RestartServerFood.exe"));
            File.WriteAllText(Path.Combine(pasta, "ServerTelmeTro.exe"), "atual");

            var restart = Ambiente.IniciaMono(pasta, "RestartServerFood.exe");
            Assert.True(restart.WaitForExit(60000));

            string log = File.ReadAllText(Path.Combine(pasta, "Log.log"));
            Assert.Contains("Erro ao encontrar arquivo.", log);
            // The logged paths use a backslash separator even under Mono, so they are matched
            // literally.
            Assert.Contains(pasta + @"\ServerTelmeTro.exe", log);
            Assert.Contains(pasta + @"\ServerTelmeTro_Now.exe", log);
            Assert.Equal("atual", File.ReadAllText(Path.Combine(pasta, "ServerTelmeTro.exe")));
            // Only the two copied files and Log.log: nothing was renamed or created.
            Assert.Equal(3, Directory.GetFiles(pasta).Length);
        }
    }
}
