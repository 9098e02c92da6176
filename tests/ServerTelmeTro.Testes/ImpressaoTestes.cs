using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ServerTelmeTro.Testes
{
    /// <summary>
    /// Os tickets da cozinha saem na fila CUPS "Cozinha" (cups-pdf), que grava um PDF por ticket
    /// em ~/PDF; o texto de cada um é lido com pdftotext.
    /// </summary>
    [Collection("Servidor")]
    public class ImpressaoTestes
    {
        static readonly string PastaPdf = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        [Fact]
        public void PedidoImprimeUmTicketPorLocalComSeusItens()
        {
            var inicio = DateTime.Now.AddSeconds(-1);
            string pedido = Ambiente.Envia("InsertItensMesa|4|10|1|2|1|pouco acucar|0|0|");
            string ticket = Tickets(inicio, "pouco acucar", 1).Single();
            Assert.Contains(pedido.PadLeft(4, '0'), ticket);
            Assert.Contains("Mesa : 000004", ticket);
            Assert.Contains("BAR", ticket);
            Assert.Contains("JOAO", ticket);
            Assert.Contains("SUCO LARANJA", ticket);

            inicio = DateTime.Now.AddSeconds(-1);
            pedido = Ambiente.Envia("InsertVariosItensMesa#5|10|1|1|1|com limao|0|0|77#5|20|1|1|1|bem passado|0|0|77");
            var tickets = Tickets(inicio, "77", 2);
            string bar = tickets.Single(t => t.Contains("BAR"));
            string cozinha = tickets.Single(t => t.Contains("COZINHA"));
            Assert.All(tickets, t => Assert.Contains(pedido.PadLeft(4, '0'), t));
            Assert.Contains("com limao", bar);
            Assert.DoesNotContain("ARROZ", bar);
            // O Mono desenha as fontes maiores que o Windows: o fim da linha fica fora do papel.
            Assert.Contains("ARROZ COM FEIJA", cozinha);
            Assert.Contains("FAROFA", cozinha);
            Assert.Contains("bem passado", cozinha);
            Assert.DoesNotContain("SUCO", cozinha);

            // O pudim tem um local que não existe: fica sem ticket, e o suco sai.
            inicio = DateTime.Now.AddSeconds(-1);
            pedido = Ambiente.Envia("InsertVariosItensMesa#7|30|1|1|1||0|0|#7|10|1|1|1|sem pudim|0|0|");
            Assert.Matches(@"^\d+$", pedido);
            Assert.Contains(pedido.PadLeft(4, '0'), Tickets(inicio, "sem pudim", 1).Single());
        }

        /// <summary>Espera os PDFs novos que contêm pTexto e retorna o texto deles.</summary>
        static string[] Tickets(DateTime pDesde, string pTexto, int pQuantos)
        {
            string[] textos = null;
            Ambiente.Espera(() =>
            {
                textos = Directory.Exists(PastaPdf)
                    ? Directory.GetFiles(PastaPdf, "*.pdf").Where(a => File.GetLastWriteTime(a) >= pDesde)
                               .Select(Texto).Where(t => t.Contains(pTexto)).ToArray()
                    : new string[0];
                return textos.Length >= pQuantos;
            }, 60);
            Assert.Equal(pQuantos, textos.Length);
            return textos;
        }

        static string Texto(string pPdf) => Ambiente.SaidaDe("pdftotext", $"\"{pPdf}\" -");
    }
}
