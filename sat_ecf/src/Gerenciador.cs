/*
 * A Windows Forms window for SAT fiscal-device work. On load it reads the company CNPJ/IE/IM, the
 * AC signature and numbered CAMPO settings from the SIEM database. It then opens one PAF database
 * per configured PDV and makes sure the SAT_VENDEITEM table exists. After that it either starts a
 * TCP packet server with ping and housekeeping timers, or runs the sales search and PDV release
 * with the Tempo timer on. Two buttons query the device through dimep calls and show the
 * pipe-separated reply, with each field trimmed, in textBox2. Most settings live in fields that
 * Form1_Load fills once, and later handlers read them from there.
 */
#region Using Directives
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Net.Sockets;
#endregion
using AcessoDados;
using System.Data;
using Newtonsoft.Json;

namespace sat_ecf
{
    public partial class Gerenciador : System.Windows.Forms.Form
    {
       
        /// <summary>
        /// Static, so every Gerenciador instance shares it. It is created unsignaled, so a first
        /// WaitOne blocks until some thread calls Set.
        /// </summary>
        private static AutoResetEvent autoEvent = new AutoResetEvent(false);		// reset event
        private static AutoResetEvent autoEvent2 = new AutoResetEvent(false);		// reset event
        /// <summary>
        /// Filled in Form1_Load from CD_Configura.CAMINHOSAT. A null value or a failed read becomes
        /// "", and one trailing backslash is removed, so "C:\XML\" is stored as "C:\XML".
        /// </summary>
        private string caminhoCopiaXML;
        /// <summary>
        /// Connection to the SIEM database (TipoDB.ARQ_SIEM), which supplies the company data, the
        /// AC signature and the CD_CONFIG_DEFINE settings read at load.
        /// </summary>
        private ConexaoDB dbSIEM;
        /// <summary>
        /// dbPAF1 is always opened at load. dbPAF2 to dbPAF10 are opened only when qtSat reaches
        /// their number, using ARQ3 to ARQ11, so qtSat = 3 opens dbPAF1 to dbPAF3 and leaves the
        /// other seven null.
        /// </summary>
        private ConexaoDB dbPAF1;
        private ConexaoDB dbPAF2;
        private ConexaoDB dbPAF3;
        private ConexaoDB dbPAF4;
        private ConexaoDB dbPAF5;
        private ConexaoDB dbPAF6;
        private ConexaoDB dbPAF7;
        private ConexaoDB dbPAF8;
        private ConexaoDB dbPAF9;
        private ConexaoDB dbPAF10;
        private int dtInicial;
        private int dtFinal;
        private TextBox textBox2;
        private Button button1;
        private Button button2;
        private System.Windows.Forms.Timer Tempo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridView dgVendas;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnEnviaXMLEmail;
        private System.Windows.Forms.Button btnExportarXML;
        private System.Windows.Forms.DateTimePicker DataInicial;
        private System.Windows.Forms.DateTimePicker DataFinal;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnLocalizar;
        private System.Windows.Forms.Label lblAutorizadas;
        private System.Windows.Forms.Label lblCanceladas;
        private System.Windows.Forms.FolderBrowserDialog DirectoryDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbPDV5;
        private System.Windows.Forms.RadioButton rbPDV4;
        private System.Windows.Forms.RadioButton rbPDV3;
        private System.Windows.Forms.RadioButton rbPDV2;
        private System.Windows.Forms.RadioButton rbPDV1;
        private System.Windows.Forms.Label lblDesbloquear;
        private CheckBox checkBox1;
        private WebBrowser webBrowser1;
       
        private Button button3;

        private bool ServerIsExiting = false;
        /// <summary>
        /// Port for the TCP packet server started by AtivaTCP when AutoTCP is 1.
        /// </summary>
        private int MyPort = 9999;
        private Server svr = null;
        /// <summary>
        /// Raw packet buffers kept per int key; FullPacketList below is a FIFO queue for assembled
        /// packets, and both are handled by the two processing threads.
        /// </summary>
        private Dictionary<int, MotherOfRawPackets> dClientRawPacketList = null;
        private Queue<FullPacket> FullPacketList = null;
        private Thread DataProcessThread = null;
        private Thread FullPacketDataProcessThread = null;
        private bool ValidBrowser = false;
        private bool displayReady = false;
        /// <summary>
        /// Both timers stay null unless AtivaTCP runs, so anything that touches them must allow for
        /// the non-TCP startup path.
        /// </summary>
        private System.Timers.Timer timerPing = null;
        private System.Timers.Timer timerGarbagePatrol = null;
        private WebBrowser CommunicationsDisplay;
        private ListView listView1;
        private ColumnHeader ClientIP;
        private ColumnHeader Computer;
        private ColumnHeader Version;
        private ColumnHeader ConnectionID;
        private ColumnHeader ClientName;
        private ColumnHeader PingTime;
        private ComboBox comboBox1;
        private Label label3;
        private bool libera = false;
        private int vlClick = 0;
        /// <summary>
        /// Source of the session codes passed to the device calls. Next(1, 1000000) excludes the
        /// upper bound, so codes range from 1 to 999999.
        /// </summary>
        private System.Random SessionRandom = new System.Random();


        private string CNPJEmpresa = "";
        private string emailCliente = "";
        private int tentivaLiberacao = 0;
        private long numRet = 0;
        /// <summary>
        /// CAMPO 582 at load. Values above 1 become 0, smaller values are kept as read, and a
        /// failed read gives 0.
        /// </summary>
        private long usaBKP = 0;
        /// <summary>
        /// Default layout version, replaced at load by CONFIG_DADOS code 43 and restored to "0.06"
        /// when that read returns null or throws.
        /// </summary>
        private string versaoLayout = "0.06";
        private string statusConectado = "";
        /// <summary>
        /// Set at load from dbPAF1 configuration 34 and reduced to 1 or 2. The local of the same
        /// name in Form1_Load shadows this field and only drives codEan.
        /// </summary>
        private long TouA = 3;
        private string NPDV = "";
        private string EnderecoXML = "";
        private string NumeroCFe = "";
        private string EquipamentoSAT = "";
        private string DataRecuperada = "";
        private string Dia = "";
        private string Mes = "";
        private string Ano = "";
        private string DataMontada = "";
        private string CodItem = "";
        private string DescricaoItem = "";
        private string CFOPItem = "";
        private string QntItem = "";
        private string TItem = "";
        private string CPF = "";
        private string CHAVE = "";
        private string VLDESCONTOItem = "";
        private string CSTICMSItem = "";
        private string VlBCICMSItem = "";
        private string AliqICMSItem = "";
        private string VlICMSItem = "";
        private string CSTPISItem = "";
        private string VlPISItem = "";
        private string AliqPISItem = "";
        private string VLPISSTItem = "";
        private string VLBCPISItem = "";
        private string CSTCOFINSItem = "";
        private string VlCOFINSItem = "";
        private string AliqCOFINSItem = "";
        private string VLCOFINSSTItem = "";
        private string VLBCCOFINSItem = "";
        private string NCMItem = "";


        private string diaInicial = "";
        private string mesInicial = "";
        private string anoInicial = "";
        private string diaFinal = "";
        private string mesFinal = "";
        private string anoFinal = "";

        private DateTime datainicialMontada = new DateTime();
        private DateTime datafinalMontada = new DateTime();
        private string versaoSIEMTexto = "";
        private int versaoSIEM = 0;

        private long vlRBPDV = 1;
        /// <summary>
        /// Number of PDVs/SATs from CAMPO 174, kept within 1..10 and defaulting to 1. It sizes
        /// comboBox1 and decides how many dbPAF connections are opened.
        /// </summary>
        private long qtSat = 1;

        /// <summary>
        /// CAMPO 505; 0 when the read fails.
        /// </summary>
        private long incluirDescAcres = 0;

        /// <summary>
        /// True by default and cleared only when CAMPO 175 reads exactly 1.
        /// </summary>
        private bool codEan = true;

        private string NOMECLIENTE = "";
        /// <summary>
        /// CAMPO 219; 0 when the read fails.
        /// </summary>
        private long tabelaImposto = 0;

        /// <summary>
        /// The AC CNPJ and the company CNPJ/IE/IM are stored with '.', '/' and '-' removed, so
        /// "12.345.678/0001-90" becomes "12345678000190". Only the first row of each query is used.
        /// </summary>
        private string ACCNPJ = "";
        private string ACSIGN = "";
        private string EMCNPJ = "";
        private string EMIE = "";
        private string EMIM = "";

        /// <summary>
        /// CONFIG_DADOS code 90. A value of 1 makes load start the TCP server instead of the
        /// timer-driven search; a failed read gives 0.
        /// </summary>
        private long AutoTCP = 0;

        /// <summary>
        /// Both flags come from CAMPO 575 and 576 and become true only when the stored value is
        /// exactly 1; a failed read leaves them false.
        /// </summary>
        private bool desVlICMS_BCPIS = false;
        private bool desVlICMS_BCCOFINS = false;

        private System.ComponentModel.IContainer components = null;

        #region Constructor, Destructor, Initialization
        public Gerenciador()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Queries the SAT with a fresh random session code and decodes the returned pointer as
        /// UTF-8. It splits the reply on '|', trims each field and rejoins the fields with '|', so
        /// "123 | OK |x" is shown as "123|OK|x".
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {

            textBox2.TextAlign = HorizontalAlignment.Left;
            textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
            textBox2.ForeColor = Color.Black;


            string ret = "";
            int ssCod = SessionRandom.Next(1, 1000000);

            IntPtr p1 = IntPtr.Zero;

            

            p1 = dimep.Dimep_ConsultarSAT(ssCod);
            ret = dimep.DecodeUtf8FromString(p1);

            string[] ret2 = ret.Split('|');
            string ret4 = "";

            // The separator is added only once ret4 is non-empty. Leading fields that trim to
            // nothing therefore disappear: " |a|b" becomes "a|b".
            foreach (string nr in ret2)
            {
                if (ret4 == "")
                {
                    ret4 = nr.Trim();
                }
                else
                {
                    ret4 = ret4 + "|" + nr.Trim();
                }
            }

            textBox2.Text = ret4;



        }

        /// <summary>
        /// Same display flow as button1_Click, but calls the operational-status query and passes a
        /// fixed literal, UTF-8 encoded, as the second argument.
        /// </summary>
        private void button2_Click(object sender, System.EventArgs e)
        {

            textBox2.TextAlign = HorizontalAlignment.Left;
            textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
            textBox2.ForeColor = Color.Black;

                  string ret = "";
            int ssCod = SessionRandom.Next(1, 1000000);

            IntPtr p1 = IntPtr.Zero;
            p1 = dimep.Dimep_ConsultarStatusOperacional(ssCod, dimep.EncodeUtf8FromString("123456789"));
            ret = dimep.DecodeUtf8FromString(p1);

            string[] ret2 = ret.Split('|');
            string ret4 = "";

            foreach (string nr in ret2)
            {
                if (ret4 == "")
                {
                    ret4 = nr.Trim();
                }
                else
                {
                    ret4 = ret4 + "|" + nr.Trim();
                }
            }

            textBox2.Text = ret4;
        }




        /// <summary>
        /// Answering Yes sets e.Cancel and keeps the form open; answering No lets the close go
        /// ahead.
        /// </summary>
        void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MessageBox.Show("Do you want to save changes to your text?",
            "My Application", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Cancel the Closing event from closing the form.
                e.Cancel = true;
            }
        }

         /// <summary>
         /// Load reads every setting first, because later steps depend on it: qtSat sizes the combo
         /// and the PAF connections, and AutoTCP chooses the startup path. Most reads are wrapped
         /// in their own try so that one missing setting falls back to its default without stopping
         /// the rest.
         /// </summary>
         private void Form1_Load(object sender, System.EventArgs e)
        {
            // Tempo stays off while settings load, so its handler cannot run on half-filled
            // fields; it is switched on only in the startup branch.
            Tempo.Enabled = false;
            this.dbPAF1 = new ConexaoDB(TipoDB.ARQ);
            dbSIEM = new ConexaoDB(TipoDB.ARQ_SIEM);
            CNPJEmpresa = this.dbSIEM.Exec_MAX_String("SELECT Max(Cd_Empresa.CNPJ) AS MaxOfCNPJ FROM Cd_Empresa;");
            CNPJEmpresa = CNPJEmpresa.Replace(".", "");
            CNPJEmpresa = CNPJEmpresa.Replace("-", "");
            CNPJEmpresa = CNPJEmpresa.Replace("/", "");

            // Indexing Tables[0] assumes Get_DS returns at least one table. With no row, the
            // fields stay "" and the user is told to set up the AC signature.
            DataTable dtACSIGN = this.dbSIEM.Get_DS("SELECT CNPJ, SIGNAC FROM CONFIG_SAT;").Tables[0];
            if (dtACSIGN.Rows.Count > 0)
            {
                ACCNPJ = dtACSIGN.Rows[0]["CNPJ"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
                ACSIGN = dtACSIGN.Rows[0]["SIGNAC"].ToString();
            }
            else
            {
                MessageBox.Show("Configurar assinatura digital da AC-SAT no SIEM!");
            }

            DataTable dtEmpresa = this.dbSIEM.Get_DS("SELECT Cd_Empresa.CNPJ, Cd_Empresa.IE, Cd_Empresa.IM FROM Cd_Empresa;").Tables[0];
            if (dtEmpresa.Rows.Count > 0)
            {
                EMCNPJ = dtEmpresa.Rows[0]["CNPJ"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
                EMIE = dtEmpresa.Rows[0]["IE"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
                EMIM = dtEmpresa.Rows[0]["IM"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
            }
            else
            {
                MessageBox.Show("Configurar os dados da Empresa no SIEM!");
            }


            try
            {
                this.incluirDescAcres = this.dbSIEM.Exec_MAX_Int("SELECT CD_CONFIG_DEFINE.RESULTADO FROM CD_CONFIG_DEFINE WHERE (((CD_CONFIG_DEFINE.CAMPO)=505));");
            }
            catch (Exception)
            {
                this.incluirDescAcres = 0;
            }


            try
            {
                qtSat = dbSIEM.Exec_MAX_Int("SELECT CD_CONFIG_DEFINE.RESULTADO FROM CD_CONFIG_DEFINE WHERE (((CD_CONFIG_DEFINE.CAMPO)=174));");
                // Out-of-range values fall back to one PDV: 0 or 12 both give qtSat = 1. A thrown
                // read leaves the default of 1.
                if (qtSat > 10 || qtSat < 1) qtSat = 1;
            }
            catch { }


            textBox2.AppendText("Quantida de PDV configurado: " + qtSat.ToString());

            // Lists PDV numbers 1..qtSat. Because qtSat is at least 1, the combo always has an
            // item, and SelectedIndex = 0 is valid.
            for (int i = 1; i <= qtSat; i++)
            {
                comboBox1.Items.Add(i);
            }

            comboBox1.SelectedIndex = 0;




            try
            {
                // This local hides the TouA field. It only decides codEan, and the field is set
                // later from dbPAF1.
                long TouA = dbSIEM.Exec_MAX_Int("SELECT CD_CONFIG_DEFINE.RESULTADO FROM CD_CONFIG_DEFINE WHERE (((CD_CONFIG_DEFINE.CAMPO)=175));");
                if (TouA == 1) codEan = false;
            }
            catch { }


            try
            {
                usaBKP = this.dbSIEM.Exec_MAX_Int("SELECT CD_CONFIG_DEFINE.RESULTADO FROM CD_CONFIG_DEFINE WHERE (((CD_CONFIG_DEFINE.CAMPO)=582));");
                if (usaBKP > 1)
                {
                    usaBKP = 0;
                }
            }
            catch
            {
                usaBKP = 0;
            }

            if (qtSat >= 2) this.dbPAF2 = new ConexaoDB(TipoDB.ARQ3);
            if (qtSat >= 3) this.dbPAF3 = new ConexaoDB(TipoDB.ARQ4);
            if (qtSat >= 4) this.dbPAF4 = new ConexaoDB(TipoDB.ARQ5);
            if (qtSat >= 5) this.dbPAF5 = new ConexaoDB(TipoDB.ARQ6);
            if (qtSat >= 6) this.dbPAF6 = new ConexaoDB(TipoDB.ARQ7);
            if (qtSat >= 7) this.dbPAF7 = new ConexaoDB(TipoDB.ARQ8);
            if (qtSat >= 8) this.dbPAF8 = new ConexaoDB(TipoDB.ARQ9);
            if (qtSat >= 9) this.dbPAF9 = new ConexaoDB(TipoDB.ARQ10);
            if (qtSat >= 10) this.dbPAF10 = new ConexaoDB(TipoDB.ARQ11);

            try
            {
                TouA = dbPAF1.Configuracao_int(34);
                // Maps configuration 34 to two cases: 1 or 3 give 1, and any other value gives 2.
                // For example, 2 stays 2 and 5 becomes 2, while a failed read gives 1.
                if (TouA == 3 || TouA == 1)
                {
                    TouA = 1;
                }
                else
                {
                    TouA = 2;
                }
            }
            catch (Exception)
            {
                TouA = 1;
            }




            try
            {
                versaoLayout = dbPAF1.Exec_MAX_String("SELECT CONFIG_DADOS.DEFINICAO FROM CONFIG_DADOS WHERE (((CONFIG_DADOS.CODIGO)=43));");
                if (versaoLayout == null)
                {
                    versaoLayout = "0.06";
                }
            }
            catch (Exception)
            {
                versaoLayout = "0.06";
            }



            try
            {
                tabelaImposto = dbSIEM.Exec_MAX_Int("SELECT CD_CONFIG_DEFINE.RESULTADO FROM CD_CONFIG_DEFINE WHERE (((CD_CONFIG_DEFINE.CAMPO)=219));");
            }
            catch (Exception)
            {
                tabelaImposto = 0;
            }


            try
            {
                long dbCodigo = 0;

                dbCodigo = dbSIEM.Exec_MAX_Int("SELECT CD_CONFIG_DEFINE.RESULTADO FROM CD_CONFIG_DEFINE WHERE (((CD_CONFIG_DEFINE.CAMPO)=575));");
                if (dbCodigo == 1) desVlICMS_BCPIS = true;
            }
            catch (Exception)
            {
                this.desVlICMS_BCPIS = false;
            }


            try
            {
                long dbCodigo = 0;

                dbCodigo = dbSIEM.Exec_MAX_Int("SELECT CD_CONFIG_DEFINE.RESULTADO FROM CD_CONFIG_DEFINE WHERE (((CD_CONFIG_DEFINE.CAMPO)=576));");
                if (dbCodigo == 1) desVlICMS_BCCOFINS = true;
            }
            catch (Exception)
            {
                this.desVlICMS_BCCOFINS = false;
            }


            //Verifica se a tabela SAT Existe
            try
            {
                // Any exception here, including a VersaoDB that is not an integer, jumps to the
                // catch that creates SAT_VENDEITEM. It also skips the copy-path read, so
                // caminhoCopiaXML keeps its earlier value.
                versaoSIEMTexto = this.dbSIEM.Exec_MAX_String("SELECT Cd_Empresa.VersaoDB FROM Cd_Empresa;");
                versaoSIEM = Convert.ToInt32(versaoSIEMTexto);
                // For database versions up to 20151566, a SELECT on SAT_VENDEITEM is run as a
                // probe of the table. Its result is kept only in a local.
                if (versaoSIEM <= 20151566)
                {
                    string retSiem = "";
                    retSiem = this.dbSIEM.Exec_SQL("SELECT * FROM SAT_VENDEITEM;");
                }

                //Pegando o caminho para uma nova copia do XML
                try
                {
                    caminhoCopiaXML = this.dbSIEM.Exec_MAX_String("SELECT CD_Configura.CAMINHOSAT FROM CD_Configura;");
                    if (caminhoCopiaXML == null)
                    {
                        caminhoCopiaXML = "";
                    }
                }
                catch
                {
                    caminhoCopiaXML = "";
                }

                // Only one trailing backslash is removed, so later code can add its own separator
                // without doubling it.
                if (caminhoCopiaXML.EndsWith("\\"))
                {
                    caminhoCopiaXML = caminhoCopiaXML.Substring(0, caminhoCopiaXML.Length - 1);
                }

            }
            catch (Exception exTabela)
            {
                string retSiem = "";
                // The schema matches the item fields held above (CST, base, rate and value for
                // ICMS/PIS/COFINS, PDV, date and cancel flag). Any result other than "OK" is shown
                // together with the message of the exception that led here.
                retSiem = this.dbSIEM.Exec_SQL("CREATE TABLE SAT_VENDEITEM (Numerico AUTOINCREMENT PRIMARY KEY , nCFe TEXT(8), cProd TEXT(14), xProd TEXT(100), CFOP Integer, qCom MONEY, vItem MONEY, CSTICMS TEXT(3), CSTPIS TEXT(3), CSTCOFINS TEXT(3), vlICMS MONEY, vlPIS MONEY, vlCOFINS MONEY, vlPISST MONEY, vlCOFINSST MONEY, PDV Integer, Data DATETIME, Cancelado BIT, VL_BC_ICMS MONEY, ALIQ_ICMS MONEY, CFeSAT Text(6), vlDesconto MONEY, VL_BC_PIS MONEY, ALIQ_PIS MONEY, VL_BC_COFINS MONEY, ALIQ_COFINS MONEY);");
                if (retSiem != "OK")
                {
                    textBox2.Text = "NAO FOI POSSIVEL CRIAR TABELA NO SIEM " + exTabela.Message;
                }

            }



           

            libera = true;

            // In the blocked branch the timer stays off, a modal message is shown, and the device
            // buttons, e-mail button, checkbox and unlock label are disabled. No TCP server or
            // search is started.
            if (!libera)
            {
                Tempo.Enabled = false;
                // Mensagem is a custom Form
                Mensagem msg = new Mensagem("SISTEMA BLOQUEADO, FAVOR ENTRAR EM CONTATO COM A NORVALE INFORMATICA!!!");
                msg.ShowDialog();
                textBox2.Text = "SISTEMA BLOQUEADO, FAVOR ENTRAR EM CONTATO COM A NORVALE INFORMATICA!!! NÃO SERA POSSÍVEL O ENVIO DE CFe.";
                button1.Enabled = false;
                button2.Enabled = false;
                lblDesbloquear.Enabled = false;
                btnEnviaXMLEmail.Enabled = false;
                checkBox1.Enabled = false;
            }
            else
            {
                // The five-second wait runs on the UI thread during load, so the form does not
                // respond until it ends and the connection check has run.
                System.Threading.Thread.Sleep(5000);
                verificaSeEstaComunicancoSEFAZ();
                Tempo.Enabled = true;



                try
                {
                    AutoTCP = dbPAF1.Exec_MAX_Int("SELECT CONFIG_DADOS.DEFINICAO FROM CONFIG_DADOS WHERE (((CONFIG_DADOS.CODIGO)=90));");
                }
                catch (Exception)
                {
                    AutoTCP = 0;
                }

                // The two startup paths exclude each other. TCP mode turns Tempo off again and
                // starts the server; otherwise Tempo stays on, the sales search runs with load's
                // own sender and args, and liveraPDV gets the clamped qtSat.
                if (AutoTCP == 1)
                {
                    Tempo.Enabled = false;
                    AtivaTCP();
                }
                else
                {
                    Tempo.Enabled = true;
                    this.btnLocalizar_Click(sender, e);
                    liveraPDV(qtSat);
                }


           
            
            
            }
        }

        /// <summary>
        /// Starts TCP mode in a fixed order. It checks the browser, clears the log display and
        /// writes a loading line, checks the application folder, and then starts the packet
        /// threads. The ping and housekeeping timers are created only after that.
        /// </summary>
        private void AtivaTCP()
        {
            //check if the browser is valid
            ValidBrowser = BrowserVersion();
            //clear the browser screen
            CommunicationsDisplay.Navigate("about:blank");

            OnCommunications(string.Format(@"Loading... {0}", GeneralFunction.GetDateTimeFormatted), INK.CLR_BLUE);
            //check if the application is in the right folder
            CheckOnApplicationDirectory();
            //start the network listener and ClientStreams
            StartPacketCommunicationsServiceThread();
            //State/Status/Ping the client systems
            timerPing = new System.Timers.Timer();
            timerPing.Interval = 240000;//4mins
            timerPing.Enabled = true;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so
            // the handlers must marshal any control access. The first tick comes only after a full
            // interval, so attaching the handler after Enabled does not lose it.
            timerPing.Elapsed += new System.Timers.ElapsedEventHandler(timerPing_Elapsed);
            //Housekeeping
            timerGarbagePatrol = new System.Timers.Timer();
            timerGarbagePatrol.Interval = 600000;//10mins
            timerGarbagePatrol.Enabled = true;
            timerGarbagePatrol.Elapsed += new System.Timers.ElapsedEventHandler(timerGarbagePatrol_Elapsed);
        }
        #endregion


    }
}
