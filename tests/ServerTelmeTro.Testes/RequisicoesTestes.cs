/*
 * Sends each phone request as text to the server on port 211 and checks the reply, plus the rows
 * it leaves in the fixture's database. A request is a command name followed by "|"-separated
 * fields, with "#" between items in InsertVariosItensMesa. List replies end each entry with "|"
 * and separate fields with ";". The server and database are shared by the "Servidor" collection,
 * so each test that inserts uses its own table number.
 */
using System;
using System.IO;
using Xunit;

namespace ServerTelmeTro.Testes
{
    /// <summary>Cada requisição do celular, pela porta 211, com as linhas que o fixture inseriu.</summary>
    [Collection("Servidor")]
    public class RequisicoesTestes
    {
        private readonly ServidorFixture s;
        public RequisicoesTestes(ServidorFixture pServidor) { s = pServidor; }

        [Fact]
        public void ListasDeVendedoresGruposEProdutos()
        {
            // Sellers come back as "code - name", the same text Login takes as its first field.
            Assert.Equal("1 - JOAO|", Ambiente.Envia("GetListaVendedores"));
            Assert.Equal("2;BEBIDAS|1;PRATOS|", Ambiente.Envia("GetListaGrupos"));
            // Só os visíveis no Android, ativos e com local de impressão.
            Assert.Equal("10;Suco de laranja;7.5|", Ambiente.Envia("GetListaProdutos|2"));
        }

        [Fact]
        public void ListaDeMesasTrazStatusEDeixaForaAsBloqueadas()
        {
            string lista = Ambiente.Envia("GetListaDeMesas");
            // Tables are padded to six digits; table 8 reports status 1 while it has no items, and
            // the insert below turns it to 0.
            Assert.Contains("000008;;1|", lista);
            Assert.DoesNotContain("000009", lista);
            Ambiente.Envia("InsertItensMesa|8|20|1|1|1||0|0|");
            Assert.Contains("000008;;0|", Ambiente.Envia("GetListaDeMesas"));
        }

        [Fact]
        public void InsertItensMesaAbreAContaUmaVezEGravaItensECozinha()
        {
            string pedido1 = Ambiente.Envia("InsertItensMesa|1|10|1|2|1|sem gelo|0|0|");
            string pedido2 = Ambiente.Envia("InsertItensMesa|1|20|1|1.5|1||0|0|");
            // Back-to-back orders get consecutive numbers.
            Assert.Equal(int.Parse(pedido1) + 1, int.Parse(pedido2));

            // A segunda inserção usa a conta que a primeira abriu.
            Assert.Equal(1, Convert.ToInt32(Ambiente.Consulta(s.Banco, "SELECT COUNT(*) FROM CONTA_CLIENTE C JOIN MESAS_ADICIONAIS M ON M.COD = C.CONTA WHERE M.DESCRICAO = '000001' AND C.STATUS = 0")));
            // Each insert adds its own kitchen row, so the account the two inserts share holds
            // two.
            Assert.Equal(2, Convert.ToInt32(Ambiente.Consulta(s.Banco, "SELECT COUNT(*) FROM COZINHA C JOIN CONTA_CLIENTE CC ON CC.CODIGO = C.CODIGO WHERE CC.CONTA = 1")));
            Assert.Equal("sem gelo", Ambiente.Consulta(s.Banco, $"SELECT OBSERVACAO FROM COZINHA WHERE PEDIDO_NUMERO = {pedido1}"));

            // Itens da mesa: valor da promoção quando menor que o preço.
            string itens = Ambiente.Envia("GetItensMesa|000001");
            // The fourth request field is the quantity: 2 at the promotional unit price 7.5 gives
            // the total 15.
            Assert.StartsWith("0;10;2;7.5;SUCO LARANJA;JOAO;15;;", itens);
            // The quantity stays a decimal: 1.5 × 20 = 30.
            Assert.Contains("0;20;1.5;20;ARROZ COM FEIJAO E FAROFA;JOAO;30;;", itens);
        }

        [Fact]
        public void InsertVariosItensMesaGravaTodosNoMesmoPedido()
        {
            string pedido = Ambiente.Envia("InsertVariosItensMesa#2|10|1|1|1|a|0|0|#2|20|1|3|1|b|0|0|");
            // Both items of one InsertVariosItensMesa share the order number the reply returns.
            Assert.Equal(2, Convert.ToInt32(Ambiente.Consulta(s.Banco, $"SELECT COUNT(*) FROM ITENS_CONTA_CLIENTE WHERE PEDIDO_NUMERO = {pedido}")));
            Assert.Equal(2, Convert.ToInt32(Ambiente.Consulta(s.Banco, $"SELECT COUNT(*) FROM COZINHA WHERE PEDIDO_NUMERO = {pedido}")));
        }

        [Fact]
        public void InsertComOutroNumeroDeCamposEhErro()
        {
            // Six fields instead of nine get a fixed error message.
            Assert.Equal("Erro ao inserir itens.", Ambiente.Envia("InsertItensMesa|3|10|1|1|1"));
        }

        [Fact]
        public void CampoQueNaoConverteRespondeErro()
        {
            // A table number that does not convert makes the reply carry the error text after
            // "Erro : ".
            Assert.StartsWith("Erro : ", Ambiente.Envia("InsertItensMesa|x|10|1|1|1||0|0|"));
        }

        [Fact]
        public void ItemQueFalhaFazOPedidoFalhar()
        {
            // A observação não cabe na coluna: o primeiro item falha, e o segundo não vira pedido.
            Assert.Equal("", Ambiente.Envia($"InsertVariosItensMesa#6|10|1|1|1|{new string('a', 300)}|0|0|#6|20|1|1|1||0|0|"));
        }

        [Fact]
        public void Login()
        {
            // Login takes five fields; with three it answers with an error instead of checking the
            // password.
            Assert.Equal("Sucesso|MESA|ABRE_MESA", Ambiente.Envia("Login|1 - JOAO|123|1|1"));
            Assert.Equal("Senha Inválida", Ambiente.Envia("Login|1 - JOAO|999|1|1"));
            Assert.Equal("Erro ao fazer o Login.", Ambiente.Envia("Login|1 - JOAO|123"));
        }

        [Fact]
        public void ImagemDoProduto()
        {
            // The image reply is raw bytes equal to the fixture's photo file, so it is read with
            // EnviaBytes instead of as UTF-8 text.
            Assert.Equal(File.ReadAllBytes(s.Foto), Ambiente.EnviaBytes("GetImagemProd|10"));
            Assert.Equal("S", Ambiente.Envia("GetExistImagem|10"));
            Assert.Equal("N", Ambiente.Envia("GetExistImagem|20"));
        }

        [Fact]
        public void Configuracao()
        {
            Assert.Equal("S", Ambiente.Envia("Configuracao|UsaImagemProd"));
            Assert.Equal("Mesa", Ambiente.Envia("Configuracao|MesaOuComanda"));
            Assert.Equal("S", Ambiente.Envia("Configuracao|UsaSenhaConf"));
            Assert.Equal("4321", Ambiente.Envia("Configuracao|SenhaConfirmacao"));
        }

        [Fact]
        public void FuncaoNaoDefinida()
        {
            Assert.Equal("Função não definida.", Ambiente.Envia("Qualquer"));
        }

        [Fact]
        public void BancoInexistenteOuSenhaErradaEhErroEGeraLog()
        {
            // The running server picks up the rewritten ini without a restart, so pointing it at a
            // missing file makes the next request fail.
            Ambiente.GravaIni(s.Pasta, "/tmp/nao-existe.GDB", "S");
            try
            {
                Assert.Equal("Erro ao acessar banco de dados", Ambiente.Envia("GetListaGrupos"));
                Assert.Contains("Erro ao acessar o banco de dados", File.ReadAllText(Path.Combine(s.Pasta, "Log.log")));

                // A senha do banco, quando o ini a traz, é a que GetCon usa.
                Ambiente.GravaIni(s.Pasta, s.Banco, "S");
                // The file's only section is [Config], so the appended Senha key falls inside it.
                File.AppendAllText(Path.Combine(s.Pasta, "ConfigServerTelmeTro.ini"), "Senha=errada\n");
                Assert.Equal("Erro", Ambiente.Envia("GetListaGrupos"));
            }
            finally
            {
                // Restores the real database so later tests in the shared collection keep working.
                Ambiente.GravaIni(s.Pasta, s.Banco, "S");
            }
        }
    }
}
