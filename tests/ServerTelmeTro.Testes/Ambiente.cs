using FirebirdSql.Data.FirebirdClient;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServerTelmeTro.Testes
{
    /// <summary>
    /// O que os testes usam para montar o ServerTelmeTro como o usuário o roda: a pasta do
    /// sistema (exe numa subpasta, CylaliaAtualiza/BaseNova/Database na de cima), o banco criado
    /// pelo Firebird a partir de Banco/BANCO.sql, e o exe sob o Mono.
    /// </summary>
    static class Ambiente
    {
        public static readonly string Raiz = AcharRaiz();
        public static readonly string SiteAtualizacao = Path.Combine(Raiz, "stubs/atualizacao/www/servergarcom");
        static readonly string Saida = Path.Combine(Raiz, "ServerTelmeTro/bin/Debug/net48");

        static string AcharRaiz()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ServerTelmeTro.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>Cria a pasta do sistema com o ServerTelmeTro compilado e retorna a pasta do exe.</summary>
        public static string NovaPastaSistema()
        {
            var pasta = Path.Combine(Path.GetTempPath(), "servertelmetro-" + Guid.NewGuid().ToString("N"), "ServerTelmeTro");
            Directory.CreateDirectory(pasta);
            foreach (var arq in Directory.GetFiles(Saida).Where(a => !a.EndsWith(".ini")))
                File.Copy(arq, Path.Combine(pasta, Path.GetFileName(arq)));
            return pasta;
        }

        public static void GravaIni(string pPasta, string pBanco, string pAuto) =>
            File.WriteAllText(Path.Combine(pPasta, "ConfigServerTelmeTro.ini"), $"[Config]\nCaminhoBanco={pBanco}\nIniciaAuto={pAuto}\n");

        /// <summary>Cria um banco vazio pelo servidor Firebird, com o esquema do projeto.</summary>
        public static string NovoBanco()
        {
            var banco = Path.Combine("/tmp", "teste-" + Guid.NewGuid().ToString("N") + ".GDB");
            var isql = Processo("isql-fb", "-q -bail -user SYSDBA -password masterkey", null);
            isql.StandardInput.Write($"CREATE DATABASE 'localhost:{banco}';\nINPUT '{Raiz}/ServerTelmeTro/Banco/BANCO.sql';\n");
            isql.StandardInput.Close();
            isql.WaitForExit();
            Assert.True(isql.ExitCode == 0, isql.StandardError.ReadToEnd());
            return banco;
        }

        static FbConnection Conecta(string pBanco)
        {
            var con = new FbConnection($"User ID=sysdba;Password=masterkey;Database=localhost:{pBanco};Charset=NONE");
            con.Open();
            return con;
        }

        public static void Executa(string pBanco, params string[] pSql)
        {
            using (var con = Conecta(pBanco))
            {
                foreach (var sql in pSql)
                    using (var cmd = new FbCommand(sql, con)) cmd.ExecuteNonQuery();
            }
        }

        public static object Consulta(string pBanco, string pSql)
        {
            using (var con = Conecta(pBanco))
            using (var cmd = new FbCommand(pSql, con)) return cmd.ExecuteScalar();
        }

        public static Process Processo(string pExe, string pArgs, string pPasta)
        {
            var info = new ProcessStartInfo(pExe, pArgs)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = pPasta == null,
                RedirectStandardError = pPasta == null,
                WorkingDirectory = pPasta ?? Raiz,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Como no README: o que o programa inicia por um caminho com "\\" acha as DLLs da pasta.
            info.EnvironmentVariables["MONO_PATH"] = info.EnvironmentVariables["LD_LIBRARY_PATH"] = info.WorkingDirectory;
            return Process.Start(info);
        }

        /// <summary>Roda um comando até o fim e retorna o que ele escreveu.</summary>
        public static string SaidaDe(string pExe, string pArgs)
        {
            var p = Processo(pExe, pArgs, null);
            string saida = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return saida;
        }

        /// <summary>Inicia um exe .NET sob o Mono, na própria pasta, como o README.</summary>
        public static Process IniciaMono(string pPasta, string pExe) => Processo("mono", pExe, pPasta);

        /// <summary>Uma requisição do celular: envia, e lê a resposta até o servidor fechar.</summary>
        public static string Envia(string pRequisicao) => Encoding.UTF8.GetString(EnviaBytes(pRequisicao));

        public static byte[] EnviaBytes(string pRequisicao)
        {
            using (var cliente = new TcpClient("127.0.0.1", 211))
            using (var resposta = new MemoryStream())
            {
                // Um servidor que não responde nem fecha falha o teste em vez de travá-lo.
                cliente.ReceiveTimeout = 30000;
                var stream = cliente.GetStream();
                var bytes = Encoding.ASCII.GetBytes(pRequisicao);
                stream.Write(bytes, 0, bytes.Length);
                stream.CopyTo(resposta);
                return resposta.ToArray();
            }
        }

        /// <summary>Espera o servidor responder na porta 211 (o Load passa antes pelo site de atualização).</summary>
        public static bool EsperaPorta(int pSegundos)
        {
            for (var fim = DateTime.Now.AddSeconds(pSegundos); DateTime.Now < fim; Thread.Sleep(200))
            {
                try { return Envia("Ping") != null; }
                catch (SocketException) { }
                catch (IOException) { }
            }
            return false;
        }

        public static bool Espera(Func<bool> pCondicao, int pSegundos)
        {
            for (var fim = DateTime.Now.AddSeconds(pSegundos); DateTime.Now < fim; Thread.Sleep(100))
                if (pCondicao()) return true;
            return pCondicao();
        }
    }
}
