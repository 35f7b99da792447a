/*
 * Drives a fiscal printer or a SAT unit through one interface: each device operation switches on
 * the modeloECF given to the constructor, calls that model's Funcoes function and treats an empty
 * returned string as success, with most methods returning 1 or 0. After a device step succeeds,
 * most operations record it by loading a table with ConexaoDB.Get_DS, adding a row and saving it
 * with Set_DS. A sale runs Abrecupom, Venderitem or CancelaItem, IniciaFechamentoCupom,
 * FormaPagamento and FechaCupom in that order, sharing nrCupom, vlCupom, vlPago, the tax totals,
 * Observacao and SegVia. A CUPOM.TXT file marks an open sale, and the export methods write files
 * under nAssinado for signing.
 */
using AcessoDados;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace ECF_Padrao
{
    /// <summary>
    /// One instance carries a single sale at a time. Abrecupom resets the per-sale fields below and
    /// the later sale methods read and update them, so opening a second coupon before FechaCupom or
    /// CancelaCupom overwrites the first one's totals and receipt text.
    /// </summary>
    public class ImpressoraECF
    {
        private Font printFont;
        private StreamReader streamToPrint;
        private string filePath;
        private static SerialPort MyPort;
        public string dtinicial;
        public string dtfinal;
        /// <summary>
        /// Set once by the constructor; the switch in each device call dispatches on it. For
        /// modeloECF.Sat most of those switches skip the device and report success, leaving
        /// numbering and printing to the database, EmiteSat and Contagem paths.
        /// </summary>
        private modeloECF TipoECF;
        /// <summary>
        /// Local database connection created by the constructor and used for every query and insert
        /// in this class, except that CancelaCupom also opens its own local and server connections.
        /// </summary>
        private ConexaoDB Dados;
        /// <summary>
        /// ClienteCPF, ClienteNOME and ClienteENDERECO are cleared by Abrecupom, after which CPF
        /// and NOME are set from its arguments; ClienteNOME is printed on the receipt by FechaCupom
        /// when ClienteCODIGO is above 1.
        /// </summary>
        public string ClienteCPF;
        public string ClienteNOME;
        public string ClienteENDERECO;
        public string VLDesconto;
        public string VLAcrescimo;
        public string PercDesconto;
        /// <summary>
        /// Configuration values read here: config_18 selects the communication port, config_6 must
        /// be 1 for Gaveta to act, config_44 decides whether Fechamentododia asks and calls the
        /// device, config_96 chooses FechaCupom's Sat path, config_104 picks the balance line and
        /// config_105 is the base in creditoUtilizado mode 2.
        /// </summary>
        private Configuracoes configDefine;
        /// <summary>
        /// Set by FechaCupom from Contagem.Cancel for Sat sales; when true, the authorization
        /// result is not read and nothing is printed.
        /// </summary>
        public bool cancela = false;
        /// <summary>
        /// placa and km are copied as text into the ECF_FECHACUPOM row by FechaCupom and are not
        /// reset by Abrecupom, so they keep whatever the caller last set.
        /// </summary>
        public string placa = "";
        public string km = "";
        /// <summary>
        /// The four impressao flags steer the end of FechaCupom for Sat: impressao_Tela shows the
        /// receipt on screen instead of printing; otherwise impressao enables printing,
        /// impressao_Confirma adds a yes/no prompt before it, and impressao_SegVia adds a second
        /// copy.
        /// </summary>
        public bool impressao_Confirma = false;
        public bool impressao = false;
        public bool impressao_SegVia = false;
        public bool impressao_Tela = false;

        /// <summary>
        /// Number of the coupon in progress, filled through ref by the device's AbreCupom or by
        /// Sat_NovoCupom. It keys the sale's rows in ECF_ABRECUPOM, ECF_VENDEITEM, ECF_PAGAMENTO
        /// and the other per-coupon tables; CancelaCupom clears it for device models and replaces
        /// it with the chosen number for Sat.
        /// </summary>
        public string nrCupom = "";

        /// <summary>
        /// Running coupon total kept to two decimals: Venderitem adds each rounded item total minus
        /// its discount, IniciaFechamentoCupom applies the closing discount and surcharge, and
        /// totalCupom replaces it with a sum read back from ECF_VENDEITEM.
        /// </summary>
        public float vlCupom = 0;

        /// <summary>
        /// Item counter for the open coupon; Venderitem increments it before writing, so the first
        /// item is stored with ITEMORDEM 1, and CancelaItem expects that same number.
        /// </summary>
        public int nrItem = 0;

        /// <summary>
        /// Sum of the amounts tendered through FormaPagamento for this coupon; comparing it with
        /// vlCupom is how the change is found. FormaPagamentoFaltando resets it to its own amount.
        /// </summary>
        public float vlPago = 0f;

        /// <summary>
        /// Set to the customer name given to Abrecupom; not read anywhere else in this class.
        /// </summary>
        public string Consumidor = "";

        /// <summary>
        /// Approximate tax totals, labelled Fed, Est and Mun on the receipt, accumulated per item
        /// by Venderitem and truncated to two decimals there, reduced by CancelaItem, and printed
        /// as the Trib Aprox line by FechaCupom.
        /// </summary>
        public float vlTotalAproxImpostos = 0f;

        public float vlTotalAproxImpostosEst = 0f;

        public float vlTotalAproxImpostosMun = 0f;

        /// <summary>
        /// Source text for the tax values; Venderitem keeps the longest string any item passed, and
        /// FechaCupom prints it after 'Fonte:'.
        /// </summary>
        public string vlTotalAproxImpostosFonte = "";

        /// <summary>
        /// vlTotalDesc collects each item discount and the closing discount and is reset by
        /// Abrecupom; vlTotalAcres collects the closing surcharges passed to IniciaFechamentoCupom.
        /// </summary>
        public float vlTotalDesc = 0;
        public float vlTotalAcres = 0;
        /// <summary>
        /// Footer text handed to the device's FechaCupom and appended to SegVia. Observar appends a
        /// line, ObservarAntes puts one in front, and Abrecupom empties it.
        /// </summary>
        private string Observacao = "";

        public bool ImportadoDavPV = false;

        /// <summary>
        /// Usuario and Turno are written into the sale and cash rows; Turno also filters the day
        /// opening and closing checks, the company lookups in Abrecupom and the ECF_PAGAMENTO
        /// lookup in FechaCupom.
        /// </summary>
        public long Usuario = 0;

        public string NomeUsuario = "";

        public long Turno = 0;

        /// <summary>
        /// Filled by NumeroSerie during construction, with Sat getting the fixed text CFe-SAT, and
        /// written as SERIE in the sale and cash rows. It stays empty when NumeroSerie fails.
        /// </summary>
        public string Serie = "";

        public string nrDAV = "";

        /// <summary>
        /// Today's date as eight digits: four-digit year, then month and day zero-padded to two, so
        /// month 3 becomes 03. Several methods recompute it before inserting rows, but the
        /// day-status checks in Aberturadodia and Fechamentododia use whatever value it holds when
        /// they are called.
        /// </summary>
        public string Data = DateTime.Now.Year.ToString().PadLeft(4, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');

        /// <summary>
        /// Set true after Aberturadodia succeeds and false when Fechamentododia records the
        /// closing.
        /// </summary>
        public bool CaixaAberto = false;

        /// <summary>
        /// Plain-text copy of the receipt: Abrecupom writes the header, Venderitem one line per
        /// item, CancelaItem a cancellation note and FechaCupom the total, footer, payments and, on
        /// one Sat path, the customer balance, before printing or showing it.
        /// </summary>
        public string SegVia = "";

        /// <summary>
        /// ClienteCODIGO and VendedorCODIGO are zeroed by Abrecupom and written into ECF_ABRECUPOM
        /// by FechaCupom; IdentificaConsumidor also writes ClienteCODIGO, so set it before calling
        /// that method.
        /// </summary>
        public int ClienteCODIGO = 0;

        public int VendedorCODIGO = 0;

        /// <summary>
        /// Zeroed by Abrecupom; not otherwise read in this class.
        /// </summary>
        public int QtAbastecida = 0;

        /// <summary>
        /// Passed as the second argument of Funcoes.Mensagem when the TEF printing loops ask the
        /// operator to tear off the first copy.
        /// </summary>
        public int iTempoTef = 5;

        /// <summary>
        /// nomeCaixa and nomeTurno form the second line of the SegVia header.
        /// </summary>
        public string nomeCaixa = "";
        public string nomeTurno = "";
        /// <summary>
        /// Handed to Contagem before it processes a Sat sale or cancellation.
        /// </summary>
        public long nCaixa = 0;

        /// <summary>
        /// idOperacao, idMaquininha and idRetPagto are copied into the ECF_PAGAMENTO row by
        /// FormaPagamento; nothing here resets them, so each payment records whatever the caller
        /// last set.
        /// </summary>
        public string idOperacao = "";

        public string idMaquininha = "";

        public string idRetPagto = "";
        /// <summary>
        /// pesoVendaInserido gains each item's weight in Venderitem; CancelaItem subtracts a
        /// cancelled item's weight from it and from pesoVenda.
        /// </summary>
        public decimal pesoVenda = 0;
        public decimal pesoVendaInserido = 0;

        public ImpressoraECF(modeloECF _modelo, Configuracoes config)
        {
            try
            {
                TipoECF = _modelo;
                Dados = new ConexaoDB(TipoDB.Local);                
                configDefine = config;
                // Runs after configDefine is assigned because AbreComunicacao reads config_18 from
                // it.
                AbreComunicacao();
                // Fills the Serie field through ref; a failed lookup leaves it empty and is not
                // reported.
                NumeroSerie(ref Serie);
                // Captures the reduction data into ECF_REDUCAO at startup; when the read succeeds
                // a new row is added on each construction, and for Sat that row holds the
                // placeholder values.
                DadosReducaoZ();
            }
            catch (Exception ex)
            {
                // Any exception during setup is shown and ends the application; Application.Exit
                // returns to this constructor, so the object is still handed back to the caller.
                MessageBox.Show("Função: ECF_Padrao.ImpressoraECF()" + Environment.NewLine + "Mensagem original: " + ex.Message);
                Application.Exit();
            }
        }

        /// <summary>
        /// Records the opening of the cash day for Data and Turno. Returns 1 when an opening is
        /// recorded or already exists, 0 when the day is already closed or the device call fails;
        /// CaixaAberto follows a successful result.
        /// </summary>
        public int Aberturadodia(float ValorSaldo, string Forma)
        {
            try
            {
                // Closes any gerencial or vinculado report left open before the device step;
                // errors from either call are ignored so a device with nothing open still
                // proceeds.
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                // Starts non-empty so a model absent from the switch below counts as a failure and
                // shows this text.
                string Retorno = "Não executado";
                string Msg = "";
                // Data is a bare number and Turno a long, so both go unquoted into the filter; any
                // ECF_FECHADIA row for them blocks the opening.
                DataSet ds_reducoes = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, DATA, DATAHORAECF, SALDOFINAL FROM ECF_FECHADIA WHERE ((DATA = " + Data + ") AND (TURNO = " + Turno + "))");
                if (ds_reducoes.Tables[0].Rows.Count > 0)
                {
                    Retorno = "Caixa/Turno Fechado";
                }
                else
                {
                    Msg = "";
                    DataSet ds_aberturadia = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, DATA, DATAHORAECF, SALDOINICIAL, FORMA FROM ECF_ABERTURADIA WHERE ((DATA = " + Data + ") AND (TURNO = " + Turno + "))");
                    // An existing opening row counts as success without a second device call, so
                    // calling this twice for the same day and turno returns 1 both times and adds
                    // no row.
                    if (ds_aberturadia.Tables[0].Rows.Count > 0)
                    {
                        Retorno = "";
                    }
                    else
                    {
                        try
                        {
                            switch (TipoECF)
                            {
                                case modeloECF.Bematech:
                                    Retorno = ECF_Bematech.Funcoes.Soften_Abertuadodia(ValorSaldo, Forma);
                                    break;
                                case modeloECF.Daruma:
                                    Retorno = ECF_Daruma.Funcoes.Soften_Abertuadodia(ValorSaldo, Forma);
                                    break;
                                case modeloECF.Elgin:
                                    Retorno = ECF_Elgin.Funcoes.Soften_Abertuadodia(ValorSaldo, Forma);
                                    break;
                                case modeloECF.Epson:
                                    Retorno = ECF_Epson.Funcoes.Soften_Abertuadodia(ValorSaldo, Forma);
                                    break;
                                case modeloECF.Sweda:
                                    Retorno = ECF_Sweda.Funcoes.Soften_Abertuadodia(ValorSaldo, Forma);
                                    break;
                                // Sat has no device opening; only the database row is written.
                                case modeloECF.Sat:
                                    Retorno = "";
                                    break;
                            }
                            // Data is refreshed to the current date before the row is built, so
                            // the row can carry a later date than the one the two checks above
                            // used, for example after the program has run past midnight.
                            if (Retorno.Length == 0)
                            {
                                Data = DateTime.Now.Year.ToString().PadLeft(4, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');
                                // The table from the existence check, empty at this point,
                                // supplies the column layout for the new row.
                                DataRow registro = ds_aberturadia.Tables[0].NewRow();
                                registro["SERIE"] = Serie.ToString();
                                registro["TURNO"] = Turno.ToString();
                                registro["USUARIO"] = Usuario.ToString();
                                registro["DATA"] = Data.ToString();
                                registro["DATAHORAECF"] = DateTime.Now.ToString();
                                registro["SALDOINICIAL"] = ValorSaldo;
                                registro["FORMA"] = Forma;
                                ds_aberturadia.Tables[0].Rows.Add(registro);
                                // Any result other than the text 'Salvo com sucesso' is shown, but
                                // the method still returns 1 because Retorno is empty.
                                Msg = Dados.Set_DS(ds_aberturadia.Tables[0]);
                                if (Msg != "Salvo com sucesso")
                                {
                                    MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Retorno = "Função: ECF_Padrao.Aberturadodia()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                        }
                    }
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            // Only a successful opening sets CaixaAberto; a failure leaves its previous value.
            if (resultado == 1)
            {
                CaixaAberto = true;
            }
            return resultado;
        }

        /// <summary>
        /// Records the day closing for Data and Turno after a manager release dialog. Returns 1
        /// when Retorno ends empty and 0 when the day is already closed, the device fails or an
        /// exception is caught.
        /// </summary>
        public int Fechamentododia()
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "";
                string Msg = "";
                // An ECF_FECHADIA row for the same Data and Turno means the day is already closed;
                // the message is shown and 0 returned.
                DataSet ds_reducoes = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, DATA, DATAHORAECF, SALDOFINAL FROM ECF_FECHADIA WHERE ((DATA = " + Data + ") AND (TURNO = " + Turno + "))");
                if (ds_reducoes.Tables[0].Rows.Count > 0)
                {
                    Retorno = "Caixa Fechado";
                }
                else
                {
                    try
                    {
                        // Funcoes.GerenteLibera receives the message and Turno and reports through
                        // Liberado whether the operator may continue; everything that follows,
                        // including the database row, depends on that flag.
                        Funcoes.GerenteLibera w = new Funcoes.GerenteLibera();
                        w.Mensagem = "Autorização para emissão da Redução Z para esta ECF no dia de Hoje!";
                        w.Turno = Turno;
                        w.ShowDialog();
                        if (w.Liberado)
                        {
                            long c = 0;
                            try
                            {
                                // With config_44 equal to 0 the operator confirms twice and the
                                // device runs its closing; any other value skips both prompts and
                                // the device, leaving Retorno empty so only the database row and
                                // the Sat report follow.
                                c = configDefine.config_44;
                            }
                            catch (Exception)
                            {
                                c = 0;
                                // The rethrow lands in the catch further down, which turns the
                                // exception into the message shown to the operator.
                                throw;
                            }
                            if(c == 0)
                            {
                                Retorno = "Não executado";
                                // The operator has to answer Yes here and then No to the next
                                // question; any other answer leaves Retorno as 'Não executado',
                                // which is shown as the failure.
                                if (MessageBox.Show("Deseja CONTINUAR com a emissão da REDUZÃO Z?", "Emitir REDUÇÃO Z?", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    if (MessageBox.Show("Deseja CANCELAR a emissão da REDUÇÃO Z?", "Cancelar?", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                    {
                                        switch (TipoECF)
                                        {
                                            case modeloECF.Bematech:
                                                Retorno = ECF_Bematech.Funcoes.Soften_Fechamentododia();
                                                break;
                                            case modeloECF.Daruma:
                                                Retorno = ECF_Daruma.Funcoes.Soften_Fechamentododia();
                                                break;
                                            case modeloECF.Elgin:
                                                Retorno = ECF_Elgin.Funcoes.Soften_Fechamentododia();
                                                break;
                                            case modeloECF.Epson:
                                                Retorno = ECF_Epson.Funcoes.Soften_Fechamentododia();
                                                break;
                                            case modeloECF.Sweda:
                                                Retorno = ECF_Sweda.Funcoes.Soften_Fechamentododia();
                                                break;
                                            case modeloECF.Sat:
                                                Retorno = "";
                                                break;
                                        }
                                    }
                                }
                            }                            
                            else
                            {

                            }
                            // Device success and the skipped path both mark the cash closed and
                            // insert an ECF_FECHADIA row with SALDOFINAL 0.
                            if (Retorno.Length == 0)
                            {
                                CaixaAberto = false;
                                Data = DateTime.Now.Year.ToString().PadLeft(4, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');
                                DataRow registro = ds_reducoes.Tables[0].NewRow();
                                registro["SERIE"] = Serie.ToString();
                                registro["TURNO"] = Turno.ToString();
                                registro["USUARIO"] = Usuario.ToString();
                                registro["DATA"] = Data.ToString();
                                registro["DATAHORAECF"] = DateTime.Now.ToString();
                                registro["SALDOFINAL"] = 0;
                                ds_reducoes.Tables[0].Rows.Add(registro);
                                Msg = Dados.Set_DS(ds_reducoes.Tables[0]);
                                if (Msg != "Salvo com sucesso")
                                {
                                    MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                                }
                                // Only the Sat model follows the closing with the day movement
                                // report; the other cases do nothing.
                                switch (TipoECF)
                                {
                                    case modeloECF.Bematech:
                                        break;
                                    case modeloECF.Daruma:
                                        break;
                                    case modeloECF.Elgin:
                                        break;
                                    case modeloECF.Epson:
                                        break;
                                    case modeloECF.Sweda:
                                        break;
                                    case modeloECF.Sat:
                                        EmiteMovimentoDia();
                                        break;
                                }
                            }
                        }
                        // An exception above skips this Dispose.
                        w.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Retorno = "Função: ECF_Padrao.Fechamentododia()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                    }
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Records a cash supply of ValorSaldo in the given form; the observation is stored only in
        /// the database. Unlike CaixaSangria it does not close open reports first, and it returns 1
        /// on device success even when the save fails.
        /// </summary>
        public int CaixaSuprimento(float ValorSaldo, string Forma, string observacao)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_CaixaSuprimento(ValorSaldo, Forma);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_CaixaSuprimento(ValorSaldo, Forma);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_CaixaSuprimento(ValorSaldo, Forma);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_CaixaSuprimento(ValorSaldo, Forma);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_CaixaSuprimento(ValorSaldo, Forma);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                    // The row is written only after the device accepted the supply; Data is
                    // refreshed first so the row carries today's date.
                    if (Retorno.Length == 0)
                    {
                        Data = DateTime.Now.Year.ToString().PadLeft(4, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');
                        string Msg = "";
                        Msg = "";
                        // The query returns the day's supply rows for this turno; the table is
                        // used to append one more row whose columns match the fields set below.
                        DataSet ds_reducoes = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, DATA, DATAHORAECF, SUPRIMENTO, FORMA, OBSERVACAO FROM ECF_SUPRIMENTO WHERE ((DATA = " + Data + ") AND (TURNO = " + Turno + "))");
                        DataRow registro = ds_reducoes.Tables[0].NewRow();
                        registro["SERIE"] = Serie.ToString();
                        registro["TURNO"] = Turno.ToString();
                        registro["USUARIO"] = Usuario.ToString();
                        registro["DATA"] = Data.ToString();
                        registro["DATAHORAECF"] = DateTime.Now.ToString();
                        registro["SUPRIMENTO"] = ValorSaldo;
                        registro["FORMA"] = Forma;
                        registro["OBSERVACAO"] = observacao;
                        ds_reducoes.Tables[0].Rows.Add(registro);
                        Msg = Dados.Set_DS(ds_reducoes.Tables[0]);
                        if (Msg != "Salvo com sucesso")
                        {
                            MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.CaixaSuprimento()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Records a cash withdrawal of ValorSaldo; the device receives only the value, and the
        /// database row stores DINHEIRO as the form whatever the caller intends.
        /// </summary>
        public int CaixaSangria(float ValorSaldo, string observacao)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_CaixaSangria(ValorSaldo);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_CaixaSangria(ValorSaldo);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_CaixaSangria(ValorSaldo);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_CaixaSangria(ValorSaldo);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_CaixaSangria(ValorSaldo);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                    if (Retorno.Length == 0)
                    {
                        Data = DateTime.Now.Year.ToString().PadLeft(4, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');
                        string Msg = "";
                        Msg = "";
                        DataSet ds_reducoes = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, DATA, DATAHORAECF, SANGRIA, FORMA, OBSERVACAO FROM ECF_SANGRIA WHERE ((DATA = " + Data + ") AND (TURNO = " + Turno + "))");
                        DataRow registro = ds_reducoes.Tables[0].NewRow();
                        registro["SERIE"] = Serie.ToString();
                        registro["TURNO"] = Turno.ToString();
                        registro["USUARIO"] = Usuario.ToString();
                        registro["DATA"] = Data.ToString();
                        registro["DATAHORAECF"] = DateTime.Now.ToString();
                        registro["SANGRIA"] = ValorSaldo;
                        registro["FORMA"] = "DINHEIRO";
                        registro["OBSERVACAO"] = observacao;
                        ds_reducoes.Tables[0].Rows.Add(registro);
                        Msg = Dados.Set_DS(ds_reducoes.Tables[0]);
                        if (Msg != "Salvo com sucesso")
                        {
                            MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.CaixaSangria()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Shows the day movement report for the date in Data; Fechamentododia calls it for Sat
        /// after a closing.
        /// </summary>
        public void EmiteMovimentoDia()
        {
            string StrDia = "";
            string StrMes = "";
            string StrAno = "";
            string data = "";
            // Slices the eight-digit Data into day (characters 6-7), month (4-5) and year (0-3)
            // and rebuilds it as month/day/year for ExibeMovimentoDia. Data shorter than eight
            // characters makes Substring throw, and this method has no catch.
            StrDia = Data.Substring(6, 2);
            StrMes = Data.Substring(4, 2);
            StrAno = Data.Substring(0, 4);
            data = StrMes + "/" + StrDia + "/" + StrAno;
            ExibeMovimentoDia t = new ExibeMovimentoDia();
            t.dataAtual = data;
            t.carregaRelatorio(data);
            t.ShowDialog();
        }

        /// <summary>
        /// Opens a new coupon on the device, or allocates the next Sat number, then resets the
        /// per-sale fields, writes the SegVia header and records ECF_ABRECUPOM and SAT_NUMERACAO
        /// rows. Returns 1 when the device step succeeds, 0 otherwise.
        /// </summary>
        public int Abrecupom(string CPF, string NOME)
        {            
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            // Receives the device's CCF through ref; Sat leaves this default, which is stored as
            // is.
            string CCF = "000000";
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";                
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            // The device writes the new coupon number into the nrCupom field
                            // through ref.
                            Retorno = ECF_Bematech.Funcoes.Soften_AbreCupom(CPF, ref nrCupom, ref CCF);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_AbreCupom(CPF, ref nrCupom, ref CCF);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_AbreCupom(CPF, ref nrCupom, ref CCF);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_AbreCupom(CPF, ref nrCupom, ref CCF);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_AbreCupom(CPF, ref nrCupom, ref CCF);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            // Sat numbers come from SAT_NUMERACAO: the highest stored value plus
                            // one, eight digits wide.
                            nrCupom = Sat_NovoCupom();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.Abrecupom()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    // Creates CUPOM.TXT to mark the sale as open; CancelaCupom later checks that
                    // file to tell an open coupon from a finished one.
                    Cria_Arquivo();
                    resultado = 1;
                    // Resets the per-sale state read by Venderitem, CancelaItem, FechaCupom and
                    // the payment methods; placa, km, vlTotalAcres and the payment ids are not
                    // part of this reset.
                    vlCupom = 0;
                    nrItem = 0;
                    vlPago = 0;
                    Observacao = "";
                    Consumidor = "";
                    Consumidor = NOME;
                    QtAbastecida = 0;
                    vlTotalAproxImpostos = 0;
                    vlTotalAproxImpostosEst = 0;
                    vlTotalAproxImpostosMun = 0;
                    vlTotalAproxImpostosFonte = "";
                    vlTotalDesc = 0;
                    ClienteCPF = "";
                    ClienteNOME = "";
                    ClienteENDERECO = "";
                    ClienteCODIGO = 0;
                    VendedorCODIGO = 0;
                    string CNPJ = "";
                    string IE = "";
                    // Both lookups follow TURNO to CAIXA to EMPRESA for the current Turno; the
                    // first returns EMPRESA.FANTASIA and the second EMPRESA.CNPJ, printed on the
                    // 'Emitente' and 'CPF/CNPJ Emitente' header lines.
                    CNPJ = Dados.Exec_MAX_String("SELECT EMPRESA.FANTASIA FROM (EMPRESA INNER JOIN CAIXA ON EMPRESA.CODIGO = CAIXA.EMPRESA) INNER JOIN TURNO ON CAIXA.CODIGO = TURNO.CAIXA WHERE (((TURNO.CODIGO)="+ Turno + "))");
                    IE = Dados.Exec_MAX_String("SELECT EMPRESA.CNPJ FROM (EMPRESA INNER JOIN CAIXA ON EMPRESA.CODIGO = CAIXA.EMPRESA) INNER JOIN TURNO ON CAIXA.CODIGO = TURNO.CAIXA WHERE (((TURNO.CODIGO)=" + Turno + "))");
                    float Cupom = 0;
                    // The header number is the SAT_NUMERACAO maximum plus one as a float,
                    // zero-padded to ten digits, so a maximum of 41 prints 0000000042. It is read
                    // before this sale's own number is inserted below.
                    Cupom = Dados.Exec_MAX_Float("SELECT Max(SAT_NUMERACAO.nCupom) AS MáxDenCupom FROM SAT_NUMERACAO;");
                    Cupom = Cupom+1;
                    SegVia = "";
                    // The separators and column heading set the receipt width; Venderitem's item
                    // lines fill 47 characters in the same column order.
                    SegVia += "".PadLeft(47, '-') + Environment.NewLine;
                    SegVia += nomeCaixa + " | " + nomeTurno + Environment.NewLine;
                    SegVia += "Numero CUPOM: " + Cupom.ToString().PadLeft(10, '0') + Environment.NewLine;
                    SegVia += "Emitente: " + CNPJ + Environment.NewLine;
                    SegVia += "CPF/CNPJ Emitente: " + IE + Environment.NewLine;
                    SegVia += "Data: " + DateTime.Now + Environment.NewLine;
                    SegVia += "------------------------------------------------" + Environment.NewLine;
                    SegVia += "CODIGO DESCRIÇÃO       QTD.    VL.UNIT. VL.TOTAL" + Environment.NewLine;
                    SegVia += "------------------------------------------------" + Environment.NewLine;
                    // CPF and NOME are stored only after the reset above has cleared these fields.
                    ClienteCPF = CPF;
                    ClienteNOME = NOME;
                    Data = DateTime.Now.Year.ToString().PadLeft(4, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');
                    ImportadoDavPV = false;
                    string Msg = "";
                    // The filter on NUMEROCUPOM '0' gives the column layout for the new row
                    // without loading the coupons already recorded.
                    DataSet ds_abrecupom = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, DATAHORAECF, CPFCNPJ, DATA, CCF, NOMECLIENTE FROM ECF_ABRECUPOM WHERE NUMEROCUPOM ='0'");
                    DataRow registro = ds_abrecupom.Tables[0].NewRow();
                    registro["SERIE"] = Serie.ToString();
                    registro["TURNO"] = Turno.ToString();
                    registro["USUARIO"] = Usuario.ToString();
                    registro["NUMEROCUPOM"] = nrCupom.ToString();
                    registro["DATAHORAECF"] = DateTime.Now.ToString();
                    registro["CPFCNPJ"] = CPF.ToString();
                    registro["DATA"] = Data.ToString();
                    registro["CCF"] = CCF;
                    registro["NOMECLIENTE"] = NOME;
                    ds_abrecupom.Tables[0].Rows.Add(registro);
                    Msg = Dados.Set_DS(ds_abrecupom.Tables[0]);
                    if (Msg != "Salvo com sucesso")
                    {
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                    }
                    // Stores this sale's number so the next Sat_NovoCupom and the next header
                    // count past it; device models store their device number here too.
                    string Msg2 = Dados.Exec_SQL("INSERT INTO SAT_NUMERACAO (nCupom) Values (" + nrCupom + ");");
                    // On any result other than 'OK' the insert is tried once more, and the warning
                    // is shown whatever that second attempt returns.
                    if (Msg2 != "OK")
                    {
                        Dados.Exec_SQL("INSERT INTO SAT_NUMERACAO (nCupom) Values (" + nrCupom + ");");
                        MessageBox.Show("Não foi possivel adicionar a numeracao do Cupom SAT no banco de dados!");
                    }
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Prints text on the default printer as one page and returns an empty string, so callers
        /// such as UsaComprovanteGerencial treat it as success.
        /// </summary>
        public string Sat_ImprimeCupom(string texto)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += (object sender, PrintPageEventArgs e) =>
            {
                // The whole text is drawn at the top-left corner in one DrawString call;
                // HasMorePages is not set, so text beyond one page is not printed.
                e.Graphics.DrawString(texto, new Font("Times New Roman", 7), new SolidBrush(Color.Black), new PointF(0, 0));
            };
            pd.Print();

            return "";
        }

        /// <summary>
        /// Prints a list of lines on one page of the default printer, ten units apart.
        /// </summary>
        public string Sat_ImprimeCupomTodo(List<string> texto)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += (object sender, PrintPageEventArgs e) =>
            {
                // linha is incremented before drawing, so the first line lands at y 10, the second
                // at 20 and so on; lines that do not fit on the page are cut off, as no further
                // page is requested.
                int linha = 0;
                foreach (string t in texto)
                {
                    linha++;
                    e.Graphics.DrawString(t, new Font("Times New Roman", 7), new SolidBrush(Color.Black), new PointF(0, linha * 10));
                }
            };
            pd.Print();

            return "";
        }

        /// <summary>
        /// Next Sat coupon number: the current SAT_NUMERACAO maximum plus one.
        /// </summary>
        public string Sat_NovoCupom()
        {
            string nr = "";
            long ns = Dados.Exec_MAX_Int("Select max(nCupom) as UltNum from SAT_NUMERACAO");
            ns++;

            // D8 pads with zeros to eight digits, so a stored maximum of 41 yields 00000042.
            nr = ns.ToString("D8");
            return nr;
        }

        /// <summary>
        /// Returns the current maximum without incrementing, in the same eight-digit form;
        /// CancelaCupom offers it as the default number to cancel.
        /// </summary>
        public string Sat_UltimoCupom()
        {
            string nr = "";
            nr = Dados.Exec_MAX_Int("Select max(nCupom) as UltNum from SAT_NUMERACAO").ToString("D8");
            return nr;
        }

        /// <summary>
        /// Registers one item on the open coupon: the device prints it, then the running totals and
        /// SegVia are updated and an ECF_VENDEITEM row is written with the r-prefixed fields, the
        /// tax values, the price table name and the weight. Returns 1 on device success and 0 for
        /// rejected input or a device failure.
        /// </summary>
        public int Venderitem(string Codigo, string Descricao, string Aliquota, float Quantidade, float ValorUnitario, string Unidade, float VlDesconto,
            string rLote, int rReceita, int rNRec, DateTime rPrescricao, string rRegistro, string rOrgao, string rUF,
            string rMedico, string rPaciente, string rRG, int rSexo, int rIdade, int rTpIdade, float vlTotalImpostos, float vlTotalImpostosEst, float vlTotalImpostosMun, string vlTotalImpostosFonte, string nomeTabela, float pesoItem)
        {
            int resultado = 0;
            float vlTotalItem = 0;
            try
            {
                // Rejects the item before any device call: a quantity at or below 0.001, a unit
                // price at or below 0.01, or an empty code or description returns 0 with no
                // message.
                if ((Quantidade <= 0.001) || (ValorUnitario <= 0.01) || Codigo.Length < 1 || Descricao.Length < 1)
                {
                    return 0;
                }
            }
            catch
            {
            }
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            // Code and description go to the device trimmed; the database row and
                            // SegVia use the untrimmed values.
                            Retorno = ECF_Bematech.Funcoes.Soften_VenderItem(Codigo.Trim(), Descricao.Trim(), Aliquota, Quantidade, ValorUnitario, Unidade, VlDesconto);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_VenderItem(Codigo.Trim(), Descricao.Trim(), Aliquota, Quantidade, ValorUnitario, Unidade, VlDesconto);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_VenderItem(Codigo.Trim(), Descricao.Trim(), Aliquota, Quantidade, ValorUnitario, Unidade, VlDesconto);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_VenderItem(Codigo.Trim(), Descricao.Trim(), Aliquota, Quantidade, ValorUnitario, Unidade, VlDesconto);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_VenderItem(Codigo.Trim(), Descricao.Trim(), Aliquota, Quantidade, ValorUnitario, Unidade, VlDesconto);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.Venderitem()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                    Console.WriteLine(decimal.Round((decimal)(Quantidade * ValorUnitario), 2));
                    // Item total rounded half away from zero to cents: quantity 1.5 at 2.33 gives
                    // 3.495, stored as 3.50.
                    vlTotalItem = (float)decimal.Round((decimal)(Quantidade * ValorUnitario), 2,MidpointRounding.AwayFromZero);
                    // The item's net value, total minus its discount, is rounded and added to
                    // vlCupom, which is rounded again to keep it at two decimals.
                    vlCupom += (float)decimal.Round((decimal)(vlTotalItem - VlDesconto), 2, MidpointRounding.AwayFromZero);
                    vlCupom = (float)decimal.Round((decimal)(vlCupom), 2, MidpointRounding.AwayFromZero);
                    // The item discount is added to vlTotalDesc as given, without rounding.
                    vlTotalDesc += VlDesconto;
                    nrItem++;
                    vlTotalAproxImpostos += vlTotalImpostos;
                    vlTotalAproxImpostosEst += vlTotalImpostosEst;
                    vlTotalAproxImpostosMun += vlTotalImpostosMun;
                    // Keeps the longest source text seen during the sale rather than the last one.
                    if (vlTotalImpostosFonte.Length > vlTotalAproxImpostosFonte.Length)
                    {
                        vlTotalAproxImpostosFonte = vlTotalImpostosFonte;
                    }
                    // The running tax totals are cut, not rounded, to two decimals after each
                    // item: 1.239 becomes 1.23.
                    vlTotalAproxImpostos = (float)decimal.Truncate((decimal)vlTotalAproxImpostos * 100) / 100f;
                    vlTotalAproxImpostosEst = (float)decimal.Truncate((decimal)vlTotalAproxImpostosEst * 100) / 100f;
                    vlTotalAproxImpostosMun = (float)decimal.Truncate((decimal)vlTotalAproxImpostosMun * 100) / 100f;
                    // Receipt line layout: the code is padded to 13 and cut to its first 6
                    // characters, so 12345678 prints as 123456; the description is cut to 15;
                    // quantity and unit price use three decimals right-aligned in 7 columns.
                    SegVia += Codigo.ToString().PadRight(13).Substring(0, 6) + " ";
                    SegVia += Descricao.PadRight(17).Substring(0, 15) + " ";
                    SegVia += string.Format("{0:0.000}", Quantidade).PadLeft(7) + " ";
                    SegVia += string.Format("{0:0.000}", ValorUnitario).PadLeft(7);
                    // The line total is truncated to two decimals after subtracting the discount
                    // and right-aligned in 9 columns: 2 at 1.999 with no discount prints 3.99.
                    SegVia += string.Format("{0:0.00}", decimal.Truncate((decimal)((Quantidade * ValorUnitario) - VlDesconto) * 100) / 100).PadLeft(9) + Environment.NewLine;
                    string Msg = "";
                    // Filtered to the current coupon, so the appended row joins the coupon's
                    // existing items.
                    DataSet ds_vendaitem = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, DATAHORAECF, ITEMORDEM, CODIGOITEM, DESCRICAOITEM, ALIQUOTAITEM, QUANTIDADEITEM, VLUNITARIOITEM, VLTOTALITEM, VLDESCONTO, ContRecTipo, ContRecNumero, ContRecData, ContProfRegistro, ContProfOrgao, ContProfUF, ContProfMedico, ContPacNome, ContPacRG, ContLote, ContValidade, ContSexo, ContIdade, ContTpIdade, vlAproxImpostos, vlAproxImpostosEstado, vlAproxImpostosMunicipio, vlAproxImpostosFonte, TABELA, PESO FROM ECF_VENDEITEM WHERE NUMEROCUPOM = '" + nrCupom.ToString() + "'");
                    DataRow registro = ds_vendaitem.Tables[0].NewRow();
                    registro["SERIE"] = Serie.ToString();
                    registro["TURNO"] = Turno.ToString();
                    registro["USUARIO"] = Usuario.ToString();
                    registro["NUMEROCUPOM"] = nrCupom.ToString();
                    registro["DATAHORAECF"] = DateTime.Now.ToString();
                    registro["ITEMORDEM"] = nrItem;
                    registro["CODIGOITEM"] = Codigo.ToString();
                    registro["DESCRICAOITEM"] = Descricao.ToString();
                    registro["ALIQUOTAITEM"] = Aliquota.ToString();
                    // Quantity is stored rounded to four decimals; the unit price and discount go
                    // in as given and the total as rounded above.
                    registro["QUANTIDADEITEM"] = Math.Round(Quantidade, 4);
                    registro["VLUNITARIOITEM"] = ValorUnitario;
                    registro["VLTOTALITEM"] = vlTotalItem;
                    registro["VLDESCONTO"] = VlDesconto;
                    registro["ContRecTipo"] = rReceita;
                    registro["ContRecNumero"] = rNRec;
                    registro["ContRecData"] = rPrescricao;
                    registro["ContProfRegistro"] = rRegistro;
                    registro["ContProfOrgao"] = rOrgao;
                    registro["ContProfUF"] = rUF;
                    registro["ContProfMedico"] = rMedico;
                    registro["ContPacNome"] = rPaciente;
                    registro["ContPacRG"] = rRG;
                    registro["ContLote"] = rLote;
                    int rSexoInt = 0;
                    int rIdadeInt = 0;
                    int rTpIdadeInt = 0;
                    int.TryParse(rSexo.ToString(), out rSexoInt);
                    int.TryParse(rIdade.ToString(), out rIdadeInt);
                    int.TryParse(rTpIdade.ToString(), out rTpIdadeInt);
                    registro["ContSexo"] = rSexoInt;
                    registro["ContIdade"] = rIdadeInt;
                    registro["ContTpIdade"] = rTpIdadeInt;
                    registro["vlAproxImpostos"] = vlTotalImpostos;
                    registro["vlAproxImpostosEstado"] = vlTotalImpostosEst;
                    registro["vlAproxImpostosMunicipio"] = vlTotalImpostosMun;
                    registro["vlAproxImpostosFonte"] = vlTotalImpostosFonte;
                    registro["TABELA"] = nomeTabela;
                    registro["PESO"] = pesoItem;
                    // The weight is counted before the save, so a failed save still adds it to
                    // pesoVendaInserido.
                    pesoVendaInserido = pesoVendaInserido + (decimal)pesoItem;
                    ds_vendaitem.Tables[0].Rows.Add(registro);
                    Msg = Dados.Set_DS(ds_vendaitem.Tables[0]);
                    // A failed save is reported but resultado stays 1, so the caller treats the
                    // item as sold.
                    if (Msg != "Salvo com sucesso")
                    {
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                    }
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao salvar itens da venda!" + ex.Message.ToString());
            }
            return resultado;
        }

        public int CancelaItemAnterior()
        {
            int resultado = 0;
            return resultado;
        }

        /// <summary>
        /// Cancels item number Item on the open coupon: after the device cancel, it refuses an item
        /// already flagged, reverses the item's tax values, logs an ECF_CANCELAITEM row, flags the
        /// ECF_VENDEITEM row and recomputes vlCupom through totalCupom. Returns 1 on success, 0
        /// when already cancelled or the device fails.
        /// </summary>
        public int CancelaItem(int Item)
        {
            int resultado = 0;
            string Msg = "";
            decimal pesoVendaItem = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_CancelaItem(Item);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_CancelaItem(Item);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_CancelaItem(Item);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_CancelaItem(Item);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_CancelaItem(Item);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.CancelaItem()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    try
                    {
                        float itemJaCancelado = 0;
                        // Reads the item's total only if its row is already flagged CANCELADO; a
                        // value above 0.01 means it was cancelled before, so the operator is told
                        // and 0 is returned. The device cancel above has already run by then.
                        itemJaCancelado = Dados.Exec_MAX_Float("SELECT ECF_VENDEITEM.VLTOTALITEM " +
                            "FROM ECF_VENDEITEM WHERE(((ECF_VENDEITEM.NUMEROCUPOM) = '" + nrCupom + "') " +
                            "AND((ECF_VENDEITEM.ITEMORDEM) = " + Item + ") " +
                            "AND((ECF_VENDEITEM.CANCELADO) = True));");
                        if (itemJaCancelado > 0.01)
                        {
                            MessageBox.Show("Item já cancelado!");
                            return 0;
                        }

                        DataSet dsItemCancelado = new DataSet();
                        // Reads the item's three tax values and its weight so they can be taken
                        // off the running totals.
                        dsItemCancelado = Dados.Get_DS("SELECT ECF_VENDEITEM.vlAproxImpostos, " +
                            "ECF_VENDEITEM.vlAproxImpostosEstado, " +
                            "ECF_VENDEITEM.vlAproxImpostosMunicipio, " +
                            "ECF_VENDEITEM.PESO " +
                            "FROM ECF_VENDEITEM WHERE(((ECF_VENDEITEM.ITEMORDEM) = "+Item+") AND((ECF_VENDEITEM.NUMEROCUPOM) = '"+ nrCupom + "'));");
                        if (dsItemCancelado.Tables[0].Rows.Count > 0)
                        {
                            DataRow registro = dsItemCancelado.Tables[0].Rows[0];
                            float vlItemWork = 0;
                            float.TryParse(registro["vlAproxImpostos"].ToString(), out vlItemWork);
                            // Each tax value is subtracted only when both the item's value and the
                            // running total are positive; a running total of 5.00 and an item
                            // value of 1.20 leave 3.80.
                            if (vlItemWork > 0)
                            {
                                if (vlTotalAproxImpostos > 0)
                                    vlTotalAproxImpostos -= vlItemWork;
                            }
                            vlItemWork = 0;
                            float.TryParse(registro["vlAproxImpostosEstado"].ToString(), out vlItemWork);
                            if (vlItemWork > 0)
                            {
                                if (vlTotalAproxImpostosEst > 0)
                                    vlTotalAproxImpostosEst -= vlItemWork;
                            }
                            vlItemWork = 0;
                            float.TryParse(registro["vlAproxImpostosMunicipio"].ToString(), out vlItemWork);
                            if (vlItemWork > 0)
                            {
                                if (vlTotalAproxImpostosMun > 0)
                                    vlTotalAproxImpostosMun -= vlItemWork;
                            }
                            // The weight is kept aside and subtracted further down only if the
                            // CANCELADO flag is confirmed.
                            Decimal.TryParse(registro["PESO"].ToString(), out pesoVendaItem);
                        }
                        // Success is set before the log row and updates, so their failures,
                        // swallowed by the catch below, do not change the result.
                        resultado = 1;
                        string Msg2 = "";
                        // The unfiltered select supplies the ECF_CANCELAITEM layout for the
                        // appended row; VALORCANCELADO is recorded as 0.
                        DataSet ds_cancelaitem = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, ITEMORDEM, VALORCANCELADO FROM ECF_CANCELAITEM");
                        DataRow registro2 = ds_cancelaitem.Tables[0].NewRow();
                        registro2["SERIE"] = Serie.ToString();
                        registro2["TURNO"] = Turno.ToString();
                        registro2["USUARIO"] = Usuario.ToString();
                        registro2["NUMEROCUPOM"] = nrCupom.ToString();
                        registro2["ITEMORDEM"] = Item;
                        registro2["VALORCANCELADO"] = 0;
                        ds_cancelaitem.Tables[0].Rows.Add(registro2);
                        Msg2 = Dados.Set_DS(ds_cancelaitem.Tables[0]);
                        if (Msg2 != "Salvo com sucesso")
                        {
                            MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg2);
                        }
                        // Flags the item by coupon and item number; the next statement repeats it
                        // with nrCupom trimmed, so the update also matches a stored number without
                        // nrCupom's surrounding spaces.
                        Msg = Dados.Exec_SQL("UPDATE ECF_VENDEITEM SET ECF_VENDEITEM.CANCELADO = True WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + nrCupom + "') AND ((ECF_VENDEITEM.ITEMORDEM)=" + Item.ToString() + "));");
                        Msg = Dados.Exec_SQL("UPDATE ECF_VENDEITEM SET ECF_VENDEITEM.CANCELADO = True WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + nrCupom.Trim() + "') AND ((ECF_VENDEITEM.ITEMORDEM)=" + Item.ToString() + "));");
                    }
                    catch (Exception)
                    {
                    }
                    bool t = false;
                    // Reads the flag back up to ten times, reissuing the update while it still
                    // reads false; setting i to 10 ends the loop once it reads true. t stays false
                    // if the row is missing or never shows the flag.
                    for (int i = 0; i < 10; i++)
                    {
                        DataTable ds_cupom = new DataTable();
                        ds_cupom = Dados.Get_DS("SELECT CANCELADO FROM ECF_VENDEITEM WHERE (((NUMEROCUPOM)='" + nrCupom + "') AND ((ITEMORDEM)=" + Item.ToString() + "))").Tables[0];
                        if (ds_cupom.Rows.Count > 0)
                        {
                            DataRow row = ds_cupom.Rows[0];
                            bool.TryParse(row["CANCELADO"].ToString(), out t);
                        }
                        if (!t)
                        {
                            try
                            {
                                Msg = Dados.Exec_SQL("UPDATE ECF_VENDEITEM SET ECF_VENDEITEM.CANCELADO = True WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + nrCupom + "') AND ((ECF_VENDEITEM.ITEMORDEM)=" + Item.ToString() + "));");
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            i = 10;
                        }
                    }
                    // The receipt note and the weight adjustment happen only after the flag was
                    // confirmed.
                    if (t)
                    {
                        SegVia += "Item " + Item.ToString() + " cancelado" + Environment.NewLine;
                        if(pesoVendaItem > 0)
                        {
                            pesoVenda -= pesoVendaItem;
                            pesoVendaInserido -= pesoVendaItem;
                        }
                    }
                    // Runs whether or not the flag was confirmed and rebuilds vlCupom from the
                    // rows not flagged cancelled.
                    totalCupom();
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Starts the closing of the coupon: once the device answers, it applies VlDesconto and
        /// VlAcrescimo to vlCupom, adds them to the discount and surcharge totals and writes an
        /// ECF_INICIAFECHAMENTO row. Returns 0 without a message on failure.
        /// </summary>
        public int IniciaFechamentoCupom(float VlDesconto,float VlAcrescimo)
        {
            int resultado = 0;
            try
            {
                IniciaModoTef();
                string Retorno = "Não executado";
                int i = 0;
                int j = 0;
                // VerificaECFLigada returns only 0 or 1, so this loop condition behaves like the i
                // == 0 form used by the payment and closing methods.
                while (i != 1)
                {
                    ResetaImpresora();
                    i = VerificaECFLigada(false);
                    j++;
                    // j is tested after the check, so at most six reset-and-check passes run, and
                    // the sixth returns 0 whatever it found.
                    if (j > 5)
                    {
                        return 0;
                    }
                }
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            // Only the discount reaches the device; the surcharge affects the
                            // local total and the database row alone.
                            Retorno = ECF_Bematech.Funcoes.Soften_IniciaFechamentoCupom(VlDesconto);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_IniciaFechamentoCupom(VlDesconto);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_IniciaFechamentoCupom(VlDesconto);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_IniciaFechamentoCupom(VlDesconto);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_IniciaFechamentoCupom(VlDesconto);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.IniciaFechamentoCupom()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    // The discount is taken off and the surcharge added in two rounded steps:
                    // 50.00 with 5.00 off and 2.50 added becomes 47.50.
                    vlCupom = (float)decimal.Round((decimal)(vlCupom - VlDesconto), 2, MidpointRounding.AwayFromZero);
                    vlCupom = (float)decimal.Round((decimal)(vlCupom + VlAcrescimo), 2, MidpointRounding.AwayFromZero);
                    vlTotalDesc = (float)decimal.Round((decimal)(vlTotalDesc + VlDesconto), 2, MidpointRounding.AwayFromZero);
                    vlTotalAcres = (float)decimal.Round((decimal)(vlTotalAcres + VlAcrescimo), 2, MidpointRounding.AwayFromZero);
                    resultado = 1;
                    string Msg = "";
                    DataSet ds_iniciafechamento = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, DATAHORAECF, VLTOTALCUPOM, VLDESCONTOTOTAL, VLACRESCIMOTOTAL FROM ECF_INICIAFECHAMENTO WHERE NUMEROCUPOM = '" + nrCupom.ToString() + "'");
                    DataRow registro = ds_iniciafechamento.Tables[0].NewRow();
                    registro["SERIE"] = Serie.ToString();
                    registro["TURNO"] = Turno.ToString();
                    registro["USUARIO"] = Usuario.ToString();
                    registro["NUMEROCUPOM"] = nrCupom.ToString();
                    registro["DATAHORAECF"] = DateTime.Now.ToString();
                    // VLDESCONTOTOTAL and VLACRESCIMOTOTAL hold this call's values, not the
                    // accumulated fields; MovimentoECF later reads VLTOTALCUPOM and
                    // VLDESCONTOTOTAL from this table.
                    registro["VLDESCONTOTOTAL"] = VlDesconto;
                    registro["VLTOTALCUPOM"] = vlCupom;
                    registro["VLACRESCIMOTOTAL"] = VlAcrescimo;
                    ds_iniciafechamento.Tables[0].Rows.Add(registro);
                    Msg = Dados.Set_DS(ds_iniciafechamento.Tables[0]);
                    if (Msg != "Salvo com sucesso")
                    {
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                    }
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Registers one payment of ValorPago in the given form: the device prints it, vlPago
        /// accumulates it, and an ECF_PAGAMENTO row stores the net and gross amounts with the
        /// current payment ids. Returns 0 on a device or save failure.
        /// </summary>
        public int FormaPagamento(string FormaPagamento, float ValorPago)
        {
            int resultado = 0;
            try
            {
                IniciaModoTef();
                string Retorno = "Não executado";
                int i = 0;
                int j = 0;
                while (i == 0)
                {
                    ResetaImpresora();
                    i = VerificaECFLigada(false);
                    j++;
                    if (j > 5)
                    {
                        return 0;
                    }
                }
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.FormaPagamento()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                    vlPago = vlPago + ValorPago;
                    string Msg = "";
                    DataSet ds_formapagamento = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, DATAHORAECF, FORMAPAGAMENTO, VALORPAGO, VLPAGOBRUTO, IDOPERACAO, IDMAQUININHA, IDRETPAGTO FROM ECF_PAGAMENTO WHERE NUMEROCUPOM = '" + nrCupom.ToString() + "'");
                    DataRow registro = ds_formapagamento.Tables[0].NewRow();
                    registro["SERIE"] = Serie.ToString();
                    registro["TURNO"] = Turno.ToString();
                    registro["USUARIO"] = Usuario.ToString();
                    registro["NUMEROCUPOM"] = nrCupom.ToString();
                    registro["DATAHORAECF"] = DateTime.Now.ToString();
                    registro["FORMAPAGAMENTO"] = FormaPagamento;
                    // When the payments so far exceed the total, the excess is change and comes
                    // off this payment: a total of 47.50 with 20.00 paid earlier and 50.00 now
                    // gives vlPago 70.00, so VALORPAGO is 27.50 and VLPAGOBRUTO 50.00.
                    if (vlPago > vlCupom)
                    {
                        float valorPago = 0;
                        valorPago = ValorPago - (vlPago - vlCupom);
                        registro["VALORPAGO"] = valorPago;
                        registro["VLPAGOBRUTO"] = ValorPago;
                    }
                    else if (vlPago < vlCupom)
                    {
                        registro["VALORPAGO"] = ValorPago;
                        registro["VLPAGOBRUTO"] = ValorPago;
                    }
                    else
                    {
                        registro["VALORPAGO"] = ValorPago;
                        registro["VLPAGOBRUTO"] = ValorPago;
                    }
                    registro["IDOPERACAO"] = idOperacao;
                    registro["IDMAQUININHA"] = idMaquininha;
                    registro["IDRETPAGTO"] = idRetPagto;
                    ds_formapagamento.Tables[0].Rows.Add(registro);
                    Msg = Dados.Set_DS(ds_formapagamento.Tables[0]);
                    // Unlike most methods here, a failed save turns the result into 0.
                    if (Msg != "Salvo com sucesso")
                    {
                        resultado = 0;
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                    }
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Same flow as FormaPagamento, but vlPago is reset to this single payment before the
        /// change calculation, and the payment id columns are not written.
        /// </summary>
        public int FormaPagamentoFaltando(string FormaPagamento, float ValorPago)
        {
            int resultado = 0;
            try
            {
                IniciaModoTef();
                string Retorno = "Não executado";
                int i = 0;
                int j = 0;
                while (i == 0)
                {
                    ResetaImpresora();
                    i = VerificaECFLigada(false);
                    j++;
                    if (j > 5)
                    {
                        return 0;
                    }
                }
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_FormaPagamento(FormaPagamento, ValorPago);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.FormaPagamento()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                    // With vlPago holding only this payment, a coupon of 47.50 paid with 60.00
                    // stores VALORPAGO 47.50 and VLPAGOBRUTO 60.00 regardless of earlier payments.
                    vlPago = 0;
                    vlPago = vlPago + ValorPago;
                    string Msg = "";
                    DataSet ds_formapagamento = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, DATAHORAECF, FORMAPAGAMENTO, VALORPAGO, VLPAGOBRUTO FROM ECF_PAGAMENTO WHERE NUMEROCUPOM = '" + nrCupom.ToString() + "'");
                    DataRow registro = ds_formapagamento.Tables[0].NewRow();
                    registro["SERIE"] = Serie.ToString();
                    registro["TURNO"] = Turno.ToString();
                    registro["USUARIO"] = Usuario.ToString();
                    registro["NUMEROCUPOM"] = nrCupom.ToString();
                    registro["DATAHORAECF"] = DateTime.Now.ToString();
                    registro["FORMAPAGAMENTO"] = FormaPagamento;
                    if (vlPago > vlCupom)
                    {
                        float valorPago = 0;
                        valorPago = ValorPago - (vlPago - vlCupom);
                        registro["VALORPAGO"] = valorPago;
                        registro["VLPAGOBRUTO"] = ValorPago;
                    }
                    else if (vlPago < vlCupom)
                    {
                        registro["VALORPAGO"] = ValorPago;
                        registro["VLPAGOBRUTO"] = ValorPago;
                    }
                    else
                    {
                        registro["VALORPAGO"] = ValorPago;
                        registro["VLPAGOBRUTO"] = ValorPago;
                    }
                    ds_formapagamento.Tables[0].Rows.Add(registro);
                    Msg = Dados.Set_DS(ds_formapagamento.Tables[0]);
                    if (Msg != "Salvo com sucesso")
                    {
                        resultado = 0;
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                    }
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Finishes the sale: puts the approximate tax lines in front of Observacao, closes the
        /// coupon on the device, completes SegVia from the stored payments, writes ECF_FECHACUPOM
        /// and the customer and seller codes, then runs the Sat authorization and printing paths.
        /// Returns 1 when the device close succeeds.
        /// </summary>
        public int FechaCupom()
        {
            int resultado = 0;
            try
            {                
                IniciaModoTef();
                string Retorno = "Não executado";
                int i = 0;
                int j = 0;
                while (i == 0)
                {
                    ResetaImpresora();
                    i = VerificaECFLigada(false);
                    j++;
                    if (j > 5)
                    {
                        return 0;
                    }
                }
                try
                {
                    // Holds whenever the three totals are not negative overall, including a sale
                    // with no tax values at all.
                    if (vlTotalAproxImpostos + vlTotalAproxImpostosEst + vlTotalAproxImpostosMun >= 0)
                    {
                        float percimp = 0.0f;
                        float percimpest = 0.0f;
                        float percimpmun = 0.0f;
                        try
                        {
                            percimp = (this.vlTotalAproxImpostos / (this.vlCupom + this.vlTotalDesc)) * 100.0f;
                            percimp = (float)Math.Round((decimal)percimp, 2);
                        }
                        catch
                        {
                        }
                        try
                        {
                            percimpest = (this.vlTotalAproxImpostosEst / (this.vlCupom + this.vlTotalDesc)) * 100.0f;
                            percimpest = (float)Math.Round((decimal)percimp, 2);
                        }
                        catch
                        {
                        }
                        try
                        {
                            percimpmun = (this.vlTotalAproxImpostosMun / (this.vlCupom + this.vlTotalDesc)) * 100.0f;
                            percimpmun = (float)Math.Round((decimal)percimp, 2);
                        }
                        catch
                        {
                        }
                        // Builds the tax line from the nonzero parts: federal 3.20 and state 5.10
                        // give 'Trib Aprox R$ 3.20 Fed e 5.10 Est'; adding municipal 1.00 turns
                        // the middle separator into a comma and appends ' e 1.00 Mun'. The decimal
                        // separator follows the current culture.
                        string txtimp = "";
                        txtimp = "Trib Aprox R$ ";
                        if (this.vlTotalAproxImpostos > 0)
                        {
                            txtimp += String.Format("{0:0.00}", this.vlTotalAproxImpostos).ToString();
                            txtimp += " Fed";
                        }
                        if (this.vlTotalAproxImpostosEst > 0)
                        {
                            if (this.vlTotalAproxImpostosMun > 0)
                            {
                                txtimp += ", ";
                            }
                            else
                            {
                                txtimp += " e ";
                            }
                            txtimp += String.Format("{0:0.00}", this.vlTotalAproxImpostosEst).ToString();
                            txtimp += " Est";
                        }
                        if (this.vlTotalAproxImpostosMun > 0)
                        {
                            txtimp += " e ";
                            txtimp += String.Format("{0:0.00}", this.vlTotalAproxImpostosMun).ToString();
                            txtimp += " Mun";
                        }
                        
                        // ObservarAntes puts each line in front, so after these two calls the
                        // footer starts with the tax line, then the source line, then any earlier
                        // observations.
                        this.ObservarAntes("Fonte:" + this.vlTotalAproxImpostosFonte);
                        this.ObservarAntes(txtimp);
                    }
                }
                catch
                {
                }
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            // The full Observacao, tax lines included, becomes the device's coupon
                            // footer.
                            Retorno = ECF_Bematech.Funcoes.Soften_FechaCupom(Observacao);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_FechaCupom(Observacao);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_FechaCupom(Observacao);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_FechaCupom(Observacao);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_FechaCupom(Observacao);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.FechaCupom()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    // Deleting CUPOM.TXT marks the sale as no longer open.
                    Mata_Arquivo();
                    resultado = 1;
                    float rValorPago = 0;
                    float rValorPagoTotal = 0;
                    SegVia += "------------------------------------------------" + Environment.NewLine;
                    SegVia += "TOTAL DO CUPOM: " + String.Format("{0:0.00}", vlCupom) + Environment.NewLine + Environment.NewLine;
                    SegVia += Observacao + Environment.NewLine;
                    SegVia += "PAGAMENTO(S):" + Environment.NewLine;
                    DataTable ds_pagamentos = new DataTable();
                    // Lists this coupon's payments for the current Usuario and Turno from
                    // ECF_PAGAMENTO; only gross amounts above zero are printed.
                    ds_pagamentos = Dados.Get_DS("SELECT ECF_PAGAMENTO.VLPAGOBRUTO, ECF_PAGAMENTO.FORMAPAGAMENTO " +
                    "FROM ECF_PAGAMENTO WHERE(((ECF_PAGAMENTO.NUMEROCUPOM) = '" + nrCupom + "') AND((ECF_PAGAMENTO.USUARIO) = " + Usuario + ") AND((ECF_PAGAMENTO.TURNO) = " + Turno + "));").Tables[0];
                    foreach (DataRow p in ds_pagamentos.Rows)
                    {
                        if (Convert.ToDouble(p[0].ToString()) > 0)
                        {
                            rValorPago = float.Parse(p[0].ToString());
                            rValorPagoTotal = rValorPagoTotal + rValorPago;
                            // Payment line: the form name padded to 36 and cut to 33, then ' R$'
                            // and the amount right-aligned in 10 columns.
                            SegVia += p[1].ToString().PadRight(36, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", Convert.ToDouble(rValorPago)).PadLeft(10, ' ') + Environment.NewLine;
                        }
                    }
                    SegVia += Environment.NewLine;
                    System.Threading.Thread.Sleep(500);
                    try
                    {
                        string Msg2 = "";
                        // A failed insert or save here is only logged or shown; the result is
                        // already 1.
                        DataSet ds_fechacupom = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, DATAHORAECF, VLTOTAL, OBSERVACAO, VINCULADO, PLACA, KM FROM ECF_FECHACUPOM WHERE NUMEROCUPOM = '" + nrCupom.ToString() + "'");
                        DataRow registro = ds_fechacupom.Tables[0].NewRow();
                        registro["SERIE"] = Serie.ToString();
                        registro["TURNO"] = Turno.ToString();
                        registro["USUARIO"] = Usuario.ToString();
                        registro["NUMEROCUPOM"] = nrCupom.ToString();
                        registro["DATAHORAECF"] = DateTime.Now.ToString();
                        registro["VLTOTAL"] = vlCupom;
                        registro["OBSERVACAO"] = Observacao;
                        // VINCULADO is recorded as 0; placa and km come from the caller-set
                        // fields.
                        registro["VINCULADO"] = 0;
                        registro["PLACA"] = placa.ToString();
                        registro["KM"] = km.ToString();
                        ds_fechacupom.Tables[0].Rows.Add(registro);
                        Msg2 = Dados.Set_DS(ds_fechacupom.Tables[0]);
                        if (Msg2 != "Salvo com sucesso")
                        {
                            MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg2);
                        }
                    }
                    catch
                    {
                        Dados.logEvento("ERRO INSERI ECF_FECHACUPOM");
                    }
                    try
                    {
                        // Writes the customer and seller codes chosen during the sale onto the
                        // opening row; the same statement runs again below in its own try, so an
                        // exception in one attempt does not skip the other.
                        Dados.Exec_SQL("UPDATE ECF_ABRECUPOM SET ECF_ABRECUPOM.CLIENTE = " + ClienteCODIGO.ToString() + ", ECF_ABRECUPOM.VENDEDOR = " + VendedorCODIGO.ToString() + " WHERE (((ECF_ABRECUPOM.NUMEROCUPOM)='" + nrCupom.ToString() + "'))");
                    }
                    catch
                    {

                    }
                    try
                    {
                        Dados.Exec_SQL("UPDATE ECF_ABRECUPOM SET ECF_ABRECUPOM.CLIENTE = " + ClienteCODIGO.ToString() + ", ECF_ABRECUPOM.VENDEDOR = " + VendedorCODIGO.ToString() + " WHERE (((ECF_ABRECUPOM.NUMEROCUPOM)='" + nrCupom.ToString() + "'))");
                    }
                    catch
                    {
                    }
                }
                else
                {
                    resultado = 0;
                }
                
                // The Sat block sits outside the Retorno check, and its outcome does not change
                // resultado.
                if (TipoECF == modeloECF.Sat)
                {
                    cancela = false;
                    // config_96 is compared with a fixed text: any other value takes the Contagem
                    // authorization path below, while the matching value takes the SegVia printing
                    // path in the else branch.
                    if (configDefine.config_96 != "JalmeVel")
                    {

                        // Contagem receives the caixa number and the coupon number; its Cancel
                        // flag, copied to the cancela field, says whether the operator abandoned
                        // the process.
                        Contagem nSAT = new Contagem(configDefine);
                        nSAT.nCaixa = nCaixa;
                        nSAT.Mostra(nrCupom);
                        this.cancela = nSAT.Cancel;
                        nSAT.Dispose();
                        // The outcome is read back from SAT_CUPOMAUTORIZADO.ERRO for this coupon.
                        if (!cancela)
                        {
                            string rErro = Dados.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.ERRO FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + nrCupom + "'));");
                            try
                            {
                                if (rErro.Length > 0)
                                {
                                    // Success is recognised by the message text in either of two
                                    // spellings; any other non-empty text is shown as an error and
                                    // nothing is printed.
                                    if (rErro.Contains("Emitido com sucesso") || rErro.Contains("EMITIDO COM SUCESSO"))
                                    {
                                        // With impressao_Tela false, printing goes through
                                        // EmiteSat; with it true the receipt text is shown in
                                        // ExibeCupom instead.
                                        if (!impressao_Tela)
                                        {
                                            // Confirmation path: the first answer gates the whole
                                            // print, and the second-copy question is asked only
                                            // after a Yes and only when impressao_SegVia is set.
                                            if (impressao_Confirma && impressao)
                                            {
                                                Confirmacoes a = new Confirmacoes("Deseja imprimir cupom?");
                                                a.ShowDialog();
                                                if (a.opcao)
                                                {
                                                    a.Dispose();
                                                    EmiteSat s = new EmiteSat();
                                                    s.Carregar(nrCupom);
                                                    if (impressao_SegVia)
                                                    {
                                                        a = new Confirmacoes("Deseja imprimir segunda via do cupom?");
                                                        a.ShowDialog();
                                                        if (a.opcao)
                                                        {
                                                            s.CarregarSegVia(nrCupom);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without confirmation, impressao alone triggers the
                                                // print and impressao_SegVia the second copy;
                                                // EmiteSat errors are shown with their stack trace.
                                                if (impressao)
                                                {
                                                    try
                                                    {
                                                        EmiteSat s = new EmiteSat();
                                                        s.Carregar(nrCupom);
                                                        if (impressao_SegVia)
                                                        {
                                                            s.CarregarSegVia(nrCupom);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        MessageBox.Show("Erro no EmiteSat:" + ex.Message + "(" + ex.StackTrace + ")");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            ExibeCupom exibe = new ExibeCupom();
                                            exibe.Mostra(SegVia);
                                            exibe.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("Erro: " + rErro);
                                    }
                                }

                                // Shows any MENSAGEM text stored for the coupon. If the ERRO
                                // lookup above returned null, its Length check throws into the
                                // empty catch below, so this warning is skipped as well.
                                try
                                {
                                    string raviso = Dados.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.MENSAGEM FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + nrCupom + "'));");
                                    if (raviso.Length > 0)
                                        MessageBox.Show("Aviso: " + raviso);
                                }
                                catch
                                {

                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Customer codes above 1 add the customer name and a balance line;
                            // config_104 values 1 and 2 select that mode in creditoUtilizado and
                            // any other value uses mode 3.
                            if (ClienteCODIGO > 1)
                            {
                                SegVia += "------------------------------------------------" + Environment.NewLine;
                                SegVia += "CLIENTE: " + ClienteNOME + Environment.NewLine;
                                switch (configDefine.config_104)
                                {
                                    case 1:
                                        SegVia += "SALDO CARTAO MÊS: " + String.Format("{0:0.00}", creditoUtilizado(ClienteCODIGO, 1)).ToString() + Environment.NewLine + Environment.NewLine;
                                        break;
                                    case 2:
                                        SegVia += "TOTAL GASTO MÊS: " + String.Format("{0:0.00}", creditoUtilizado(ClienteCODIGO, 2)).ToString() + Environment.NewLine + Environment.NewLine;
                                        break;
                                    default:
                                        SegVia += "SALDO CARTÃO: " + String.Format("{0:0.00}", creditoUtilizado(ClienteCODIGO, 3)).ToString() + Environment.NewLine + Environment.NewLine;
                                        break;
                                }
                            }
                            // Same flag logic as the authorization path, but printing sends SegVia
                            // through ECF_ImprimeCupom; on the screen path ExibeCupom can request
                            // one printed copy through ImprimirCupom.
                            if (!impressao_Tela)
                            {
                                if (impressao_Confirma && impressao)
                                {
                                    Confirmacoes a = new Confirmacoes("Deseja imprimir cupom?");
                                    a.ShowDialog();
                                    if (a.opcao)
                                    {
                                        a.Dispose();
                                        ECF_ImprimeCupom(SegVia);
                                        if (impressao_SegVia)
                                        {
                                            a = new Confirmacoes("Deseja imprimir segunda via do cupom?");
                                            a.ShowDialog();
                                            if (a.opcao)
                                            {
                                                ECF_ImprimeCupom(SegVia);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (impressao)
                                    {
                                        ECF_ImprimeCupom(SegVia);
                                        if (impressao_SegVia)
                                        {
                                            ECF_ImprimeCupom(SegVia);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ExibeCupom exibe = new ExibeCupom();
                                exibe.Mostra(SegVia);
                                if(exibe.ImprimirCupom)
                                {
                                    ECF_ImprimeCupom(SegVia);
                                }
                                exibe.Dispose();
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erro no Fecha cupom: " + ex.Message + "(" + ex.StackTrace + ")");
            }
            return resultado;
        }

        /// <summary>
        /// Prints a text block on the default printer as a single page and returns an empty string.
        /// </summary>
        public string ECF_ImprimeCupom(string texto)
        {
            PrintDocument p = new PrintDocument();
            p.PrintPage += (object sender, PrintPageEventArgs e) =>
            {
                // Courier New is monospaced, so the columns SegVia builds with padding line up on
                // paper.
                e.Graphics.DrawString(texto, new Font("Courier New", 7, FontStyle.Bold), new SolidBrush(Color.Black), new PointF(0, 0));
            };
            p.Print();

            return "";
        }

        /// <summary>
        /// Sum of every CLIENTE_CREDITO.VALOR for the customer; a query exception leaves 0.
        /// </summary>
        public double consultaCredito(int idCliente)
        {
            double retorno = 0;
            try
            {
               retorno = Dados.Exec_MAX_Double("SELECT Sum(CLIENTE_CREDITO.VALOR) AS SomaDeVALOR " +
                "FROM CLIENTE_CREDITO WHERE (((CLIENTE_CREDITO.CLIENTE) = " + idCliente+"));");
            }
            catch
            {

            }
            return retorno;
        }

        /// <summary>
        /// Balance figure for the receipt, chosen by config: 1 sums the customer's credit rows
        /// dated in the current month, 2 subtracts the customer's total from config_105, any other
        /// value sums all the customer's rows. Exceptions leave 0.
        /// </summary>
        public double creditoUtilizado(int idCliente, long config)
        {
            double retorno = 0;
            try
            {
                switch (config)
                {
                    case 1:
                        // The month bounds are written as date literals in month/day/year form,
                        // from day 1 to DaysInMonth at 23:59:59; in February of a leap year the
                        // upper bound uses day 29.
                        retorno = Dados.Exec_MAX_Double("SELECT Sum(CLIENTE_CREDITO.VALOR) AS SomaDeVALOR " +
                        "FROM CLIENTE_CREDITO WHERE (((CLIENTE_CREDITO.DATAHORAECF) >=#" + DateTime.Now.Month + "/1/"+ DateTime.Now.Year + "# And (CLIENTE_CREDITO.DATAHORAECF)<=#" + DateTime.Now.Month + "/" + DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) + "/" + DateTime.Now.Year+" 23:59:59#) AND ((CLIENTE_CREDITO.CLIENTE)=" + idCliente + "));");
                        break;
                    case 2:
                        retorno = Dados.Exec_MAX_Double("SELECT Sum(CLIENTE_CREDITO.VALOR) AS SomaDeVALOR " +
                        "FROM CLIENTE_CREDITO WHERE ((CLIENTE_CREDITO.CLIENTE) = " + idCliente + ");");

                        // Limit minus the customer's total, rounded to cents: with config_105 at
                        // 500 and 120.456 used, the line shows 379.54.
                        retorno = Math.Round(Convert.ToDouble(configDefine.config_105) - retorno, 2);
                        break;
                    default:
                        retorno = Dados.Exec_MAX_Double("SELECT Sum(CLIENTE_CREDITO.VALOR) AS SomaDeVALOR " +
                        "FROM CLIENTE_CREDITO WHERE (((CLIENTE_CREDITO.CLIENTE) = " + idCliente + "));");
                        break;
                }
                
            }
            catch
            {

            }
            return retorno;
        }

        private string consultaCliente(int idCliente)
        {
            string retorno = "";
            try
            {
                retorno = Dados.Exec_MAX_String("SELECT NOME " +
                "FROM CLIENTE WHERE(((CLIENTE.CODIGO) = " + idCliente + "));");
            }
            catch
            {

            }
            return retorno;
        }

        /// <summary>
        /// Cancels a coupon. Returns 1 when the cancellation goes ahead, 2 when the coupon's
        /// SAT_CUPOMAUTORIZADO timestamp is 30 minutes or more old and nothing is cancelled, -1
        /// when the operator declines a pending refund, and 0 when a check or device call fails.
        /// For Sat the operator picks the number; for device models the device decides.
        /// </summary>
        public int CancelaCupom(ref string Cupom, long usaShipay)
        {
            bool aguardaResposta = false;
            string auxiliar;
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                int cEmExecucao = 0;
                string nrCupomExiste = "";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_CancelaCupom(ref Cupom);
                            // Device models clear nrCupom, which skips the authorization checks
                            // below and leaves the outcome to the device's answer.
                            nrCupom = "";
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_CancelaCupom(ref Cupom);
                            nrCupom = "";
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_CancelaCupom(ref Cupom);
                            nrCupom = "";
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_CancelaCupom(ref Cupom);
                            nrCupom = "";
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_CancelaCupom(ref Cupom);
                            nrCupom = "";
                            break;
                        case modeloECF.Sat:
                            try
                            {
                                // CUPOM.TXT, created by Abrecupom and removed by FechaCupom, tells
                                // an open sale from a finished one.
                                if (File.Exists(Application.StartupPath + "\\CUPOM.TXT"))
                                {
                                    cEmExecucao = 1;
                                }
                                else
                                {
                                    cEmExecucao = 0;
                                }
                            }
                            catch
                            {
                            }
                            Retorno = "";
                            // The latest Sat number is offered as the default; the operator may
                            // type another in Funcoes.Informe, and the returned value replaces
                            // Cupom.
                            Cupom = Sat_UltimoCupom();
                            
                            Funcoes.Informe w = new Funcoes.Informe();
                            if (cEmExecucao == 1)
                            {
                                w.Mensagem = "Cupom esta aberto, clique em OK para cancelar";
                            }
                            else
                            {
                                w.Mensagem = "Informe o código do cupom que deseja cancelar:";
                            }
                            w.Resultado = Cupom;
                            w.ShowDialog();
                            Cupom = w.Resultado;
                            // Apostrophes are stripped because Cupom is placed inside quoted SQL
                            // literals below.
                            if (Cupom != null)
                                Cupom = Cupom.Replace("'", "");
                            w.Dispose();
                            aguardaResposta = false;
                            long pID = 0;
                            // With usaShipay equal to 1, a paid and not cancelled
                            // SAT_SHIPAY_QRCODE row for this coupon means a refund is pending; pID
                            // stays 0 otherwise, including when the lookup throws.
                            if(usaShipay == 1)
                            {
                                // VERIFICA SE EXISTE REGISTRO PAGO SHIPAY
                                try
                                {
                                    pID = Dados.Exec_MAX_Int("SELECT SAT_SHIPAY_QRCODE.Codigo " +
                                                    "FROM SAT_SHIPAY_QRCODE WHERE(((SAT_SHIPAY_QRCODE.CUPOM) = '" + Cupom + "') " +
                                                    "AND((SAT_SHIPAY_QRCODE.Pago) = True) " +
                                                    "AND((SAT_SHIPAY_QRCODE.Cancelado) = False));");
                                }
                                catch { }
                            }
                            if(pID>0 )
                            {
                                DialogResult dh = MessageBox.Show("Existe pagamento feito com a SHIPAY, deseja realizar o estorno?", "Confirmação", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (dh == DialogResult.Yes)
                                {
                                    aguardaResposta = true;
                                }
                                else
                                {
                                    // Declining the refund returns -1 before anything is
                                    // cancelled.
                                    return -1;
                                }
                            }
                            // From here on nrCupom is the chosen number, replacing the sale held
                            // in memory.
                            nrCupom = Cupom;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.CancelaCupom()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                // An open sale skips both checks; otherwise the coupon must be in
                // SAT_CUPOMAUTORIZADO and absent from SAT_CUPOMCANCELADO, or the matching message
                // becomes Retorno.
                if(nrCupom !="")
                {                    
                    if(cEmExecucao == 1)
                    {
                        
                    }else
                    {                        
                        nrCupomExiste = Dados.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.NUMEROCUPOM FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + nrCupom + "'));");
                        if (nrCupomExiste == null)
                        {
                            Retorno = "Cupom " + nrCupom + " ainda não foi autorizado pelo sistema";
                        }
                        else
                        {
                            auxiliar = Dados.Exec_MAX_String("SELECT SAT_CUPOMCANCELADO.NUMEROCUPOM FROM SAT_CUPOMCANCELADO WHERE (((SAT_CUPOMCANCELADO.NUMEROCUPOM)='" + nrCupom + "'));");
                            if (auxiliar == null)
                            {
                                Retorno = "";
                            }
                            else
                            {
                                Retorno = "Cupom " + nrCupom + " já esta cancelado";
                            }
                        }
                    }
                }
                if (Retorno == "")
                {
                    // Mata_Arquivo returns 2 only when CUPOM.TXT existed and was deleted, so 2
                    // here means the coupon was still open; that case skips the timestamp window
                    // and the Sat cancellation and only flags rows.
                    int cupomCancelado = Mata_Arquivo();
                    resultado = 1;
                    string Msg = "";
                    DataSet ds_cancelacupom = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROCUPOM, DATAHORAECF, VLCANCELADO, MOTIVO FROM ECF_CANCELACUPOM WHERE NUMEROCUPOM = '" + nrCupom.ToString() + "'");
                    if (cupomCancelado != 2)
                    {
                        ConexaoDB Dados1 = new ConexaoDB(TipoDB.Local);
                        // TIMEST holds yyyyMMddHHmmss; when no row exists, the current time in the
                        // same form is used, which falls inside the window.
                        string datacupom = Dados1.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.TIMEST FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + Cupom + "'));") ?? DateTime.Now.ToString("yyyyMMddHHmmss");

                        Console.WriteLine("MES " + datacupom.Substring(4, 2));
                        Console.WriteLine("DIA " + datacupom.Substring(6, 2));
                        Console.WriteLine("ANO " + datacupom.Substring(0, 4));

                        Console.WriteLine("HORA " + datacupom.Substring(8, 2));
                        Console.WriteLine("MIN " + datacupom.Substring(10, 2));
                        Console.WriteLine("SEG " + datacupom.Substring(12, 2));
                        TimeSpan diferenca;
                        // The digits are rearranged into day/month/year hour:minute:second and
                        // parsed by Convert.ToDateTime with the current culture.
                        DateTime databd = Convert.ToDateTime(datacupom.Substring(6, 2) + "/" + datacupom.Substring(4, 2) + "/" + datacupom.Substring(0, 4) + " " + datacupom.Substring(8, 2) + ":" + datacupom.Substring(10, 2) + ":" + datacupom.Substring(12, 2));
                        diferenca = DateTime.Now.Subtract(databd);
                        // The window requires 0 days, 0 hours and under 30 minutes elapsed: 29
                        // minutes passes, while 30 minutes or 1 hour 5 minutes gives resultado 2
                        // with no row written.
                        if (diferenca.Days == 0)
                        {
                            if (diferenca.Hours == 0)
                            {
                                if (diferenca.Minutes < 30)
                                {
                                    DataRow registro2 = ds_cancelacupom.Tables[0].NewRow();
                                    registro2["SERIE"] = Serie.ToString();
                                    registro2["TURNO"] = Turno.ToString();
                                    registro2["USUARIO"] = Usuario.ToString();
                                    registro2["NUMEROCUPOM"] = Cupom;
                                    registro2["DATAHORAECF"] = DateTime.Now.ToString();
                                    // When vlCupom is not positive, for example in a fresh
                                    // instance where it is still 0, the cancelled value is taken
                                    // from the sum of the coupon's VALORPAGO rows.
                                    if (vlCupom <= 0)
                                    {
                                        vlCupom = Dados.Exec_MAX_Float("SELECT Sum(ECF_PAGAMENTO.VALORPAGO) AS SomaDeVALORPAGO " +
                                        "FROM ECF_PAGAMENTO GROUP BY ECF_PAGAMENTO.NUMEROCUPOM HAVING (((ECF_PAGAMENTO.NUMEROCUPOM)='" + Cupom + "'));");

                                    }
                                    registro2["VLCANCELADO"] = vlCupom;
                                    // The reason is stored as fixed text.
                                    registro2["MOTIVO"] = "NÃO ESPECIFICADO";
                                    ds_cancelacupom.Tables[0].Rows.Add(registro2);
                                    Msg = Dados.Set_DS(ds_cancelacupom.Tables[0]);
                                    if (Msg != "Salvo com sucesso")
                                    {
                                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                                    }
                                    string Msg2 = "";
                                    ConexaoDB Dados2 = new ConexaoDB(TipoDB.Servidor);
                                    // On the server connection, clears SERIE, TURNO, USUARIO and
                                    // CUPOMFISCAL in the rows of the server table linked to this
                                    // coupon.
                                    Msg2 = Dados2.Exec_SQL("UPDATE POSTO_COMPANYTEC SET POSTO_COMPANYTEC.SERIE = null, POSTO_COMPANYTEC.TURNO = 0, POSTO_COMPANYTEC.USUARIO = 0, POSTO_COMPANYTEC.CUPOMFISCAL = null " +
                                                "WHERE (((POSTO_COMPANYTEC.CUPOMFISCAL)='" + Cupom.Trim() + "'))");
                                    Msg2 = "";
                                    // Flags every item and payment row of the coupon as cancelled
                                    // in the local tables; totalCupom leaves such items out and
                                    // MovimentoECF marks them.
                                    Msg2 = Dados.Exec_SQL("UPDATE ECF_VENDEITEM SET ECF_VENDEITEM.CANCELADO = True WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + Cupom.Trim() + "'))");
                                    Msg2 = "";
                                    Msg2 = Dados.Exec_SQL("UPDATE ECF_PAGAMENTO SET ECF_PAGAMENTO.CANCELADO = True WHERE (((ECF_PAGAMENTO.NUMEROCUPOM)='" + Cupom.Trim() + "'))");
                                    // Contagem runs with tipoReg '1' for the cancellation, and its
                                    // result is read from SAT_CUPOMCANCELADO.ERRO as for a sale.
                                    if (TipoECF == modeloECF.Sat)
                                    {
                                        bool cCancel = false;
                                        Contagem nSAT = new Contagem(configDefine);
                                        nSAT.nCaixa = nCaixa;
                                        nSAT.tipoReg = "1";
                                        nSAT.Mostra(Cupom);
                                        cCancel = nSAT.Cancel;
                                        nSAT.Dispose();
                                        if (!cCancel)
                                        {
                                            string rErro = Dados.Exec_MAX_String("SELECT SAT_CUPOMCANCELADO.ERRO FROM SAT_CUPOMCANCELADO WHERE (((SAT_CUPOMCANCELADO.NUMEROCUPOM)='" + Cupom.ToString() + "'));");
                                            if (rErro.Length > 0)
                                            {
                                                // Only after the cancellation is confirmed is the
                                                // pending refund attempted, then the cancellation
                                                // receipt printed.
                                                if (rErro.Contains("cancelado com sucesso") || rErro.Contains("CANCELADO COM SUCESSO"))
                                                {
                                                    if (aguardaResposta)
                                                    {
                                                        try
                                                        {
                                                            SHIPAY.FuncoesShipay ship = new SHIPAY.FuncoesShipay();
                                                            bool retornoShip = false;
                                                            string token = "";
                                                            string idPedido = "";
                                                            decimal valor = 0;
                                                            DataTable ds_cupom = new DataTable();
                                                            ds_cupom = Dados.Get_DS("SELECT SAT_SHIPAY_QRCODE.* FROM SAT_SHIPAY_QRCODE WHERE(((SAT_SHIPAY_QRCODE.CUPOM) = '" + Cupom + "'));").Tables[0];
                                                            // With several QR-code rows for the coupon, the last
                                                            // one's order id and value are kept for the log
                                                            // line.
                                                            foreach (DataRow row in ds_cupom.Rows)
                                                            {
                                                                idPedido = row["ID_Pedido"].ToString();
                                                                valor = Convert.ToDecimal(row["Valor"].ToString());
                                                            }
                                                            // The refund call takes the stored token and the
                                                            // coupon number; a false result asks the operator to
                                                            // refund by hand.
                                                            token = ship.RecuperTokenBD();
                                                            retornoShip = ship.CancelaSAT(token, Cupom);
                                                            if (retornoShip == false)
                                                            {
                                                                MessageBox.Show("Não foi possível realizar o estorno!" + Environment.NewLine + "Realizar manualmento.",
                                                                    "Estorno", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                            }
                                                            else
                                                            {
                                                                try
                                                                {
                                                                    // A LOG row records the order id and value with the
                                                                    // current short date; the value is formatted by the
                                                                    // current culture.
                                                                    Dados.Exec_SQL("INSERT INTO LOG (data, descricao) VALUES('" +
                                                                        DateTime.Now.ToShortDateString() + "','Estorno de pagamento SHIPAY IDPEDIDO = " +
                                                                        idPedido + " VALOR = " + valor + "')");
                                                                }
                                                                catch (Exception)
                                                                {

                                                                    // The rethrow reaches the enclosing catch, which
                                                                    // asks the operator to confirm the refund with the
                                                                    // customer.
                                                                    throw;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception)
                                                        {
                                                            MessageBox.Show("Verifique se foi efetuado o estorno com o cliente!" + Environment.NewLine + "Erro.",
                                                                    "Estorno", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                        }
                                                    }

                                                    // The cancellation receipt is printed whether or not
                                                    // the refund succeeded.
                                                    EmiteSat Sat = new EmiteSat();
                                                    Sat.CarregarCancelado(Cupom);
                                                }
                                                else
                                                {
                                                    MessageBox.Show("Erro: " + rErro);
                                                }
                                            }
                                            try
                                            {
                                                // Any MENSAGEM stored with the cancellation is shown
                                                // as a warning.
                                                string raviso = Dados.Exec_MAX_String("SELECT SAT_CUPOMCANCELADO.MENSAGEM FROM SAT_CUPOMCANCELADO WHERE (((SAT_CUPOMCANCELADO.NUMEROCUPOM)='" + Cupom.ToString() + "'));");
                                                if (raviso.Length > 0)
                                                    MessageBox.Show("Aviso: " + raviso);
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        else
                                        {

                                        }
                                    }
                                }
                                else
                                {
                                    resultado = 2;
                                }
                            }
                            else
                            {
                                resultado = 2;
                            }
                        }
                        else
                        {
                            resultado = 2;
                        }
                    }
                    else
                    {
                        // Open-sale path: no window check and no Sat cancellation; only the local
                        // item and payment rows are flagged, and resultado stays 1.
                        string Msg2 = "";
                        ConexaoDB Dados2 = new ConexaoDB(TipoDB.Servidor);
                        Msg2 = "";
                        Msg2 = Dados.Exec_SQL("UPDATE ECF_VENDEITEM SET ECF_VENDEITEM.CANCELADO = True WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + Cupom.Trim() + "'))");
                        Msg2 = "";
                        Msg2 = Dados.Exec_SQL("UPDATE ECF_PAGAMENTO SET ECF_PAGAMENTO.CANCELADO = True WHERE (((ECF_PAGAMENTO.NUMEROCUPOM)='" + Cupom.Trim() + "'))");
                    }

                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao Cancelar Cupom: " + ex.Message + "(" + ex.StackTrace + ")");
            }
            return resultado;
        }

        /// <summary>
        /// Reprints the current nrCupom through EmiteSat.CarregarSegVia; errors are swallowed.
        /// </summary>
        public void SatSegundaVia()
        {
            try
            {
                EmiteSat Sat = new EmiteSat();
                Sat.CarregarSegVia(nrCupom);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recomputes vlCupom from the database as the sum of VLTOTALITEM minus the sum of
        /// VLDESCONTO over the coupon's rows not flagged cancelled: items of 10.00 and 5.50 with a
        /// 0.50 discount give 15.00.
        /// </summary>
        public int totalCupom()
        {
            int resultado = 0;
            float VLITEM = 0;
            float vlDesconto = 0;
            VLITEM = Dados.Exec_MAX_Float("SELECT Sum(ECF_VENDEITEM.VLTOTALITEM) AS SomaDeVLTOTALITEM " + "FROM ECF_VENDEITEM " + "WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + nrCupom.ToString() + "') AND ((ECF_VENDEITEM.CANCELADO)=False));");
            vlDesconto = Dados.Exec_MAX_Float("SELECT Sum(ECF_VENDEITEM.VLDESCONTO) AS SomaDeVLTOTALITEM " + "FROM ECF_VENDEITEM " + "WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + nrCupom.ToString() + "') AND ((ECF_VENDEITEM.CANCELADO)=False));");
            VLITEM = VLITEM - vlDesconto;
            try
            {
                string Retorno = "Não executado";

                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            // Some models return their own subtotal through ref, which then
                            // replaces the database figure.
                            Retorno = ECF_Bematech.Funcoes.Soften_CupomSubtotal(ref VLITEM);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_CupomSubtotal(ref VLITEM);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_CupomSubtotal(ref VLITEM);
                            break;
                        case modeloECF.Epson:
                            // The remaining models keep the database figure and report success.
                            Retorno = "";
                            break;
                        case modeloECF.Sweda:
                            Retorno = "";
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.totalCupom()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            // Assigned after the try blocks, so vlCupom takes VLITEM even when the device call
            // failed; a discount or surcharge applied by IniciaFechamentoCupom is not part of this
            // figure.
            vlCupom = VLITEM;
            return resultado;
        }

        /// <summary>
        /// Puts Texto and a newline in front of Observacao: with 'A' already there, adding 'B'
        /// leaves 'B', newline, 'A', newline. Returns 1.
        /// </summary>
        public int ObservarAntes(string Texto)
        {
            string ObsAux = "";
            ObsAux = this.Observacao;
            this.Observacao = Texto + Environment.NewLine + ObsAux;
            return 1;
        }

        /// <summary>
        /// Appends Texto and a newline to Observacao and returns 1.
        /// </summary>
        public int Observar(string Texto)
        {
            this.Observacao += Texto + Environment.NewLine;
            return 1;
        }

        /// <summary>
        /// Sends the customer's CPF, name and address to the device, then stores CPF, name and
        /// ClienteCODIGO on this coupon's ECF_ABRECUPOM row; the ClienteCPF and ClienteNOME fields
        /// are left as they were.
        /// </summary>
        public int IdentificaConsumidor(string CPF, string NOME, string ENDERECO)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_IdentificaConsumidor(CPF, NOME, ENDERECO);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_IdentificaConsumidor(CPF, NOME, ENDERECO);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_IdentificaConsumidor(CPF, NOME, ENDERECO);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_IdentificaConsumidor(CPF, NOME, ENDERECO);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_IdentificaConsumidor(CPF, NOME, ENDERECO);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.IniciaFechamentoCupom()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    // Null values become empty text and single quotes are doubled, keeping the
                    // values inside their SQL string literals.
                    Dados.Exec_SQL("UPDATE ECF_ABRECUPOM SET ECF_ABRECUPOM.CPFCNPJ = '" + (CPF ?? "").Replace("'", "''") + "', ECF_ABRECUPOM.NOMECLIENTE = '" + (NOME ?? "").Replace("'", "''") + "', ECF_ABRECUPOM.CLIENTE = " + ClienteCODIGO + " WHERE (((ECF_ABRECUPOM.NUMEROCUPOM)='" + nrCupom.ToString() + "'));");
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Device models emit a linked receipt for Forma and return its number through Cupom; Sat
        /// returns nrCupom and reprints the sale through SatSegundaVia.
        /// </summary>
        public int ComprovanteVinculado(string Forma, ref string Cupom)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_CupomVinculado(Forma, ref Cupom);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_CupomVinculado(Forma, ref Cupom);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_CupomVinculado(Forma, ref Cupom);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_CupomVinculado(Forma, ref Cupom);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_CupomVinculado(Forma, ref Cupom);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            Cupom = nrCupom;
                            SatSegundaVia();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.ComprovanteVinculado()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Opens a vinculado report for Forma after closing anything left open; failures return 0
        /// without a message, which lets the TEF printing loops fall back to gerencial printing.
        /// </summary>
        public int AbreComprovanteVinculado(string Forma)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_AbreCupomVinculado(Forma);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_AbreCupomVinculado(Forma);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_AbreCupomVinculado(Forma);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_AbreCupomVinculado(Forma);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_AbreCupomVinculado(Forma);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.AbreComprovanteVinculado()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Prints one text block into the open vinculado report; the TEF loops call it once per
        /// line. Sat reports success without printing.
        /// </summary>
        public int UsaComprovanteVinculado(string Cupom)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_UsaCupomVinculado(Cupom);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_UsaCupomVinculado(Cupom);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_UsaCupomVinculado(Cupom);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_UsaCupomVinculado(Cupom);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_UsaCupomVinculado(Cupom);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.UsaComprovanteVinculado()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Closes the vinculado report without showing failures; many methods call it before their
        /// own device step, so a device with nothing open only yields 0 here.
        /// </summary>
        public int FechaComprovanteVinculado()
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_FechaCupomVinculado();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_FechaCupomVinculado();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_FechaCupomVinculado();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_FechaCupomVinculado();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_FechaCupomVinculado();
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.FechaComprovanteVinculado()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Device gerencial report with the given text, showing any failure; Sat reports success
        /// without printing.
        /// </summary>
        public int ComprovanteGerencial(string Cupom)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_Gerencial(Cupom);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_Gerencial(Cupom);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_Gerencial(Cupom);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_Gerencial(Cupom);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_Gerencial(Cupom);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.ComprovanteGerencial()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Prints one text block into the gerencial report, with MostraMensagem deciding whether a
        /// failure is shown. For Sat the text goes to the default printer through Sat_ImprimeCupom
        /// as its own print job.
        /// </summary>
        public int UsaComprovanteGerencial(string Cupom, bool MostraMensagem)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Sat:
                            Retorno = Sat_ImprimeCupom(Cupom);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.UsaComprovanteGerencial()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    if (MostraMensagem)
                    {
                        MessageBox.Show(Retorno);
                    }
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Same as the overload above but without any failure message; the TEF loops use this form
        /// line by line.
        /// </summary>
        public int UsaComprovanteGerencial(string Cupom)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_UsaGerencial(Cupom);
                            break;
                        case modeloECF.Sat:
                            Retorno = Sat_ImprimeCupom(Cupom);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.UsaComprovanteGerencial()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Closes the gerencial report without showing failures.
        /// </summary>
        public int FechaComprovanteGerencial()
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_FechaGerencial();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_FechaGerencial();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_FechaGerencial();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_FechaGerencial();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_FechaGerencial();
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.FechaComprovanteGerencial()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// IniciaModoTef and FinalizaModoTef have empty bodies here; the TEF printing loops switch
        /// that mode through Soften_IniciaModoTEF and Soften_FinalizaModoTEF on one model's Funcoes
        /// class instead.
        /// </summary>
        public static void IniciaModoTef()
        {
            try
            {
            }
            catch
            {
            }
        }

        public static void FinalizaModoTef()
        {
            try
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prints the TEF receipt from the print file twice, pausing for the operator to tear off
        /// the first copy, and retries with operator prompts until the device accepts a full pass.
        /// Returns true when nothing needs printing or both copies printed, false when the operator
        /// gives up or an exception is caught.
        /// </summary>
        public bool ImprimeTEF(string FormaPagamento, bool Gerencial)
        {
            bool resultado = false;
            try
            {
                int retorno = 0;
                int tentativa = 0;
                bool imprimir = false;
                // The response file lives at a fixed path on the current drive; without it the
                // method returns true because there is nothing to print.
                if (File.Exists(@"\TEF_DIAL\RESP\INTPOS.001"))
                {
                    FileStream fs2;
                    StreamReader ss2;
                    string linha2;
                    fs2 = new FileStream(@"\TEF_DIAL\RESP\INTPOS.001", FileMode.Open);
                    ss2 = new StreamReader(fs2);
                    linha2 = ss2.ReadLine();
                    while (linha2 != null)
                    {
                        // Only lines starting with 028 matter: their text from column 10 on is
                        // compared with '0', and a greater value such as '1' marks the receipt for
                        // printing. A line too short for these offsets makes Substring throw,
                        // which the outer catch turns into false.
                        if (string.Compare(linha2.Substring(0, 3), "028") == 0)
                        {
                            if (string.Compare(linha2.Substring(10, linha2.Length - 10), "0") == 1)
                            {
                                imprimir = true;
                            }
                        }
                        linha2 = ss2.ReadLine();
                    }
                    ss2.Close();                    
                    // No 028 line above '0' means no receipt; the method returns true without
                    // touching the device.
                    if (imprimir == false)
                    {
                        resultado = true;
                        return resultado;
                    }
                    
                    // Waits for the device: every second consecutive failed check ends TEF mode
                    // and asks the operator; No returns false, Yes restarts the mode, waits one
                    // second and starts counting again.
                    while (retorno == 0)
                    {
                        ResetaImpresora();
                        retorno = VerificaECFLigada(false);
                        tentativa++;
                        if (retorno != 1)
                        {
                            if (tentativa > 1)
                            {
                                ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                if (MessageBox.Show("Impressora não responde! Deseja tentar novamente?", "Impressora não responde", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                {
                                    return false;
                                }
                                ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                                System.Threading.Thread.Sleep(1000);
                                tentativa = 0;
                            }
                        }
                    }
                    try
                    {
                        FechaComprovanteGerencial();
                        FechaComprovanteVinculado();                        
                    }
                    catch
                    {
                    }
                    // Repeats the two-pass print until a pass ends with the device answering 1.
                    while (true)
                    {
                        tentativa = 1;
                        // tentativa 1 prints the first copy and 2 the second; the error path below
                        // sets it to 0 so the loop increment restarts at the first copy.
                        for (; tentativa < 3; tentativa++)
                        {
                            if (tentativa == 1)
                            {
                                try
                                {
                                    FechaComprovanteGerencial();
                                    FechaComprovanteVinculado();
                                }
                                catch
                                {
                                }
                            }
                            ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                            FileStream fs;
                            StreamReader ss;
                            // The print file is reopened on every pass; if it is missing, the
                            // FileStream throws and the outer catch returns false.
                            fs = new FileStream(@"\SOLVEDEX\IMPRIME.TXT", FileMode.Open);
                            ss = new StreamReader(fs);
                            retorno = 0;
                            ResetaImpresora();
                            retorno = VerificaECFLigada(false);
                            if (retorno == 1)
                            {
                                // Non-gerencial mode opens a vinculado report for FormaPagamento
                                // on the first copy; if that fails the parameter Gerencial is
                                // switched on and the rest prints as gerencial.
                                if (!Gerencial)
                                {
                                    if (tentativa == 1)
                                    {
                                        retorno = 0;
                                        retorno = AbreComprovanteVinculado(FormaPagamento);
                                        if (retorno != 1)
                                        {
                                            tentativa = 1;
                                            Gerencial = true;
                                        }
                                    }
                                }
                                string linha;
                                // Sat gets the whole file as one print job through
                                // Sat_ImprimeCupomTodo, and retorno keeps the 1 from the device
                                // check.
                                if (TipoECF == modeloECF.Sat)
                                {
                                    List<string> Texto = new List<string>();
                                    while (ss.EndOfStream == false)
                                    {
                                        linha = ss.ReadLine();
                                        Texto.Add(linha);
                                    }
                                    Sat_ImprimeCupomTodo(Texto);
                                }
                                else
                                {                                    
                                    // Other models print line by line and stop at the first failed
                                    // line, leaving retorno at 0 for the error path.
                                    while (ss.EndOfStream == false)
                                    {
                                        linha = ss.ReadLine();
                                        retorno = 0;
                                        if (Gerencial)
                                        {
                                            retorno = UsaComprovanteGerencial(linha + Environment.NewLine);
                                        }
                                        else
                                        {
                                            retorno = UsaComprovanteVinculado(linha + Environment.NewLine);
                                        }
                                        if (retorno != 1)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            ss.Close();
                            // A clean pass is confirmed by checking the device once more.
                            if (retorno == 1)
                            {
                                retorno = VerificaECFLigada(false);
                            }
                            // Error path: the operator chooses Retry or Cancel, with Cancel
                            // returning false; the device is then waited for as above, open
                            // reports are closed and further passes switch to gerencial.
                            if (retorno != 1)
                            {
                                if (retorno != 1)
                                {
                                    ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                    if (MessageBox.Show("Verifique a ECF! Tentar novamente?", "Erro ao emitir", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                                    {
                                        return false;
                                    }
                                    ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                                    System.Threading.Thread.Sleep(1000);
                                }
                                retorno = 0;
                                tentativa = 0;
                                while (retorno == 0)
                                {
                                    ResetaImpresora();
                                    retorno = VerificaECFLigada(false);
                                    tentativa++;
                                    if (retorno != 1)
                                    {
                                        if (tentativa > 1)
                                        {
                                            ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                            if (MessageBox.Show("Impressora não responde! Deseja tentar novamente?", "Impressora não responde", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                            {
                                                return false;
                                            }
                                            tentativa = 0;
                                            ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                                            System.Threading.Thread.Sleep(1000);
                                        }
                                    }
                                }
                                resultado = false;
                                tentativa = 0;
                                try
                                {
                                    FechaComprovanteGerencial();
                                    FechaComprovanteVinculado();
                                }
                                catch
                                {
                                }
                                Gerencial = true;
                            }
                            else
                            {
                                // After the first copy, six blank lines are fed and
                                // Funcoes.Mensagem asks the operator to tear it off; after the
                                // second copy, open reports are closed and TEF mode ended.
                                if (tentativa == 1)
                                {
                                    if (Gerencial)
                                    {
                                        UsaComprovanteGerencial("\r\n\r\n\r\n\r\n\r\n\r\n");
                                    }
                                    else
                                    {
                                        UsaComprovanteVinculado("\r\n\r\n\r\n\r\n\r\n\r\n");
                                    }
                                    Funcoes.Mensagem Msg;
                                    Msg = new Funcoes.Mensagem("Destaque o comprovante na Impressora!", iTempoTef, "");
                                    Msg.ShowDialog();
                                }
                                if (tentativa == 2)
                                {
                                    try
                                    {
                                        FechaComprovanteGerencial();
                                        FechaComprovanteVinculado();
                                    }
                                    catch
                                    {
                                    }
                                    ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                }
                            }
                        }
                        // Leaving the for loop with retorno 1 means both copies printed; otherwise
                        // the while loop starts over from the first copy.
                        resultado = false;
                        if (retorno == 1)
                        {
                            resultado = true;
                            break;
                        }
                    }
                }
                else
                {
                    // No response file: nothing to print, reported as success.
                    resultado = true;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Same two-copy flow as ImprimeTEF with its own response and print file paths; unlike
        /// ImprimeTEF there is no separate Sat branch.
        /// </summary>
        public bool ImprimeTEFtecban(string FormaPagamento, bool Gerencial)
        {
            bool resultado = false;
            try
            {
                int retorno = 0;
                int tentativa = 0;
                bool imprimir = false;
                if (File.Exists(@"\TEF_DISC\RESP\INTPOS.001"))
                {
                    FileStream fs2;
                    StreamReader ss2;
                    string linha2;
                    fs2 = new FileStream(@"\TEF_DISC\RESP\INTPOS.001", FileMode.Open);
                    ss2 = new StreamReader(fs2);
                    linha2 = ss2.ReadLine();
                    while (linha2 != null)
                    {
                        if (string.Compare(linha2.Substring(0, 3), "028") == 0)
                        {
                            if (string.Compare(linha2.Substring(10, linha2.Length - 10), "0") == 1)
                            {
                                imprimir = true;
                            }
                        }
                        linha2 = ss2.ReadLine();
                    }
                    ss2.Close();
                    if (imprimir == false)
                    {
                        resultado = true;
                        return resultado;
                    }

                    while (retorno == 0)
                    {
                        ResetaImpresora();
                        retorno = VerificaECFLigada(false);
                        tentativa++;
                        if (retorno != 1)
                        {
                            if (tentativa > 1)
                            {
                                ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                if (MessageBox.Show("Impressora não responde! Deseja tentar novamente?", "Impressora não responde", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                {
                                    return false;
                                }
                                ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                                System.Threading.Thread.Sleep(1000);
                                tentativa = 0;
                            }
                        }
                    }
                    try
                    {
                        FechaComprovanteGerencial();
                        FechaComprovanteVinculado();
                    }
                    catch
                    {
                    }
                    while (true)
                    {
                        tentativa = 1;
                        for (; tentativa < 3; tentativa++)
                        {
                            if (tentativa == 1)
                            {
                                try
                                {
                                    FechaComprovanteGerencial();
                                    FechaComprovanteVinculado();
                                }
                                catch
                                {
                                }
                            }
                            ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                            FileStream fs;
                            StreamReader ss;
                            fs = new FileStream(@"\CAIXAPDV_TECBAN\IMPRIME.TXT", FileMode.Open);
                            ss = new StreamReader(fs);
                            retorno = 0;
                            ResetaImpresora();
                            retorno = VerificaECFLigada(false);
                            if (retorno == 1)
                            {
                                if (!Gerencial)
                                {
                                    if (tentativa == 1)
                                    {
                                        retorno = 0;
                                        retorno = AbreComprovanteVinculado(FormaPagamento);
                                        if (retorno != 1)
                                        {
                                            tentativa = 1;
                                            Gerencial = true;
                                        }
                                    }
                                }
                                string linha;
                                // For Sat, gerencial lines each go to Sat_ImprimeCupom as separate
                                // one-page jobs, while vinculado lines are accepted without
                                // printing because UsaComprovanteVinculado does nothing for Sat.
                                while (ss.EndOfStream == false)
                                {
                                    linha = ss.ReadLine();
                                    retorno = 0;
                                    if (Gerencial)
                                    {
                                        retorno = UsaComprovanteGerencial(linha + Environment.NewLine);
                                    }
                                    else
                                    {
                                        retorno = UsaComprovanteVinculado(linha + Environment.NewLine);
                                    }
                                    if (retorno != 1)
                                    {
                                        break;
                                    }
                                }
                            }
                            ss.Close();
                            if (retorno == 1)
                            {
                                retorno = VerificaECFLigada(false);
                            }
                            if (retorno != 1)
                            {
                                if (retorno != 1)
                                {
                                    ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                    if (MessageBox.Show("Verifique a ECF! Tentar novamente?", "Erro ao emitir", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                                    {
                                        return false;
                                    }
                                    ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                                    System.Threading.Thread.Sleep(1000);
                                }
                                retorno = 0;
                                tentativa = 0;
                                while (retorno == 0)
                                {
                                    ResetaImpresora();
                                    retorno = VerificaECFLigada(false);
                                    tentativa++;
                                    if (retorno != 1)
                                    {
                                        if (tentativa > 1)
                                        {
                                            ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                            if (MessageBox.Show("Impressora não responde! Deseja tentar novamente?", "Impressora não responde", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                            {
                                                return false;
                                            }
                                            tentativa = 0;
                                            ECF_Bematech.Funcoes.Soften_IniciaModoTEF();
                                            System.Threading.Thread.Sleep(1000);
                                        }
                                    }
                                }
                                resultado = false;
                                tentativa = 0;
                                try
                                {
                                    FechaComprovanteGerencial();
                                    FechaComprovanteVinculado();
                                }
                                catch
                                {
                                }
                                Gerencial = true;
                            }
                            else
                            {
                                if (tentativa == 1)
                                {
                                    if (Gerencial)
                                    {
                                        UsaComprovanteGerencial("\r\n\r\n\r\n\r\n\r\n\r\n");
                                    }
                                    else
                                    {
                                        UsaComprovanteVinculado("\r\n\r\n\r\n\r\n\r\n\r\n");
                                    }
                                    Funcoes.Mensagem Msg;
                                    Msg = new Funcoes.Mensagem("Destaque o comprovante na Impressora!", iTempoTef, "");
                                    Msg.ShowDialog();
                                }
                                if (tentativa == 2)
                                {
                                    try
                                    {
                                        FechaComprovanteGerencial();
                                        FechaComprovanteVinculado();
                                    }
                                    catch
                                    {
                                    }
                                    ECF_Bematech.Funcoes.Soften_FinalizaModoTEF();
                                }
                            }
                        }
                        resultado = false;
                        if (retorno == 1)
                        {
                            resultado = true;
                            break;
                        }
                    }
                }
                else
                {
                    resultado = true;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Asks the device whether it is on and returns 1 or 0; on failure it ends and restarts TEF
        /// mode around the optional message. Sat reports 1.
        /// </summary>
        public int VerificaECFLigada(bool MostraMensagem)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.VerificaECFLigada()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    if (MostraMensagem)
                    {
                        MessageBox.Show(Retorno);
                    }
                    IniciaModoTef();
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Resets the device and returns 1 or 0 with no message; the retry loops call it before
        /// each check and ignore its result.
        /// </summary>
        public int ResetaImpresora()
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_ResetaImpressora();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_ResetaImpressora();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_ResetaImpressora();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_ResetaImpressora();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_ResetaImpressora();
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.ResetaImpressora()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Variant that shows every failure and, unlike the overload above, does not restart TEF
        /// mode afterwards.
        /// </summary>
        public int VerificaECFLigada()
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_VerificaLigado();
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.VerificaECFLigada()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Prints the device's X reading after closing any open report and shows a failure; Sat
        /// reports success without printing.
        /// </summary>
        public int LeituraX()
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.LeituraX()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Same as LeituraX() with MostraErro deciding whether a failure is shown.
        /// </summary>
        public int LeituraX(bool MostraErro)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_LeituraX();
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.LeituraX()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    if (MostraErro)
                    {
                        MessageBox.Show(Retorno);
                    }
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Emits the device's reduction after three confirmations, then refreshes ECF_REDUCAO
        /// through DadosReducaoZ.
        /// </summary>
        public int ReducaoZ()
        {            
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            try
            {
                // The operator must answer No, Yes and No, in that order, to reach the device; any
                // other answer returns 0. Exceptions from the dialogs are ignored and the emission
                // proceeds.
                if (MessageBox.Show("Deseja cancelar a emissão da Redução Z?", "Redução Z", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    return 0;
                }
                if (MessageBox.Show("Deseja emitir a Redução Z agora?", "Redução Z", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return 0;
                }
                if (MessageBox.Show("Se emitir a redução Z não será possivel realizar vendas hoje, deseja PARAR esta emissão?", "Redução Z", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    return 0;
                }
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    // Sat has no case, so Retorno stays 'Não executado', which is shown and yields
                    // 0.
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_ReducaoZ();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_ReducaoZ();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_ReducaoZ();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_ReducaoZ();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_ReducaoZ();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.ReducaoZ()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            try
            {
                // Runs after any device attempt, successful or not, and adds another ECF_REDUCAO
                // row when the data read succeeds.
                DadosReducaoZ();
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Reads the reduction data from the device into fixed-width strings passed by ref and
        /// appends them as one normalized ECF_REDUCAO row. Returns 1 on success or for a model
        /// without this data, 0 on a device failure.
        /// </summary>
        public int DadosReducaoZ()
        {
            int resultado = 0;
            // Each buffer starts at its field width, zeros for numbers and spaces for text, with
            // dates set to today; a model that leaves a field untouched stores these defaults.
            string Campo = new String(' ', 1278);
            string DTMOVIMENTO = DateTime.Today.ToString("yyyyMMdd");
            string CRZ = "".PadLeft(6, '0');
            string COO = "".PadLeft(6, '0');
            string CRO = "".PadLeft(6, '0');
            string DTEMISSAO = DateTime.Today.ToString("yyyyMMdd");
            string HREMISSAO = "".PadLeft(6, '0');
            string VENDABRUTA = "".PadLeft(14, '0');
            string VENDACANCELADA = "".PadLeft(14, '0');
            string VENDALIQUIDA = "".PadLeft(14, '0');
            string CCF = "".PadLeft(6, '0');
            string GRG = "".PadLeft(6, '0');
            string GNF = "".PadLeft(6, '0');
            string GTINICIAL = "".PadLeft(18, '0');
            string GTFINAL = "".PadLeft(18, '0');
            string VENDAF = "".PadLeft(17, '0');
            string VENDAI = "".PadLeft(17, '0');
            string VENDAN = "".PadLeft(17, '0');
            string ALIQ1 = new String(' ', 7);
            string ALIQ2 = new String(' ', 7);
            string ALIQ3 = new String(' ', 7);
            string ALIQ4 = new String(' ', 7);
            string ALIQ5 = new String(' ', 7);
            string ALIQ6 = new String(' ', 7);
            string ALIQ7 = new String(' ', 7);
            string ALIQ8 = new String(' ', 7);
            string ALIQ9 = new String(' ', 7);
            string ALIQ10 = new String(' ', 7);
            string ALIQ11 = new String(' ', 7);
            string ALIQ12 = new String(' ', 7);
            string ALIQ13 = new String(' ', 7);
            string ALIQ14 = new String(' ', 7);
            string ALIQ15 = new String(' ', 7);
            string ALIQ16 = new String(' ', 7);
            string VENDAALIQ1 = "".PadLeft(17, '0');
            string VENDAALIQ2 = "".PadLeft(17, '0');
            string VENDAALIQ3 = "".PadLeft(17, '0');
            string VENDAALIQ4 = "".PadLeft(17, '0');
            string VENDAALIQ5 = "".PadLeft(17, '0');
            string VENDAALIQ6 = "".PadLeft(17, '0');
            string VENDAALIQ7 = "".PadLeft(17, '0');
            string VENDAALIQ8 = "".PadLeft(17, '0');
            string VENDAALIQ9 = "".PadLeft(17, '0');
            string VENDAALIQ10 = "".PadLeft(17, '0');
            string VENDAALIQ11 = "".PadLeft(17, '0');
            string VENDAALIQ12 = "".PadLeft(17, '0');
            string VENDAALIQ13 = "".PadLeft(17, '0');
            string VENDAALIQ14 = "".PadLeft(17, '0');
            string VENDAALIQ15 = "".PadLeft(17, '0');
            string VENDAALIQ16 = "".PadLeft(17, '0');
            string NFABRICACAO = new String(' ', 20);
            string MFADICIONAL = new String(' ', 1);
            string TIPOECF = new String(' ', 7);
            string MARCAECF = new String(' ', 20);
            string MODELOECF = new String(' ', 20);
            string VERSAOSB = new String(' ', 10);
            string DATASB = DateTime.Today.ToString("yyyyMMdd");
            string HORASB = "".PadLeft(6, '0');
            string NSEQUENCIAECF = "001";
            string CNPJUSUARIO = "".PadLeft(14, '0');
            string IEUSUARIO = new String(' ', 14);
            string NUSUARIO = "01";
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_DadosReducao(ref Campo, ref DTMOVIMENTO, ref CRZ, ref COO, ref CRO, ref DTEMISSAO, ref HREMISSAO, ref VENDABRUTA, ref VENDACANCELADA, ref VENDALIQUIDA, ref CCF, ref GRG, ref GNF, ref GTINICIAL, ref GTFINAL, ref VENDAF, ref VENDAI, ref VENDAN, ref ALIQ1, ref ALIQ2, ref ALIQ3, ref ALIQ4, ref ALIQ5, ref ALIQ6, ref ALIQ7, ref ALIQ8, ref ALIQ9, ref ALIQ10, ref ALIQ11, ref ALIQ12, ref ALIQ13, ref ALIQ14, ref ALIQ15, ref ALIQ16, ref VENDAALIQ1, ref VENDAALIQ2, ref VENDAALIQ3, ref VENDAALIQ4, ref VENDAALIQ5, ref VENDAALIQ6, ref VENDAALIQ7, ref VENDAALIQ8, ref VENDAALIQ9, ref VENDAALIQ10, ref VENDAALIQ11, ref VENDAALIQ12, ref VENDAALIQ13, ref VENDAALIQ14, ref VENDAALIQ15, ref VENDAALIQ16, ref NFABRICACAO, ref MFADICIONAL, ref TIPOECF, ref MARCAECF, ref MODELOECF, ref VERSAOSB, ref DATASB, ref HORASB, ref NSEQUENCIAECF, ref CNPJUSUARIO, ref IEUSUARIO, ref NUSUARIO);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_DadosReducao(ref Campo, ref DTMOVIMENTO, ref CRZ, ref COO, ref CRO, ref DTEMISSAO, ref HREMISSAO, ref VENDABRUTA, ref VENDACANCELADA, ref VENDALIQUIDA, ref CCF, ref GRG, ref GNF, ref GTINICIAL, ref GTFINAL, ref VENDAF, ref VENDAI, ref VENDAN, ref ALIQ1, ref ALIQ2, ref ALIQ3, ref ALIQ4, ref ALIQ5, ref ALIQ6, ref ALIQ7, ref ALIQ8, ref ALIQ9, ref ALIQ10, ref ALIQ11, ref ALIQ12, ref ALIQ13, ref ALIQ14, ref ALIQ15, ref ALIQ16, ref VENDAALIQ1, ref VENDAALIQ2, ref VENDAALIQ3, ref VENDAALIQ4, ref VENDAALIQ5, ref VENDAALIQ6, ref VENDAALIQ7, ref VENDAALIQ8, ref VENDAALIQ9, ref VENDAALIQ10, ref VENDAALIQ11, ref VENDAALIQ12, ref VENDAALIQ13, ref VENDAALIQ14, ref VENDAALIQ15, ref VENDAALIQ16, ref NFABRICACAO, ref MFADICIONAL, ref TIPOECF, ref MARCAECF, ref MODELOECF, ref VERSAOSB, ref DATASB, ref HORASB, ref NSEQUENCIAECF, ref CNPJUSUARIO, ref IEUSUARIO, ref NUSUARIO);
                            break;
                        case modeloECF.Elgin:
                            // 'N' marks a model without this read; it returns 1 below before any
                            // row is written. Sat returns empty and stores a row of the defaults.
                            Retorno = "N";
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_DadosReducao(ref Campo, ref DTMOVIMENTO, ref CRZ, ref COO, ref CRO, ref DTEMISSAO, ref HREMISSAO, ref VENDABRUTA, ref VENDACANCELADA, ref VENDALIQUIDA, ref CCF, ref GRG, ref GNF, ref GTINICIAL, ref GTFINAL, ref VENDAF, ref VENDAI, ref VENDAN, ref ALIQ1, ref ALIQ2, ref ALIQ3, ref ALIQ4, ref ALIQ5, ref ALIQ6, ref ALIQ7, ref ALIQ8, ref ALIQ9, ref ALIQ10, ref ALIQ11, ref ALIQ12, ref ALIQ13, ref ALIQ14, ref ALIQ15, ref ALIQ16, ref VENDAALIQ1, ref VENDAALIQ2, ref VENDAALIQ3, ref VENDAALIQ4, ref VENDAALIQ5, ref VENDAALIQ6, ref VENDAALIQ7, ref VENDAALIQ8, ref VENDAALIQ9, ref VENDAALIQ10, ref VENDAALIQ11, ref VENDAALIQ12, ref VENDAALIQ13, ref VENDAALIQ14, ref VENDAALIQ15, ref VENDAALIQ16, ref NFABRICACAO, ref MFADICIONAL, ref TIPOECF, ref MARCAECF, ref MODELOECF, ref VERSAOSB, ref DATASB, ref HORASB, ref NSEQUENCIAECF, ref CNPJUSUARIO, ref IEUSUARIO, ref NUSUARIO);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_DadosReducao(ref Campo, ref DTMOVIMENTO, ref CRZ, ref COO, ref CRO, ref DTEMISSAO, ref HREMISSAO, ref VENDABRUTA, ref VENDACANCELADA, ref VENDALIQUIDA, ref CCF, ref GRG, ref GNF, ref GTINICIAL, ref GTFINAL, ref VENDAF, ref VENDAI, ref VENDAN, ref ALIQ1, ref ALIQ2, ref ALIQ3, ref ALIQ4, ref ALIQ5, ref ALIQ6, ref ALIQ7, ref ALIQ8, ref ALIQ9, ref ALIQ10, ref ALIQ11, ref ALIQ12, ref ALIQ13, ref ALIQ14, ref ALIQ15, ref ALIQ16, ref VENDAALIQ1, ref VENDAALIQ2, ref VENDAALIQ3, ref VENDAALIQ4, ref VENDAALIQ5, ref VENDAALIQ6, ref VENDAALIQ7, ref VENDAALIQ8, ref VENDAALIQ9, ref VENDAALIQ10, ref VENDAALIQ11, ref VENDAALIQ12, ref VENDAALIQ13, ref VENDAALIQ14, ref VENDAALIQ15, ref VENDAALIQ16, ref NFABRICACAO, ref MFADICIONAL, ref TIPOECF, ref MARCAECF, ref MODELOECF, ref VERSAOSB, ref DATASB, ref HORASB, ref NSEQUENCIAECF, ref CNPJUSUARIO, ref IEUSUARIO, ref NUSUARIO);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.DadosReducaoZ()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if(Retorno == "N")
                {
                    resultado = 1;
                    return resultado;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                    string Msg = "";
                    // Loads today's rows only to append to; each successful call adds a new row,
                    // so the constructor and ReducaoZ can each add one for the same day.
                    DataSet ds_reducoes = Dados.Get_DS("SELECT Campo, DTMOVIMENTO, CRZ, COO, CRO, DTEMISSAO, HREMISSAO, VENDABRUTA, VENDACANCELADA, VENDALIQUIDA, CCF, GRG, GNF, GTINICIAL, GTFINAL, VENDAF, VENDAI, VENDAN, ALIQ1, ALIQ2, ALIQ3, ALIQ4, ALIQ5, ALIQ6, ALIQ7, ALIQ8, ALIQ9, ALIQ10, ALIQ11, ALIQ12, ALIQ13, ALIQ14, ALIQ15, ALIQ16, VENDAALIQ1, VENDAALIQ2, VENDAALIQ3, VENDAALIQ4, VENDAALIQ5, VENDAALIQ6, VENDAALIQ7, VENDAALIQ8, VENDAALIQ9, VENDAALIQ10, VENDAALIQ11, VENDAALIQ12, VENDAALIQ13, VENDAALIQ14, VENDAALIQ15, VENDAALIQ16, NFABRICACAO, MFADICIONAL, TIPOECF, MARCAECF, MODELOECF, VERSAOSB, DATASB, HORASB, NSEQUENCIAECF, CNPJUSUARIO, IEUSUARIO, NUSUARIO FROM ECF_REDUCAO WHERE DTMOVIMENTO=" + DateTime.Today.ToString("yyyyMMdd"));
                    DataRow registro = ds_reducoes.Tables[0].NewRow();
                    registro["Campo"] = Campo;
                    // Short values get leading zeros and long ones keep their first characters: a
                    // CRZ of 1234567 is stored as 123456.
                    registro["DTMOVIMENTO"] = DTMOVIMENTO.PadLeft(8, '0').Substring(0, 8);
                    registro["CRZ"] = CRZ.PadLeft(6, '0').Substring(0, 6);
                    registro["COO"] = COO.PadLeft(6, '0').Substring(0, 6);
                    registro["CRO"] = CRO.PadLeft(6, '0').Substring(0, 6);
                    registro["DTEMISSAO"] = DTEMISSAO.PadLeft(8, '0').Substring(0, 8);
                    registro["HREMISSAO"] = HREMISSAO.PadLeft(6, '0').Substring(0, 6);
                    // These keep the rightmost 14 characters, with the start index taken from the
                    // length before padding, so a 16-digit value loses its first two digits.
                    registro["VENDABRUTA"] = VENDABRUTA.PadLeft(14, '0').Substring(VENDABRUTA.Length - 14, 14);
                    registro["VENDACANCELADA"] = VENDACANCELADA.PadLeft(14, '0').Substring(VENDACANCELADA.Length - 14, 14);
                    registro["VENDALIQUIDA"] = VENDALIQUIDA.PadLeft(14, '0').Substring(VENDALIQUIDA.Length - 14, 14);
                    registro["CCF"] = CCF.PadLeft(6, '0').Substring(0, 6);
                    registro["GRG"] = GRG.PadLeft(6, '0').Substring(0, 6);
                    registro["GNF"] = GNF.PadLeft(6, '0').Substring(0, 6);
                    registro["GTINICIAL"] = GTINICIAL.PadLeft(18, '0').Substring(GTINICIAL.Length - 18, 18);
                    registro["GTFINAL"] = GTFINAL.PadLeft(18, '0').Substring(GTFINAL.Length - 18, 18);
                    // Padding VENDAF, VENDAI and VENDAN first keeps the Substring start index
                    // below at 0 or more, so values of up to 17 characters are kept whole.
                    VENDAF = VENDAF.PadLeft(17, '0');
                    VENDAI = VENDAI.PadLeft(17, '0');
                    VENDAN = VENDAN.PadLeft(17, '0');
                    registro["VENDAF"] = VENDAF.PadLeft(17, '0').Substring(VENDAF.Length - 17, 17);
                    registro["VENDAI"] = VENDAI.PadLeft(17, '0').Substring(VENDAI.Length - 17, 17);
                    registro["VENDAN"] = VENDAN.PadLeft(17, '0').Substring(VENDAN.Length - 17, 17);
                    // A non-blank rate slot is stored as its two-digit slot number, T and the
                    // value: a 4-character 1800 in ALIQ3 becomes 03T1800. Blank slots leave the
                    // column unset.
                    if (ALIQ1.Trim().Length > 0)
                        registro["ALIQ1"] = "01T" + ALIQ1.PadRight(4, ' ');
                    if (ALIQ2.Trim().Length > 0)
                        registro["ALIQ2"] = "02T" + ALIQ2.PadRight(4, ' ');
                    if (ALIQ3.Trim().Length > 0)
                        registro["ALIQ3"] = "03T" + ALIQ3.PadRight(4, ' ');
                    if (ALIQ4.Trim().Length > 0)
                        registro["ALIQ4"] = "04T" + ALIQ4.PadRight(4, ' ');
                    if (ALIQ5.Trim().Length > 0)
                        registro["ALIQ5"] = "05T" + ALIQ5.PadRight(4, ' ');
                    if (ALIQ6.Trim().Length > 0)
                        registro["ALIQ6"] = "06T" + ALIQ6.PadRight(4, ' ');
                    if (ALIQ7.Trim().Length > 0)
                        registro["ALIQ7"] = "07T" + ALIQ7.PadRight(4, ' ');
                    if (ALIQ8.Trim().Length > 0)
                        registro["ALIQ8"] = "08T" + ALIQ8.PadRight(4, ' ');
                    if (ALIQ9.Trim().Length > 0)
                        registro["ALIQ9"] = "09T" + ALIQ9.PadRight(4, ' ');
                    if (ALIQ10.Trim().Length > 0)
                        registro["ALIQ10"] = "10T" + ALIQ10.PadRight(4, ' ');
                    if (ALIQ11.Trim().Length > 0)
                        registro["ALIQ11"] = "11T" + ALIQ11.PadRight(4, ' ');
                    if (ALIQ12.Trim().Length > 0)
                        registro["ALIQ12"] = "12T" + ALIQ12.PadRight(4, ' ');
                    if (ALIQ13.Trim().Length > 0)
                        registro["ALIQ13"] = "13T" + ALIQ13.PadRight(4, ' ');
                    if (ALIQ14.Trim().Length > 0)
                        registro["ALIQ14"] = "14T" + ALIQ14.PadRight(4, ' ');
                    if (ALIQ15.Trim().Length > 0)
                        registro["ALIQ15"] = "15T" + ALIQ15.PadRight(4, ' ');
                    if (ALIQ16.Trim().Length > 0)
                        registro["ALIQ16"] = "16T" + ALIQ16.PadRight(4, ' ');
                    // Keeps the last 13 characters of each 17-character sales value, dropping the
                    // first four.
                    registro["VENDAALIQ1"] = VENDAALIQ1.Substring(VENDAALIQ1.Length - 13, 13);
                    registro["VENDAALIQ2"] = VENDAALIQ2.Substring(VENDAALIQ2.Length - 13, 13);
                    registro["VENDAALIQ3"] = VENDAALIQ3.Substring(VENDAALIQ3.Length - 13, 13);
                    registro["VENDAALIQ4"] = VENDAALIQ4.Substring(VENDAALIQ4.Length - 13, 13);
                    registro["VENDAALIQ5"] = VENDAALIQ5.Substring(VENDAALIQ5.Length - 13, 13);
                    registro["VENDAALIQ6"] = VENDAALIQ6.Substring(VENDAALIQ6.Length - 13, 13);
                    registro["VENDAALIQ7"] = VENDAALIQ7.Substring(VENDAALIQ7.Length - 13, 13);
                    registro["VENDAALIQ8"] = VENDAALIQ8.Substring(VENDAALIQ8.Length - 13, 13);
                    registro["VENDAALIQ9"] = VENDAALIQ9.Substring(VENDAALIQ9.Length - 13, 13);
                    registro["VENDAALIQ10"] = VENDAALIQ10.Substring(VENDAALIQ10.Length - 13, 13);
                    registro["VENDAALIQ11"] = VENDAALIQ11.Substring(VENDAALIQ11.Length - 13, 13);
                    registro["VENDAALIQ12"] = VENDAALIQ12.Substring(VENDAALIQ12.Length - 13, 13);
                    registro["VENDAALIQ13"] = VENDAALIQ13.Substring(VENDAALIQ13.Length - 13, 13);
                    registro["VENDAALIQ14"] = VENDAALIQ14.Substring(VENDAALIQ14.Length - 13, 13);
                    registro["VENDAALIQ15"] = VENDAALIQ15.Substring(VENDAALIQ15.Length - 13, 13);
                    registro["VENDAALIQ16"] = VENDAALIQ16.Substring(VENDAALIQ16.Length - 13, 13);
                    // Text fields are padded on the right with spaces and cut to their width.
                    registro["NFABRICACAO"] = NFABRICACAO.PadRight(20, ' ').Substring(0, 20);
                    registro["MFADICIONAL"] = MFADICIONAL.PadRight(1, ' ').Substring(0, 1);
                    registro["TIPOECF"] = TIPOECF.PadRight(7, ' ').Substring(0, 7);
                    registro["MARCAECF"] = MARCAECF.PadRight(20, ' ').Substring(0, 20);
                    registro["MODELOECF"] = MODELOECF.PadRight(20, ' ').Substring(0, 20);
                    registro["VERSAOSB"] = VERSAOSB.PadRight(10, ' ').Substring(0, 10);
                    registro["DATASB"] = DATASB.PadLeft(8, '0').Substring(0, 8);
                    registro["HORASB"] = HORASB.PadLeft(6, '0').Substring(0, 6);
                    registro["NSEQUENCIAECF"] = NSEQUENCIAECF.PadLeft(3, '0').Substring(0, 3);
                    registro["CNPJUSUARIO"] = CNPJUSUARIO.PadLeft(14, '0').Substring(0, 14);
                    // IEUSUARIO is padded on the left with zeros, unlike the text fields above.
                    registro["IEUSUARIO"] = IEUSUARIO.PadLeft(14, '0').Substring(0, 14);
                    registro["NUSUARIO"] = NUSUARIO.PadLeft(2, '0').Substring(0, 2);
                    ds_reducoes.Tables[0].Rows.Add(registro);
                    Msg = Dados.Set_DS(ds_reducoes.Tables[0]);
                    // A failed save is not reported, and resultado stays 1.
                    if (Msg != "Salvo com sucesso")
                    {
                    }
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Runs two device steps: after the first, the Retorno.txt file under nAssinado is parsed
        /// into one RELATIO60A row; then a second step runs. Only one model implements both, Sat
        /// reports success, and the other models show 'Não executado'.
        /// </summary>
        public int DadosReducaoZsintegra()
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_Sintegra60M();
                            break;
                        case modeloECF.Daruma:
                            break;
                        case modeloECF.Elgin:
                            break;
                        case modeloECF.Epson:
                            break;
                        case modeloECF.Sweda:
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.MovimentoECF_R1()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    string arquivo = Application.StartupPath + @"\nAssinado\Retorno.txt";
                    string DataEmissao = "";
                    // This local Serie hides the field of the same name, so the instance's Serie
                    // is not changed by the parsing.
                    string Serie = "";
                    string nEquipamento = "";
                    string Modelo = "";
                    string COOInicio = "";
                    string COOFim = "";
                    string CRZ = "";
                    string CRO = "";
                    string VendaBruta = "";
                    string TotalGeral = "";
                    if (File.Exists(arquivo))
                    {
                        FileStream fs;
                        StreamReader ss;
                        string linha;                        
                        fs = new FileStream(arquivo, FileMode.Open);
                        ss = new StreamReader(fs);
                        linha = ss.ReadLine();
                        while (linha != null)
                        {
                            // Every value ends at column 52, so a shorter line holds none.
                            if (linha.Length >= 52)
                            {
                                if(string.Compare(linha.Substring(0, 13), "Data de emiss")==0)
                                {
                                    // Each value is read at fixed columns of its label line; the
                                    // emission date occupies columns 44 to 51.
                                    DataEmissao = linha.Substring(44,8);
                                }
                                if (string.Compare(linha.Substring(2, 9), "mero de s") == 0)
                                {
                                    Serie = linha.Substring(37, 15);
                                }
                                if (string.Compare(linha.Substring(2, 13), "mero do equip") == 0)
                                {
                                    nEquipamento = linha.Substring(48, 4);
                                }
                                if (string.Compare(linha.Substring(0, 15), "Modelo do docum") == 0)
                                {
                                    Modelo = linha.Substring(50, 2);
                                }
                                if (string.Compare(linha.Substring(0, 11), "COO inicial") == 0)
                                {
                                    COOInicio = linha.Substring(46, 6);
                                }
                                if (string.Compare(linha.Substring(0, 9), "COO final") == 0)
                                {
                                    COOFim = linha.Substring(46, 6);
                                }
                                if (string.Compare(linha.Substring(0, 16), "Contador de redu") == 0)
                                {
                                    CRZ = linha.Substring(48, 4);
                                }
                                if (string.Compare(linha.Substring(0, 17), "Reinicio de Opera") == 0)
                                {
                                    CRO = linha.Substring(48, 4);
                                }
                                if (string.Compare(linha.Substring(0, 11), "Venda Bruta") == 0)
                                {
                                    VendaBruta = linha.Substring(37, 15);
                                }
                                if (string.Compare(linha.Substring(0, 17), "Totalizador geral") == 0)
                                {
                                    TotalGeral = linha.Substring(37, 15);
                                }
                            }
                            linha = ss.ReadLine();
                        }
                        ss.Close();                        
                    }
                    // When no date was found, including a missing file, no row is written and
                    // resultado is still 1.
                    if(DataEmissao.Length > 0)
                    {
                        string Msg = "";
                        DataSet ds_reducoes = Dados.Get_DS("SELECT DATA, SERIE, nEQUIPAMENTO, MODELO, COOINICIO, COOFIM, CRZ, CRO, VENDABRUTA, TOTALGERAL FROM RELATIO60A WHERE DATA=" + DateTime.Today.ToString("yyyyMMdd"));
                        DataRow registro = ds_reducoes.Tables[0].NewRow();
                        DateTime Date;
                        // The date is parsed with the current culture; on failure TryParse leaves
                        // DateTime.MinValue and the row gets 00010101.
                        DateTime.TryParse(DataEmissao, out Date);                        
                        registro["DATA"] = Date.ToString("yyyyMMdd");
                        registro["SERIE"] = Serie.ToString().Trim();
                        registro["nEQUIPAMENTO"] = nEquipamento.ToString().Trim();
                        registro["MODELO"] = Modelo.ToString().Trim();
                        registro["COOINICIO"] = COOInicio.ToString().Trim();
                        registro["COOFIM"] = COOFim.ToString().Trim();
                        registro["CRZ"] = CRZ.ToString().Trim();
                        registro["CRO"] = CRO.ToString().Trim();
                        registro["VENDABRUTA"] = VendaBruta.ToString().Trim();
                        registro["TOTALGERAL"] = TotalGeral.ToString().Trim();
                        ds_reducoes.Tables[0].Rows.Add(registro);
                        Msg = Dados.Set_DS(ds_reducoes.Tables[0]);
                        if (Msg != "Salvo com sucesso")
                        {
                            MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                        }
                    }
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            // Its result overwrites resultado, so the return value reflects this second step only.
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_Sintegra60A();
                            break;
                        case modeloECF.Daruma:
                            break;
                        case modeloECF.Elgin:
                            break;
                        case modeloECF.Epson:
                            break;
                        case modeloECF.Sweda:
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.MovimentoECF_R1()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Fetches the device serial number into Serie by ref, with Sat getting the fixed text
        /// CFe-SAT; returns 1 or 0 with no message.
        /// </summary>
        public int NumeroSerie(ref string Serie)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_NumeroSerie(ref Serie);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_NumeroSerie(ref Serie);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_NumeroSerie(ref Serie);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_NumeroSerie(ref Serie);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_NumeroSerie(ref Serie);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            Serie = "CFe-SAT";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.NumeroSerie()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Fetches the device's current coupon number by ref; Sat reports success and leaves Cupom
        /// unchanged.
        /// </summary>
        public int NumeroCupom(ref string Cupom)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_NumeroCupom(ref Cupom);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_NumeroCupom(ref Cupom);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_NumeroCupom(ref Cupom);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_NumeroCupom(ref Cupom);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_NumeroCupom(ref Cupom);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.NumeroCupom()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Opens the cash drawer through the device when config_6 is 1; any other value returns 0
        /// at once.
        /// </summary>
        public int Gaveta()
        {
            int resultado = 0;
            long gaveta = configDefine.config_6;
            if(gaveta!=1)
            {
                return 0;
            }   
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_Gaveta();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_Gaveta();
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_Gaveta();
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_Gaveta();
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_Gaveta();
                            break;
                        case modeloECF.Sat:
                            // Sat sends an empty print job to the default printer; the marker text
                            // then gives a result of 0 while suppressing the message below.
                            PrintDocument pr = new PrintDocument();
                            pr.Print();
                            Retorno = "Gaveta Aberta";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.Gaveta()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    if (Retorno == "Gaveta Aberta")
                    {
                        
                    }
                    else
                    {
                        MessageBox.Show(Retorno);
                    }
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Sends Texto to the device's barcode function and shows any failure; Sat reports success
        /// without printing.
        /// </summary>
        public int EmiteTicketPV(string Texto)
        {
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_CodigoBarra(Texto);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_CodigoBarra(Texto);
                            break;
                        case modeloECF.Elgin:
                            Retorno = ECF_Elgin.Funcoes.Soften_CodigoBarra(Texto);
                            break;
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_CodigoBarra(Texto);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_CodigoBarra(Texto);
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.EmiteTicketPV()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Opens the device link on the port from config_18, forced to 1 for one model; a port of 0
        /// returns 0 with no message and no device call. Two models take the port number, one runs
        /// its own setup call, and the rest report success.
        /// </summary>
        public int AbreComunicacao()
        {
            int resultado = 0;
            long porta = 1;
            porta = configDefine.config_18;
            if (TipoECF == modeloECF.Daruma)
                porta = 1;
            if(porta==0)
            {
                return 0;
            }            
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Epson:
                            Retorno = ECF_Epson.Funcoes.Soften_AbreComunicacao((int)porta);
                            break;
                        case modeloECF.Sweda:
                            Retorno = ECF_Sweda.Funcoes.Soften_AbreComunicacao((int)porta);
                            break;
                        case modeloECF.Bematech:
                            Retorno = "";
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_DefineECF();
                            break;
                        case modeloECF.Dataregis:
                            Retorno = "";
                            break;
                        case modeloECF.Elgin:
                            Retorno = "";
                            break;
                        case modeloECF.Itautec:
                            Retorno = "";
                            break;
                        case modeloECF.Sat:
                            Retorno = "";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.AbreComunicacao()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Creates CUPOM.TXT in the startup folder holding the text CUPOM ABERTO, replacing any
        /// earlier one; returns 1, or 0 if writing throws.
        /// </summary>
        public int Cria_Arquivo()
        {
            int resultado = 0;
            try
            {
                Mata_Arquivo();
                FileStream arquivo;
                StreamWriter grava;
                arquivo = new FileStream(Application.StartupPath + @"\CUPOM.TXT", FileMode.Create);
                grava = new StreamWriter(arquivo);
                grava.Write("CUPOM ABERTO");
                grava.Close();
                resultado = 1;
            }
            catch
            {
                resultado = 0;
            }
            return resultado;
        }

        /// <summary>
        /// Returns 1 when CUPOM.TXT exists, 0 when it does not or the check throws.
        /// </summary>
        public int Verifica_Arquivo()
        {
            int resultado = 0;
            try
            {
                if (File.Exists(Application.StartupPath + @"\CUPOM.TXT"))
                {
                    resultado = 1;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Deletes CUPOM.TXT. Returns 2 when it existed and is gone, 1 when there was no file, and
        /// 0 when it survived the delete or an exception was caught; CancelaCupom relies on 2
        /// meaning a sale was open.
        /// </summary>
        public int Mata_Arquivo()
        {
            int resultado = 0;
            try
            {
                if (File.Exists(Application.StartupPath + @"\CUPOM.TXT"))
                {
                    File.Delete(Application.StartupPath + @"\CUPOM.TXT");

                    if (!File.Exists(Application.StartupPath + @"\CUPOM.TXT"))
                    {
                        resultado = 2;
                    }
                }
                else
                {
                    resultado = 1;
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Creates the nAssinado folder under the startup path; CreateDirectory does nothing when
        /// it already exists, and errors are ignored.
        /// </summary>
        public void CriarNAssinado()
        {
            try
            {
                Directory.CreateDirectory(Application.StartupPath + @"\nAssinado\");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the X reading to a file for two models and then runs the signing call; three
        /// other models report that the option is unavailable, and Sat, absent from the switch,
        /// fails with 'Não executado'.
        /// </summary>
        public int LeituraXSerial()
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            // Makes sure nAssinado exists before the device writes into it.
            CriarNAssinado();
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_LeituraXSerial();
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_LeituraXSerial();
                            break;
                        case modeloECF.Elgin:
                            Retorno = "Opção não disponivel";
                            break;
                        case modeloECF.Epson:
                            Retorno = "Opção não disponivel";
                            break;
                        case modeloECF.Sweda:
                            Retorno = "Opção não disponivel";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.LeituraXSerial()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                    string Retornoret = "";
                    // AssinarArquivos on one model's Funcoes class runs whatever the configured
                    // model; its non-empty result is shown, while an empty one is reported as a
                    // failure to generate the file.
                    Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                    if (Retornoret != "")
                    {
                        MessageBox.Show(Retornoret);
                    }
                    else
                    {
                        MessageBox.Show("Não foi possivel gerar o arquivo!");
                    }
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Memory reading in one of three forms chosen by Tipo, labelled COMPLETA, ESPELHO and
        /// COTEPE; two models implement them, and any other model or a Tipo outside 1 to 3 leaves
        /// 'Não executado'. Forms with Tipo above 1 are signed after success.
        /// </summary>
        public int LMFC(int Tipo, int Filtro, string FiltroI, string FiltroF)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    if (Tipo == 1) // COMPLETA
                    {
                        switch (TipoECF)
                        {
                            case modeloECF.Bematech:
                                Retorno = ECF_Bematech.Funcoes.Soften_LMFC(Filtro, FiltroI, FiltroF);
                                break;
                            case modeloECF.Daruma:
                                Retorno = ECF_Daruma.Funcoes.Soften_LMFC(FiltroI, FiltroF);
                                break;
                            case modeloECF.Elgin:
                                break;
                            case modeloECF.Epson:
                                break;
                            case modeloECF.Sweda:
                                break;
                        }
                    }
                    if (Tipo == 2) // ESPELHO
                    {
                        switch (TipoECF)
                        {
                            case modeloECF.Bematech:
                                Retorno = ECF_Bematech.Funcoes.Soften_LMFCEspelho(Filtro, FiltroI, FiltroF);
                                break;
                            case modeloECF.Daruma:
                                Retorno = ECF_Daruma.Funcoes.Soften_LMFCEspelho(FiltroI, FiltroF);
                                break;
                            case modeloECF.Elgin:
                                break;
                            case modeloECF.Epson:
                                break;
                            case modeloECF.Sweda:
                                break;
                        }
                    }
                    if (Tipo == 3) // COTEPE
                    {
                        switch (TipoECF)
                        {
                            case modeloECF.Bematech:
                                Retorno = ECF_Bematech.Funcoes.Soften_LMFCCotepe(Filtro, FiltroI, FiltroF);
                                break;
                            case modeloECF.Daruma:
                                Retorno = ECF_Daruma.Funcoes.Soften_LMFCCotepe(Filtro, FiltroI, FiltroF);
                                break;
                            case modeloECF.Elgin:
                                break;
                            case modeloECF.Epson:
                                break;
                            case modeloECF.Sweda:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.LMFC()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                    if (Tipo > 1)
                    {
                        string Retornoret = "";
                        Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                        if (Retornoret != "")
                        {
                            MessageBox.Show(Retornoret);
                        }
                        else
                        {
                            MessageBox.Show("Não foi possivel gerar o arquivo!");
                        }
                    }
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Same pattern as LMFC with Tipo 1 and 2 only.
        /// </summary>
        public int LMFS(int Tipo, int Filtro, string FiltroI, string FiltroF)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    if (Tipo == 1) // COMPLETA
                    {
                        switch (TipoECF)
                        {
                            case modeloECF.Bematech:
                                Retorno = ECF_Bematech.Funcoes.Soften_LMFS(Filtro, FiltroI, FiltroF);
                                break;
                            case modeloECF.Daruma:
                                Retorno = ECF_Daruma.Funcoes.Soften_LMFS(FiltroI, FiltroF);
                                break;
                            case modeloECF.Elgin:
                                break;
                            case modeloECF.Epson:
                                break;
                            case modeloECF.Sweda:
                                break;
                        }
                    }
                    if (Tipo == 2) // ESPELHO
                    {
                        switch (TipoECF)
                        {
                            case modeloECF.Bematech:
                                Retorno = ECF_Bematech.Funcoes.Soften_LMFSEspelho(Filtro, FiltroI, FiltroF);
                                break;
                            case modeloECF.Daruma:
                                Retorno = ECF_Daruma.Funcoes.Soften_LMFSEspelho(FiltroI, FiltroF);
                                break;
                            case modeloECF.Elgin:
                                break;
                            case modeloECF.Epson:
                                break;
                            case modeloECF.Sweda:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.LMFS()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                    if (Tipo > 1)
                    {
                        string Retornoret = "";
                        Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                        if (Retornoret != "")
                        {
                            MessageBox.Show(Retornoret);
                        }
                        else
                        {
                            MessageBox.Show("Não foi possivel gerar o arquivo!");
                        }
                    }
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Produces a file from the device for two models; the signing call after it runs whether
        /// the device step succeeded or not.
        /// </summary>
        public int MFDEspelho(int Filtro, string FiltroI, string FiltroF)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_MFDEspelho(Filtro, FiltroI, FiltroF);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_MFDEspelho(Filtro, FiltroI, FiltroF);
                            break;
                        case modeloECF.Elgin:
                            break;
                        case modeloECF.Epson:
                            break;
                        case modeloECF.Sweda:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.MFDEspelho()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            try
            {
                string Retornoret = "";
                Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                if (Retornoret != "")
                {
                    MessageBox.Show(Retornoret);
                }
                else
                {
                    MessageBox.Show("Não foi possivel gerar o arquivo!");
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Same flow as MFDEspelho with the device's Cotepe output.
        /// </summary>
        public int MFDCotepe(int Filtro, string FiltroI, string FiltroF)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_MFDCotepe(Filtro, FiltroI, FiltroF);
                            break;
                        case modeloECF.Daruma:
                            Retorno = ECF_Daruma.Funcoes.Soften_MFDCotepe(Filtro, FiltroI, FiltroF);
                            break;
                        case modeloECF.Elgin:
                            break;
                        case modeloECF.Epson:
                            break;
                        case modeloECF.Sweda:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.MFDCotepe()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            try
            {
                string Retornoret = "";
                Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                if (Retornoret != "")
                {
                    MessageBox.Show(Retornoret);
                }
                else
                {
                    MessageBox.Show("Não foi possivel gerar o arquivo!");
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Writes a product table file named TabMercadoria plus Tabela under nAssinado, with a P1
        /// header, one P2 line per MERCADORIA row and a P9 trailer, then signs it. Returns 1;
        /// exceptions outside the final try, such as a null EMPRESA field, reach the caller.
        /// </summary>
        public int TabMercadoria(string Tabela)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 1;
            string Retorno = "";
            int i = 0;
            // Each EMPRESA field is read with its own query; dots, dashes and slashes are then
            // removed from the three identifiers.
            string CNPJ = Dados.Exec_MAX_String("Select CNPJ from EMPRESA");
            string IE = Dados.Exec_MAX_String("Select IE from EMPRESA");
            string IM = Dados.Exec_MAX_String("Select IM from EMPRESA");
            string RAZAOSOCIAL = Dados.Exec_MAX_String("Select RAZAOSOCIAL from EMPRESA");
            CNPJ = CNPJ.Replace(".", "").Replace("-", "").Replace("/", "");
            IE = IE.Replace(".", "").Replace("-", "").Replace("/", "");
            IM = IM.Replace(".", "").Replace("-", "").Replace("/", "");
            // P1 header: CNPJ zero-padded to 14, IE and IM space-padded to 14, name to 50.
            // PadRight does not shorten, so longer values widen the line.
            Retorno = "P1" + CNPJ.PadLeft(14, '0') + IE.PadRight(14, ' ') + IM.PadRight(14, ' ') + RAZAOSOCIAL.PadRight(50, ' ') + "\r\n";
            DataTable ds_itens = new DataTable();
            // Tabela is appended to the price column name, so Tabela '2' reads VALORUNITARIO2 and
            // writes TabMercadoria2.txt.
            ds_itens = Dados.Get_DS("SELECT MERCADORIA.CODIGO, MERCADORIA.DESCRICAO, MERCADORIA.UNIDADE, MERCADORIA.IAT, MERCADORIA.IPPT, MERCADORIA.SITUACAOTRIBUTARIA, MERCADORIA.VALORUNITARIO" + Tabela +
                " FROM MERCADORIA ORDER BY MERCADORIA.CODIGO;").Tables[0];
            if (ds_itens.Rows.Count > 0)
            {
                foreach (DataRow row in ds_itens.Rows)
                {
                    string SITUACAOTRIBUTARIA = "";
                    int ST = 0;
                    decimal VALORUNITARIO = 0;
                    string VALORUNITARIOSTR = "";
                    SITUACAOTRIBUTARIA = row["SITUACAOTRIBUTARIA"].ToString();
                    int.TryParse(SITUACAOTRIBUTARIA, out ST);
                    // A numeric SITUACAOTRIBUTARIA above zero becomes the letter T with the number
                    // in four digits, so 12 gives T and 0012; other text keeps its first character
                    // with 0000.
                    if (ST > 0)
                    {
                        SITUACAOTRIBUTARIA = "T";
                    }

                    VALORUNITARIOSTR = row["VALORUNITARIO" + Tabela].ToString();
                    decimal.TryParse(VALORUNITARIOSTR, out VALORUNITARIO);
                    // Price in cents, truncated: 12.349 becomes 1234, written as 000000001234.
                    VALORUNITARIO *= (decimal)100;
                    VALORUNITARIO = Math.Truncate(VALORUNITARIO);
                    Retorno = Retorno + "P2" + CNPJ.PadLeft(14, '0') + row["CODIGO"].ToString().PadRight(14, ' ') + row["DESCRICAO"].ToString().PadRight(50, ' ') + row["UNIDADE"].ToString().PadRight(6, ' ') + row["IAT"].ToString().PadRight(1, ' ') + row["IPPT"].ToString().PadRight(1, ' ') + SITUACAOTRIBUTARIA.PadRight(1, ' ').Substring(0, 1) + ST.ToString().PadLeft(4, '0') + VALORUNITARIO.ToString().PadLeft(12, '0') + "\r\n";
                    i++;
                }
            }
            // The P9 trailer carries the P2 line count in six digits, so 37 products give 000037.
            Retorno = Retorno + "P9" + CNPJ.PadLeft(14, '0') + IE.PadRight(14, ' ') + i.ToString().PadLeft(6, '0') + "\r\n";
            if (Retorno.Length > 0)
            {
                FileStream arquivo;
                StreamWriter grava;
                // The nAssinado folder must already exist; FileStream throws otherwise and the
                // exception reaches the caller.
                arquivo = new FileStream(Application.StartupPath + @"\nAssinado\TabMercadoria"+ Tabela + ".txt", FileMode.Create);
                grava = new StreamWriter(arquivo);
                grava.Write(Retorno);
                grava.Close();
            }
            try
            {
                string Retornoret = "";
                Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                if (Retornoret != "")
                {
                    MessageBox.Show(Retornoret);
                }
                else
                {
                    MessageBox.Show("Não foi possivel gerar o arquivo!");
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Writes TabEstoque.txt under nAssinado with an E1 header, one E2 line per product and an
        /// E9 count, then signs it; the header rules and error behavior match TabMercadoria.
        /// </summary>
        public int Estoque(string Tabela)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 1;
            string Retorno = "";
            int i = 0;
            string CNPJ = Dados.Exec_MAX_String("Select CNPJ from EMPRESA");
            string IE = Dados.Exec_MAX_String("Select IE from EMPRESA");
            string IM = Dados.Exec_MAX_String("Select IM from EMPRESA");
            string RAZAOSOCIAL = Dados.Exec_MAX_String("Select RAZAOSOCIAL from EMPRESA");
            CNPJ = CNPJ.Replace(".", "").Replace("-", "").Replace("/", "");
            IE = IE.Replace(".", "").Replace("-", "").Replace("/", "");
            IM = IM.Replace(".", "").Replace("-", "").Replace("/", "");
            Retorno = "E1" + CNPJ.PadLeft(14, '0') + IE.PadRight(14, ' ') + IM.PadRight(14, ' ') + RAZAOSOCIAL.PadRight(50, ' ') + "\r\n";
            DataTable ds_itens = new DataTable();
            ds_itens = Dados.Get_DS("SELECT MERCADORIA.CODIGO, MERCADORIA.DESCRICAO, MERCADORIA.UNIDADE, MERCADORIA.ESTOQUE, MERCADORIA.DT_ESTOQUE" +
                " FROM MERCADORIA ORDER BY MERCADORIA.CODIGO;").Tables[0];
            if (ds_itens.Rows.Count > 0)
            {
                foreach (DataRow row in ds_itens.Rows)
                {
                    decimal VLESTOQUE = 0;
                    string VLESTOQUESTR = "";
                    VLESTOQUESTR = row["ESTOQUE"].ToString();
                    decimal.TryParse(VLESTOQUESTR, out VLESTOQUE);
                    // Stock in thousandths, truncated: 12.3456 becomes 12345.
                    VLESTOQUE *= (decimal)1000;
                    VLESTOQUE = Math.Truncate(VLESTOQUE);

                    // The date defaults to today when DT_ESTOQUE is empty; text that fails to
                    // parse leaves DateTime.MinValue, written as 00010101.
                    DateTime DT_ESTOQUE = DateTime.Today;
                    string dtestoquestr = row["DT_ESTOQUE"].ToString();
                    if (dtestoquestr.Length > 0)
                    {
                        DateTime.TryParse(dtestoquestr, out DT_ESTOQUE);
                    }
                    string Sinal = "+";
                    // The sign is written apart from the magnitude: -2.5 gives '-' and 000002500.
                    if (VLESTOQUE < 0)
                    {
                        Sinal = "-";
                        VLESTOQUE *= -1;
                    }
                    Retorno = Retorno + "E2" + CNPJ.PadLeft(14, '0') + row["CODIGO"].ToString().PadRight(14, ' ') + row["DESCRICAO"].ToString().PadRight(50, ' ') + row["UNIDADE"].ToString().PadRight(6, ' ') + Sinal.PadLeft(1, ' ') + VLESTOQUE.ToString().PadLeft(9, '0') + DT_ESTOQUE.ToString("yyyyMMdd") + "\r\n";
                    i++;
                }
            }
            Retorno = Retorno + "E9" + CNPJ.PadLeft(14, '0') + IE.PadRight(14, ' ') + i.ToString().PadLeft(6, '0') + "\r\n";
            if (Retorno.Length > 0)
            {
                FileStream arquivo;
                StreamWriter grava;
                arquivo = new FileStream(Application.StartupPath + @"\nAssinado\TabEstoque.txt", FileMode.Create);
                grava = new StreamWriter(arquivo);
                grava.Write(Retorno);
                grava.Close();
            }
            try
            {
                string Retornoret = "";
                Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                if (Retornoret != "")
                {
                    MessageBox.Show(Retornoret);
                }
                else
                {
                    MessageBox.Show("Não foi possivel gerar o arquivo!");
                }
            }
            catch
            {
            }
            return resultado;
        }

        /// <summary>
        /// Builds an export over Datai to Dataf from the local tables: R01 once from the first
        /// reduction and company data, R02 and R03 per reduction, R04 and R05 per coupon and its
        /// items, R06 per report and R07 per payment. The text is written under nAssinado and
        /// signed.
        /// </summary>
        public int MovimentoECF(DateTime Datai, DateTime Dataf)
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            string arquivo = "movECF.txt";
            int resultado = 0;
            // Replaced by the company's cNacionalECF when that lookup succeeds; it starts the
            // output file name.
            string Intervenc = "".PadRight(6, '0');
            string NUMEROFABRICACAO = "".PadLeft(20, ' ');
            string MFADIC = " ";
            string MODELOECF = "".PadLeft(20, ' ');
            string USUARIO = "01";
            string R01 = "";
            string R02 = "";
            string R03 = "";
            string R04 = "";
            string R05 = "";
            string R06 = "";
            string R07 = "";
            // R01
            DataTable ds_reducoes = new DataTable();
            // Dates are compared as yyyyMMdd numbers, so the range includes both end days.
            ds_reducoes = Dados.Get_DS("SELECT DTMOVIMENTO, CRZ, COO, CRO, DTEMISSAO, HREMISSAO, VENDABRUTA, VENDACANCELADA, VENDALIQUIDA, CCF, GRG, GNF, GTINICIAL, GTFINAL, VENDAF, VENDAI, VENDAN, ALIQ1, ALIQ2, ALIQ3, ALIQ4, ALIQ5, ALIQ6, ALIQ7, ALIQ8, ALIQ9, ALIQ10, ALIQ11, ALIQ12, ALIQ13, ALIQ14, ALIQ15, ALIQ16, VENDAALIQ1, VENDAALIQ2, VENDAALIQ3, VENDAALIQ4, VENDAALIQ5, VENDAALIQ6, VENDAALIQ7, VENDAALIQ8, VENDAALIQ9, VENDAALIQ10, VENDAALIQ11, VENDAALIQ12, VENDAALIQ13, VENDAALIQ14, VENDAALIQ15, VENDAALIQ16, NFABRICACAO, MFADICIONAL, TIPOECF, MARCAECF, MODELOECF, VERSAOSB, DATASB, HORASB, NSEQUENCIAECF, CNPJUSUARIO, IEUSUARIO, NUSUARIO FROM ECF_REDUCAO WHERE (((DTMOVIMENTO)>=" + Datai.ToString("yyyyMMdd") + " And (DTMOVIMENTO)<=" + Dataf.ToString("yyyyMMdd") + "))").Tables[0];
            if (ds_reducoes.Rows.Count > 0)
            {
                foreach (DataRow red in ds_reducoes.Rows)
                {
                    // R01 is built from the first reduction row only; the NUMEROFABRICACAO,
                    // MFADIC, MODELOECF and USUARIO values it sets prefix every later record and
                    // stay as blanks or 01 when no reduction falls in the range.
                    if (R01.Length == 0)
                    {
                        NUMEROFABRICACAO = "".PadLeft(20, ' ');
                        MFADIC = " ";
                        string TIPOECFSTR = "".PadLeft(7, ' ');
                        string MARCAECFSTR = "".PadLeft(20, ' ');
                        MODELOECF = "".PadLeft(20, ' ');
                        string VERSAOSBSTR = "".PadLeft(10, ' ');
                        string DATASBSTR = "".PadLeft(8, ' ');
                        string HORASBSTR = "".PadLeft(6, ' ');
                        string NSEQUENCIAECFSTR = "001";
                        string CNPJUSUARIOSTR = "".PadLeft(14, '0');
                        string IEUSUARIOSTR = "".PadLeft(14, ' ');
                        string CNPJEMPRESA = "".PadLeft(14, '0');
                        string IEEMPRESA = "".PadLeft(14, '0');
                        string IMEMPRESA = "".PadLeft(14, '0');
                        string DENOMINACAO = "".PadLeft(40, ' ');
                        string APLICACAO = "".PadLeft(40, ' ');
                        string VERSAO = "".PadLeft(10, ' ');
                        string MD5 = "".PadLeft(32, ' ');
                        string DATAI = "".PadLeft(8, ' ');
                        string DATAF = "".PadLeft(8, ' ');
                        string VERSAOSISTEMA = "".PadLeft(4, ' ');
                        try
                        {
                            NUMEROFABRICACAO = red["NFABRICACAO"].ToString().PadRight(20, ' ').Substring(0, 20);
                            MFADIC = red["MFADICIONAL"].ToString().PadRight(1, ' ').Substring(0, 1);
                            TIPOECFSTR = red["TIPOECF"].ToString().PadRight(7, ' ').Substring(0, 7);
                            MARCAECFSTR = red["MARCAECF"].ToString().PadRight(20, ' ').Substring(0, 20);
                            MODELOECF = red["MODELOECF"].ToString().PadRight(20, ' ').Substring(0, 20);
                            VERSAOSBSTR = red["VERSAOSB"].ToString().PadRight(10, ' ').Substring(0, 10);
                            DATASBSTR = red["DATASB"].ToString().PadRight(8, ' ').Substring(0, 8);
                            HORASBSTR = red["HORASB"].ToString().PadRight(6, ' ').Substring(0, 6);
                            NSEQUENCIAECFSTR = red["NSEQUENCIAECF"].ToString().PadLeft(3, '0').Substring(0, 3);
                            CNPJUSUARIOSTR = red["CNPJUSUARIO"].ToString().PadLeft(14, '0').Substring(0, 14);
                            IEUSUARIOSTR = red["IEUSUARIO"].ToString().PadRight(14, ' ').Substring(0, 14);
                            USUARIO = red["NUSUARIO"].ToString().PadLeft(2, '0').Substring(0, 2);
                        }
                        catch
                        {
                        }
                        try
                        {
                            // Company identifiers lose dots, dashes and slashes; CNPJ is
                            // zero-padded to 14 while IE and IM are space-padded.
                            DataTable ds_empresa = Funcoes.ArqConfig.Empresa("", "");
                            if (ds_empresa.Rows.Count > 0)
                            {
                                DataRow empresaRow = ds_empresa.Rows[0];
                                CNPJEMPRESA = empresaRow["CNPJ"].ToString();
                                IEEMPRESA = empresaRow["IE"].ToString();
                                IMEMPRESA = empresaRow["IM"].ToString();
                                DENOMINACAO = empresaRow["DENOMINACAO"].ToString().PadRight(40, ' ').Substring(0, 40);
                                APLICACAO = empresaRow["APLICACAO"].ToString().PadRight(40, ' ').Substring(0, 40);
                                VERSAO = empresaRow["VERSAO"].ToString().PadRight(10, ' ').Substring(0, 10);
                                MD5 = empresaRow["MD5"].ToString().PadRight(32, ' ').Substring(0, 32);
                                DATAI = Datai.ToString("yyyyMMdd");
                                DATAF = Dataf.ToString("yyyyMMdd");
                                VERSAOSISTEMA = empresaRow["VERSAOER"].ToString().PadRight(4, ' ').Substring(0, 4);
                                CNPJEMPRESA = CNPJEMPRESA.Replace(".", "").Replace("-", "").Replace("/", "").PadLeft(14, '0').Substring(0, 14);
                                IEEMPRESA = IEEMPRESA.Replace(".", "").Replace("-", "").Replace("/", "").PadRight(14, ' ').Substring(0, 14);
                                IMEMPRESA = IMEMPRESA.Replace(".", "").Replace("-", "").Replace("/", "").PadRight(14, ' ').Substring(0, 14);
                                Intervenc = empresaRow["cNacionalECF"].ToString().PadRight(6, ' ').Substring(0, 6);
                            }
                        }
                        catch
                        {
                        }
                        R01 = "R01" + NUMEROFABRICACAO.ToString() + MFADIC.ToString() + TIPOECFSTR + MARCAECFSTR + MODELOECF + VERSAOSBSTR + DATASBSTR + HORASBSTR + NSEQUENCIAECFSTR + CNPJUSUARIOSTR + IEUSUARIOSTR + CNPJEMPRESA + IEEMPRESA + IMEMPRESA + DENOMINACAO + APLICACAO + VERSAO + MD5 + DATAI + DATAF + VERSAOSISTEMA + "\r\n";
                    }

                    // R02
                    string CRZ = "000000";
                    string COO = "000000";
                    string CRO = "000000";
                    string DTMOVIMENTO = "".PadLeft(8, ' ');
                    string DTEMISSAO = "".PadLeft(8, ' ');
                    string HREMISSAO = "".PadLeft(6, ' ');
                    string VENDABRUTA = "".PadLeft(14, '0');
                    try
                    {
                        CRZ = red["CRZ"].ToString().Trim().PadLeft(6, '0').Substring(0, 6);
                        COO = red["COO"].ToString().Trim().PadLeft(6, '0').Substring(0, 6);
                        CRO = red["CRO"].ToString().Trim().PadLeft(6, '0').Substring(0, 6);
                        DTMOVIMENTO = red["DTMOVIMENTO"].ToString().Trim().PadLeft(8, '0').Substring(0, 8);
                        DTEMISSAO = red["DTEMISSAO"].ToString().Trim().PadLeft(8, '0').Substring(0, 8);
                        HREMISSAO = red["HREMISSAO"].ToString().Trim().PadLeft(6, '0').Substring(0, 6);
                        // Separators are stripped before padding, so 1.234,56 becomes 123456 and
                        // then 00000000123456.
                        VENDABRUTA = red["VENDABRUTA"].ToString().Replace(",", "").Replace(".", "").Trim().PadLeft(14, '0').Substring(0, 14);
                    }
                    catch
                    {
                    }
                    // One R02 per reduction with its counters, dates and gross sales.
                    R02 = R02 + "R02" + NUMEROFABRICACAO.ToString() + MFADIC.ToString() + MODELOECF + USUARIO + CRZ + COO + CRO + DTMOVIMENTO + DTEMISSAO + HREMISSAO + VENDABRUTA + " " + "\r\n";

                    // R03                   
                    string CRZ2 = "000000";
                    string DTMOVIMENTO2 = "".PadLeft(8, ' ');
                    string ALIQUOTAR01 = "".PadLeft(7, ' ');
                    string VENDAR01 = "".PadLeft(13, '0');
                    // F
                    CRZ2 = red["CRZ"].ToString().Trim().PadLeft(6, '0').Substring(0, 6);
                    DTMOVIMENTO2 = red["DTMOVIMENTO"].ToString().Trim().PadLeft(8, '0').Substring(0, 8);
                    ALIQUOTAR01 = "F1".PadRight(7, ' ');
                    // R03 lines cover the F, I, N and Can-T totals and then the 16 rate slots,
                    // each from the last 13 characters of the stored value; all-zero amounts are
                    // skipped.
                    VENDAR01 = red["VENDAF"].ToString().Substring(red["VENDAF"].ToString().Length - 13, 13).PadLeft(13, '0');
                    if (VENDAR01 != "0000000000000")
                        R03 = R03 + "R03" + NUMEROFABRICACAO.ToString() + MFADIC.ToString() + MODELOECF + USUARIO + CRZ2 + ALIQUOTAR01 + VENDAR01 + "\r\n";
                    // I
                    ALIQUOTAR01 = "I1".PadRight(7, ' ');
                    VENDAR01 = red["VENDAI"].ToString().Substring(red["VENDAI"].ToString().Length - 13, 13).PadLeft(13, '0');
                    if (VENDAR01 != "0000000000000")
                        R03 = R03 + "R03" + NUMEROFABRICACAO.ToString() + MFADIC.ToString() + MODELOECF + USUARIO + CRZ2 + ALIQUOTAR01 + VENDAR01 + "\r\n";
                    // N
                    ALIQUOTAR01 = "N1".PadRight(7, ' ');
                    VENDAR01 = red["VENDAN"].ToString().Substring(red["VENDAN"].ToString().Length - 13, 13).PadLeft(13, '0');
                    if (VENDAR01 != "0000000000000")
                        R03 = R03 + "R03" + NUMEROFABRICACAO.ToString() + MFADIC.ToString() + MODELOECF + USUARIO + CRZ2 + ALIQUOTAR01 + VENDAR01 + "\r\n";
                    // Can-T
                    ALIQUOTAR01 = "Can-T".PadRight(7, ' ');
                    VENDAR01 = red["VENDACANCELADA"].ToString().Substring(red["VENDACANCELADA"].ToString().Length - 13, 13).PadLeft(13, '0');
                    if (VENDAR01 != "0000000000000")
                        R03 = R03 + "R03" + NUMEROFABRICACAO.ToString() + MFADIC.ToString() + MODELOECF + USUARIO + CRZ2 + ALIQUOTAR01 + VENDAR01 + "\r\n";
                    // Rate slots use the stored ALIQn text trimmed, such as 03T1800 as written by
                    // DadosReducaoZ.
                    for (int i = 1; i <= 16; i++)
                    {
                        string ALIQ = "";
                        string VENDAALIQ = "";
                        ALIQ = "ALIQ" + i.ToString();
                        VENDAALIQ = "VENDAALIQ" + i.ToString();
                        ALIQUOTAR01 = "".PadLeft(7, ' ');
                        VENDAR01 = "".PadLeft(13, '0');
                        ALIQUOTAR01 = red[ALIQ].ToString().Trim();
                        VENDAR01 = red[VENDAALIQ].ToString().Substring(red[VENDAALIQ].ToString().Length - 13, 13).PadLeft(13, '0');
                        if (VENDAR01 != "0000000000000")
                            R03 = R03 + "R03" + NUMEROFABRICACAO.ToString() + MFADIC.ToString() + MODELOECF + USUARIO + CRZ2 + ALIQUOTAR01 + VENDAR01 + "\r\n";
                    }
                }
            }
            // R04
            DataTable ds_reducoes2 = new DataTable();
            // Coupons opened in the range, ordered by number and then date.
            ds_reducoes2 = Dados.Get_DS("SELECT CCF, NUMEROCUPOM, DATA, NOMECLIENTE, CPFCNPJ FROM ECF_ABRECUPOM WHERE (((ECF_ABRECUPOM.DATA)>=" + Datai.ToString("yyyyMMdd") + " And (ECF_ABRECUPOM.DATA)<=" + Dataf.ToString("yyyyMMdd") + ")) ORDER BY ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DATA").Tables[0];

            if (ds_reducoes2.Rows.Count > 0)
            {
                foreach (DataRow red in ds_reducoes2.Rows)
                {
                    string CCF = "000000";
                    string COO = "000000";
                    CCF = "000000";
                    COO = "000000";
                    string DATAEMISSAO = "".PadLeft(8, ' ');
                    string VALORTOTAL = "".PadLeft(14, '0');
                    string DESCONTO = "".PadLeft(14, '0');
                    string TIPO = " ";
                    string VALORLIQUIDO = "".PadLeft(14, '0');
                    string CANCELADO = "N";
                    string MODCUPOM = " ";
                    string NOMECLIENTE = "".PadLeft(40, ' ');
                    string CPFCNPJCLIENTE = "".PadLeft(14, '0');
                    try
                    {
                        CCF = red["CCF"].ToString().Trim().PadLeft(6, '0').Substring(0, 6);
                        COO = red["NUMEROCUPOM"].ToString().Trim().PadLeft(6, '0').Substring(0, 6);
                        DATAEMISSAO = red["DATA"].ToString().Trim().PadLeft(8, ' ').Substring(0, 8);
                        NOMECLIENTE = red["NOMECLIENTE"].ToString().Trim().PadRight(40, ' ').Substring(0, 40);
                        CPFCNPJCLIENTE = red["CPFCNPJ"].ToString().Replace(".", "").Replace("-", "").Replace("/", "").Trim().PadLeft(14, '0').Substring(0, 14);
                        try
                        {
                            DataTable ds_ecflog = new DataTable();
                            // Totals come from ECF_INICIAFECHAMENTO: VALORTOTAL is the coupon
                            // total plus the discount, DESCONTO the discount and VALORLIQUIDO the
                            // coupon total, all in truncated cents. A 47.50 coupon with 2.50 off
                            // gives 00000000005000, 0000000000250 and 00000000004750.
                            ds_ecflog = Dados.Get_DS("SELECT VLTOTALCUPOM, VLDESCONTOTOTAL FROM ECF_INICIAFECHAMENTO WHERE (((NUMEROCUPOM)='" + red["NUMEROCUPOM"].ToString() + "'))").Tables[0];
                            if (ds_ecflog.Rows.Count > 0)
                            {
                                DataRow itemecflog = ds_ecflog.Rows[0];
                                string VLCUPOM = "0";
                                string vltotalto = "0";
                                string VLDESCONTOSTR = "0";
                                VLCUPOM = itemecflog["VLTOTALCUPOM"].ToString();
                                VLDESCONTOSTR = itemecflog["VLDESCONTOTOTAL"].ToString();
                                decimal vlcupomdec = 0;
                                decimal vlcontdec = 0;
                                decimal vltotaldec = 0;
                                decimal.TryParse(VLCUPOM, out vlcupomdec);
                                decimal.TryParse(VLDESCONTOSTR, out vlcontdec);
                                if (vlcupomdec >= 0 && vlcontdec >= 0)
                                {
                                    vltotaldec = vlcupomdec + vlcontdec;
                                }
                                // Any discount marks the record with TIPO V and MODCUPOM D.
                                if (vlcontdec > 0)
                                {
                                    TIPO = "V";
                                    MODCUPOM = "D";
                                }
                                vlcupomdec *= 100;
                                vlcupomdec = Math.Truncate(vlcupomdec);
                                VLCUPOM = vlcupomdec.ToString().PadLeft(14, '0');
                                vltotaldec *= 100;
                                vltotaldec = Math.Truncate(vltotaldec);
                                vltotalto = vltotaldec.ToString().PadLeft(14, '0');
                                vlcontdec *= 100;
                                vlcontdec = Math.Truncate(vlcontdec);
                                VLDESCONTOSTR = vlcontdec.ToString().PadLeft(13, '0');
                                VALORTOTAL = vltotalto;
                                DESCONTO = VLDESCONTOSTR;
                                VALORLIQUIDO = VLCUPOM;
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            DataTable ds_vendeitem = new DataTable();
                            // A coupon that has an ECF_CANCELACUPOM row is marked S.
                            ds_vendeitem = Dados.Get_DS("SELECT NUMEROCUPOM FROM ECF_CANCELACUPOM WHERE (((NUMEROCUPOM)='" + red["NUMEROCUPOM"].ToString() + "'))").Tables[0];
                            if (ds_vendeitem.Rows.Count > 0)
                            {                                
                                CANCELADO = "S";
                            }
                        }
                        catch
                        {
                        }
                    }
                    catch
                    {
                    }
                    R04 = R04 + "R04" + NUMEROFABRICACAO + MFADIC + MODELOECF + USUARIO + CCF + COO + DATAEMISSAO + VALORTOTAL + DESCONTO + TIPO + "".PadLeft(13, '0') + " " + VALORLIQUIDO + CANCELADO + "".PadLeft(13, '0') + MODCUPOM + NOMECLIENTE + CPFCNPJCLIENTE + "\r\n";
                    // R05
                    string NITEM = "".PadLeft(3, '0');
                    string CODIGOITEM = "".PadLeft(14, ' ');
                    string DESCRICAOITEM = "".PadLeft(100, ' ');
                    string QTDITEM = "".PadLeft(7, '0');
                    string UNITEM = "".PadLeft(3, ' ');
                    string VALORITEM = "".PadLeft(8, '0');
                    string VALORDESCITEM = "".PadLeft(8, '0');
                    string VALORITEMTOTAL = "".PadLeft(14, '0');
                    string ALIQITEM = "".PadLeft(7, ' ');
                    string CANCELADOITEM = "N";
                    string DESCCANCELADOITEM = "A";
                    string ARREDITEM = "T";
                    string CASASDECITEM = "3";
                    string CASASDECVALITEM = "3";
                    try
                    {
                        DataTable ds_vendeitem = new DataTable();
                        // The right join keeps items whose code has no MERCADORIA row; their unit,
                        // IAT and IPPT come out blank.
                        ds_vendeitem = Dados.Get_DS("SELECT ECF_VENDEITEM.ITEMORDEM, ECF_VENDEITEM.CODIGOITEM, ECF_VENDEITEM.DESCRICAOITEM, ECF_VENDEITEM.QUANTIDADEITEM, MERCADORIA.UNIDADE, ECF_VENDEITEM.VLUNITARIOITEM, ECF_VENDEITEM.VLDESCONTO, ECF_VENDEITEM.VLTOTALITEM, ECF_VENDEITEM.ALIQUOTAITEM, ECF_VENDEITEM.CANCELADO, MERCADORIA.IAT, MERCADORIA.IPPT FROM MERCADORIA RIGHT JOIN ECF_VENDEITEM ON MERCADORIA.CODIGO = ECF_VENDEITEM.CODIGOITEM WHERE (((ECF_VENDEITEM.NUMEROCUPOM)='" + red["NUMEROCUPOM"].ToString() + "'))").Tables[0];

                        if (ds_vendeitem.Rows.Count > 0)
                        {
                            foreach (DataRow item in ds_vendeitem.Rows)
                            {
                                NITEM = "".PadLeft(3, '0');
                                CODIGOITEM = "".PadLeft(14, ' ');
                                DESCRICAOITEM = "".PadLeft(100, ' ');
                                QTDITEM = "".PadLeft(7, '0');
                                UNITEM = "".PadLeft(3, ' ');
                                VALORITEM = "".PadLeft(8, '0');
                                VALORDESCITEM = "".PadLeft(8, '0');
                                VALORITEMTOTAL = "".PadLeft(14, '0');
                                ALIQITEM = "".PadLeft(7, ' ');
                                CANCELADOITEM = "N";
                                DESCCANCELADOITEM = "A";
                                ARREDITEM = "T";
                                CASASDECITEM = "3";
                                CASASDECVALITEM = "3";
                                NITEM = item["ITEMORDEM"].ToString().PadLeft(3, '0').Substring(0, 3);
                                CODIGOITEM = item["CODIGOITEM"].ToString().PadRight(14, ' ').Substring(0, 14);
                                DESCRICAOITEM = item["DESCRICAOITEM"].ToString().PadRight(100, ' ').Substring(0, 100);
                                UNITEM = item["UNIDADE"].ToString().PadRight(3, ' ').Substring(0, 3);
                                ALIQITEM = item["ALIQUOTAITEM"].ToString().PadRight(7, ' ').Substring(0, 7);
                                if (item["CANCELADO"].ToString() == "True")
                                {
                                    CANCELADOITEM = "S";
                                }
                                DESCCANCELADOITEM = item["IAT"].ToString().PadRight(1, ' ').Substring(0, 1);
                                ARREDITEM = item["IPPT"].ToString().PadRight(1, ' ').Substring(0, 1);
                                // Replaces the stored rate by the matching slot text of the latest
                                // reduction, or by F1, I1 or N1.
                                ALIQITEM = AcertaAliquota(ALIQITEM);
                                string QTD = "0";
                                string VLITEM = "0";
                                string VLDESC = "0";
                                string VALITEM = "0";
                                QTD = item["QUANTIDADEITEM"].ToString();
                                VLITEM = item["VLUNITARIOITEM"].ToString();
                                VLDESC = item["VLDESCONTO"].ToString();
                                VALITEM = item["VLTOTALITEM"].ToString();
                                decimal _qtitem = 0;
                                decimal _vlitem = 0;
                                decimal _vldesc = 0;
                                decimal _valitem = 0;
                                decimal.TryParse(QTD, out _qtitem);
                                decimal.TryParse(VLITEM, out _vlitem);
                                decimal.TryParse(VLDESC, out _vldesc);
                                decimal.TryParse(VALITEM, out _valitem);
                                // Quantity and unit price in thousandths, discount and total in
                                // cents, all truncated: 1.5 at 2.33 gives 0001500 and 00002330.
                                _qtitem *= 1000;
                                _qtitem = Math.Truncate(_qtitem);
                                QTD = _qtitem.ToString().PadLeft(7, '0');
                                _vlitem *= 1000;
                                _vlitem = Math.Truncate(_vlitem);
                                VLITEM = _vlitem.ToString().PadLeft(8, '0');
                                _vldesc *= 100;
                                _vldesc = Math.Truncate(_vldesc);
                                VLDESC = _vldesc.ToString().PadLeft(8, '0');
                                _valitem *= 100;
                                _valitem = Math.Truncate(_valitem);
                                VALITEM = _valitem.ToString().PadLeft(14, '0');
                                QTDITEM = QTD;
                                VALORITEM = VLITEM;
                                VALORDESCITEM = VLDESC;
                                VALORITEMTOTAL = VALITEM;
                                R05 = R05 + "R05" + NUMEROFABRICACAO + MFADIC + MODELOECF + USUARIO + COO + CCF + NITEM + CODIGOITEM + DESCRICAOITEM + QTDITEM + UNITEM + VALORITEM + VALORDESCITEM + "".PadLeft(8, '0') + VALORITEMTOTAL + ALIQITEM + CANCELADOITEM + "".PadLeft(7, '0') + "".PadLeft(13, '0') + "".PadLeft(13, '0') + DESCCANCELADOITEM + ARREDITEM + CASASDECITEM + CASASDECVALITEM + "\r\n";
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // R06
            string COO1 = "".PadLeft(6, '0');
            string GNF1 = "".PadLeft(6, '0');
            string GRG = "".PadLeft(6, '0');
            string CDC = "".PadLeft(4, '0');
            string DENOMINACAO1 = "".PadLeft(2, ' ');
            string DATAMOVIMENTO = "".PadLeft(8, '0');
            string HORAGERACAO = "".PadLeft(6, '0');
            try
            {
                DataTable ds_relatorio = new DataTable();
                ds_relatorio = Dados.Get_DS("SELECT COO, GNF, GRG, CDC, DENOMINACAO, DATA, HORA FROM ECF_RELATORIO WHERE (((ECF_RELATORIO.DATA)>=" + Datai.ToString("yyyyMMdd") + " And (ECF_RELATORIO.DATA)<=" + Dataf.ToString("yyyyMMdd") + "))").Tables[0];
                if (ds_relatorio.Rows.Count > 0)
                {
                    foreach (DataRow rel in ds_relatorio.Rows)
                    {
                        COO1 = "".PadLeft(6, '0');
                        GNF1 = "".PadLeft(6, '0');
                        GRG = "".PadLeft(6, '0');
                        CDC = "".PadLeft(4, '0');
                        DENOMINACAO1 = "".PadLeft(2, ' ');
                        DATAMOVIMENTO = "".PadLeft(8, '0');
                        HORAGERACAO = "".PadLeft(6, '0');
                        COO1 = rel["COO"].ToString().PadRight(6, '0');
                        GNF1 = rel["GNF"].ToString().PadRight(6, '0');
                        GRG = rel["GRG"].ToString().PadRight(6, '0');
                        // CDC is padded on the right to six and characters 2 to 5 are kept: 001234
                        // gives 1234.
                        CDC = rel["CDC"].ToString().PadRight(6, '0').Substring(2, 4);
                        DENOMINACAO1 = rel["DENOMINACAO"].ToString().PadLeft(2, ' ');
                        DATAMOVIMENTO = rel["DATA"].ToString().PadLeft(8, ' ');
                        HORAGERACAO = rel["HORA"].ToString().PadLeft(6, ' ');
                        R06 = R06 + "R06" + NUMEROFABRICACAO + MFADIC + MODELOECF + USUARIO + COO1 + GNF1 + GRG + CDC + DENOMINACAO1 + DATAMOVIMENTO + HORAGERACAO + "\r\n";
                    }
                }
            }
            catch
            {
            }
            // R07
            string COO2 = "".PadLeft(6, '0');
            string CCF1 = "".PadLeft(6, '0');
            string GNF2 = "".PadLeft(6, '0');
            string COMPROVANTE = "".PadLeft(15, ' ');
            string VALORPAGO = "".PadLeft(13, '0');
            try
            {
                DataTable ds_formas = new DataTable();
                ds_formas = Dados.Get_DS("SELECT ECF_ABRECUPOM.DATA, ECF_PAGAMENTO.NUMEROCUPOM, ECF_PAGAMENTO.CCF, ECF_PAGAMENTO.GNF, ECF_PAGAMENTO.FORMAPAGAMENTO, ECF_PAGAMENTO.VALORPAGO " +
                    "FROM ECF_ABRECUPOM INNER JOIN ECF_PAGAMENTO ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_PAGAMENTO.NUMEROCUPOM " +
                    "WHERE (((ECF_ABRECUPOM.DATA)>=" + Datai.ToString("yyyyMMdd") + " And (ECF_ABRECUPOM.DATA)<=" + Dataf.ToString("yyyyMMdd") + "))").Tables[0];
                if (ds_formas.Rows.Count > 0)
                {
                    foreach (DataRow pag in ds_formas.Rows)
                    {
                        COO2 = "".PadLeft(6, '0');
                        CCF1 = "".PadLeft(6, '0');
                        GNF2 = "".PadLeft(6, '0');
                        COMPROVANTE = "".PadLeft(15, ' ');
                        VALORPAGO = "".PadLeft(13, '0');
                        COO2 = pag["NUMEROCUPOM"].ToString().PadRight(6, '0');
                        CCF1 = pag["CCF"].ToString().PadRight(6, '0');
                        GNF2 = pag["GNF"].ToString().PadRight(6, '0');
                        // The payment form is right-aligned in 15 columns and the paid value
                        // written in truncated cents, 13 digits.
                        COMPROVANTE = pag["FORMAPAGAMENTO"].ToString().PadLeft(15, ' ');
                        string VLPAGO = "";
                        decimal vlpagodec = 0;
                        VLPAGO = pag["VALORPAGO"].ToString();
                        decimal.TryParse(VLPAGO, out vlpagodec);
                        vlpagodec *= 100;
                        vlpagodec = Math.Truncate(vlpagodec);
                        VLPAGO = vlpagodec.ToString().PadLeft(13, '0');
                        VALORPAGO = VLPAGO;
                        R07 = R07 + "R07" + NUMEROFABRICACAO + MFADIC + MODELOECF + USUARIO + COO2 + CCF1 + GNF2 + COMPROVANTE + VALORPAGO + "\r\n";
                    }
                }
            }
            catch
            {
            }
            try
            {
                string rtn = "";
                // The record groups are joined in order R01 to R07, leaving out empty ones.
                if (R01.Length > 5)
                    rtn = R01;
                if (R02.Length > 5)
                    rtn += R02;
                if (R03.Length > 5)
                    rtn += R03;
                if (R04.Length > 5)
                    rtn += R04;
                if (R05.Length > 5)
                    rtn += R05;
                if (R06.Length > 5)
                    rtn += R06;
                if (R07.Length > 5)
                    rtn += R07;
                if (rtn.Length > 0)
                {
                    // File name: Intervenc, the first 14 characters of the fabrication number and
                    // today's date as ddMMyyyy; nothing is written when every group is empty.
                    arquivo = Intervenc + NUMEROFABRICACAO.PadRight(20, ' ').Substring(0, 14) + DateTime.Today.ToString("ddMMyyyy") +".txt";
                    FileStream arquivoStream;
                    StreamWriter grava;
                    arquivoStream = new FileStream(Application.StartupPath + @"\nAssinado\" + arquivo, FileMode.Create);
                    grava = new StreamWriter(arquivoStream);
                    grava.Write(rtn);
                    grava.Close();
                }
            }
            catch
            {
            }
            try
            {
                string Retornoret = "";
                // Signing runs even when no file was written.
                Retornoret = ECF_Daruma.Funcoes.AssinarArquivos();
                if (Retornoret != "")
                {
                    MessageBox.Show(Retornoret);
                }
                else
                {
                    MessageBox.Show("Não foi possivel gerar o arquivo!");
                }
            }
            catch
            {
            }
            return resultado;
        }

        private string AcertaAliquota(string Aliq)
        {
            string Retorno = Aliq;
            try
            {
                if (Aliq.Trim().StartsWith("F"))
                {
                    Retorno = "F1".PadRight(7, ' ');
                    return Retorno;
                }
                if (Aliq.Trim().StartsWith("I"))
                {
                    Retorno = "I1".PadRight(7, ' ');
                    return Retorno;
                }
                if (Aliq.Trim().StartsWith("N"))
                {
                    Retorno = "N1".PadRight(7, ' ');
                    return Retorno;
                }
                string dtemissao = "";
                // Latest reduction date; its ALIQ1 to ALIQ16 are then scanned in order.
                dtemissao = Dados.Exec_MAX_String("SELECT Max(ECF_REDUCAO.DTMOVIMENTO) AS MáxDeDTMOVIMENTO " +
                    "FROM ECF_REDUCAO");
                if (dtemissao.Length > 0)
                {
                    DataTable ds_red = new DataTable();
                    ds_red = Dados.Get_DS("SELECT ECF_REDUCAO.DTMOVIMENTO, ECF_REDUCAO.ALIQ1, ECF_REDUCAO.ALIQ2" +
                        ", ECF_REDUCAO.ALIQ3, ECF_REDUCAO.ALIQ4, ECF_REDUCAO.ALIQ5, ECF_REDUCAO.ALIQ6, ECF_REDUCAO.ALIQ7" +
                        ", ECF_REDUCAO.ALIQ8, ECF_REDUCAO.ALIQ9, ECF_REDUCAO.ALIQ10, ECF_REDUCAO.ALIQ11, ECF_REDUCAO.ALIQ12" +
                        ", ECF_REDUCAO.ALIQ13, ECF_REDUCAO.ALIQ14, ECF_REDUCAO.ALIQ15, ECF_REDUCAO.ALIQ16 FROM ECF_REDUCAO " +
                        "WHERE (((ECF_REDUCAO.DTMOVIMENTO)=" + dtemissao + "))").Tables[0];
                    if (ds_red.Rows.Count > 0)
                    {
                        DataRow red = ds_red.Rows[0];
                        for (int i = 1; i <= 16; i++)
                        {
                            string ALIQ = "ALIQ" + i.ToString();
                            // The first slot whose text ends with the trimmed rate wins: 1800
                            // matches 03T1800, returned padded to 7.
                            if (red[ALIQ].ToString().EndsWith(Aliq.Trim()))
                            {
                                Retorno = red[ALIQ].ToString().PadRight(7, ' ');
                                return Retorno;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            // Without a match, or after an exception, the input comes back unchanged.
            return Retorno;
        }

        /// <summary>
        /// Runs the device's two-line command for one model only; every other model, Sat included,
        /// leaves 'Não executado', which is shown and returns 0.
        /// </summary>
        public int DuasLinhas()
        {
            try
            {
                FechaComprovanteGerencial();

                FechaComprovanteVinculado();
            }
            catch
            {
            }
            int resultado = 0;
            try
            {
                string Retorno = "Não executado";
                try
                {
                    switch (TipoECF)
                    {
                        case modeloECF.Bematech:
                            Retorno = ECF_Bematech.Funcoes.Soften_DuasLinha();
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Retorno = "Função: ECF_Padrao.DuasLinhas()" + Environment.NewLine + "Mensagem original: " + ex.Message;
                }
                if (Retorno == "")
                {
                    resultado = 1;
                }
                else
                {
                    resultado = 0;
                    FinalizaModoTef();
                    MessageBox.Show(Retorno);
                }
            }
            catch
            {
            }
            return resultado;
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            String line = "";
            ev.Graphics.DrawString(line, new System.Drawing.Font("Arial", 10), Brushes.Black, ev.MarginBounds.Left, 0);
        }
    }
}
