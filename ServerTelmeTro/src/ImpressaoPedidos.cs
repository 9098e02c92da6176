/*
 * Prints one ticket per print location for a restaurant order. ImprimirPedido reads each item's
 * location codes from PRODUTO_REST_IMP, turns them into descriptions with GetNomeLocal, and groups
 * the items by description. It then finds each location's printer with RetImpressora and prints a
 * PrintDocument whose page Pd_PrintPage draws, wrapping text with QuebraTexto and looking up the
 * waiter's name. Each lookup opens its own Firebird connection from AcessoFb.GetCon, and the
 * acessoFb instance is used only to write logs.
 */
using FirebirdSql.Data.FirebirdClient;
using ServerTelmeTro.FireBird;
using ServerTelmeTro.Impressao;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ServerTelmeTro
{
    class ImpressaoPedidos
    {
        private readonly AcessoFb acessoFb = new AcessoFb();

        /// <summary>
        /// Gives the printer for a location description, matched exactly, only where
        /// UTILIZA_MONITOR is 'NAO'; with no match it returns "", and with several matching rows
        /// the last one read is kept.
        /// </summary>
        public string RetImpressora(string pNomeLocal, int pCodEmp)
        {
            string RetImpressora = "";

            string str = AcessoFb.GetCon();
            string strSql;
            strSql = "SELECT IMPRESSORA FROM REST_LOCAIS_IMP WHERE COD_EMP = @CodEmp AND DESCRICAO = @NomeLocal AND UTILIZA_MONITOR = 'NAO'";
            using (FbConnection Sqlcon = new FbConnection(str))
            {
                using (FbCommand sqlcmd = new FbCommand(strSql, Sqlcon))
                {
                    sqlcmd.Parameters.AddWithValue("@CodEmp", pCodEmp);
                    sqlcmd.Parameters.AddWithValue("@NomeLocal", pNomeLocal);

                    if (Sqlcon.State != ConnectionState.Open)
                    {
                        Sqlcon.Open();
                    }

                    using (FbDataReader Sqldr = sqlcmd.ExecuteReader())
                    {
                        while (Sqldr.Read())
                        {
                            RetImpressora = Sqldr.GetString(0);
                        }
                    }
                }
            }

            return RetImpressora;
        }

        /// <summary>
        /// Returns the COD_LOCAL codes linked to the product for the company, an empty list when
        /// there are none, and null when the connection string is "Erro" or the query raises
        /// FbException; ImprimirPedido treats null as empty.
        /// </summary>
        public List<int> LocaisProdutos(int pCodProduto, int pCodEmp)
        {
            string str = "Select COD_PRO, COD_LOCAL from PRODUTO_REST_IMP " +
                 "where COD_PRO = @CodPro and COD_EMP = @CodEmp";

            DataTable dt = new DataTable();
            List<int> lt = new List<int>();

            string strCon = AcessoFb.GetCon();
            if (strCon == "Erro")
            {
                acessoFb.GeraLog("Erro ao acessar o banco de dados : Erro");
                return null;
            }

            using (FbConnection Sqlcon = new FbConnection(strCon))
            {
                try
                {
                    FbCommand sqlcmd = new FbCommand(str, Sqlcon);
                    sqlcmd.Parameters.AddWithValue("@CodPro", pCodProduto);
                    sqlcmd.Parameters.AddWithValue("@CodEmp", pCodEmp);
                    if (Sqlcon.State != ConnectionState.Open)
                        Sqlcon.Open();

                    FbDataAdapter sqlda = new FbDataAdapter();
                    sqlda.SelectCommand = sqlcmd;
                    sqlda.Fill(dt);

                    if (dt.Rows.Count > 0)
                        for (int itens = 0; itens < dt.Rows.Count; itens++)
                            lt.Add(dt.Rows[itens].Field<int>("COD_LOCAL"));

                    return lt;

                }
                catch (FbException ex)
                {
                    acessoFb.GeraLog(ex.ToString());
                    return null;
                }
                finally { Sqlcon.Close(); }
            }
        }

        /// <summary>
        /// Returns true only if at least one ticket printed and none threw. Example: item A at
        /// Cozinha and Bar, item B at Cozinha gives groups Cozinha {A, B} and Bar {A}; if Bar has
        /// no printer it is skipped and Cozinha printing makes the result true. An order whose
        /// locations have no printers returns false.
        /// </summary>
        public bool ImprimirPedido(Pedido pPedido)
        {
            bool retorno = false;
            bool falhou = false;

            // Changes the caller's items in place; Itens must not be null.
            pPedido.Itens = pPedido.Itens.Select(item =>
            {
                var locaisDoProduto = LocaisProdutos(item.CodPro, pPedido.CodEmp) ?? new List<int>();
                // One query per location code, so an item with n locations costs n + 1 queries.
                List<string> locaisDescricao = locaisDoProduto.Select(codLocal => GetNomeLocal(codLocal, pPedido.CodEmp)).ToList();
                item.LocaisImpressao = locaisDescricao;
                return item;
            }).ToList();

            // Each item is repeated once per location and grouped by the exact description text;
            // an item with no locations falls in no group and is never printed.
            var gruposPorLocal = from item in pPedido.Itens
                                 from local in item.LocaisImpressao
                                 group item by local into g
                       select new GrupoImpressao
                       {
                           LocalImpressao = g.Key,
                           Itens = g.ToList()
                       };

            foreach (var vGrupoImpressao in gruposPorLocal)
            {
                // Trim is used only for this lookup; the untrimmed description is printed on the
                // ticket.
                string vPrinter = RetImpressora(vGrupoImpressao.LocalImpressao.Trim(), pPedido.CodEmp);
                // A location that uses a monitor, or has no printer, gets no ticket: an empty
                // PrinterName would send it to the default printer.
                if (vPrinter == "") continue;
                using (PrintDocument pd = new PrintDocument())
                {
                    try
                    {
                        // PaperSize is in hundredths of an inch, so this is a 2.9 inch wide, 60
                        // inch long page; Pd_PrintPage never sets HasMorePages, so the whole
                        // ticket must fit on this one page.
                        PageSettings pageSettings = new PageSettings
                        {
                            PaperSize = new PaperSize("Custom", 290, 6000)
                        };

                        pd.DefaultPageSettings = pageSettings;
                        // StandardPrintController prints without the progress dialog that
                        // PrintDocument shows by default.
                        pd.PrintController = new StandardPrintController();
                        pd.PrintPage += (sender, e) => Pd_PrintPage(sender, e, pPedido, vGrupoImpressao);
                        pd.PrinterSettings = new PrinterSettings
                        {
                            PrinterName = vPrinter
                        };
                        // An invalid printer name or an error while drawing the page surfaces here
                        // and is caught below.
                        pd.Print();
                        // A failed group does not stop later tickets, and no later success
                        // hides it: falhou makes the result false.
                        retorno = true;
                    }
                    catch
                    {
                        // Nothing is logged; only the flag records the failure.
                        falhou = true;
                    }
                }
            }

            return retorno && !falhou;
        }

        /// <summary>
        /// Draws the whole ticket on one page: a 290 by 65 black band holding the order number and
        /// table in white, then the print time, the location title, table, customer label and
        /// waiter, the Qtd./Descrição headings between two rules, and the items below.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e, Pedido pPedido, GrupoImpressao pGrupoImpressao)
        {
            Rectangle cabecalho = new Rectangle(0, 0, 290, 65);

            float topoResponsavel = 22;
            float xPedido = cabecalho.X + 5;
            float yPedido = 3;
            float xMesa = cabecalho.X + 160;

            using (SolidBrush fundoBranco = new SolidBrush(Color.White))
            using (SolidBrush fundoPreto = new SolidBrush(Color.Black))
            using (Pen canetaPreta = new Pen(fundoPreto, 2))
            using (Font topoResponsavelFonte = new Font("Arial", 23))
            using (Font padraoFonte = new Font("Arial", 12))
            using (Font lblNegritoFonte = new Font("Arial", 12, FontStyle.Bold))
            using (Font lblTituloFonte = new Font("Arial", 16, FontStyle.Bold))
            {
                e.Graphics.FillRectangle(fundoPreto, cabecalho);
                e.Graphics.DrawString("Pedido", padraoFonte, fundoBranco, xPedido + 2, yPedido);
                // PadLeft only pads: "7" becomes "0007", and longer numbers are kept whole.
                // NumPedido must not be null.
                e.Graphics.DrawString(pPedido.NumPedido.PadLeft(4, '0'), topoResponsavelFonte, fundoBranco, xPedido, topoResponsavel);

                // A delivery table number, when present, takes the place of CodMesa, which is
                // otherwise padded to six digits: "12" becomes "000012".
                if (!string.IsNullOrEmpty(pPedido.NumMesaEntrega))
                    e.Graphics.DrawString(pPedido.NumMesaEntrega, topoResponsavelFonte, fundoBranco, xMesa, topoResponsavel);
                else
                    e.Graphics.DrawString(pPedido.CodMesa.PadLeft(6, '0'), topoResponsavelFonte, fundoBranco, xMesa, topoResponsavel);

                e.Graphics.DrawString(pPedido.MesaOuComanda, padraoFonte, fundoBranco, xMesa + 5, yPedido);
                // The time of printing is shown, not Pedido.DataHora.
                e.Graphics.DrawString(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), padraoFonte, fundoPreto, cabecalho.X, cabecalho.Bottom);
                // The title starts at x = 0 - 26 + 290 / 2 = 119.
                e.Graphics.DrawString(pGrupoImpressao.LocalImpressao, lblTituloFonte, fundoPreto, cabecalho.X - 26 + (cabecalho.Width / 2), 96);
                e.Graphics.DrawString(pPedido.MesaOuComanda + "  : " + pPedido.CodMesa.PadLeft(6, '0'), padraoFonte, fundoPreto, cabecalho.X, 130);
                e.Graphics.DrawString("Cliente : ", padraoFonte, fundoPreto, cabecalho.X, 150);
                // Runs a database query while the page is drawn; an unknown waiter prints an empty
                // name and a database error prints "Erro".
                e.Graphics.DrawString($"Garçom : {pPedido.CodGarcom} - {GetNomeVendedor(pPedido.CodGarcom)}", padraoFonte, fundoPreto, cabecalho.X, 170);
                e.Graphics.DrawLine(canetaPreta, 3, 200, 270, 200);
                e.Graphics.DrawString("Qtd.", lblNegritoFonte, fundoPreto, cabecalho.X, 200);
                e.Graphics.DrawString("Descrição", lblNegritoFonte, fundoPreto, cabecalho.X + 60, 200);
                e.Graphics.DrawLine(canetaPreta, 3, 220, 270, 220);

                // Item rows start on the lower rule at y 220 and move down by the regular font's
                // height for each wrapped line, plus one blank line after each description and
                // each observation.
                int yValor = 220;
                for (int x = 0; x < pGrupoImpressao.Itens.Count; x++)
                {
                    // A float is formatted with the current culture, so 1.5 may print as "1,5".
                    e.Graphics.DrawString(pGrupoImpressao.Itens[x].Quantidade.ToString(), lblNegritoFonte, fundoPreto, cabecalho.X + 5, yValor);

                    // Descriptions wrap at 20 characters to fit the column that starts at x + 62.
                    var linhasDeTexto = QuebraTexto(pGrupoImpressao.Itens[x].DescricaoProduto, 20);

                    foreach (var linha in linhasDeTexto)
                    {
                        e.Graphics.DrawString(linha, padraoFonte, fundoPreto, cabecalho.X + 62, yValor);
                        yValor += padraoFonte.Height;
                    }

                    yValor += padraoFonte.Height;

                    if (!string.IsNullOrEmpty(pGrupoImpressao.Itens[x].Obs))
                    {
                        e.Graphics.DrawString("Obs : ", lblNegritoFonte, fundoPreto, cabecalho.X, yValor);
                        // Observations start at x + 45, beside the "Obs : " label, and wrap at 40
                        // characters; a space is appended before wrapping.
                        var linhasDeObs = QuebraTexto(pGrupoImpressao.Itens[x].Obs.Insert(pGrupoImpressao.Itens[x].Obs.Length, " "), 40);

                        foreach (var linha in linhasDeObs)
                        {
                            e.Graphics.DrawString(linha, padraoFonte, fundoPreto, cabecalho.X + 45, yValor);
                            yValor += padraoFonte.Height;
                        }

                        yValor += padraoFonte.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the text at '\n', then cuts each piece into chunks of at most tamanhoMaximo
        /// characters, backing up to the last space of a full chunk and skipping that space.
        /// Example with 20: "Hamburguer com queijo extra" (27 chars) first gives "Hamburguer com
        /// queij", which is cut back at the space at index 14 to "Hamburguer com", and then "queijo
        /// extra". A word longer than the limit is cut mid-word, and empty pieces add no line.
        /// </summary>
        private string[] QuebraTexto(string texto, int tamanhoMaximo)
        {
            List<string> linhas = new List<string>();
            string[] palavras = texto.Split('\n');

            foreach (string palavra in palavras)
            {
                int inicio = 0;
                while (inicio < palavra.Length)
                {
                    int fim = Math.Min(tamanhoMaximo, palavra.Length - inicio);
                    string linha = palavra.Substring(inicio, fim);

                    int espacoIndex = linha.LastIndexOf(' ');
                    // Only a full-length chunk backs up, so the final shorter chunk stays whole; a
                    // space at index 0 is ignored, since cutting there would give an empty line.
                    if (espacoIndex > 0 && fim == tamanhoMaximo)
                    {
                        linha = linha.Substring(0, espacoIndex);
                        fim = espacoIndex + 1;
                    }

                    // Trim strips spaces left at either end of the chunk, such as one after a hard
                    // cut.
                    linhas.Add(linha.Trim());
                    inicio += fim;
                }
            }

            return linhas.ToArray();
        }


        /// <summary>
        /// Returns "Erro" on FbException, and that text is then used as a location description like
        /// any other. A code with no row returns "", which names no printer, so it prints nothing.
        /// </summary>
        public string GetNomeLocal(int pLocal, int pCodEmp)
        {
            string strSql = "select DESCRICAO from REST_LOCAIS_IMP " +
                "where COD = @CodLocal and COD_EMP = @CodEmp";

            using (FbConnection Sqlcon = new FbConnection(AcessoFb.GetCon()))
            {
                using (FbCommand sqlcmd = new FbCommand(strSql, Sqlcon))
                {
                    sqlcmd.Parameters.AddWithValue("@CodLocal", pLocal);
                    sqlcmd.Parameters.AddWithValue("@CodEmp", pCodEmp);
                    try
                    {
                        if (Sqlcon.State != ConnectionState.Open)
                            Sqlcon.Open();
                        return Convert.ToString(sqlcmd.ExecuteScalar());
                    }
                    catch (FbException ex)
                    {
                        acessoFb.GeraLog(ex.ToString());
                        return "Erro";
                    }
                }
            }
        }

        /// <summary>
        /// Returns "" for an unknown seller code and "Erro" on FbException; either text is printed
        /// as the waiter's name.
        /// </summary>
        public string GetNomeVendedor(int pCod)
        {
            string strSql = "select NOME_VEND from VENDEDOR where COD_VEND = @CodVend";

            using (FbConnection Sqlcon = new FbConnection(AcessoFb.GetCon()))
            {
                using (FbCommand sqlcmd = new FbCommand(strSql, Sqlcon))
                {
                    sqlcmd.Parameters.AddWithValue("@CodVend", pCod);
                    try
                    {
                        if (Sqlcon.State != ConnectionState.Open)
                            Sqlcon.Open();

                        return Convert.ToString(sqlcmd.ExecuteScalar());
                    }
                    catch (FbException ex)
                    {
                        acessoFb.GeraLog(ex.ToString());
                        return "Erro";
                    }
                }
            }
        }
    }
}
