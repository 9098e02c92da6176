/*
 * Sets up one running server for every test class in the "Servidor" collection: a new system
 * folder and database seeded with sellers, product groups, products, print locations, parameters
 * and nine tables, then the exe started under Mono. Construction finishes only once the port
 * opens, and Dispose stops the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ServerTelmeTro.Testes
{
    /// <summary>
    /// O ServerTelmeTro rodando como o usuário o roda (o exe sob o Mono, IniciaAuto=S), sobre um
    /// banco novo com os dados que os testes de requisição e de impressão usam.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly string Pasta = Ambiente.NovaPastaSistema();
        public readonly string Banco = Ambiente.NovoBanco();
        public readonly string Foto = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
        private readonly Process processo;

        public ServidorFixture()
        {
            // A minimal byte sequence with the JPEG start and end markers, so product 10's photo
            // path points to a real file, unlike product 20's.
            File.WriteAllBytes(Foto, new byte[] { 0xFF, 0xD8, 0x00, 0x10, 0xFF, 0xD9 });
            Ambiente.Executa(Banco,
                "INSERT INTO VENDEDOR VALUES (1, 'JOAO', '123', 'S')",
                "INSERT INTO VENDEDOR VALUES (2, 'MARIA', NULL, 'N')",
                "INSERT INTO LABORATORIO VALUES (1, 'PRATOS')",
                "INSERT INTO LABORATORIO VALUES (2, 'BEBIDAS')",
                $"INSERT INTO PRODUTO VALUES (10, 'Suco de laranja', 'SUCO LARANJA', 7.50, 0, '{Foto}', 2, 'S', 'S')",
                "INSERT INTO PRODUTO VALUES (11, 'Refrigerante', 'REFRI', 5, NULL, NULL, 2, 'N', 'S')",
                "INSERT INTO PRODUTO VALUES (20, 'Arroz', 'ARROZ COM FEIJAO E FAROFA', 25, 20, '/tmp/nao-existe.jpg', 1, 'S', 'S')",
                "INSERT INTO REST_LOCAIS_IMP VALUES (1, 1, 'COZINHA', 'Cozinha', 'NAO')",
                "INSERT INTO REST_LOCAIS_IMP VALUES (2, 1, 'BAR', 'Cozinha', 'NAO')",
                "INSERT INTO PRODUTO_REST_IMP VALUES (10, 2, 1)",
                "INSERT INTO PRODUTO_REST_IMP VALUES (20, 1, 1)",
                "INSERT INTO PRODUTO VALUES (30, 'Pudim', 'PUDIM', 9, NULL, NULL, 3, 'S', 'S')",
                "INSERT INTO PRODUTO_REST_IMP VALUES (30, 5, 1)", // o local 5 não existe
                "INSERT INTO PARAMETROS VALUES (1, 'MESA', 'S', 'S', 'S', '4321')");
            // Tables 1 to 9, with the code padded to six digits (table 7 gives '000007') and 'S'
            // in the fifth column only for table 9.
            for (int mesa = 1; mesa <= 9; mesa++)
                Ambiente.Executa(Banco, $"INSERT INTO MESAS_ADICIONAIS VALUES ({mesa}, 1, '{mesa:000000}', NULL, '{(mesa == 9 ? "S" : "N")}', NULL)");
            Ambiente.GravaIni(Pasta, Banco, "S");
            processo = Ambiente.IniciaMono(Pasta, "ServerTelmeTro.exe");
            // If the port never opens, the constructor throws and every test in the collection
            // fails.
            Assert.True(Ambiente.EsperaPorta(90), "O servidor não abriu a porta 211.");
        }

        public void Dispose()
        {
            processo.Kill();
            // Blocks until the killed process has actually exited.
            processo.WaitForExit();
        }
    }

    /// <summary>
    /// Test classes share this single fixture instance only if they carry [Collection("Servidor")]
    /// with the same name.
    /// </summary>
    [CollectionDefinition("Servidor")]
    public class ServidorColecao : ICollectionFixture<ServidorFixture> { }
}
