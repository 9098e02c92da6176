/*
 * Runs a TCP request server behind a borderless form that lives in the tray. On load, it compares
 * its version with a text file on a remote site, downloads new files and hands off to a restart
 * program. It then reads an INI setting to decide whether to start listening. IniciarConexao
 * starts, at most once per run, a listener thread on port 211 that accepts connections and gives
 * each socket its own thread running TrataClienteAsync, which reads one message, dispatches it by
 * command name to AcessoFb, sends one reply and closes the socket. The socket threads write status
 * text to ListBoxStatus only through Invoke or BeginInvoke.
 */
using ServerTelmeTro.FireBird;
using ServerTelmeTro.Impressao;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ServerTelmeTro
{
    public partial class FrmPrincipal : Form
    {
        /// <summary>
        /// Listening socket, created once by Executa and reused if Executa runs again; it is never
        /// closed here.
        /// </summary>
        private Socket skServidor;
        /// <summary>
        /// True only between a left-button press and the next release on the form; MouseMove reads
        /// it to decide whether to drag the window.
        /// </summary>
        private bool Clicou = false;
        /// <summary>
        /// Point inside the form where the drag began, kept so the form moves by the cursor's
        /// movement instead of jumping its corner to the cursor.
        /// </summary>
        private Point clickedAt;

        /// <summary>
        /// Windows API from wininet; the out parameter receives connection flags, and the reserved
        /// argument must be 0.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public FrmPrincipal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Verifica se o computador está conectado à internet
        /// </summary>
        public static bool IsConnected()
        {
            // The connection flags are received but discarded; only the true or false result is
            // used.
            int iDescricao;
            return InternetGetConnectedState(out iDescricao, 0);
        }

        private void FrmPrincipal_MouseMove(object sender, MouseEventArgs e)
        {
            if (Clicou)
            {
                // The form has no border or title bar, so this is how it is dragged. Example: a
                // press at (100, 20) inside the form with the cursor now at screen point (600,
                // 400) puts the form at (500, 380), keeping the grabbed point under the cursor.
                this.Location = new Point(Cursor.Position.X - clickedAt.X, Cursor.Position.Y - clickedAt.Y);
            }
        }

        private void FrmPrincipal_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag; other buttons leave Clicou unchanged.
            if (e.Button != MouseButtons.Left)
                return;

            Clicou = true;
            clickedAt = e.Location;
        }

        private void FrmPrincipal_MouseUp(object sender, MouseEventArgs e)
        {
            // Any button release ends the drag, even one that did not start it.
            Clicou = false;
        }

        private void BtnIniciar_Click(object sender, EventArgs e)
        {
            IniciarConexao();
        }

        private void IniciarConexao()
        {
            // bClicouIniciar is never reset, so both the button and the auto-start path open at
            // most one listener thread per run.
            if (!bClicouIniciar)
            {
                bClicouIniciar = true;
                // Called from the UI thread here, so Invoke runs AdicionaMensagem at once before
                // the thread starts.
                this.Invoke(new Action<string>(AdicionaMensagem), "Aguardando conexão.");

                // The thread is a foreground thread by default, which is why the close paths end
                // the process with Environment.Exit.
                Thread tServidor = new Thread(() => Executa(211));
                tServidor.Start();
            }
        }

        private void Executa(int pPortaServidor)
        {
            // IPAddress.Any accepts connections on every local IPv4 interface at the given port.
            IPEndPoint ipServidor = new IPEndPoint(IPAddress.Any, pPortaServidor);

            if (skServidor == null)
            {
                // Bind throws if the port is already in use. That exception is not inside the
                // loop's try, so it ends this thread before any client is accepted.
                skServidor = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                skServidor.Bind(ipServidor);
                // Up to 12 pending connections may queue while the loop is busy posting to the UI.
                skServidor.Listen(12);
            }

            // A single AcessoFb instance is shared by every client thread started from this loop.
            AcessoFb fb = new AcessoFb();

            // Never exits; the thread only stops when the process ends.
            while (true)
            {
                try
                {
                    // Aguarda a conexão de um cliente e trata em outro thread
                    Socket skEnvio = skServidor.Accept();
                    // skEnvio is declared inside the loop, so each lambda captures its own socket.
                    // The Task returned by TrataClienteAsync is discarded.
                    Thread tCliente = new Thread(() => TrataClienteAsync(skEnvio, fb));
                    tCliente.Start();

                    // Invoke blocks this thread until the UI thread adds the message, so the next
                    // Accept waits for the UI.
                    this.Invoke(new Action<string>(AdicionaMensagem), "Cliente conectado.");
                }
                catch (Exception erro)
                {
                    // A failed Accept is reported on screen and passed to fb.GeraLog, and the loop
                    // goes on to wait for the next connection.
                    this.Invoke(new Action<string>(AdicionaMensagem), "Erro : " + erro.Message);
                    fb.GeraLog("Erro : " + erro.Message);
                }

                // Runs after every accept attempt, successful or not, and adds a separator line.
                // Example: with 80 items already listed, the list is cleared first, so the
                // separator becomes the only item.
                this.Invoke(new Action(() =>
                {
                    if (ListBoxStatus.Items.Count >= 80)
                    {
                        ListBoxStatus.Items.Clear();
                    }
                    ListBoxStatus.Items.Add("************************************************************************************************************");
                }));
            }
        }

        /// <summary>
        /// Must run on the UI thread; the worker threads reach it only through Invoke.
        /// </summary>
        private void AdicionaMensagem(string pMensagem)
        {
            ListBoxStatus.Items.Add(pMensagem);
            // Selecting the last item scrolls the list so the newest message stays in view.
            ListBoxStatus.SetSelected(ListBoxStatus.Items.Count - 1, true);
        }

        /// <summary>
        /// Handles one request per connection. It awaits nothing, so it runs from start to end on
        /// the thread that called it.
        /// </summary>
        private async Task TrataClienteAsync(Socket skEnvio, AcessoFb fb)
        {
            // '|' separates fields inside a request, and '#' separates items in
            // InsertVariosItensMesa.
            char cEspacamento = '|';
            char cSeparador = '#';
            string RetConsulta = "";
            string sRecebido = "";
            // When set, these bytes are sent instead of the text reply; only GetImagemProd sets
            // them.
            byte[] bImg = null;

            // A request is what one Receive returns, at most 8000 bytes; anything sent later on
            // the same connection is not read.
            byte[] bytes = new byte[8000];

            // Blocks until the client sends data; a return of 0 gives an empty string and skips
            // every command.
            int bytesRec = skEnvio.Receive(bytes);

            // Converte para String e soma no que já foi recebido anteriormente
            sRecebido += Encoding.ASCII.GetString(bytes, 0, bytesRec);

            // Um campo que não converte, ou que falta, responde o erro e não deixa o cliente esperando.
            try
            {
                // Commands are tried in order and the first match wins. The simple queries need
                // the whole message to be equal; the others only need it to contain the name, so
                // their parameters can follow.
                if (sRecebido != "")
                {
                    // An empty RetConsulta is sent as a zero-length reply, which happens in every
                    // branch whose parameters are missing.
                    if (sRecebido == "GetListaVendedores")
                    {
                        RetConsulta = fb.GetListaVendedores();
                    }
                    else if (sRecebido == "GetListaGrupos")
                    {
                        RetConsulta = fb.GetListaGrupos();
                    }
                    else if (sRecebido.Contains("GetListaProdutos"))
                    {
                        // Example: "GetListaProdutos|12" splits into ["GetListaProdutos", "12"]
                        // and passes "12". Without a '|', the reply is empty.
                        if (sRecebido.Contains("|"))
                        {
                            string[] sRecebidoQuebrado = sRecebido.Split(cEspacamento);
                            RetConsulta = fb.GetListaProdutos(sRecebidoQuebrado[1]);
                        }
                    }
                    else if (sRecebido == "GetListaDeMesas")
                    {
                        RetConsulta = fb.GetListaDeMesas();
                    }
                    else if (sRecebido.Contains("GetItensMesa"))
                    {
                        if (sRecebido.Contains("|"))
                        {
                            // Only the field after the first '|' is used; any later fields are
                            // ignored.
                            string[] sRecebidoQuebrado = sRecebido.Split(cEspacamento);
                            RetConsulta = fb.GetItensMesa(sRecebidoQuebrado[1]);
                        }
                    }
                    else if (sRecebido.Contains("InsertItensMesa"))
                    {
                        if (sRecebido.Contains("|"))
                        {
                            //Cria lista de item
                            List<Itens> lItens = new List<Itens>();
                            string[] sRecebidoQuebrado = sRecebido.Split(cEspacamento);
                            // Exactly ten fields: command, table, product, waiter, quantity,
                            // company, note, order number, an eighth field that is never read, and
                            // delivery table.
                            if (sRecebidoQuebrado.Length == 10)
                            {
                                int iCod = Convert.ToInt32(sRecebidoQuebrado[1]);
                                int iCodProduto = Convert.ToInt32(sRecebidoQuebrado[2]);
                                int iCodGarcom = Convert.ToInt32(sRecebidoQuebrado[3]);
                                /* Ajusta a quantidade */
                                float dQuantidade = float.Parse(sRecebidoQuebrado[4], CultureInfo.InvariantCulture.NumberFormat);
                                int iCodEmp = Convert.ToInt32(sRecebidoQuebrado[5]);
                                string sObs = sRecebidoQuebrado[6];
                                int iNumPedido = Convert.ToInt32(sRecebidoQuebrado[7]);
                                // The item time comes from the server clock when the request
                                // arrives, not from the client.
                                DateTime dDataHora = DateTime.Now;
                                string sNumMesaEntrega = sRecebidoQuebrado[9];

                                // NumPedido is stored as text in both Itens and Pedido, though it
                                // is checked as an integer first.
                                lItens.Add(new Itens { CodPro = iCodProduto, Quantidade = dQuantidade, Obs = sObs, NumPedido = iNumPedido.ToString(), DataHora = dDataHora });

                                Pedido pedido = new Pedido { CodMesa = iCod.ToString(), CodGarcom = iCodGarcom, CodEmp = iCodEmp, NumPedido = iNumPedido.ToString(), NumMesaEntrega = sNumMesaEntrega, Impresso = false, Itens = lItens };

                                RetConsulta = fb.InsertItensMesa(pedido);
                            }
                            else
                            {
                                RetConsulta = "Erro ao inserir itens.";
                            }
                        }
                    }
                    else if (sRecebido.Contains("InsertVariosItensMesa"))
                    {
                        // Without a '#', no branch sets a reply and the client gets an empty
                        // response.
                        if (sRecebido.Contains("#"))
                        {
                            //Cria lista de item
                            List<Itens> lItens = new List<Itens>();
                            // Element 0 is the command name and is skipped. Each later element is
                            // one item with fields table, product, waiter, quantity, company,
                            // note, order number, an unread field, and delivery table.
                            string[] sRecebidoItem = sRecebido.Split(cSeparador);
                            int iCod = 0;
                            int iCodProduto = 0;
                            int iCodGarcom = 0;
                            float dQuantidade = 0;
                            int iCodEmp = 0;
                            string sObs = "";
                            int iNumPedido = 0;
                            DateTime dDataHora = DateTime.Now;
                            string sNumMesaEntrega = "";

                            // Example:
                            // "InsertVariosItensMesa#3|10|2|1|1||55|0|7#3|11|2|2|1||55|0|7" yields
                            // two items, products 10 and 11, for table 3 and order 55.
                            for (int i = 1; i < sRecebidoItem.Length; i++)
                            {
                                string[] sRecebidoCampos = sRecebidoItem[i].Split(cEspacamento);

                                for (int k = 0; k < sRecebidoCampos.Length; k++)
                                {
                                    // The inner loop parses the same nine fields on every pass, so
                                    // running it several times changes no value. A segment with
                                    // fewer than nine fields throws and goes to the catch.
                                    iCod = Convert.ToInt32(sRecebidoCampos[0]);
                                    iCodProduto = Convert.ToInt32(sRecebidoCampos[1]);
                                    iCodGarcom = Convert.ToInt32(sRecebidoCampos[2]);
                                    /* Ajusta a quantidade */
                                    dQuantidade = float.Parse(sRecebidoCampos[3], CultureInfo.InvariantCulture.NumberFormat);
                                    iCodEmp = Convert.ToInt32(sRecebidoCampos[4]);
                                    sObs = sRecebidoCampos[5];
                                    iNumPedido = Convert.ToInt32(sRecebidoCampos[6]);
                                    dDataHora = DateTime.Now;
                                    sNumMesaEntrega = sRecebidoCampos[8];
                                }

                                lItens.Add(new Itens { CodPro = iCodProduto, Quantidade = dQuantidade, Obs = sObs, NumPedido = iNumPedido.ToString(), DataHora = dDataHora });
                            }

                            // Table, waiter, company, order number and delivery table come from
                            // the last item parsed, because each segment overwrites the same
                            // variables.
                            Pedido pedido = new Pedido { CodMesa = iCod.ToString(), CodGarcom = iCodGarcom, CodEmp = iCodEmp, NumPedido = iNumPedido.ToString(), NumMesaEntrega = sNumMesaEntrega, Impresso = false, NomeGarcom = "Teste", Itens = lItens };

                            RetConsulta = fb.InsertItensMesa(pedido);
                        }
                    }
                    else if (sRecebido.Contains("Login"))
                    {
                        if (sRecebido.Contains("|"))
                        {
                            string[] sRecebidoQuebrado = sRecebido.Split(cEspacamento);
                            // Exactly five fields: command, user, password, seller code and
                            // company code.
                            if (sRecebidoQuebrado.Length == 5)
                            {
                                string sUsuario = sRecebidoQuebrado[1];
                                string sSenha = sRecebidoQuebrado[2];
                                int iCodVendedor = Convert.ToInt32(sRecebidoQuebrado[3]);
                                int iCodEmpresa = Convert.ToInt32(sRecebidoQuebrado[4]);

                                RetConsulta = fb.Login(sUsuario, sSenha, iCodVendedor, iCodEmpresa);
                            }
                            else
                            {
                                RetConsulta = "Erro ao fazer o Login.";
                            }
                        }
                    }
                    else if (sRecebido.Contains("GetImagemProd"))
                    {
                        if (sRecebido.Contains("|"))
                        {
                            string[] sRecebidoQuebrado = sRecebido.Split(cEspacamento);
                            // Exactly two fields: the command and the product code.
                            if (sRecebidoQuebrado.Length == 2)
                            {
                                string sCodPro = sRecebidoQuebrado[1];

                                // The bytes are kept apart from RetConsulta because the reply is
                                // binary and is sent as it is instead of as text.
                                bImg = fb.GetImagemProd(sCodPro);
                            }
                            else
                            {
                                RetConsulta = "Erro ao fazer consulta da imagem.";
                            }
                        }
                    }
                    else if (sRecebido.Contains("GetExistImagem"))
                    {
                        if (sRecebido.Contains("|"))
                        {
                            string[] sRecebidoQuebrado = sRecebido.Split(cEspacamento);
                            if (sRecebidoQuebrado.Length == 2)
                            {
                                string sCodPro = sRecebidoQuebrado[1];

                                RetConsulta = fb.GetExistImagem(sCodPro);
                            }
                            else
                            {
                                RetConsulta = "Erro ao verificar se imagem existe.";
                            }
                        }
                    }
                    else if (sRecebido.Contains("Configuracao"))
                    {
                        if (sRecebido.Contains("|"))
                        {
                            string[] sRecebidoQuebrado = sRecebido.Split(cEspacamento);
                            // The second field picks the setting. An unknown name leaves
                            // RetConsulta empty, so the client gets an empty reply.
                            if (sRecebidoQuebrado[1] == "UsaImagemProd")
                            {
                                RetConsulta = fb.UsaImagemProd();
                            }
                            else if (sRecebidoQuebrado[1] == "MesaOuComanda")
                            {
                                RetConsulta = fb.MesaOuComanda(1);
                            }
                            else if (sRecebidoQuebrado[1] == "UsaSenhaConf")
                            {
                                RetConsulta = fb.UsaSenhaConfirmacao(1);
                            }
                            else if (sRecebidoQuebrado[1] == "SenhaConfirmacao")
                            {
                                RetConsulta = fb.GetSenhaConfirmacao(1);
                            }
                        }
                    }
                    else
                    {
                        RetConsulta = "Função não definida.";
                    }
                }
            }
            catch (Exception erro)
            {
                // The exception text is sent as the reply, so the client still gets an answer and
                // the socket is still closed below.
                RetConsulta = "Erro : " + erro.Message;
            }

            // Identificação do IP de Origem
            var IpRemoto = skEnvio.RemoteEndPoint as IPEndPoint;
            string IpMensagem = (IpRemoto.Address == null) ? "Ip não Informado." : IpRemoto.Address.ToString() + " : " + IpRemoto.Port.ToString();
            // Envia a resposta É obrigatório enviar como um objeto byte NÃO é possível
            // enviar uma string como resposta a menos que você codifique-o primeiro
            // Para enviar a resposta codificamos o objeto primeiro
            this.BeginInvoke(new MethodInvoker(delegate ()
            {
                // Adiciona mensagem no listbox pelo thread
                ListBoxStatus.Items.Add(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Requisição recebida : " + sRecebido);
                // BeginInvoke only queues these lines for the UI thread and does not wait, so the
                // reply goes out without waiting for the screen.
                ListBoxStatus.Items.Add(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Cliente acessado Ip :  " + IpMensagem);
                ListBoxStatus.SetSelected(ListBoxStatus.Items.Count - 1, true);
                // Changes the captured local after it has already been logged; it affects nothing
                // else.
                sRecebido = "";
            }));

            // The reply is encoded as UTF-8, while the request was decoded as ASCII.
            byte[] Retorno = System.Text.Encoding.UTF8.GetBytes(RetConsulta);
            if (bImg != null)
            {
                // An image reply replaces the text completely, and the client gets the raw bytes
                // with no length prefix.
                Retorno = bImg;
            }

            // A variável Retorno é a resposta que deseja DEVOLVER ao cliente
            skEnvio.Send(Retorno);

            // Fecha conexão do cliente após receber a resposta
            skEnvio.Shutdown(SocketShutdown.Both);
            // One connection per request: a client must connect again for each command.
            skEnvio.Close();

            // Adiciona mensagem no listbox pelo thread
            this.BeginInvoke(new MethodInvoker(delegate ()
            {
                ListBoxStatus.Items.Add("Aguardando conexão.");
                ListBoxStatus.SetSelected(ListBoxStatus.Items.Count - 1, true);
            }));
        }

        /// <summary>
        /// Hiding the tray icon first stops it from staying in the notification area after exit.
        /// </summary>
        private void FrmPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
            NotifyIcon.Visible = false;
            // Ends the whole process, including the foreground listener thread that would
            // otherwise keep it running after the form closes.
            Environment.Exit(Environment.ExitCode);
        }

        private void BtnConfig_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so the main form waits until settings are closed.
            FrmConfig conf = new FrmConfig();
            conf.ShowDialog();
        }

        private void BtnMinimizar_Click(object sender, EventArgs e)
        {
            // Minimising fires Resize, which hides the form and shows the tray icon.
            this.WindowState = FormWindowState.Minimized;
        }

        private void LbSair_Click(object sender, EventArgs e)
        {
            // Exits without clearing NotifyIcon.Visible, unlike the form-closing and Fechar paths.
            System.Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// The order of steps matters: the update check comes first and may end the app, the config
        /// dialog must finish before IniciaAuto is read, and the form is hidden last.
        /// </summary>
        private async void FrmPrincipal_Load(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;

            string sVersao = Application.ProductVersion;
            // Every file path is built from the current directory, not the executable's location,
            // so the working directory at launch decides where files go.
            string sCaminhoExe = Environment.CurrentDirectory;

            // The parent of the current directory holds the database updater and the database
            // folders.
            string sPastaSigLight = System.IO.Path.Combine(Environment.CurrentDirectory, "..");
            sPastaSigLight = Path.GetFullPath(sPastaSigLight);
            string sUrlBase = "http://atualizacao.example/servergarcom/";

            lbVersao.Text = "Versão : " + sVersao;

            // Atualiza a versão caso o PC estaja conectado a internet
            try
            {
                // Without a connection, the update step is skipped and loading goes straight to
                // the config.
                if (IsConnected())
                {
                    WebClient wc = new WebClient();
                    // Only WebException is caught below; other failures in this block are not
                    // handled here.
                    string sVersaoDoSite = wc.DownloadString(sUrlBase + "/updateservertelmetro.txt");

                    int iVersaoAtual;
                    int iVersaoSite;

                    // Versão do site deve vir em númerico ex.: 1.0.0.9 - 10.10.09
                    if (int.TryParse(sVersao.Replace(".", ""), out iVersaoAtual) &&
                        int.TryParse(sVersaoDoSite.Substring(14, 5).Replace(".", ""), out iVersaoSite))
                    {
                        // Caso tenha uma versão mais recente no site, atualiza.
                        if (iVersaoAtual < iVersaoSite)
                        {
                            // The progress bar's default maximum of 100 matches the 0–100
                            // ProgressPercentage it receives.
                            lbPerc.Visible = true;
                            pBar.Visible = true;
                            // Atualização da ServerTelmeTro
                            await DownloadAsyncUpdate((sUrlBase + sVersaoDoSite), sCaminhoExe + @"\ServerTelmeTro_Now.exe");

                            // Caso não exista o RestartServerFood.exe na pasta baixa ele também.
                            if (!File.Exists(sCaminhoExe + @"\RestartServerFood.exe"))
                            {
                                await DownloadAsyncUpdate((sUrlBase + "/RestartServerFood.exe"), sCaminhoExe + @"\RestartServerFood.exe");
                            }

                            // Caso não exista o CylaliaAtualiza.exe na pasta baixa ele também.
                            if (!File.Exists(sPastaSigLight + @"\CylaliaAtualiza.exe"))
                            {
                                await DownloadAsyncUpdate((sUrlBase + "/CylaliaAtualiza.exe"), sPastaSigLight + @"\CylaliaAtualiza.exe");
                            }

                            // Caso não exista a pasta BaseNova, cria e efetua o download do BANCO.GDB nela.
                            if (!Directory.Exists(sPastaSigLight + @"\BaseNova"))
                            {
                                Directory.CreateDirectory(sPastaSigLight + @"\BaseNova");
                            }
                            // This file is downloaded on every update, even when the folder
                            // already existed.
                            await DownloadAsyncUpdate((sUrlBase + "/BANCO.GDB"), sPastaSigLight + @"\BaseNova\BANCO.GDB");


                            // Abrir restart para fechar e depois abrir novamente o programa
                            string sArqExecutarRestart = System.Environment.CurrentDirectory + "\\RestartServerFood.exe";

                            // Efetua o update da base só se existir a base em Database
                            if (File.Exists(sPastaSigLight + @"\CylaliaAtualiza.exe"))
                            {
                                // The database updater runs only when both it and a current
                                // database exist, and this method waits until it exits before
                                // restarting.
                                if (File.Exists(sPastaSigLight + @"\Database\BANCO.GDB"))
                                {
                                    Process pAtualizaCylalia = new Process();
                                    pAtualizaCylalia.StartInfo.FileName = sPastaSigLight + @"\CylaliaAtualiza.exe";
                                    pAtualizaCylalia.StartInfo.Arguments = "AUTO";
                                    pAtualizaCylalia.Start();
                                    pAtualizaCylalia.WaitForExit();
                                }
                            }

                            // Once the restart program is started, Application.Exit asks the app
                            // to close. If that program is missing, the app keeps running on the
                            // old version and the progress display is hidden.
                            if (File.Exists(sArqExecutarRestart))
                            {
                                System.Diagnostics.Process.Start(sArqExecutarRestart);
                                Application.Exit();
                            }

                            lbPerc.Visible = false;
                            pBar.Visible = false;
                        }
                    }
                }
            }
            catch (WebException)
            {
                // Site de atualização fora do ar ou com erro: segue sem atualizar.
            }

            // INIFile is built before the check, so it points at the file that FrmConfig is
            // expected to create on first run.
            string sArqConfig = sCaminhoExe + "\\ConfigServerTelmeTro.ini";
            INIFile ini = new INIFile(sArqConfig);

            if (!File.Exists(sArqConfig))
            {
                FrmConfig conf = new FrmConfig();
                conf.ShowDialog();
            }

            // Lido depois do FrmConfig, que a primeira execução abre.
            string sAuto = ini.Read("Config", "IniciaAuto");

            // Only the exact value "S" starts the listener automatically; anything else waits for
            // the Iniciar button.
            if (sAuto == "S")
            {
                IniciarConexao();
            }

            this.ShowInTaskbar = false;
            // Opacity 0 keeps the form invisible even though Load shows it; ShowNotificacao
            // restores it.
            this.Opacity = 0;
            this.WindowState = FormWindowState.Minimized;

            // The tray menu is attached only after Load finishes, so it is missing while the
            // update is running.
            ContextMenuStrip cContextMenuStrip = new ContextMenuStrip();
            cContextMenuStrip.Items.Add("Abrir").Click += AbrirClick;
            cContextMenuStrip.Items.Add("Fechar").Click += FecharClick;
            NotifyIcon.ContextMenuStrip = cContextMenuStrip;
        }

        //
        //      Métodos do menu de icones
        //

        private void AbrirClick(object sender, EventArgs e)
        {
            // Shares the restore logic with a double-click on the tray icon.
            ShowNotificacao();
        }

        private void FecharClick(object sender, EventArgs e)
        {
            this.NotifyIcon.Visible = false;
            // Exits with code 0, while the other exit paths pass the current Environment.ExitCode.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Downloads the whole file into memory first and writes it only on success, so a failed
        /// download leaves any existing file untouched. pFechar is not read.
        /// </summary>
        public async Task DownloadAsyncUpdate(string pUrl, string pCaminhoNomeArq, bool pFechar = false)
        {
            Uri uUri = new Uri(pUrl);
            WebClient Wcliente = new WebClient();
            byte[] bytes = null;

            try
            {
                // Evento disparado com o progesso do download
                Wcliente.DownloadProgressChanged += Wcliente_DownloadProgressChanged;
                // Progress events update lbPerc and pBar while this call is awaited.
                bytes = await Wcliente.DownloadDataTaskAsync(uUri);
            }
            catch (WebException wErro)
            {
                // The error text is compared with a fixed Portuguese message, so the match depends
                // on the system language; other errors are shown to the user and no file is
                // written.
                if (wErro.Message != "A solicitação foi anulada: A solicitação foi cancelada.")
                {
                    MessageBox.Show(wErro.Message);
                }
            }

            if (bytes != null)
            {
                // FileMode.Create replaces any existing file with the downloaded bytes.
                FileStream Stream = new FileStream(pCaminhoNomeArq, FileMode.Create);
                Stream.Write(bytes, 0, bytes.Length);
                Stream.Close();
            }
        }

        private void Wcliente_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Example: a report of 42 shows "42 %" and moves the bar to 42 out of its maximum of
            // 100.
            this.lbPerc.Text = (e.ProgressPercentage.ToString() + " %");
            this.pBar.Value = e.ProgressPercentage;
        }

        private void ShowNotificacao()
        {
            // Opacity runs from 0 to 1, so any value at or above 1 makes the form fully opaque
            // again.
            this.Opacity = 100;
            this.Show();
            // Show alone would leave the form minimised, which Resize would hide again.
            this.WindowState = FormWindowState.Normal;
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowNotificacao();
        }

        private void FrmPrincipal_Resize(object sender, EventArgs e)
        {
            // Every minimise, from the button, Load or the system, sends the window to the tray
            // instead of the taskbar.
            if (FormWindowState.Minimized == this.WindowState)
            {
                // Esconde a janela e exibe o systray
                this.Hide();
                this.NotifyIcon.Visible = true;
            }
        }

        /// <summary>
        /// Exibe as notificações
        /// </summary>
        private void ExibirNotificacao(string pTitulo, string pMensagem)
        {
            // The timeout argument is in milliseconds, and Windows applies its own limits to how
            // long the balloon stays.
            NotifyIcon.ShowBalloonTip(15, pTitulo, pMensagem, ToolTipIcon.Info);
        }
    }
}
