/*
 * Reads restaurant data from a Firebird database and returns most results as delimited strings. It
 * also records orders from the app and sends each finished order to ImpressaoPedidos for printing.
 * Every public query first calls GetCon. GetCon rebuilds the connection string from an INI file on
 * each call and returns the literal "Erro" when the database path is unusable. Each query opens
 * its own FbConnection, fills a DataTable or reads one scalar, and logs any FbException through
 * GeraLog before returning an error string or null. InsertItensMesa calls BuscaCodigoMesa, then
 * AbrirMesa (which uses BuscaContaMesa) if needed, then GetNumPedido, GetDescProduto per item, and
 * finally MesaOuComanda.
 */
using FirebirdSql.Data.FirebirdClient;
using ServerTelmeTro.Impressao;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ServerTelmeTro.FireBird
{
    /// <summary>
    /// The class has no fields, so instances carry no state between calls; each method builds and
    /// disposes its own connection.
    /// </summary>
    public class AcessoFb
    {
        /// <summary>
        /// Appends one line to Log.log in the current working directory. Only an IOException is
        /// caught, and it is shown in a message box rather than rethrown, so callers that log from
        /// a catch block do not fail a second time on a locked log file.
        /// </summary>
        public void GeraLog(string pValor)
        {
            try
            {
                File.AppendAllText(Environment.CurrentDirectory + @"\Log.log", pValor + Environment.NewLine);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Re-reads ConfigServerTelmeTro.ini on every call, so an edited path takes effect on the
        /// next query without a restart. Callers do not inspect exceptions here; they compare the
        /// returned text against "Erro" to detect a bad configuration.
        /// </summary>
        public static string GetCon()
        {
            INIFile ar = new INIFile(Environment.CurrentDirectory + @"\ConfigServerTelmeTro.ini");
            string strBanco = ar.Read("Config", "CaminhoBanco");
            // An empty CaminhoBanco entry is treated the same as a missing file: both return the
            // "Erro" sentinel.
            if (strBanco != "")
            {
                // The existence check looks at this machine's disk, and the connection below
                // always targets localhost, so the database file must live on the same host as
                // this server.
                if (File.Exists(strBanco))
                {
                    // Usuário e senha do banco: [Config] Usuario e Senha, ou os padrões do Firebird.
                    string strUsuario = ar.Read("Config", "Usuario");
                    string strSenha = ar.Read("Config", "Senha");
                    // With CaminhoBanco set to C:\dados\base.fdb and Usuario empty, this yields
                    // "User ID = sysdba; Password = ...; Database = localhost:C:\dados\base.fdb;
                    // DataSource = localhost; Charset = NONE; ".
                    string vCon = "User ID = " + (strUsuario == "" ? "sysdba" : strUsuario) + "; " +
                          "Password = " + (strSenha == "" ? "masterkey" : strSenha) + "; " +
                          "Database = localhost:" + strBanco + "; " +
                          "DataSource = localhost; Charset = NONE; ";
                    return vCon;
                }
                else
                {
                    return "Erro";
                }
            }
            else
            {
                return "Erro";
            }
        }

        //capturar lista de vendedores
        public string GetListaVendedores()
        {
            // Builds one "code - name|" entry per active seller, for example "7 - ANA|12 - JOAO|".
            // That is the same shape Login later splits on '-'. No active sellers gives an empty
            // string.
            string vSql = "select * from VENDEDOR where ativo_vend = 'S';";
            string vRetorno = "";
            DataTable dt = new DataTable();
            // GetCon runs here for the check and again below for the connection, so the INI file
            // is read twice per call.
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return "Erro ao acessar banco de dados";
            }
            else
            {
                // The using block disposes the connection. The finally block closes it even when
                // the catch returns early.
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        FbDataAdapter da = new FbDataAdapter();
                        da.SelectCommand = cmdUser;
                        da.Fill(dt);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Every entry, including the last, ends with '|', so splitting the
                            // result on '|' leaves an empty final piece.
                            vRetorno += dt.Rows[i].Field<int>("COD_VEND") + " - " + dt.Rows[i].Field<string>("NOME_VEND") + "|";
                        }
                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        // Unlike the other list methods, this one returns "Erro" followed by the
                        // full exception text rather than the bare "Erro".
                        return "Erro" + e.ToString();
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return vRetorno;
            }
        }
        //capturar lista de grupos
        public string GetListaGrupos()
        {
            // Returns every LABORATORIO row as "code;name|", sorted by name, for example
            // "3;BEBIDAS|5;LANCHES|". On an FbException it returns only "Erro".
            string vSql = "SELECT COD_LAB, NOME_LAB FROM LABORATORIO ORDER BY NOME_LAB;";
            string vRetorno = "";
            DataTable dt = new DataTable();
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return "Erro ao acessar banco de dados";
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        FbDataAdapter da = new FbDataAdapter();
                        da.SelectCommand = cmdUser;
                        da.Fill(dt);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // The separator is ';' here, not the " - " used for sellers, so each
                            // list needs its own parsing on the receiving side.
                            vRetorno += dt.Rows[i].Field<int>("COD_LAB") + ";" + dt.Rows[i].Field<string>("NOME_LAB") + "|";
                        }
                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return "Erro";
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return vRetorno;
            }
        }
        //capturar lista de produtos
        public string GetListaProdutos(string pCodGrupo)
        {
            // Selects products of one group that are marked visible to the app and active. A
            // product also needs at least one produto_rest_imp row for company 1. Stock comes
            // through a left join, so products without a company-1 stock row are still returned.
            string vSql = "select P.cod_pro, P.nome_pro, P.valor_pro, P.PROMOCAO_PRO, P.caminho_foto_pro, E.estoque " +
                          "  FROM PRODUTO P " +
                          "       left outer join estoque E " +
                          "         on( e.cod_pro = P.cod_pro and e.cod_emp= 1 ) " +
                          " where P.cod_lab=@CodGrupo and P.ANDROID_VISUALIZA='S' and ATIVO_PRO='S'   " +
                          "   AND EXISTS (SELECT 1 FROM produto_rest_imp local " +
                          "               where local.cod_pro = P.cod_pro and local.cod_emp=1) " +
                          " ORDER BY p.nome_pro";
            string vRetorno = "";
            DataTable dt = new DataTable();
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return "Erro ao acessar banco de dados";
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        // The group code is bound as a parameter, so the caller's text is never
                        // pasted into the SQL.
                        cmdUser.Parameters.AddWithValue("@CodGrupo", pCodGrupo);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        FbDataAdapter da = new FbDataAdapter();
                        da.SelectCommand = cmdUser;
                        da.Fill(dt);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Each entry is "code;name;price|". The decimal price is turned into
                            // text with the current culture, so under a comma-decimal culture a
                            // row reads "10;REFRI;5,50|". Using ';' as the field separator keeps
                            // that comma from splitting fields.
                            vRetorno += dt.Rows[i].Field<int>("cod_pro") + ";" + dt.Rows[i].Field<string>("nome_pro") + ";" + dt.Rows[i].Field<decimal>("valor_pro") + "|";
                        }
                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return "Erro";
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return vRetorno;
            }
        }
        //capturar lista de mesas
        public string GetListaDeMesas()
        {
            // Ordem strips the thousands band from COD: 15, 2015 and 3015 all get Ordem 15.
            // Sorting by Ordem then Cod therefore lists 1, 2001, 3001, 2, 2002 and so on. STATUS
            // is the newest non-1 conta_cliente status for the table, or 1 when there is none;
            // RDB$DATABASE supplies the single row that wraps that scalar. The LIKE pattern
            // becomes '%' when REST_ABRIR_ANDROID is 'S', showing every status. Otherwise it is
            // '0', showing only tables whose latest account has status 0.
            string vSql = "select M.*, " +
            "        case when COD < 2000 then COD " +
            "             when COD < 3000 then COD - 2000 " +
            "             when COD < 4000 then COD - 3000 " +
            "             when COD < 5000 then COD - 4000 " +
            "             when COD < 6000 then COD - 5000 " +
            "             when COD < 7000 then COD - 6000 " +
            "             when COD < 8000 then COD - 7000 " +
            "             when COD < 9000 then COD - 8000 end " +
            "        Ordem, " +
            "        (select coalesce((select first 1 c.status" +
            "                            from conta_cliente c" +
            "                           where c.conta = M.cod and status <> 1" +
            "                           order by CODIGO desc),1) status" +
            "           from  RDB$DATABASE) STATUS " +
            "  from MESAS_ADICIONAIS M" +
            " where M.COD_EMP=1 and (m.bloqueado <> 'S' or m.bloqueado is null) " +
            "   and COALESCE(M.delivery,'')<>'S' " +
            "   and (select coalesce((select first 1 c.status" +
            "                            from conta_cliente c" +
            "                           where c.conta = M.cod and status <> 1" +
            "                           order by CODIGO desc),1) status" +
            "           from RDB$DATABASE) like (select case when REST_ABRIR_ANDROID = 'S' then '%' else '0' end" +
            "                                       from parametros where cod_emp=1 ) " +
            " order by Ordem, Cod";
            string vRetorno = "";
            DataTable dt = new DataTable();
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return "Erro ao acessar banco de dados";
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        FbDataAdapter da = new FbDataAdapter();
                        da.SelectCommand = cmdUser;
                        da.Fill(dt);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Each entry is "DESCRICAO;JUNTA;STATUS|". A table that is not joined
                            // to another has a null JUNTA, which concatenates as an empty field,
                            // giving entries such as "12;;0|".
                            vRetorno += dt.Rows[i].Field<string>("DESCRICAO").ToString() + ";" + dt.Rows[i].Field<string>("JUNTA") + ";" + dt.Rows[i].Field<int>("STATUS") + "|";
                        }
                    }
                    catch (FbException e)
                    {
                        GeraLog(e.ToString());
                        return "Erro";
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return vRetorno;
            }

        }
        //capturar itens da mesa
        public string GetItensMesa(string pDESCRICAO)
        {
            // The inner select finds the account that owns the given table. If the table's JUNTA
            // matches another table's DESCRICAO, the account of that other table is used;
            // otherwise the table's own. Among that account's conta_cliente rows, the first with
            // STATUS 0 gives the CODIGO whose items are listed. No open account makes the subquery
            // null, so no rows come back and the result is "". The parameter is cast to BIGINT
            // here, whereas BuscaCodigoMesa pads the text to six digits instead.
            string vSql = "select I.cancelado, I.COD_PRO, I.quant, I.valor, (I.quant * I.valor) TOTAL, P.desc_cupom,  V.nome_vend, I.conta_origem, i.codigo, i.ordem " +
                                "  from itens_conta_cliente I " +
                                "  inner join VENDEDOR V " +
                                "  on( V.cod_vend = I.cod_vend ) " +
                                "  inner join PRODUTO P" +
                                "  on( P.cod_pro = I.cod_pro ) " +

                                "  where I.codigo = " +

                                " ( SELECT first 1 C.CODIGO " +

                                " FROM CONTA_CLIENTE C " +
                                " inner join MESAS_ADICIONAIS MA " +
                                " on ( MA.cod = C.conta ) " +

                                " WHERE C.CONTA = " +
                                " ( select case when MA2.cod is null " +
                                " then MA.cod else MA2.cod end " +
                                " from MESAS_ADICIONAIS MA " +

                                        " left outer join MESAS_ADICIONAIS MA2 " +
                                        " on( MA2.DESCRICAO = MA.JUNTA ) " +

                                        " where ( MA.DESCRICAO=CAST(@Descricao AS BIGINT) ) and MA.COD_EMP=1) " +

                                " AND C.STATUS = 0 " +

                                ")";
            string vRetorno = "";
            DataTable dt = new DataTable();
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return "Erro ao acessar banco de dados";
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        cmdUser.Parameters.AddWithValue("@Descricao", pDESCRICAO);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        FbDataAdapter da = new FbDataAdapter();
                        da.SelectCommand = cmdUser;
                        da.Fill(dt);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Fields per item, in order: cancelled flag, product, quantity, unit
                            // value, coupon description, seller name, total, origin account,
                            // account code and item ordinal. TOTAL is computed in SQL as quant
                            // times valor. A null CONTA_ORIGEM becomes an empty field, and the
                            // decimals use current-culture formatting.
                            vRetorno += dt.Rows[i].Field<int>("CANCELADO") + ";" + dt.Rows[i].Field<int>("COD_PRO") + ";" + dt.Rows[i].Field<decimal>("QUANT") + ";" + dt.Rows[i].Field<decimal>("VALOR") + ";" + dt.Rows[i].Field<string>("DESC_CUPOM") + ";" + dt.Rows[i].Field<string>("NOME_VEND") + ";" + dt.Rows[i].Field<decimal>("TOTAL") + ";" + dt.Rows[i].Field<int?>("CONTA_ORIGEM") + ";" + dt.Rows[i].Field<int>("CODIGO") + ";" + dt.Rows[i].Field<int>("ORDEM") + "|";
                        }
                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return "Erro";
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return vRetorno;
            }
        }
        //capturar imagem do produto
        public byte[] GetImagemProd(string pCodPro)
        {
            // The stored value is a file path on this server, not the image itself; the bytes are
            // read from that path.
            string vSql = "select CAMINHO_FOTO_PRO from PRODUTO where COD_PRO=@CodPro";
            string vCon = GetCon();
            byte[] vImagem = null;
            if (vCon == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return null;
            }
            else
            {
                using (FbConnection myCon = new FbConnection(vCon))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        cmdUser.Parameters.AddWithValue("@CodPro", pCodPro);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        // A NULL CAMINHO_FOTO_PRO comes back as DBNull, whose text is empty.
                        // File.Exists("") is false, so the method returns null.
                        string vCaminhoImg = cmdUser.ExecuteScalar().ToString();
                        // A missing file leaves vImagem null. Callers therefore get null both for
                        // "no image" and for a configuration or database error.
                        if (File.Exists(vCaminhoImg))
                        {
                            vImagem = File.ReadAllBytes(vCaminhoImg);
                        }
                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return null;
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return vImagem;
            }
        }


        /// <summary>
        /// Verifica se existe a imagem do produto
        /// </summary>
        public string GetExistImagem(string pCodPro)
        {
            // Uses the same path lookup as GetImagemProd but only reports whether the file exists.
            // It returns "S" or "N", with "N" also for a NULL path. Null means a configuration or
            // database error.
            string vSql = "select CAMINHO_FOTO_PRO from PRODUTO where COD_PRO=@CodPro";
            string vCon = GetCon();
            string strResult = "";

            if (vCon == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return null;
            }
            else
            {
                using (FbConnection myCon = new FbConnection(vCon))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        cmdUser.Parameters.AddWithValue("@CodPro", pCodPro);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        string vCaminhoImg = cmdUser.ExecuteScalar().ToString();

                        strResult = (File.Exists(vCaminhoImg)) ? "S" : "N";

                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return null;
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return strResult;
            }
        }


        /// <summary>
        /// Busca se o uso de imagem de produto está ativo
        /// </summary>
        public string UsaImagemProd()
        {
            // Reads the image flag for company 1 only.
            string vSql = "select USAIMGPROD from PARAMETROS where COD_EMP = 1";
            string vCon = GetCon();
            string strResult = "";
            if (vCon == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return null;
            }
            else
            {
                using (FbConnection myCon = new FbConnection(vCon))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        // A NULL column yields DBNull, whose text is "", so an unset flag is
                        // reported as "N".
                        string vResult = cmdUser.ExecuteScalar().ToString();
                        if (vResult == "")
                        {
                            strResult = "N";
                        }
                        else
                        {
                            // Trim removes any padding around the stored flag, so the caller can
                            // compare it directly with "S".
                            strResult = vResult.Trim();
                        }

                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return null;
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return strResult;
            }
        }


        /// <summary>
        /// Busca configuração de uso de senha confirmação no APP
        /// </summary>
        public string UsaSenhaConfirmacao(int pCodEmp)
        {
            // The company code is an int formatted straight into the statement. Result handling
            // matches UsaImagemProd: "N" for NULL, the trimmed value otherwise, and null on error.
            string vSql = String.Format("select USASENHACONFAPP from PARAMETROS where COD_EMP = {0}", pCodEmp);
            string vCon = GetCon();
            string strResult = "";
            if (vCon == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return null;
            }
            else
            {
                using (FbConnection myCon = new FbConnection(vCon))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        string vResult = cmdUser.ExecuteScalar().ToString();
                        if (vResult == "")
                        {
                            strResult = "N";
                        }
                        else
                        {
                            strResult = vResult.Trim();
                        }

                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return null;
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return strResult;
            }
        }



        /// <summary>
        /// Busca o conteúdo da senha configuração de uso de senha confirmação no APP
        /// </summary>
        public string GetSenhaConfirmacao(int pCodEmp)
        {
            // Returns the stored confirmation value exactly as read, without the Trim the flag
            // lookups apply. A NULL column comes back as "", and null means a configuration or
            // database error.
            string vSql = String.Format("select SENHACONFAPP from PARAMETROS where COD_EMP = {0}", pCodEmp);
            string vCon = GetCon();
            string strResult = "";
            if (vCon == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return null;
            }
            else
            {
                using (FbConnection myCon = new FbConnection(vCon))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        strResult = cmdUser.ExecuteScalar().ToString();

                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        return null;
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return strResult;
            }
        }

        //inserir item na mesa
        /// <summary>
        /// Insere no banco os itens solicitados pelo celular, bem como informações do registro de Impressão
        /// Retorna o próximo número de pedido
        /// </summary>
        public string InsertItensMesa(Impressao.Pedido pedido)
        {
            // Starts empty and becomes the order number once the first item is inserted. Every
            // early return resets it to "", which is what callers see as failure.
            string result = "";

            string vCon = GetCon();
            ImpressaoPedidos imprimir = new ImpressaoPedidos();
            // Zero means either that no open account exists for the table or that the lookup
            // failed; both cases lead to opening a new account.
            int vCodigo = BuscaCodigoMesa(pedido.CodMesa, 1); //pegar o código de atendimento para a conta do cliente
            // CodMesa is a string here, and Convert.ToInt32 is needed because AbrirMesa takes an
            // int; non-numeric text throws a FormatException.
            if (vCodigo == 0) vCodigo = AbrirMesa(Convert.ToInt32(pedido.CodMesa), 1); //verificar se o retorno do código foi nulo ou 0, CASO ESTEJA. abrirá a mesa.

            // The number is fetched once before the loop, so every item of this order shares the
            // same PEDIDO_NUMERO.
            string NumPedido = GetNumPedido(pedido.DataHora);

            // For each item, ORDEM is the next ordinal within the account, separately for each
            // table: existing ordinals 1 to 4 give 5, and none gives 1. VALOR uses the promotional
            // price only when 0 < PROMOCAO_PRO < VALOR_PRO. With a price of 10, a promotion of 8
            // gives 8, while a promotion of 12 or 0 gives 10. Quantity text has ',' replaced by
            // '.' so 1,5 becomes the SQL number 1.5. Dates use the dd.MM.yyyy literal form.
            foreach (var item in pedido.Itens)
            {
                //-- Inserção para produção
                string vSql = "INSERT INTO ITENS_CONTA_CLIENTE (CODIGO, ORDEM, COD_PRO, COD_VEND, QUANT, VALOR, " +
                            " COD_EMP, CANCELADO, OBSERVACAO, PEDIDO_NUMERO, PEDIDO_DATA_HORA, PEDIDO_FECHADO)" +
                            " VALUES(" + vCodigo + ", " +
                            " ( Select coalesce(MAX(ORDEM), 0) + 1 from itens_conta_cliente where CODIGO=" + vCodigo + " and COD_EMP=" + pedido.CodEmp.ToString() + " ), " +
                            " " + item.CodPro.ToString() + ", " + pedido.CodGarcom.ToString() + ", " + item.Quantidade.ToString().Replace(",", ".") + ", " +
                            " ( Select case when PROMOCAO_PRO > 0 and PROMOCAO_PRO < VALOR_PRO then PROMOCAO_PRO else VALOR_PRO end VALOR_PRO from PRODUTO where COD_PRO=" + item.CodPro.ToString() + "), " +
                            pedido.CodEmp.ToString() + ", " +
                            " 0, @Obs, " + NumPedido + ", '" + pedido.DataHora.ToString("dd.MM.yyyy HH:mm") + "', 1)";

                //-- Inserção para impressão
                string vSql2 = "INSERT INTO COZINHA (CODIGO, ORDEM, COD_PRO, COD_VEND, QUANT, CANCELADO, " +
                            " OBSERVACAO, COD_EMP, HORA_PEDIDO, COZINHA, COPA, IMPRESSO," +
                            " PEDIDO_NUMERO, PEDIDO_DATA_HORA, PEDIDO_FECHADO, PEDIDO_MESA, HORA_ENTREGUE)" +
                            " VALUES(" + vCodigo + ", " +
                            " ( Select coalesce(MAX(ORDEM), 0) + 1 from COZINHA where CODIGO=" + vCodigo + " and COD_EMP=" + pedido.CodEmp.ToString() + " ), " +
                            " " + item.CodPro.ToString() + ", " + pedido.CodGarcom.ToString() + ", " + item.Quantidade.ToString().Replace(",", ".") + ", " +
                            " 0, @Obs, " + pedido.CodEmp.ToString() + ", '" + pedido.DataHora.ToString("HH:mm:ss") + "','S','S','S'," +
                            " " + NumPedido + ", '" + pedido.DataHora.ToString("dd.MM.yyyy HH:mm") + "',1,'','" + pedido.DataHora.ToString("HH:mm:ss") + "')";
                // The configuration check runs inside the loop, so with a bad path it returns ""
                // on the first item before anything is written.
                if (vCon == "Erro")
                {
                    GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                    return result = ""; //ERRO
                }
                else
                {
                    // Each item gets its own connection, and no explicit transaction spans the
                    // items. If item three fails, items one and two stay stored, the method
                    // returns "" and no printing happens.
                    using (FbConnection myCon = new FbConnection(vCon))
                    {
                        try
                        {
                            // The ITENS_CONTA_CLIENTE row goes first. The description lookup that
                            // follows fills the item that will later be printed.
                            using (FbCommand cmdUser = new FbCommand(vSql, myCon))
                            {
                                cmdUser.Parameters.AddWithValue("@Obs", item.Obs ?? "");
                                if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                                cmdUser.ExecuteNonQuery();
                                // GetDescProduto opens a separate connection of its own while this
                                // one stays open.
                                item.DescricaoProduto = GetDescProduto(item.CodPro);
                                result = NumPedido; //Sucess
                            }

                            // The COZINHA row reuses the open connection. If this insert fails,
                            // the ITENS_CONTA_CLIENTE row for the same item has already been
                            // executed.
                            using (FbCommand cmdUser = new FbCommand(vSql2, myCon))
                            {
                                cmdUser.Parameters.AddWithValue("@Obs", item.Obs ?? "");
                                if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                                cmdUser.ExecuteNonQuery();
                            }
                        }
                        catch (FbException e)
                        {
                            GeraLog(e.ToString());
                            // Returning here skips the printing after the loop.
                            return result = ""; //ERRO: o pedido não é impresso
                        }
                        finally
                        {
                            myCon.Close();
                        }
                    }
                }
            }
            // These two values are set only after every item has been inserted, just before the
            // order is handed to printing.
            pedido.NumPedido = NumPedido;
            pedido.MesaOuComanda = MesaOuComanda(pedido.CodEmp);
            // An order with no items skips the loop and still reaches this call, while result
            // stays "".
            imprimir.ImprimirPedido(pedido);
            return result;
        }


        /// <summary>
        /// Extrai e retorna este próximo número de pedido
        /// </summary>
        private string GetNumPedido(DateTime pDataHora)
        {
            // The lower bound is midnight of the order's day. For an order at 14:35:20 the range
            // runs from that day 00:00 to 14:35, so numbering restarts each day; the first order
            // of a day gets 1. Milliseconds left after the subtractions are dropped by the
            // minute-level format.
            string vSql = "select(coalesce(max(PEDIDO_NUMERO), 0) + 1) NUMERO from itens_conta_cliente where PEDIDO_DATA_HORA between '" +
                          pDataHora.Subtract(TimeSpan.FromHours(pDataHora.Hour)).AddMinutes(-pDataHora.Minute).AddSeconds(-pDataHora.Second).ToString("dd.MM.yyyy HH:mm") +
                          "' and '" + pDataHora.ToString("dd.MM.yyyy HH:mm") + "'";

            // There is no "Erro" check here. The using blocks dispose the connection and command
            // in place of a finally block.
            using (FbConnection myCon = new FbConnection(GetCon()))
            {
                using (FbCommand cmdUser = new FbCommand(vSql, myCon))
                {
                    try
                    {
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        // The coalesce makes the scalar at least 1, so no DBNull reaches ToString.
                        return cmdUser.ExecuteScalar().ToString();
                    }
                    catch (FbException e)
                    {
                        GeraLog(e.ToString());
                        // This "Erro" text goes straight into the INSERT statements built by
                        // InsertItensMesa.
                        return "Erro";
                    }
                }
            }
        }


        /// <summary>
        /// Extrai e retorna a descrição de um produto através do código
        /// </summary>
        private string GetDescProduto(int pCodPro)
        {
            // Reads the coupon description used when printing an item. The int code is
            // concatenated, and "Erro" is returned on an FbException.
            string vSql = "select DESC_CUPOM from PRODUTO where COD_PRO = " + pCodPro.ToString();
            string vCon = GetCon();

            using (FbConnection myCon = new FbConnection(vCon))
            {
                using (FbCommand cmdUser = new FbCommand(vSql, myCon))
                {
                    try
                    {
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        return cmdUser.ExecuteScalar().ToString();
                    }
                    catch (FbException e)
                    {
                        GeraLog(e.ToString());
                        return "Erro";
                    }
                }
            }
        }


        /// <summary>
        /// Extrai e retorna o código da mesa a qual pertence o item solicitado pelo cliente
        /// </summary>
        private int BuscaCodigoMesa(string pMesa, int pCodEmp)
        {
            // Uses the same account resolution as GetItensMesa. A table joined to another through
            // JUNTA resolves to the other table's account, and the first open (STATUS 0)
            // conta_cliente code for it is returned.
            string vSql = "SELECT first 1 C.CODIGO " +
                        " FROM CONTA_CLIENTE C " +
                        " inner join MESAS_ADICIONAIS MA " +
                        " on ( MA.cod = C.conta ) " +

                        " WHERE C.CONTA = " +
                                            " ( select case when MA2.cod is null " +
                                                          " then MA.cod else MA2.cod end " +
                                            " from MESAS_ADICIONAIS MA " +

                                                " left outer join MESAS_ADICIONAIS MA2 " +
                                                " on( MA2.DESCRICAO = MA.JUNTA ) " +

                                                " where ( MA.DESCRICAO=@Mesa ) and MA.COD_EMP=" + pCodEmp.ToString() + ") " +

                        " AND C.STATUS = 0;";

            // Zero is the shared signal for a configuration error, a database error and "no open
            // account".
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return 0; //ERRO
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        // The description is matched as six-digit text, so "12" becomes "000012";
                        // longer input is not truncated.
                        cmdUser.Parameters.AddWithValue("@Mesa", pMesa.PadLeft(6, '0'));
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        // The query runs twice: once to test for a row and again to read it. No
                        // row gives 0.
                        if (cmdUser.ExecuteScalar() != null)
                        {
                            return (int)cmdUser.ExecuteScalar();
                        }
                        return 0;
                    }
                    catch (FbException e)
                    {
                        GeraLog(e.ToString());
                        return 0; //ERRO
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Caso a mesa não esteja aberta, este método a abrirá.
        /// Extrai e retorna o código da mesa
        /// </summary>
        private int AbrirMesa(int pCodMesa, int pCodEmp)
        {
            // Resolves the table to its owning account before opening it, so joined tables share
            // one account. The procedure gets the current date and time from DateTime.Now, not the
            // order's DataHora, plus the account, company and fixed arguments. The new CODIGO is
            // read from the first returned row, and 0 is returned on a configuration or database
            // error.
            int vConta = BuscaContaMesa(pCodMesa, pCodEmp);
            string vSql = "SELECT * FROM SP_INSERT_CONTA_CLIENTE( " +
                           " '" + DateTime.Now.ToString("dd.MM.yyyy") + "', " +
                           " '" + DateTime.Now.ToString("HH:mm:ss") + "', " +
                           vConta.ToString() + ", " +
                           "1, " +
                           pCodEmp.ToString() + ", " +
                           "null, " +
                           "0, " +
                           "'" + DateTime.Now.ToString("dd.MM.yyyy") + "', " +
                           "'N');";
            DataTable dt = new DataTable();
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return 0; //ERRO
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        FbDataAdapter da = new FbDataAdapter();
                        da.SelectCommand = cmdUser;
                        da.Fill(dt);
                        return dt.Rows[0].Field<int>("CODIGO");
                    }
                    catch (FbException e)
                    {
                        GeraLog(e.ToString());
                        return 0; //ERRO
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Extrai o código da conta da mesa
        /// </summary>
        private int BuscaContaMesa(int pCodMesa, int pCodEmp)
        {
            // Resolves a table to the account that owns it: the COD of the table named in JUNTA if
            // there is one, otherwise its own COD. The padded code is written unquoted, so 12
            // appears in the SQL as the number 000012, not the text '000012' that BuscaCodigoMesa
            // binds.
            string vSql = "select case when MA2.cod is null then MA.cod else MA2.cod end CONTA " +
                    " from MESAS_ADICIONAIS MA " +

                        " left outer join MESAS_ADICIONAIS MA2 " +
                        " on( MA2.DESCRICAO = MA.JUNTA ) " +

                        " where ( MA.DESCRICAO=" + pCodMesa.ToString().PadLeft(6, '0') + " ) and MA.COD_EMP=" + pCodEmp.ToString() + ";";

            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return 0; //ERRO
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        return (int)cmdUser.ExecuteScalar();
                    }
                    catch (FbException e)
                    {
                        GeraLog(e.ToString());
                        return 0; //ERRO
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Extrai e retorna o tipo de controle de caixa que o sistema está usando
        /// </summary>
        public string MesaOuComanda(int pCodEmp)
        {
            // Lower-cases REST_TIPO and then capitalises its first letter, so "MESA" becomes
            // "Mesa". Surrounding spaces are kept because nothing trims the value. A NULL column
            // gives "". A configuration error returns a long message, whereas an FbException
            // returns only "Erro".
            string vSql = "select REST_TIPO from PARAMETROS where COD_EMP = " + pCodEmp.ToString();
            string vCon = GetCon();
            if (vCon == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return "Erro ao acessar banco de dados";
            }
            else
            {
                using (FbConnection myCon = new FbConnection(vCon))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        string vRetorno = cmdUser.ExecuteScalar().ToString().ToLower();
                        return vRetorno == "" ? vRetorno : char.ToUpper(vRetorno[0]) + vRetorno.Substring(1);
                    }
                    catch (FbException e)
                    {
                        GeraLog(e.ToString());
                        return "Erro";
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }
            }
        }


        //validar login
        public string Login(string pUsuario, string pSenha, int pCodVendedor, int pCodEmp)
        {
            string vRetorno = "";
            // Looks up the seller by name together with the parameters row of the given company;
            // pCodEmp is concatenated into the join.
            string vSql = "select vend.*, param.rest_tipo, param.REST_ABRIR_ANDROID from VENDEDOR vend inner join parametros param on( param.cod_emp=" + pCodEmp + " ) where vend.NOME_VEND=@NomeVend;";
            DataTable dt = new DataTable();
            if (GetCon() == "Erro")
            {
                GeraLog("Erro ao acessar o banco de dados : " + "Erro");
                return "Erro ao acessar banco de dados";
            }
            else
            {
                using (FbConnection myCon = new FbConnection(GetCon()))
                {
                    try
                    {
                        FbCommand cmdUser = new FbCommand(vSql, myCon);
                        // pUsuario must contain '-'. The name is the trimmed second piece, so "7 -
                        // ANA" gives "ANA"; without a '-' the index [1] throws.
                        cmdUser.Parameters.AddWithValue("@NomeVend", pUsuario.Split('-')[1].Trim());
                        if (myCon.State != ConnectionState.Open) { myCon.Open(); }
                        FbDataAdapter da = new FbDataAdapter();
                        da.SelectCommand = cmdUser;
                        da.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            // A NULL stored password becomes "", so a seller without a password
                            // matches an empty pSenha. The comparison is exact and case-sensitive,
                            // and only the first matching row is checked.
                            var vPass = dt.Rows[0].Field<string>("SENHA_VEND") == null ? "" : dt.Rows[0].Field<string>("SENHA_VEND");
                            if (pSenha != vPass)
                            {
                                vRetorno = "Senha Inválida";
                            }
                            else
                            {
                                // On success the caller receives "Sucesso|<rest_tipo>|ABRE_MESA"
                                // or "...|NAO_ABRE_MESA". Here rest_tipo is raw, without the
                                // capitalisation applied in MesaOuComanda.
                                vRetorno = "Sucesso|" + dt.Rows[0].Field<string>("rest_tipo") + "|" + ((dt.Rows[0].Field<string>("REST_ABRIR_ANDROID") == "S") ? "ABRE_MESA" : "NAO_ABRE_MESA");
                            }
                        }
                        else
                        {
                            // An unknown name returns the same text as a wrong password.
                            vRetorno = "Senha Inválida";
                        }
                    }
                    catch (FirebirdSql.Data.FirebirdClient.FbException e)
                    {
                        GeraLog(e.ToString());
                        // Like GetListaVendedores, this returns "Erro" followed by the full
                        // exception text.
                        return "Erro" + e.ToString();
                    }
                    finally
                    {
                        myCon.Close();
                    }
                }

                return vRetorno;
            }
        }
    }
}
