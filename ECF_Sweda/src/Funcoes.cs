/*
 * Wraps the printer calls exposed by the Sweda class in static methods that each return a status
 * string instead of an integer code. Each wrapper makes one or a few Sweda calls. A code other
 * than Sweda.SUCESSO is turned into text by Analisa_iRetorno, and otherwise the text comes from
 * Analisa_RetornoImpressora; callers read an empty string as success. Values the device reports
 * come back through ref arguments, read out of StringBuilder buffers that are filled by the call.
 * The class holds no state of its own, so callers must invoke the coupon, linked-receipt and
 * management-report steps in the order the device expects. Soften_DadosReducao gathers the last
 * reduction record and device identity into many ref strings by slicing fixed offsets, then
 * derives net sales and the opening grand total.
 */
using System;
using System.Text;
using System.IO;

namespace ECF_Sweda
{
    /// <summary>
    /// Every wrapper returns "" on success, or the text from Analisa_iRetorno or
    /// Analisa_RetornoImpressora on failure. Opening the port, closing the day and selling an item
    /// return the message of an exception. Other exceptions are swallowed, and the last message
    /// reached is returned, so callers must test for "" rather than catch.
    /// </summary>
    public class Funcoes
    {
        /// <summary>
        /// Even when the port opens with a success code, the printer status text is still returned,
        /// so a device that connects but reports a fault yields a non-empty string.
        /// </summary>
        public static string Soften_AbreComunicacao(int COM)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = Sweda.ECF_AbrePortaSerial();
                // This is the pattern every single-step wrapper follows. A failure code is
                // translated by Analisa_iRetorno. A success code still goes through
                // Analisa_RetornoImpressora, and that text is what decides whether the caller sees
                // success.
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch (Exception ex)
            {
                sRetorno = ex.Message;
            }
            return sRetorno;
        }
        /// <summary>
        /// Runs the opening of the day with the starting cash amount, and passes the payment method
        /// name through unchanged.
        /// </summary>
        public static string Soften_Abertuadodia(float SaldoCaixa, string FormaPagamento)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // The amount is formatted with at least two integer digits and two decimals, using
                // the current culture's separator. With '.' as separator, 5.5 becomes "05.50" and
                // 1234.5 becomes "1234.50"; a comma culture gives "05,50".
                iRetorno = Sweda.ECF_AberturaDoDia(String.Format("{0:00.00}", SaldoCaixa), FormaPagamento);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        public static string Soften_ReducaoZPendente(ref bool Pendente)
        {
            Pendente = false;
            Pendente = true;
            string sRetorno = "";

            return sRetorno;
        }
        /// <summary>
        /// Closes the day through ECF_FechamentoDoDia, which takes no arguments, so the reported
        /// status is the only result.
        /// </summary>
        public static string Soften_Fechamentododia()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = Sweda.ECF_FechamentoDoDia();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch (Exception ex)
            {
                sRetorno = ex.Message;
            }
            return sRetorno;
        }
        /// <summary>
        /// There is no boolean result: a caller tells a responding printer from a silent one only
        /// by whether the returned text is empty.
        /// </summary>
        public static string Soften_VerificaLigado()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = Sweda.ECF_VerificaImpressoraLigada();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        /// <summary>
        /// Reads the serial number through a buffer of 15 spaces. Serie takes the buffer content
        /// whatever code the call returns, so check the returned text before trusting Serie.
        /// </summary>
        public static string Soften_NumeroSerie(ref string Serie)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // Serie is blanked before the call, so an exception thrown by the call leaves 15
                // spaces in it rather than the caller's earlier value.
                Serie = "".PadLeft(15, ' ');
                StringBuilder szSerie = new StringBuilder("               ");
                iRetorno = Sweda.ECF_NumeroSerie(szSerie);
                Serie = szSerie.ToString();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        /// <summary>
        /// Reads the grand total the same way as Soften_NumeroSerie, but through an 18-character
        /// buffer. The text is handed back as the device wrote it, without parsing.
        /// </summary>
        public static string Soften_GrandeTotal(ref string ValorTotal)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // ValorTotal is set to 18 spaces before the call, so an exception leaves blanks in
                // it instead of a stale total.
                ValorTotal = "".PadLeft(18, ' ');
                StringBuilder szGT = new StringBuilder("                  ");
                iRetorno = Sweda.ECF_GrandeTotal(szGT);
                ValorTotal = szGT.ToString();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        /// <summary>
        /// Calls ECF_LeituraX, which takes no input; only the status text comes back.
        /// </summary>
        public static string Soften_LeituraX()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = Sweda.ECF_LeituraX();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        public static string Soften_ReducaoZ()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // Both arguments of ECF_ReducaoZ are passed as empty strings.
                iRetorno = Sweda.ECF_ReducaoZ("","");
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        /// <summary>
        /// Opens a fiscal coupon for the given CPF. When the opening succeeds, it also reads the
        /// COO and CCF counters back into Cupom and CCF as 6-character strings. On a failure, those
        /// ref arguments keep the caller's values.
        /// </summary>
        public static string Soften_AbreCupom(string CPF, ref string Cupom, ref string CCF)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = Sweda.ECF_AbreCupom(CPF);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                    // Both counters are read only when the status text is empty; any non-empty
                    // status skips both reads.
                    if (sRetorno == "")
                    {
                        iRetorno = 0;
                        // Each target is blanked to 6 spaces before its read, so an exception in
                        // the read leaves blanks. The codes of the two reads go into iRetorno but
                        // are never turned into text, so the returned string reflects only the
                        // opening.
                        Cupom = "".PadLeft(6, ' ');
                        StringBuilder szCoupomFiscal = new StringBuilder("      ");
                        iRetorno = Sweda.ECF_RetornaCOO(szCoupomFiscal);
                        Cupom = szCoupomFiscal.ToString();

                        CCF = "".PadLeft(6, ' ');
                        StringBuilder szCCF = new StringBuilder("      ");
                        iRetorno = Sweda.ECF_ContadorCupomFiscalMFD(szCCF);
                        CCF = szCCF.ToString();
                    }
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        /// <summary>
        /// Sells one item by department, clipping the code to 13 characters and the description to
        /// 29. A null Codigo, Descricao or Aliquota throws before the device is called, and that
        /// exception's message is returned.
        /// </summary>
        public static string Soften_VenderItem(String Codigo, String Descricao, String Aliquota, float Quantidade, float ValorUnitario, String Unidade, float VlDesconto)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                if (Codigo.Length > 13) Codigo = Codigo.Substring(0, 13);
                if (Descricao.Length > 29) Descricao = Descricao.Substring(0, 29);
                // Aliquota is kept only when it is 4 or 2 characters long. Any other length, such
                // as a 3-character value or an empty string, is replaced by "FF".
                if (Aliquota.Length != 4 &&
                    Aliquota.Length != 2)
                    Aliquota = "FF";
                // Unit price and quantity get three decimals and the discount gets two, each with
                // at least two integer digits in the current culture. With '.' as separator, a
                // price of 2.5 becomes "02.500", a quantity of 1 becomes "01.000", and a discount
                // of 0 becomes "00.00". The sixth argument is the fixed text "00,00" and the
                // eighth is empty.
                iRetorno = Sweda.ECF_VendeItemDepartamento(Codigo, Descricao, Aliquota, String.Format("{0:00.000}", ValorUnitario), String.Format("{0:00.000}", Quantidade), "00,00", String.Format("{0:00.00}", VlDesconto), "", Unidade);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch (Exception ex)
            {
                sRetorno = ex.Message;
            }
            return sRetorno;
        }



        /// <summary>
        /// Calls ECF_CancelaItemAnterior with no arguments; unlike Soften_CancelaItem, it names no
        /// item number.
        /// </summary>
        public static string Soften_CancelaItemAnterior()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = Sweda.ECF_CancelaItemAnterior();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_CancelaItem(int Item)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // The item number is zero-padded to three digits: 7 becomes "007" and 42 becomes
                // "042". Numbers of 1000 or more keep all their digits, e.g. 1234 stays "1234".
                iRetorno = Sweda.ECF_CancelaItemGenerico(Item.ToString().PadLeft(3, '0'));
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_IniciaFechamentoCupom(float VlDesconto)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // The fixed texts "D" and "$" fill the first two arguments, and the discount
                // follows with two decimals. For example, 3 becomes "03.00", and a discount of 0
                // still sends "00.00".
                iRetorno = Sweda.ECF_IniciaFechamentoCupom("D","$", String.Format("{0:00.00}", VlDesconto));
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_FormaPagamento(string Forma, float ValorPago)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // Registers a single payment under the method name Forma, with the amount
                // formatted to two decimals (12.5 becomes "12.50"). Several payment methods need
                // one call each.
                iRetorno = Sweda.ECF_EfetuaFormaPagamento(Forma, String.Format("{0:00.00}", ValorPago));
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_FechaCupom(string Obs)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // The closing text is cut at 320 characters, so a 400-character Obs loses its last
                // 80. A null Obs throws here, before any device call, and the method returns "".
                if (Obs.Length > 320)
                    Obs = Obs.Substring(0, 320);
                iRetorno = Sweda.ECF_TerminaFechamentoCupom(Obs);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        /// <summary>
        /// Reads the current COO into Cupom before cancelling, so Cupom holds the counter as it
        /// stood just before the cancel. The code of that read is overwritten by the cancel call
        /// and is never reported.
        /// </summary>
        public static string Soften_CancelaCupom(ref string Cupom)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                Cupom = "".PadLeft(6, ' ');
                StringBuilder szCoupomFiscal = new StringBuilder("      ");
                iRetorno = Sweda.ECF_RetornaCOO(szCoupomFiscal);
                Cupom = szCoupomFiscal.ToString();

                iRetorno = 0;
                iRetorno = Sweda.ECF_CancelaCupom();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_NumeroCupom(ref string Cupom)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                Cupom = "".PadLeft(6, ' ');
                StringBuilder szCoupomFiscal = new StringBuilder("      ");
                iRetorno = Sweda.ECF_RetornaCOO(szCoupomFiscal);
                Cupom = szCoupomFiscal.ToString();

                // On a failure code, Cupom is reset to 6 spaces so that partial buffer content is
                // not handed back; on success it holds what the call wrote.
                if (iRetorno != Sweda.SUCESSO)
                    Cupom = "".PadLeft(6, ' ');
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        /// <summary>
        /// Opens a linked non-fiscal receipt for payment method Forma, prints Texto and closes it,
        /// all in one call. iControle starts at SUCESSO and is set to 0 at a failing step. At the
        /// end, it picks the result: "" if it is still SUCESSO, otherwise the last error text
        /// reached.
        /// </summary>
        public static string Soften_CupomVinculado(string Forma, ref string Texto)
        {
            int iControle = Sweda.SUCESSO;
            string sRetorno = "";
            try
            {
                Int32 iRetorno = 0;
                iRetorno = Sweda.ECF_AbreComprovanteNaoFiscalVinculado(Forma, "", "");
                if (iRetorno != Sweda.SUCESSO)
                {
                    iControle = 0;
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                    // A success code with non-empty status text still counts as a failure.
                    // iRetorno and iControle are set to 0 so the printing below is skipped, which
                    // relies on 0 differing from SUCESSO.
                    if (sRetorno != "")
                    {
                        iRetorno = 0;
                        iControle = 0;
                    }
                }

                Int32 iRetornoTexto = 0;
                // Printing and closing run only when the opening succeeded; otherwise nothing else
                // is sent and the opening error is returned.
                if (iRetorno == Sweda.SUCESSO)
                {
                    // Text longer than 480 characters is sent in two parts: the first 480, then
                    // everything after. A 700-character text goes out as 480 and then 220
                    // characters. Text beyond 960 characters still goes entirely in the second
                    // part, since no further split is made.
                    if (Texto.Length > 480)
                    {
                        iRetornoTexto = Sweda.ECF_UsaComprovanteNaoFiscalVinculado(Texto.Substring(0, 480));
                        if (iRetornoTexto != Sweda.SUCESSO)
                        {
                            iControle = 0;
                            sRetorno = Sweda.Analisa_iRetorno(iRetornoTexto);
                        }
                        else
                        {
                            sRetorno = Sweda.Analisa_RetornoImpressora();
                            // A non-empty status after the first part does not stop the second
                            // part; only a failure code on either part clears iControle.
                            if (sRetorno != "")
                                iRetornoTexto = 0;
                        }
                        // The second part is sent whatever the first part returned.
                        iRetornoTexto = Sweda.ECF_UsaComprovanteNaoFiscalVinculado(Texto.Substring(480));
                        if (iRetornoTexto != Sweda.SUCESSO)
                        {
                            iControle = 0;
                            sRetorno = Sweda.Analisa_iRetorno(iRetornoTexto);
                        }
                        else if (iControle == Sweda.SUCESSO)
                        {
                            // Status text after the second part is read only while no earlier step
                            // has failed, so an earlier error message is not overwritten by it.
                            sRetorno = Sweda.Analisa_RetornoImpressora();
                        }
                    }
                    else
                    {
                        iRetornoTexto = Sweda.ECF_UsaComprovanteNaoFiscalVinculado(Texto);
                        if (iRetornoTexto != Sweda.SUCESSO)
                        {
                            iControle = 0;
                            sRetorno = Sweda.Analisa_iRetorno(iRetornoTexto);
                        }
                        else
                        {
                            sRetorno = Sweda.Analisa_RetornoImpressora();
                        }
                    }
                    iRetornoTexto = 0;
                    // Closing is attempted whenever the opening succeeded, including after a
                    // failed print step, and a closing error replaces any earlier message.
                    iRetornoTexto = Sweda.ECF_FechaComprovanteNaoFiscalVinculado();
                    if (iRetornoTexto != Sweda.SUCESSO)
                    {
                        iControle = 0;
                        sRetorno = Sweda.Analisa_iRetorno(iRetornoTexto);
                    }
                }

                // A run with no failing step discards any status text collected along the way and
                // reports "".
                if (iControle == Sweda.SUCESSO)
                    sRetorno = "";
            }
            catch
            {
            }
            return sRetorno;
        }



        /// <summary>
        /// Opens the linked receipt only, to be followed by Soften_UsaCupomVinculado and
        /// Soften_FechaCupomVinculado. Along this path, text is not split at 480 characters as it
        /// is in Soften_CupomVinculado.
        /// </summary>
        public static string Soften_AbreCupomVinculado(string Forma)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = Sweda.ECF_AbreComprovanteNaoFiscalVinculado(Forma, "", "");

                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        public static string Soften_UsaCupomVinculado(string Texto)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {

                // Texto is sent unchanged in one call, with no length limit applied here.
                iRetorno = Sweda.ECF_UsaComprovanteNaoFiscalVinculado(Texto);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        public static string Soften_FechaCupomVinculado()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = 0;
                // Closes the linked receipt opened through Soften_AbreCupomVinculado.
                iRetorno = Sweda.ECF_FechaComprovanteNaoFiscalVinculado();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        /// <summary>
        /// Prints Texto as a management report, one line per call, then closes it.
        /// StringReader.ReadLine splits on "\n", "\r" or "\r\n", and each line is re-terminated
        /// with "\r\n". So "A\nB" is sent as "A\r\n" then "B\r\n", and a trailing line break adds
        /// no empty line.
        /// </summary>
        public static string Soften_Gerencial(string Texto)
        {
            int iControle = Sweda.SUCESSO;
            string sRetorno = "";
            try
            {
                Int32 iRetorno = 0;
                Int32 iRetornoFecha = 0;
                using (StringReader arrLinhas = new StringReader(Texto))
                {
                    string linha;
                    while ((linha = arrLinhas.ReadLine()) != null)
                    {
                        iRetorno = Sweda.ECF_RelatorioGerencial(linha + "\r\n");
                        // A failed line clears iControle but does not stop the loop, so the
                        // remaining lines are still sent and each later failure replaces the
                        // message.
                        if (iRetorno != Sweda.SUCESSO)
                        {
                            iControle = 0;
                            sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                        }
                        else if (iControle == Sweda.SUCESSO)
                        {
                            // Status text is read only while no line has failed, so after a
                            // failure only further failure codes can change the message.
                            sRetorno = Sweda.Analisa_RetornoImpressora();
                        }
                    }
                }
                // Closing depends on the code of the last line sent, not on earlier lines. With an
                // empty Texto, no line is sent and iRetorno keeps its initial 0, so the report is
                // closed only if 0 equals SUCESSO.
                if (iRetorno == Sweda.SUCESSO)
                {
                    iRetornoFecha = 0;
                    iRetornoFecha = Sweda.ECF_FechaRelatorioGerencial();
                    if (iRetornoFecha != Sweda.SUCESSO)
                    {
                        iControle = 0;
                        sRetorno = Sweda.Analisa_iRetorno(iRetornoFecha);
                    }
                    else if (iControle == Sweda.SUCESSO)
                    {
                        sRetorno = Sweda.Analisa_RetornoImpressora();
                    }
                }
                // "" is returned only when every line and the closing gave SUCESSO.
                if (iControle == Sweda.SUCESSO)
                    sRetorno = "";
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_UsaGerencial(String Texto)
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // Texto goes to the open management report as it stands: no line terminator is
                // added and multi-line text is sent in one call, unlike Soften_Gerencial.
                iRetorno = Sweda.ECF_RelatorioGerencial(Texto);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_FechaGerencial()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                iRetorno = 0;
                // Closes the management report written through Soften_UsaGerencial.
                iRetorno = Sweda.ECF_FechaRelatorioGerencial();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_ResetaImpressora()
        {
            string sRetorno = "";
            try
            {
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_Gaveta()
        {
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // ECF_AcionaGaveta takes no arguments; only the status text comes back.
                iRetorno = Sweda.ECF_AcionaGaveta();
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_CaixaSuprimento(float SaldoCaixa, string FormaPagamento)
        {
            Soften_ResetaImpressora();
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // The amount is formatted to two decimals with at least two integer digits, so 100
                // becomes "100.00" and 7.25 becomes "07.25". It is sent together with the payment
                // method name.
                iRetorno = Sweda.ECF_Suprimento(String.Format("{0:00.00}", SaldoCaixa), FormaPagamento);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }
        public static string Soften_CaixaSangria(float SaldoCaixa)
        {
            Soften_ResetaImpressora();
            int iRetorno = 0;
            string sRetorno = "";
            try
            {
                // Only the amount is sent, formatted as in Soften_CaixaSuprimento; no payment
                // method is passed.
                iRetorno = Sweda.ECF_Sangria(String.Format("{0:00.00}", SaldoCaixa));
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        public static string Soften_CupomSubtotal(ref float TotalCupom)
        {
            TotalCupom = 0.0F;
            Soften_ResetaImpressora();
            int iRetorno = 0;
            // This wrapper makes no printer call and always reports "ERRO". The subtotal stays 0.
            string sRetorno = "ERRO";
            String Valor = "".PadLeft(14, ' ');
            return sRetorno;
        }
        /// <summary>
        /// sRetorno starts as "ERRO", so an exception thrown before any assignment returns "ERRO"
        /// rather than the "" the other wrappers return. CPF, name and address are passed
        /// unchanged.
        /// </summary>
        public static string Soften_IdentificaConsumidor(string CPF, string NOME, string ENDERECO)
        {
            int iRetorno = 0;
            string sRetorno = "ERRO";
            try
            {
                iRetorno = Sweda.ECF_IdentificaConsumidor(CPF, NOME, ENDERECO);
                if (iRetorno != Sweda.SUCESSO)
                {
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }
            return sRetorno;
        }

        /// <summary>
        /// Prints a barcode inside a management report: a header line, then Texto as a CODE128
        /// barcode, then the close. The method starts from "ERRO" but returns "" when all three
        /// calls give SUCESSO.
        /// </summary>
        public static string Soften_CodigoBarra(string Texto)
        {
            int iRetorno = Sweda.SUCESSO;
            int iControle = Sweda.SUCESSO;
            string sRetorno = "ERRO";
            try
            {
                // The header is 15 spaces, the text "APRESENTE NO CAIXA" and two line breaks, so a
                // blank line separates it from the barcode.
                iRetorno = Sweda.ECF_RelatorioGerencial("".PadLeft(15, ' ') + "APRESENTE NO CAIXA\r\n\r\n");
                if (iRetorno != Sweda.SUCESSO)
                {
                    iControle = 0;
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    // Status text read after the header does not mark a failure, since iControle
                    // is left unchanged. It is kept only until a later step overwrites it.
                    sRetorno = Sweda.Analisa_RetornoImpressora();
                    // The barcode is printed only when the header call returned SUCESSO.
                    iRetorno = Sweda.ECF_CodigoBarrasCODE128MFD(Texto);
                    if (iRetorno != Sweda.SUCESSO)
                    {
                        iControle = 0;
                        sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                    }
                }
                // Closing runs even when the header or the barcode failed, and its error replaces
                // any earlier message.
                iRetorno = Sweda.ECF_FechaRelatorioGerencial();
                if (iRetorno != Sweda.SUCESSO)
                {
                    iControle = 0;
                    sRetorno = Sweda.Analisa_iRetorno(iRetorno);
                }
                if (iControle == Sweda.SUCESSO)
                    sRetorno = "";
            }
            catch
            {
            }
            return sRetorno;
        }
        /// <summary>
        /// Fills the reduction and identity fields through a series of reads, each in its own try
        /// block. A block that throws stops only its own remaining assignments; fields it did not
        /// reach keep the caller's values, and the later blocks still run. Return codes land in
        /// iRetorno and are never examined, and sRetorno is never assigned, so the only value
        /// returned is "". GTINICIAL and VENDALIQUIDA are derived at the end from fields filled
        /// earlier.
        /// </summary>
        public static string Soften_DadosReducao(ref String Campo, ref String DTMOVIMENTO, ref String CRZ, ref String COO, ref String CRO, ref String DTEMISSAO, ref String HREMISSAO, ref String VENDABRUTA, ref String VENDACANCELADA, ref String VENDALIQUIDA, ref String CCF, ref String GRG, ref String GNF, ref String GTINICIAL, ref String GTFINAL, ref String VENDAF, ref String VENDAI, ref String VENDAN, ref String ALIQ1, ref String ALIQ2, ref String ALIQ3, ref String ALIQ4, ref String ALIQ5, ref String ALIQ6, ref String ALIQ7, ref String ALIQ8, ref String ALIQ9, ref String ALIQ10, ref String ALIQ11, ref String ALIQ12, ref String ALIQ13, ref String ALIQ14, ref String ALIQ15, ref String ALIQ16, ref String VENDAALIQ1, ref String VENDAALIQ2, ref String VENDAALIQ3, ref String VENDAALIQ4, ref String VENDAALIQ5, ref String VENDAALIQ6, ref String VENDAALIQ7, ref String VENDAALIQ8, ref String VENDAALIQ9, ref String VENDAALIQ10, ref String VENDAALIQ11, ref String VENDAALIQ12, ref String VENDAALIQ13, ref String VENDAALIQ14, ref String VENDAALIQ15, ref String VENDAALIQ16, ref String NFABRICACAO, ref String MFADICIONAL, ref String TIPOECF, ref String MARCAECF, ref String MODELOECF, ref String VERSAOSB, ref String DATASB, ref String HORASB, ref String NSEQUENCIAECF, ref String CNPJUSUARIO, ref String IEUSUARIO, ref String NUSUARIO)
        {
            int iRetorno = 0;
            string sRetorno = "";

            //Número de substituições de proprietário.
            //Para a primeira emissão esse campo conterá o valor 00,
            //ou seja, não houve substituição.
            try
            {
                string szSubstituicao = new string(' ', 2);
                StringBuilder szNumSucesso = new StringBuilder(2);
                iRetorno = Sweda.ECF_NumeroSubstituicoesProprietario(szNumSucesso);
                szSubstituicao = szNumSucesso.ToString();
                // NUSUARIO is always two characters: "" becomes "00", "3" becomes "03", and a
                // longer reply keeps its first two characters.
                NUSUARIO = szSubstituicao.PadLeft(2, '0').Substring(0, 2);
            }
            catch
            {
            }
            try
            {
                string szUltimaReducaoMFD = new string(' ', 1278);
                StringBuilder szUltimaReducaoMFDString = new StringBuilder(1278);
                iRetorno = Sweda.ECF_DadosUltimaReducaoMFD(szUltimaReducaoMFDString);
                // Commas are stripped before slicing, so every offset below counts positions in
                // the comma-free text. Each slice first pads the text to 1278 characters, with '0'
                // for counters and totals, so a short or empty reply yields zero-filled fields
                // instead of an exception.
                szUltimaReducaoMFD = szUltimaReducaoMFDString.ToString().Replace(",", "");

                //CRZ Contador de Redução Z.
                CRZ = szUltimaReducaoMFD.PadRight(1278, '0').Substring(6, 4);
                //COO Contador de Ordem de Operação.
                COO = szUltimaReducaoMFD.PadRight(1278, '0').Substring(10, 6);
                //CRO Contador de Reinício de Operação.
                CRO = szUltimaReducaoMFD.PadRight(1278, '0').Substring(2, 4);
                //CCF Contador de Cupom Fiscal.
                CCF = szUltimaReducaoMFD.PadRight(1278, '0').Substring(22, 6);
                //GRG Contador de CDC e RG.
                GRG = szUltimaReducaoMFD.PadRight(1278, '0').Substring(28, 6);
                //GNF Contador de Não Fiscal.
                GNF = szUltimaReducaoMFD.PadRight(1278, '0').Substring(16, 6);

                //Data do movimento (ddmmaa).
                DTMOVIMENTO = "20" + szUltimaReducaoMFD.PadRight(1278, '0').Substring(1240, 2) + szUltimaReducaoMFD.PadRight(1278, '0').Substring(1238, 2) +
                    szUltimaReducaoMFD.PadRight(1278, '0').Substring(1236, 2);
                //Total de ICMS cancelado.
                VENDACANCELADA = szUltimaReducaoMFD.PadRight(1278, '0').Substring(682, 14);
                //Grande Total Final.
                GTFINAL = szUltimaReducaoMFD.PadRight(1278, '0').Substring(300, 18);

                //Total de substituição tributária F.
                VENDAF = szUltimaReducaoMFD.PadRight(1278, '0').Substring(570, 14);
                //Total de isenção I.
                VENDAI = szUltimaReducaoMFD.PadRight(1276, '0').Substring(542, 14);
                //Total de não incidência N.
                VENDAN = szUltimaReducaoMFD.PadRight(1278, '0').Substring(556, 14);

                //Alíquotas programadas.
                ALIQ1 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1172, 4).Replace("0000", "    ");
                // Like ALIQ1, each of the sixteen rate slots is 4 characters, running from offset
                // 1172 to 1235. These slices pad with spaces rather than zeros, and a slot of
                // "0000" becomes four spaces, so unused slots read blank.
                ALIQ2 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1176, 4).Replace("0000", "    ");
                ALIQ3 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1180, 4).Replace("0000", "    ");
                ALIQ4 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1184, 4).Replace("0000", "    ");
                ALIQ5 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1188, 4).Replace("0000", "    ");
                ALIQ6 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1192, 4).Replace("0000", "    ");
                ALIQ7 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1196, 4).Replace("0000", "    ");
                ALIQ8 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1200, 4).Replace("0000", "    ");
                ALIQ9 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1204, 4).Replace("0000", "    ");
                ALIQ10 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1208, 4).Replace("0000", "    ");
                ALIQ11 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1212, 4).Replace("0000", "    ");
                ALIQ12 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1216, 4).Replace("0000", "    ");
                ALIQ13 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1220, 4).Replace("0000", "    ");
                ALIQ14 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1224, 4).Replace("0000", "    ");
                ALIQ15 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1228, 4).Replace("0000", "    ");
                ALIQ16 = szUltimaReducaoMFD.PadRight(1278, ' ').Substring(1232, 4).Replace("0000", "    ");

                //Totais vendidos por alíquota.
                VENDAALIQ1 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(318, 14);
                // Sales per rate are 16 fields of 14 characters starting at offset 318, so slot n
                // begins at 318 + 14 × (n − 1): slot 2 at 332 and slot 16 at 528. They end just
                // before VENDAI at 542.
                VENDAALIQ2 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(332, 14);
                VENDAALIQ3 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(346, 14);
                VENDAALIQ4 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(360, 14);
                VENDAALIQ5 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(374, 14);
                VENDAALIQ6 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(388, 14);
                VENDAALIQ7 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(402, 14);
                VENDAALIQ8 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(416, 14);
                VENDAALIQ9 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(430, 14);
                VENDAALIQ10 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(444, 14);
                VENDAALIQ11 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(458, 14);
                VENDAALIQ12 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(472, 14);
                VENDAALIQ13 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(486, 14);
                VENDAALIQ14 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(500, 14);
                VENDAALIQ15 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(514, 14);
                VENDAALIQ16 = szUltimaReducaoMFD.PadRight(1278, '0').Substring(528, 14);

                // Campo receives the reply as the device wrote it, with its commas and without
                // padding.
                Campo = szUltimaReducaoMFDString.ToString();
            }
            catch
            {
            }

            //Data e hora da emissão da redução.
            try
            {
                string szDatahora = new string(' ', 6);
                string szHora = new string(' ', 6);
                StringBuilder szRetDatahora = new StringBuilder(6);
                StringBuilder szRetHora = new StringBuilder(6);
                iRetorno = Sweda.ECF_DataHoraReducao(szRetDatahora, szRetHora);
                szDatahora = szRetDatahora.ToString();
                szHora = szRetHora.ToString();
                // The ddmmaa reply becomes "20" + aa + mm + dd. A reply shorter than six
                // characters is left-padded with '0' first, so an empty reply gives "20000000".
                DTEMISSAO = "20" + szDatahora.PadLeft(6, '0').Substring(4, 2) + szDatahora.PadLeft(6, '0').Substring(2, 2) + szDatahora.PadLeft(6, '0').Substring(0, 2);
                // The time keeps six characters, left-padded with '0' when the reply is shorter.
                HREMISSAO = szHora.PadLeft(6, '0').Substring(0, 6);
            }
            catch
            {
            }
            //Venda bruta diária.
            try
            {
                string szVendaBruta = new string(' ', 18);
                StringBuilder szRetVendaBruta = new StringBuilder(18);
                iRetorno = Sweda.ECF_VendaBruta(szRetVendaBruta);
                szVendaBruta = szRetVendaBruta.ToString();
                // The total is left-padded with '0' to 18 characters, and a longer reply keeps
                // only its first 18. For example, "12345" becomes thirteen zeros followed by
                // "12345".
                VENDABRUTA = szVendaBruta.PadLeft(18, '0').Substring(0, 18);
            }
            catch
            {
            }
            //Número de série de fabricação do ECF.
            try
            {
                string szSerie = new string(' ', 15);
                StringBuilder szRetSerie = new StringBuilder(15);
                iRetorno = Sweda.ECF_NumeroSerieMFD(szRetSerie);
                szSerie = szRetSerie.ToString();
                // The serial number is right-padded with spaces to a fixed width of 20, wider than
                // the 15-character buffer.
                NFABRICACAO = szSerie.PadRight(20, ' ').Substring(0, 20);
            }
            catch
            {
            }
            //Data e hora de gravação do SW Básico e flag de MF adicional.
            try
            {
                string szDatahora = new string(' ', 20);
                string szHora = new string(' ', 20);
                string szFlag = new string(' ', 5);
                StringBuilder szRetDatahora = new StringBuilder(20);
                StringBuilder szRetHora = new StringBuilder(20);
                StringBuilder szRetFlag = new StringBuilder(5);
                int Achou = 0;
                Achou = Sweda.ECF_DataHoraGravacaoUsuarioSWBasicoMFAdicional(szRetDatahora, szRetHora, szRetFlag);
                szDatahora = szRetDatahora.ToString();
                szHora = szRetHora.ToString();
                szFlag = szRetFlag.ToString();
                DATASB = "20" + szHora.PadLeft(6, '0').Substring(4, 2) + szHora.PadLeft(6, '0').Substring(2, 2) + szHora.PadLeft(6, '0').Substring(0, 2);
                HORASB = szHora.PadLeft(6, '0').Substring(6, 6);
                MFADICIONAL = szFlag.Substring(0, 1);
            }
            catch
            {
            }
            //Marca, modelo e tipo do ECF.
            try
            {
                string szMarca = new string(' ', 15);
                string szModelo = new string(' ', 20);
                string szTipo = new string(' ', 7);
                StringBuilder szRetMarca = new StringBuilder(15);
                StringBuilder szRetModelo = new StringBuilder(20);
                StringBuilder szRetTipo = new StringBuilder(7);
                iRetorno = Sweda.ECF_MarcaModeloTipoImpressoraMFD(szRetMarca, szRetModelo, szRetTipo);
                szMarca = szRetMarca.ToString();
                szModelo = szRetModelo.ToString();
                szTipo = szRetTipo.ToString();
                // Brand and model are right-padded with spaces to 20 characters and the type to 7,
                // and anything longer is cut.
                MARCAECF = szMarca.PadRight(20, ' ').Substring(0, 20);
                MODELOECF = szModelo.PadRight(20, ' ').Substring(0, 20);
                TIPOECF = szTipo.PadRight(7, ' ').Substring(0, 7);
            }
            catch
            {
            }
            //Versão do firmware.
            try
            {
                string szVersao = new string(' ', 4);
                StringBuilder szRetVersao = new StringBuilder(4);
                iRetorno = Sweda.ECF_VersaoFirmware(szRetVersao);
                szVersao = szRetVersao.ToString();
                // The firmware version is right-padded with spaces to a fixed width of 10.
                VERSAOSB = szVersao.PadRight(10, ' ').Substring(0, 10);
            }
            catch
            {
            }
            //Número sequencial do ECF na empresa.
            try
            {
                string szCaixa = new string(' ', 4);
                StringBuilder szRetCaixa = new StringBuilder(4);
                iRetorno = Sweda.ECF_NumeroCaixa(szRetCaixa);
                szCaixa = szRetCaixa.ToString();
                NSEQUENCIAECF = szCaixa.PadLeft(3, '0').Substring(1, 3);
            }
            catch
            {
            }
            //CNPJ do emitente.
            try
            {
                string szCNPJ = new string(' ', 20);
                StringBuilder szRetCNPJ = new StringBuilder(20);
                iRetorno = Sweda.ECF_CNPJMFD(szRetCNPJ);
                szCNPJ = szRetCNPJ.ToString();
                // Dots, dashes and slashes are removed and spaces become '0'; the result is then
                // left-padded with '0' to 14 and cut to its first 14. A formatted number thus
                // becomes its bare 14 digits, and a 12-digit reply gains two leading zeros.
                CNPJUSUARIO = szCNPJ.Replace(".", "").Replace("-", "").Replace("/", "").Replace(" ", "0").PadLeft(14, '0').Substring(0, 14);
            }
            catch
            {
            }
            //Inscrição estadual do emitente.
            try
            {
                string szIE = new string(' ', 20);
                StringBuilder szRetIE = new StringBuilder(20);
                iRetorno = Sweda.ECF_InscricaoEstadualMFD(szRetIE);
                szIE = szRetIE.ToString();
                // Separators are removed as for the CNPJ, but the result is right-padded with
                // spaces, not zeros, to 14 characters.
                IEUSUARIO = szIE.Replace(".", "").Replace("-", "").Replace("/", "").PadRight(14, ' ').Substring(0, 14);
            }
            catch
            {
            }
            // Both derived fields start as zero strings, which stay in place when the conditions
            // below do not hold.
            VENDALIQUIDA = "".PadLeft(14, '0');
            GTINICIAL = "".PadLeft(18, '0');
            //Verifica se a Reducao tem Valor calculado e ajusta
            decimal vGFINAL = 0;
            decimal vBRUTA = 0;
            decimal vLIQUIDA = 0;
            decimal vTCANCEL = 0;
            decimal vGINICIAL = 0;
            // The fields hold whole numbers in hundredths. TryParse leaves 0 for a field it cannot
            // parse, which then skips the matching calculation.
            decimal.TryParse(GTFINAL.Trim(), out vGFINAL);
            decimal.TryParse(VENDABRUTA.Trim(), out vBRUTA);
            decimal.TryParse(VENDACANCELADA, out vTCANCEL);
            //Recalcula e apresenta o valor Liquido e GInic
            vGFINAL = vGFINAL / 100;
            // Dividing by 100 turns hundredths into currency units; the results are scaled back by
            // 100 below, so the stored strings are again in hundredths.
            vBRUTA = vBRUTA / 100;
            vTCANCEL = vTCANCEL / 100;
            //Valor Grande Total Inicial
            if (vGFINAL > 0 && vBRUTA >= 0)
            {
                // Worked example: GTFINAL "000000000000150000" parses to 150000 and becomes 1500,
                // and VENDABRUTA 20000 becomes 200. The difference, 1300, times 100 gives 130000,
                // stored as "000000000000130000". A GTFINAL of zero leaves GTINICIAL at all zeros.
                vGINICIAL = vGFINAL - vBRUTA;
                vGINICIAL = vGINICIAL * 100;
                // Truncate drops any fraction below one hundredth and leaves no decimal places, so
                // ToString prints digits only.
                vGINICIAL = Math.Truncate(vGINICIAL);
            }
            //Valor Liquido
            if (vBRUTA > 0 && vTCANCEL >= 0)
            {
                // Net sales are gross minus cancelled: a gross of 200.00 and cancelled 15.50 give
                // 184.50, stored as "00000000018450". The calculation runs only when gross is
                // above zero.
                vLIQUIDA = vBRUTA - vTCANCEL;
                vLIQUIDA = vLIQUIDA * 100;
                vLIQUIDA = Math.Truncate(vLIQUIDA);
            }
            // PadLeft adds zeros but never cuts, so a value wider than 14 or 18 digits keeps its
            // full length.
            VENDALIQUIDA = vLIQUIDA.ToString().PadLeft(14, '0');
            GTINICIAL = vGINICIAL.ToString().PadLeft(18, '0');

            return sRetorno;
        }
    }
}
