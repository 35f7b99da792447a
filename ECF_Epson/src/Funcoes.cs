/*
 * Wraps the Epson fiscal printer library into string-returning steps that a point-of-sale program
 * calls in sequence: opening the port and the day, a sale (open coupon, sell and discount items,
 * subtotal discount, payment, close), cancellations, bound and management reports, cash supply and
 * withdrawal, and the X and Z reports. Each step turns one or more library return codes into text
 * through Analisa_RetornoImpressora. Several steps chain others: the day opening records its
 * balance through the supply step, and the bound coupon runs its open, print and close steps.
 * Money goes to the printer as integer strings with two implied decimals, and quantities with
 * three. The class keeps no state of its own, so the order of calls is whatever the caller and the
 * printer enforce. The largest method reads the last reduction and other printer data and slices
 * them by fixed offsets into fixed-width ref fields.
 */
using System;
using System.Text;
using System.IO;
using ECF_Epson;

namespace ECF_Epson
{
    /// <summary>
    /// Static wrappers over the Epson calls. Every method returns the text from
    /// Analisa_RetornoImpressora, and an empty string means success to the callers. Exceptions are
    /// mostly swallowed, so the message from the last completed call is returned. Opening the port,
    /// closing the day and selling an item return the exception message instead.
    /// </summary>
    public class Funcoes
    {

        #region ECF FUNCOES
        /// <summary>
        /// Opens serial port number COM, always passing 115200 as the first argument. Unlike most
        /// methods here, an exception from the call returns its Message, so a failure to reach the
        /// library shows up as non-empty text and not as success.
        /// </summary>
        public static string Soften_AbreComunicacao(int COM)
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_Serial_Abrir_Porta(115200, COM);
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }

        /// <summary>
        /// Opens the fiscal day. Only when that call returned 0 and the balance is above zero does
        /// it record the balance through Soften_CaixaSuprimento, whose message then replaces the
        /// opening's. A zero or negative balance opens the day with no supply. An exception is
        /// swallowed, so one thrown before the first analysis returns the empty string.
        /// </summary>
        public static string Soften_Abertuadodia(float SaldoCaixa, string FormaPagamento)
        {
            int aux = 0;
            string msg = "";
            try
            {
                string auxx = "00,00";
                auxx = string.Format("{0:0000}", (SaldoCaixa * 100f));
                aux = Epson.EPSON_RelatorioFiscal_Abrir_Dia();
                msg = Epson.Analisa_RetornoImpressora(aux);
                // The opening balance goes in as a supply.
                if (aux == 0 && SaldoCaixa > 0)
                {
                    msg = Soften_CaixaSuprimento(SaldoCaixa, FormaPagamento);
                }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Reports no pending reduction without asking the printer: Pendente is set to false and
        /// the empty string is returned every time.
        /// </summary>
        public static string Soften_ReducaoZPendente(ref bool Pendente)
        {
            Pendente = false;
            string msg = "";
            return msg;
        }

        /// <summary>
        /// Issues the reduction call with two empty strings, 2 and four spaces as arguments. It is
        /// the same call as Soften_ReducaoZ, but here an exception returns its message, while
        /// Soften_ReducaoZ swallows it and can return the empty string.
        /// </summary>
        public static string Soften_Fechamentododia()
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_RelatorioFiscal_RZ("", "", 2, "    ");
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;

            
        }

        /// <summary>
        /// Makes no printer call: it passes 0 straight to Analisa_RetornoImpressora, so the result
        /// is that method's text for 0 and does not reflect the device's state.
        /// </summary>
        public static string Soften_VerificaLigado()
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = 0;
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Serie starts as 15 spaces and becomes the first 20 characters of the printer data buffer
        /// (capacity 110) when any text came back. If fewer than 20 characters come back, Substring
        /// throws and the exception is swallowed. Serie then stays blank, while the data call's
        /// message, already analysed, is still returned.
        /// </summary>
        public static string Soften_NumeroSerie(ref string Serie)
        {
            int aux = 0;
            string msg = "";
            try
            {
                Serie = "".PadLeft(15, ' ');
                StringBuilder tamanho = new StringBuilder(110, 110);
                aux = Epson.EPSON_Obter_Dados_Impressora(tamanho);
                msg = Epson.Analisa_RetornoImpressora(aux);
                if (tamanho.Length > 0)
                {
                    Serie = tamanho.ToString().Substring(0, 20);
                }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Sets ValorTotal to 18 spaces and returns the text for code 0 without reading anything
        /// from the printer.
        /// </summary>
        public static string Soften_GrandeTotal(ref string ValorTotal)
        {
            int aux = 0;
            string msg = "";
            try
            {
                ValorTotal = "".PadLeft(18, ' ');
                aux = 0;
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Prints the X reading. An exception is swallowed, so a throw before analysis returns the
        /// empty string that callers read as success.
        /// </summary>
        public static string Soften_LeituraX()
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_RelatorioFiscal_LeituraX();
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Exceptions are swallowed here, so a throw before the analysis returns the empty string,
        /// which callers read as success.
        /// </summary>
        public static string Soften_ReducaoZ()
        {
            int aux = 0;
            string msg = "";
            try
            {

                aux = Epson.EPSON_RelatorioFiscal_RZ("", "", 2, "    ");
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Opens a fiscal coupon with CPF as the only non-empty text argument. The counters are
        /// read only when the open produced an empty message. Characters 0–5 of the counters buffer
        /// go to Cupom and characters 42–47 go to CCF. The counters call's return code is not
        /// analysed, so msg remains the open's result.
        /// </summary>
        public static string Soften_AbreCupom(string CPF, ref string Cupom, ref string CCF)
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_Fiscal_Abrir_Cupom(CPF, "", "", "", 2);
                msg = Epson.Analisa_RetornoImpressora(aux);
                if (msg == "")
                {
                    aux = 0;
                    StringBuilder tamanho = new StringBuilder(100, 100);
                    aux = Epson.EPSON_Obter_Contadores(tamanho);
                    // Both outputs are blanked to six spaces before parsing, so an empty buffer
                    // leaves them blank. A buffer of 6 to 47 characters sets Cupom and then throws
                    // on CCF. That exception is swallowed, leaving Cupom filled and CCF blank.
                    Cupom = "".PadLeft(6, ' ');
                    CCF = "".PadLeft(6, ' ');
                    if (tamanho.Length > 0)
                    {
                        Cupom = tamanho.ToString().Substring(0, 6);
                        CCF = tamanho.ToString().Substring(42, 6);
                    }
                }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Sells one item and, if that succeeded, applies its per-item discount. Codigo is cut to
        /// 13 characters and Descricao to 29. Exceptions, including those from a null Codigo,
        /// Descricao or Aliquota, return their message.
        /// </summary>
        public static string Soften_VenderItem(string Codigo, string Descricao, string Aliquota, float Quantidade, float ValorUnitario,
            string Unidade, float VlDesconto)
        {
            int aux = 0;
            string msg = "";
            try
            {
                if (Codigo.Length > 13) Codigo = Codigo.Substring(0, 13);
                if (Descricao.Length > 29) Descricao = Descricao.Substring(0, 29);

                // A one-character rate is padded with a space, so "T" becomes "T ". After that
                // only 2- or 4-character rates pass. Anything else, including an empty string or a
                // 3-character "T18", is replaced by "F ".
                if (Aliquota.Length == 1) Aliquota = Aliquota.PadRight(2, ' ');

                if (Aliquota.Length != 4 && Aliquota.Length != 2) Aliquota = "F ";

                // Quantity goes as an integer with 3 implied decimals and unit price with 2, each
                // rounded by the format: 1.5 units becomes "01500" and 3.99 becomes "0399".
                // Unidade is passed unchanged.
                aux = Epson.EPSON_Fiscal_Vender_Item(Codigo, Descricao, string.Format("{0:00000}", (Quantidade * 1000f)), 3, Unidade, string.Format("{0:0000}", (ValorUnitario * 100f)), 2, Aliquota, 2);

                msg = Epson.Analisa_RetornoImpressora(aux);

                // An item sold with no message takes a discount above zero as a value discount,
                // with 2 implied decimals like the subtotal's.
                if (msg == "" && VlDesconto > 0)
                {
                    // The discount's message replaces the sale's, so a failed discount is reported
                    // even though the item was already registered.
                    aux = Epson.EPSON_Fiscal_Desconto_Acrescimo_Item(string.Format("{0:0000}", (VlDesconto * 100f)), 2, true, false);
                    msg = Epson.Analisa_RetornoImpressora(aux);
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }

        /// <summary>
        /// Cancels the most recent item of the open coupon; no item number is needed.
        /// </summary>
        public static string Soften_CancelaItemAnterior()
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_Fiscal_Cancelar_Ultimo_Item();
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// The item number is zero-padded to at least three digits: 7 becomes "007", while 1234
        /// stays "1234" because PadLeft never truncates.
        /// </summary>
        public static string Soften_CancelaItem(Int32 Item)
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_Fiscal_Cancelar_Item(Item.ToString().PadLeft(3, '0'));
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Applies a subtotal discount only when VlDesconto exceeds 0.01. For 0.01 or less no
        /// printer call is made and the empty string comes back. The amount goes in cents, so 5.5
        /// becomes "0550".
        /// </summary>
        public static string Soften_IniciaFechamentoCupom(Single VlDesconto)
        {
            int aux = 0;
            string msg = "";
            try
            {
                if (VlDesconto > 0.01)
                {
                    aux = Epson.EPSON_Fiscal_Desconto_Acrescimo_Subtotal(
                                        string.Format("{0:0000}", (VlDesconto * 100f)),
                                        2
                                        , true
                                        , false
                                        );
                    msg = Epson.Analisa_RetornoImpressora(aux);
                }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Registers one payment of ValorPago in cents, so 12.3 becomes "1230". The first argument
        /// is "1" and Forma is the fourth argument.
        /// </summary>
        public static string Soften_FormaPagamento(string Forma, Single ValorPago)
        {

            int aux = 0;
            string msg = "";
            try
            {

                aux = Epson.EPSON_Fiscal_Pagamento("1", string.Format("{0:0000}", (ValorPago * 100f)), 2, Forma, "");
                msg = Epson.Analisa_RetornoImpressora(aux);

            }
            catch
            {
            }
            return msg;


        }

        /// <summary>
        /// Prints Obs as the coupon's closing message and then closes the coupon, each in its own
        /// try block so the close is still attempted when the message step throws. Texts longer
        /// than 380 characters are cut to their first 379. A null Obs throws in both of the first
        /// two blocks, both throws are swallowed, and the close still runs.
        /// </summary>
        public static string Soften_FechaCupom(string Obs)
        {
            int aux = 0;
            string msg = "";
            try
            {
                try
                {
                    if (Obs.Length > 380) Obs = Obs.Substring(0, 379);
                }
                catch { }
                try
                {
                    aux = Epson.EPSON_Fiscal_Imprimir_MensagemEX(Obs.Trim());
                    msg = Epson.Analisa_RetornoImpressora(aux);
                }
                catch { }
                try
                {
                    aux = 0;
                    // The close's message overwrites the message step's, so a failure printing Obs
                    // is not reported when the close succeeds.
                    aux = Epson.EPSON_Fiscal_Fechar_Cupom(true , false);
                    msg = Epson.Analisa_RetornoImpressora(aux);
                }
                catch { }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Reads the counters first, so Cupom holds the number from before the cancellation, and
        /// then cancels the coupon. The counter call's return code is not analysed. If the counter
        /// buffer has 1 to 5 characters, Substring throws and the cancel call is skipped. With an
        /// empty buffer, Cupom stays six spaces and the cancel goes ahead.
        /// </summary>
        public static string Soften_CancelaCupom(ref string Cupom)
        {
            int aux = 0;
            string msg = "";
            try
            {
                Cupom = "".PadLeft(6, ' ');
                StringBuilder tamanho = new StringBuilder(100, 100);
                aux = Epson.EPSON_Obter_Contadores(tamanho);
                Cupom = "".PadLeft(6, ' ');
                if (tamanho.Length > 0)
                {
                    Cupom = tamanho.ToString().Substring(0, 6);
                }
                aux = 0;
                aux = Epson.EPSON_Fiscal_Cancelar_Cupom();
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Unlike the other counter readers, this one analyses the counters call and blanks Cupom
        /// whenever that call returned non-zero, even if the buffer held text. A buffer of 1 to 5
        /// characters throws before analysis, so msg stays empty and Cupom stays blank.
        /// </summary>
        public static string Soften_NumeroCupom(ref string Cupom)
        {
            int aux = 0;
            string msg = "";
            try
            {
                Cupom = "".PadLeft(6, ' ');
                aux = 0;
                StringBuilder tamanho = new StringBuilder(100, 100);
                aux = Epson.EPSON_Obter_Contadores(tamanho);
                if (tamanho.Length > 0)
                {
                    Cupom = tamanho.ToString().Substring(0, 6);
                }
                if (aux != 0) Cupom = "".PadLeft(6, ' ');
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Runs the three bound-coupon steps in order: open, print Texto as one line, close.
        /// Nothing is printed or closed if the open fails. Once the coupon is open, the close is
        /// always attempted, and its message is returned only when printing succeeded, so a print
        /// error takes precedence.
        /// </summary>
        public static string Soften_CupomVinculado(string Forma, ref string Texto)
        {
            int aux = 1;
            string msg = "";
            try
            {
                msg = Soften_AbreCupomVinculado(Forma);
                if (msg == "")
                {
                    msg = Soften_UsaCupomVinculado(Texto);
                    string fecha = Soften_FechaCupomVinculado();
                    if (msg == "")
                    {
                        msg = fecha;
                    }
                }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Opens the bound coupon with the fixed arguments "1", "1000", 2 and "1" on every call.
        /// </summary>
        public static string Soften_AbreCupomVinculado(string Forma)
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_NaoFiscal_Abrir_CCD("1", "1000", 2, "1");
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Prints Texto in a single call with no line ending added, unlike Soften_Gerencial, which
        /// appends CRLF to each line.
        /// </summary>
        public static string Soften_UsaCupomVinculado(string Texto)
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_NaoFiscal_Imprimir_Linha(Texto);
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Used by Soften_CupomVinculado after the print step, whatever that step returned.
        /// </summary>
        public static string Soften_FechaCupomVinculado()
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = 0;
                aux = Epson.EPSON_NaoFiscal_Fechar_CCD(true);
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Opens a management report, prints Texto line by line and closes it. StringReader splits
        /// on CR, LF or CRLF and each line is sent with CRLF appended, so "a\nb" prints two lines.
        /// Lines are printed even if the open failed. msg is overwritten per line, so an earlier
        /// failing line is hidden by a later success. A null Texto makes StringReader throw, which
        /// is swallowed after the open's message was set.
        /// </summary>
        public static string Soften_Gerencial(string Texto)
        {
            int aux = 1;
            string msg = "";
            try
            {
                int erro = 0;
                int erro2=0;
                aux = Epson.EPSON_NaoFiscal_Abrir_Relatorio_Gerencial("1");
                msg = Epson.Analisa_RetornoImpressora(aux);
                using (System.IO.StringReader reader = new System.IO.StringReader(Texto))
                {
                    string line;
                    // An empty Texto prints no lines, so erro stays 0 and the report is closed
                    // straight after opening.
                    while ((line = reader.ReadLine()) != null)
                    {
                        erro = Epson.EPSON_NaoFiscal_Imprimir_Linha(line + "\r\n");
                        msg = Epson.Analisa_RetornoImpressora(erro);
                    }
                }
                // The report is closed here only when the last printed line returned 0 (OK).
                // Otherwise it stays open for the caller.
                if (erro == 0)
                {
                    erro2 = 0;
                    erro2 = Epson.EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(true);
                    msg = Epson.Analisa_RetornoImpressora(erro2);
                }
                // The empty message is forced only when the open, the lines and the close all
                // returned 0.
                if (aux==0 && erro==0 && erro2==0)
                {
                    msg = "";
                }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Prints Texto as it is into a report opened elsewhere; no CRLF is added.
        /// </summary>
        public static string Soften_UsaGerencial(string Texto)
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_NaoFiscal_Imprimir_Linha(Texto);
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Closes a management report left open, such as one that Soften_Gerencial did not close
        /// because its last line failed.
        /// </summary>
        public static string Soften_FechaGerencial()
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = 0;
                aux = Epson.EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(true);
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Does nothing with the printer and always returns the empty string.
        /// Soften_CaixaSuprimento and Soften_CaixaSangria call it and ignore the result.
        /// </summary>
        public static string Soften_ResetaImpressora()
        {
            int aux = 0;
            string msg = "";
            return msg;
        }

        /// <summary>
        /// Opens the cash drawer through the printer and returns the analysed code.
        /// </summary>
        public static string Soften_Gaveta()
        {
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_Impressora_Abrir_Gaveta();
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
                
            }
            return msg;
        }

        /// <summary>
        /// Registers SaldoCaixa as change fund in cents, so 100 becomes "10000".
        /// Soften_Abertuadodia calls it for a positive opening balance.
        /// </summary>
        public static string Soften_CaixaSuprimento(Single SaldoCaixa, string FormaPagamento)
        {
            Soften_ResetaImpressora();
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_NaoFiscal_Fundo_Troco(string.Format("{0:0000}", (SaldoCaixa * 100f)), 2);
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Registers a withdrawal of SaldoCaixa in cents, formatted like the supply, so 0.75
        /// becomes "0075".
        /// </summary>
        public static string Soften_CaixaSangria(Single SaldoCaixa)
        {
            Soften_ResetaImpressora();
            int aux = 0;
            string msg = "";
            try
            {
                aux = Epson.EPSON_NaoFiscal_Sangria(string.Format("{0:0000}", (SaldoCaixa * 100f)), 2);
                msg = Epson.Analisa_RetornoImpressora(aux);
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Reports a zero total and the empty string without querying the printer.
        /// </summary>
        public static string Soften_CupomSubtotal(ref float TotalCupom)
        {
            TotalCupom = 0;
            string msg = "";
            return msg;
        }

        /// <summary>
        /// Returns the empty string without sending CPF, NOME or ENDERECO to the printer. A
        /// customer's CPF reaches the printer only through Soften_AbreCupom.
        /// </summary>
        public static string Soften_IdentificaConsumidor(string CPF, string NOME, string ENDERECO)
        {
            int aux = 0;
            string msg = "";
            return msg;
        }

        /// <summary>
        /// Prints Texto as a barcode inside a management report. The report is headed by 15 spaces
        /// and "APRESENTE NO CAIXA", followed by a blank line. The header and the barcode each run
        /// only if the previous step returned 0. The close's message replaces msg only when the
        /// earlier steps succeeded, so the first failure is what the caller sees.
        /// </summary>
        public static string Soften_CodigoBarra(string Texto)
        {
            int aux = 1;
            string msg = "";
            try
            {
                aux = Epson.EPSON_NaoFiscal_Abrir_Relatorio_Gerencial("1");
                msg = Epson.Analisa_RetornoImpressora(aux);
                if (aux == 0)
                {
                    aux = Epson.EPSON_NaoFiscal_Imprimir_Linha("".PadLeft(15, ' ') + "APRESENTE NO CAIXA\r\n\r\n");
                    msg = Epson.Analisa_RetornoImpressora(aux);
                    if (aux == 0)
                    {
                        // CODE128 (73, as in ESC/POS), 50 dots high, width 2, the number below the bars.
                        aux = Epson.EPSON_NaoFiscal_Imprimir_Codigo_Barras(73, 50, 2, 2, 0, Texto);
                        msg = Epson.Analisa_RetornoImpressora(aux);
                    }
                    // The close is attempted whenever the report opened, even after a failed
                    // header or barcode.
                    int fecha = Epson.EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(true);
                    if (aux == 0)
                    {
                        msg = Epson.Analisa_RetornoImpressora(fecha);
                    }
                }
            }
            catch
            {
            }
            return msg;
        }

        /// <summary>
        /// Fills the ref fields of a reduction record from six printer queries, each in its own try
        /// block: last-reduction data, gross sales, printer data, basic-software version, ECF
        /// number and user data. It then derives net sales and the initial grand total. msg is
        /// never assigned, so the empty string comes back every time. A block that throws is
        /// skipped, leaving the fields it had not yet set with the values the caller passed in.
        /// </summary>
        public static string Soften_DadosReducao(ref string Campo, ref string DTMOVIMENTO, ref string CRZ, ref string COO, ref string CRO, ref string DTEMISSAO, ref string HREMISSAO, ref string VENDABRUTA, ref string VENDACANCELADA, ref string VENDALIQUIDA, ref string CCF, ref string GRG, ref string GNF, ref string GTINICIAL, ref string GTFINAL, ref string VENDAF, ref string VENDAI, ref string VENDAN, ref string ALIQ1, ref string ALIQ2, ref string ALIQ3,
            ref string ALIQ4, ref string ALIQ5, ref string ALIQ6, ref string ALIQ7, ref string ALIQ8, ref string ALIQ9, ref string ALIQ10, ref string ALIQ11, ref string ALIQ12, ref string ALIQ13, ref string ALIQ14, ref string ALIQ15, ref string ALIQ16, ref string VENDAALIQ1, ref string VENDAALIQ2, ref string VENDAALIQ3, ref string VENDAALIQ4, ref string VENDAALIQ5, 
            ref string VENDAALIQ6, ref string VENDAALIQ7, ref string VENDAALIQ8, ref string VENDAALIQ9, ref string VENDAALIQ10, ref string VENDAALIQ11, ref string VENDAALIQ12, ref string VENDAALIQ13, ref string VENDAALIQ14, ref string VENDAALIQ15, 
            ref string VENDAALIQ16, ref string NFABRICACAO, ref string MFADICIONAL, ref string TIPOECF, ref string MARCAECF, ref string MODELOECF, ref string VERSAOSB, 
            ref string DATASB, ref string HORASB, ref string NSEQUENCIAECF, ref string CNPJUSUARIO, ref string IEUSUARIO, ref string NUSUARIO)
        {
            int aux = 0;
            string msg = "";
            decimal VendaBruta;
            decimal VendaLiquida;
            decimal VendaSTotalizador;
            decimal GTInicial;
            decimal VendaCancelamento;
            try
            {
                string teste = new string(' ', 2);
                // NUSUARIO is always "01"; it is not read from the printer.
                NUSUARIO = "01";
            }
            catch
            {
            }
            try
            {
                // The reply is left-padded with '0' to 1167 characters before every Substring, so
                // a short reply never throws. The fixed offsets line up with the fields only when
                // the printer returns all 1167 characters.
                string ultima = new string(' ', 1167);
                StringBuilder tamanho = new StringBuilder(1167);
                aux = Epson.EPSON_Obter_Dados_Ultima_RZ(tamanho);
                ultima = tamanho.ToString();
                CRZ = ultima.PadLeft(1167, '0').Substring(26, 6);                   //26    6   CRZ
                COO = ultima.PadLeft(1167, '0').Substring(20, 6);                   //20    6   COO
                CRO = ultima.PadLeft(1167, '0').Substring(32, 6);                   //32    6   CRO
                CCF = ultima.PadLeft(1167, '0').Substring(62, 6);                   //62    6   CCF
                GRG = ultima.PadLeft(1167, '0').Substring(56, 6);                   //56    6   GRG
                GNF = ultima.PadLeft(1167, '0').Substring(38, 6);                   //38    6   GNF
                // DTMOVIMENTO reorders the last eight characters: the four at 1163, then the two
                // at 1161, then the two at 1159, so "AABBCCCC" becomes "CCCCBBAA".
                DTMOVIMENTO = ultima.PadLeft(1167, '0').Substring(1163, 4) + ultima.PadLeft(1167, '0').Substring(1161, 2) + ultima.PadLeft(1167, '0').Substring(1159, 2);
                VENDACANCELADA = ultima.PadLeft(1167, '0').Substring(104, 17);   //104   17  Cancelamento
                GTFINAL = ultima.PadLeft(1167, '0').Substring(86, 18);           //86    18  GT Final
                // The sixteen rate codes are consecutive 5-character fields starting at 257, so
                // ALIQn starts at 257 + 5·(n−1); ALIQ16 starts at 332.
                ALIQ1 = ultima.PadLeft(1167, '0').Substring(257, 5);                 // 257 5
                ALIQ2 = ultima.PadLeft(1167, '0').Substring(262, 5);                 // 262 5
                ALIQ3 = ultima.PadLeft(1167, '0').Substring(267, 5);                 // 267 5
                ALIQ4 = ultima.PadLeft(1167, '0').Substring(272, 5);                 // 272 5
                ALIQ5 = ultima.PadLeft(1167, '0').Substring(277, 5);                 // 277 5
                ALIQ6 = ultima.PadLeft(1167, '0').Substring(282, 5);                 // 282 5
                ALIQ7 = ultima.PadLeft(1167, '0').Substring(287, 5);                 // 287 5
                ALIQ8 = ultima.PadLeft(1167, '0').Substring(292, 5);                 // 292 5
                ALIQ9 = ultima.PadLeft(1167, '0').Substring(297, 5);                 // 297 5
                ALIQ10 = ultima.PadLeft(1167, '0').Substring(302, 5);                // 302 5
                ALIQ11 = ultima.PadLeft(1167, '0').Substring(307, 5);                // 307 5
                ALIQ12 = ultima.PadLeft(1167, '0').Substring(312, 5);                // 312 5
                ALIQ13 = ultima.PadLeft(1167, '0').Substring(317, 5);                // 317 5
                ALIQ14 = ultima.PadLeft(1167, '0').Substring(322, 5);                // 322 5
                ALIQ15 = ultima.PadLeft(1167, '0').Substring(327, 5);                // 327 5
                ALIQ16 = ultima.PadLeft(1167, '0').Substring(332, 5);                // 332 5
                // The matching sales totals are consecutive 17-character fields from 383, so
                // VENDAALIQn starts at 383 + 17·(n−1); VENDAALIQ16 starts at 638.
                VENDAALIQ1 = ultima.PadLeft(1167, '0').Substring(383, 17);
                VENDAALIQ2 = ultima.PadLeft(1167, '0').Substring(400, 17);
                VENDAALIQ3 = ultima.PadLeft(1167, '0').Substring(417, 17);
                VENDAALIQ4 = ultima.PadLeft(1167, '0').Substring(434, 17);
                VENDAALIQ5 = ultima.PadLeft(1167, '0').Substring(451, 17);
                VENDAALIQ6 = ultima.PadLeft(1167, '0').Substring(468, 17);
                VENDAALIQ7 = ultima.PadLeft(1167, '0').Substring(485, 17);
                VENDAALIQ8 = ultima.PadLeft(1167, '0').Substring(502, 17);
                VENDAALIQ9 = ultima.PadLeft(1167, '0').Substring(519, 17);
                VENDAALIQ10 = ultima.PadLeft(1167, '0').Substring(536, 17);
                VENDAALIQ11 = ultima.PadLeft(1167, '0').Substring(553, 17);
                VENDAALIQ12 = ultima.PadLeft(1167, '0').Substring(570, 17);
                VENDAALIQ13 = ultima.PadLeft(1167, '0').Substring(587, 17);
                VENDAALIQ14 = ultima.PadLeft(1167, '0').Substring(604, 17);
                VENDAALIQ15 = ultima.PadLeft(1167, '0').Substring(621, 17);
                VENDAALIQ16 = ultima.PadLeft(1167, '0').Substring(638, 17);
                // DTEMISSAO takes the first eight characters in the order 4–7, 2–3, 0–1, the same
                // reordering as DTMOVIMENTO. HREMISSAO is the six characters after them.
                DTEMISSAO = ultima.PadLeft(1166, '0').Substring(4, 4) + ultima.PadLeft(1167, '0').Substring(2, 2) + ultima.PadLeft(1167, '0').Substring(0, 2);
                HREMISSAO = ultima.PadLeft(1167, '0').Substring(8, 6);
                // Each of the sixteen switches moves a slot whose code starts with "F ", "I " or
                // "N " into VENDAF, VENDAI or VENDAN. It then clears that slot to 17 zeros and a
                // 4-space code. If two slots share one of these codes, the later slot overwrites
                // the earlier total. Slots with other codes are kept, and if no slot matches,
                // VENDAF, VENDAI and VENDAN keep the caller's values.
                switch (ALIQ1.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ1;
                        VENDAALIQ1 = "".PadRight(17, '0');
                        ALIQ1 = "".PadRight(4, ' ');
                        break;
                        case "I ":
                        VENDAI = VENDAALIQ1;
                        VENDAALIQ1 = "".PadRight(17, '0');
                        ALIQ1 = "".PadRight(4, ' ');
                        break;
                        case "N ":
                        VENDAN = VENDAALIQ1;
                        VENDAALIQ1 = "".PadRight(17, '0');
                        ALIQ1 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ2.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ2;
                        VENDAALIQ2 = "".PadRight(17, '0');
                        ALIQ2 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ2;
                        VENDAALIQ2 = "".PadRight(17, '0');
                        ALIQ2 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ2;
                        VENDAALIQ2 = "".PadRight(17, '0');
                        ALIQ2 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ3.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ3;
                        VENDAALIQ3 = "".PadRight(17, '0');
                        ALIQ3 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ3;
                        VENDAALIQ3 = "".PadRight(17, '0');
                        ALIQ3 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ3;
                        VENDAALIQ3 = "".PadRight(17, '0');
                        ALIQ3 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ4.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ4;
                        VENDAALIQ4 = "".PadRight(17, '0');
                        ALIQ4 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ4;
                        VENDAALIQ4 = "".PadRight(17, '0');
                        ALIQ4 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ4;
                        VENDAALIQ4 = "".PadRight(17, '0');
                        ALIQ4 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ5.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ5;
                        VENDAALIQ5 = "".PadRight(17, '0');
                        ALIQ5 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ5;
                        VENDAALIQ5 = "".PadRight(17, '0');
                        ALIQ5 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ5;
                        VENDAALIQ5 = "".PadRight(17, '0');
                        ALIQ5 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ6.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ6;
                        VENDAALIQ6 = "".PadRight(17, '0');
                        ALIQ6 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ6;
                        VENDAALIQ6 = "".PadRight(17, '0');
                        ALIQ6 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ6;
                        VENDAALIQ6 = "".PadRight(17, '0');
                        ALIQ6 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ7.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ7;
                        VENDAALIQ7 = "".PadRight(17, '0');
                        ALIQ7 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ7;
                        VENDAALIQ7 = "".PadRight(17, '0');
                        ALIQ7 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ7;
                        VENDAALIQ7 = "".PadRight(17, '0');
                        ALIQ7 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ8.Substring(0, 2))
                {
                    case "F ":
                       VENDAF = VENDAALIQ8;
                        VENDAALIQ8 = "".PadRight(17, '0');
                        ALIQ8 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ8;
                        VENDAALIQ8 = "".PadRight(17, '0');
                        ALIQ8 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ8;
                        VENDAALIQ8 = "".PadRight(17, '0');
                        ALIQ8 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ9.Substring(0, 2))
                {
                    case "F ":
                       VENDAF = VENDAALIQ9;
                        VENDAALIQ9 = "".PadRight(17, '0');
                        ALIQ9 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ9;
                        VENDAALIQ9 = "".PadRight(17, '0');
                        ALIQ9 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ9;
                        VENDAALIQ9 = "".PadRight(17, '0');
                        ALIQ9 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ10.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ10;
                        VENDAALIQ10 = "".PadRight(17, '0');
                        ALIQ10 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ10;
                        VENDAALIQ10 = "".PadRight(17, '0');
                        ALIQ10 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ10;
                        VENDAALIQ10 = "".PadRight(17, '0');
                        ALIQ10 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ11.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ11;
                        VENDAALIQ11 = "".PadRight(17, '0');
                        ALIQ11 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ11;
                        VENDAALIQ11 = "".PadRight(17, '0');
                        ALIQ11 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ11;
                        VENDAALIQ11 = "".PadRight(17, '0');
                        ALIQ11 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ12.Substring(0, 2))
                {
                    case "F ":
                       VENDAF = VENDAALIQ12;
                        VENDAALIQ12 = "".PadRight(17, '0');
                        ALIQ12 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ12;
                        VENDAALIQ12 = "".PadRight(17, '0');
                        ALIQ12 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ12;
                        VENDAALIQ12 = "".PadRight(17, '0');
                        ALIQ12 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ13.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ13;
                        VENDAALIQ13 = "".PadRight(17, '0');
                        ALIQ13 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ13;
                        VENDAALIQ13 = "".PadRight(17, '0');
                        ALIQ13 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ13;
                        VENDAALIQ13 = "".PadRight(17, '0');
                        ALIQ13 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ14.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ14;
                        VENDAALIQ14 = "".PadRight(17, '0');
                        ALIQ14 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ14;
                        VENDAALIQ14 = "".PadRight(17, '0');
                        ALIQ14 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ14;
                        VENDAALIQ14 = "".PadRight(17, '0');
                        ALIQ14 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ15.Substring(0, 2))
                {
                    case "F ":
                        VENDAF = VENDAALIQ15;
                        VENDAALIQ15 = "".PadRight(17, '0');
                        ALIQ15 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ15;
                        VENDAALIQ15 = "".PadRight(17, '0');
                        ALIQ15 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ15;
                        VENDAALIQ15 = "".PadRight(17, '0');
                        ALIQ15 = "".PadRight(4, ' ');
                        break;
                }
                switch (ALIQ16.Substring(0, 2))
                {
                    case "F ":
                       VENDAF = VENDAALIQ16;
                        VENDAALIQ16 = "".PadRight(17, '0');
                        ALIQ16 = "".PadRight(4, ' ');
                        break;
                    case "I ":
                        VENDAI = VENDAALIQ16;
                        VENDAALIQ16 = "".PadRight(17, '0');
                        ALIQ16 = "".PadRight(4, ' ');
                        break;
                    case "N ":
                        VENDAN = VENDAALIQ16;
                        VENDAALIQ16 = "".PadRight(17, '0');
                        ALIQ16 = "".PadRight(4, ' ');
                        break;
                }
                // Each code is cut to its last four characters after every 'S' is turned into a
                // space: "T1800" becomes "1800" and "S0700" becomes "0700". A cleared 4-space code
                // stays 4 spaces because PadLeft first makes it 5.
                ALIQ1 = ALIQ1.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ2 = ALIQ2.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ3 = ALIQ3.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ4 = ALIQ4.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ5 = ALIQ5.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ6 = ALIQ6.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ7 = ALIQ7.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ8 = ALIQ8.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ9 = ALIQ9.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ10 = ALIQ10.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ11 = ALIQ11.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ12 = ALIQ12.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ13 = ALIQ13.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ14 = ALIQ14.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ15 = ALIQ15.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                ALIQ16 = ALIQ16.PadLeft(5, ' ').Replace('S', ' ').Substring(1, 4);
                // Campo gets the raw reply without the zero padding used for slicing.
                Campo = ultima.ToString();
            }
            catch
            {
            }
            try
            {
                StringBuilder tamanho = new StringBuilder(15);

                StringBuilder tamanho2 = new StringBuilder(15);
                // Only the second buffer is used. It is zero-padded on the left to 15 characters
                // and, if longer, cut to its first 15.
                aux = Epson.EPSON_Obter_Venda_Bruta(tamanho, tamanho2);
                VENDABRUTA = tamanho2.ToString().PadLeft(15, '0').Substring(0, 15);
            }
            catch
            {
            }
            try
            {
                string configura = new string(' ', 108);
                StringBuilder tamanho = new StringBuilder(108);
                aux = Epson.EPSON_Obter_Dados_Impressora(tamanho);
                configura = tamanho.ToString();
                // A short reply is space-filled to 108 characters. Each 20-character field is
                // trimmed and re-padded to 20, except TIPOECF, which is padded to 7 only, so a
                // longer type keeps its trimmed length of up to 20.
                NFABRICACAO = configura.PadRight(108, ' ').Substring(0, 20).Trim().PadRight(20, ' ');   // 00 20 | N.FAB
                MARCAECF = configura.PadRight(108, ' ').Substring(40, 20).Trim().PadRight(20, ' ');  //40 20 | MARCA
                MODELOECF = configura.PadRight(108, ' ').Substring(60, 20).Trim().PadRight(20, ' ');  //60 20 | MODELO
                TIPOECF = configura.PadRight(108, ' ').Substring(80, 20).Trim().PadRight(7, ' ');    //80 20 | TIPOECF
            }
            catch
            {
            }
            try
            {
                string Data = new string(' ', 7);
                string Hora = new string(' ', 9);
                string Versao = new string(' ', 9);
                StringBuilder tamanho0 = new StringBuilder(7);
                StringBuilder tamanho1 = new StringBuilder(9);
                StringBuilder tamanho2 = new StringBuilder(9);
                int retorno = 0;
                // The first buffer goes to VERSAOSB, the second to DATASB and the third to HORASB.
                // DATASB reorders characters 4–7, 2–3, 0–1 and needs at least 8 characters in the
                // second buffer. With fewer, Substring throws and DATASB, HORASB, VERSAOSB and
                // MFADICIONAL keep the caller's values.
                retorno = Epson.EPSON_Obter_Versao_SWBasicoEX(tamanho2,tamanho1,tamanho0);
                Hora = tamanho1.ToString();
                Data = tamanho0.ToString();
                Versao = tamanho2.ToString();
                DATASB = Hora.PadLeft(6, '0').Substring(4, 4) + Hora.PadLeft(6, '0').Substring(2, 2) + Hora.PadLeft(6, '0').Substring(0, 2);          //00 DATASB
                HORASB = Data.PadLeft(6, '0').Substring(0, 6);                        //00 HORASB
                VERSAOSB = Versao.PadRight(9, ' ').Substring(0, 8);                   //00 VERSAOSB
                // MFADICIONAL is always a single space once the version block completes.
                MFADICIONAL = " ";
            }
            catch
            {
            }
            try
            {
                StringBuilder tamanho = new StringBuilder(7);
                aux = Epson.EPSON_Obter_Numero_ECF_Loja(tamanho);
                // The number is zero-padded on the left to 7 characters and its first three kept,
                // so "1234567" gives "123".
                NSEQUENCIAECF = tamanho.ToString().PadLeft(7, '0').Substring(0, 3);
            }
            catch
            {
            }
            try
            {
                StringBuilder tamanho = new StringBuilder(48);
                aux = Epson.EPSON_Obter_Dados_Usuario(tamanho);
                // A short reply is zero-filled on the right to 48 characters. CNPJUSUARIO is the
                // first 18 characters with '.', '-' and '/' removed and spaces turned into '0',
                // padded left to 14, so "11.222.333/4444-55" becomes "11222333444455". IEUSUARIO
                // is the next 15 characters stripped the same way, trimmed and padded right to 14
                // without truncation.
                CNPJUSUARIO = tamanho.ToString().PadRight(48, '0').Substring(0, 18).Replace(".", "").Replace("-", "").Replace("/", "").Replace(" ", "0").PadLeft(14, '0');
                IEUSUARIO = tamanho.ToString().PadRight(48, '0').Substring(18, 15).Replace(".", "").Replace("-", "").Replace("/", "").Trim().PadRight(14, ' ');
            }
            catch
            {
            }
            // These defaults stand when the guards below skip a calculation.
            VENDALIQUIDA = "".PadLeft(14, '0');
            GTINICIAL = "".PadLeft(18, '0');
            VendaBruta = 0;
            VendaLiquida = 0;
            VendaSTotalizador = 0;
            GTInicial = 0;
            VendaCancelamento = 0;

            // Despite the local names, VendaBruta holds GTFINAL and VendaLiquida holds VENDABRUTA.
            // A field that fails to parse counts as 0. Each value is read as cents and divided by
            // 100.
            decimal.TryParse(GTFINAL.Trim(), out VendaBruta);
            decimal.TryParse(VENDABRUTA.Trim(), out VendaLiquida);
            decimal.TryParse(VENDACANCELADA, out VendaCancelamento);

            VendaBruta = VendaBruta / 100;
            VendaLiquida = VendaLiquida / 100;
            VendaCancelamento = VendaCancelamento / 100;

            // Worked example: GTFINAL 150000 and VENDABRUTA 20000 give 1500.00 − 200.00 = 1300.00,
            // back to cents 130000, so GTINICIAL is "000000000000130000". Without a positive grand
            // total, GTINICIAL stays 18 zeros.
            if (VendaBruta > 0 && VendaLiquida >= 0)
            {
                GTInicial = VendaBruta - VendaLiquida;
                GTInicial = (GTInicial * 100);
                GTInicial = Math.Truncate(GTInicial);
            }

            // With VENDABRUTA 20000 and VENDACANCELADA 1500, 200.00 − 15.00 = 185.00, giving
            // VENDALIQUIDA "00000000018500". Without positive gross sales, it stays 14 zeros.
            if (VendaLiquida > 0 && VendaCancelamento>=0)
            {
                VendaSTotalizador = VendaLiquida - VendaCancelamento;
                VendaSTotalizador = (VendaSTotalizador * 100);
                VendaSTotalizador = Math.Truncate(VendaSTotalizador);
            }
            // PadLeft never truncates, so a value wider than 14 or 18 characters keeps its full
            // length.
            VENDALIQUIDA = VendaSTotalizador.ToString().PadLeft(14, '0');
            GTINICIAL = GTInicial.ToString().PadLeft(18, '0');

            return msg;
        }

        #endregion

    }
}
