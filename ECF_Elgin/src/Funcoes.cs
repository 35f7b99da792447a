/*
 * Wraps calls on the Elgin class in static methods that each turn the call's integer code, and
 * then the printer status, into one message string. Calls that hand text back get fixed-size
 * StringBuilder buffers, and the text is copied into ref parameters. Soften_CupomVinculado,
 * Soften_Gerencial and Soften_CodigoBarra chain open, print and close calls in one method. An OK
 * flag in those three stops later status reads from replacing a failure message, and clears the
 * result when nothing failed. Soften_CaixaSuprimento, Soften_CaixaSangria, Soften_CupomSubtotal
 * and Soften_DadosReducao call Soften_ResetaImpressora first and ignore what it returns.
 */
using System;
using System.IO;
using System.Text;

namespace ECF_Elgin
{
    /// <summary>
    /// Static wrappers around the Elgin printer calls. Every method returns "" when the call
    /// succeeded with no printer message, and the decoded message otherwise. Apart from
    /// Soften_Fechamentododia and Soften_VenderItem, which return the exception message, any
    /// exception is swallowed and returns whatever message had been set so far.
    /// </summary>
    public class Funcoes
    {
        /// <summary>
        /// Formats SaldoCaixa with at least two integer digits and two decimals, using the current
        /// culture's separator. For example, 5.5f becomes "05.50" or "05,50", and 123.456f becomes
        /// "123.46". FormaPagamento goes to Elgin_AberturaDoDia unchanged.
        /// </summary>
        public static string Soften_Abertuadodia(float SaldoCaixa, string FormaPagamento)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                string cSaldo = "00,00";

                cSaldo = string.Format("{0:00.00}", SaldoCaixa);

                iRetorno = Elgin.Elgin_AberturaDoDia(cSaldo, FormaPagamento);

                // This is the shape each wrapper here follows. A code other than 1 is turned into
                // text by Analisa_iRetorno. On 1 the printer status is still read, so a call that
                // returned 1 can still produce a non-empty message that callers must treat as a
                // failure.
                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
                ;
            }

            return sRetorno;
        }

        /// <summary>
        /// Reads two six-character strings from the printer and compares them two characters at a
        /// time. Pendente becomes true only when both reads return 1 and the comparison finds a
        /// greater field in the printer's string.
        /// </summary>
        public static string Soften_ReducaoZPendente(ref bool Pendente)
        {
            // Cleared before anything else, so a failed read or a thrown exception reports false
            // rather than the value the caller passed in.
            Pendente = false;
            string sRetorno = "";

            try
            {
                int iRetorno = 0;

                string cHora = "".PadLeft(6, ' ');
                // The string is passed blank by reference and is read back as the movement time.
                // Substring(0,2), (2,2) and (4,2) below need it to stay at least six characters
                // long.
                iRetorno = Elgin.Elgin_DataMovimento(ref cHora);

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }

                int iRetornoImpressora = 0;
                string cDataImpressora = "".PadLeft(6, ' ');
                string cHoraImpressora = "".PadLeft(6, ' ');
                iRetornoImpressora = Elgin.Elgin_DataHoraImpressora(ref cDataImpressora, ref cHoraImpressora);

                if (iRetornoImpressora != 1)
                {
                    // This overwrites the message from the first read, so a failed printer clock
                    // read is the one the caller sees.
                    sRetorno = Elgin.Analisa_iRetorno(iRetornoImpressora);
                }
                else if (sRetorno == "")
                {
                    // Reached only when the second read returned 1 and the first read left no
                    // message, so an earlier message is kept rather than replaced by this status
                    // text.
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }

                // The comparison runs only when both reads returned 1; otherwise Pendente keeps
                // the false set at the start.
                if ((iRetorno == 1) && (iRetornoImpressora == 1))
                {
                    int h = 0;
                    int m = 0;
                    int s = 0;
                    // int.TryParse sets the result to 0 when the two characters are not digits, so
                    // a blank field counts as 0. For example, cHora "143005" gives h=14, m=30 and
                    // s=5.
                    int.TryParse(cHora.Substring(0, 2), out h);
                    int.TryParse(cHora.Substring(2, 2), out m);
                    int.TryParse(cHora.Substring(4, 2), out s);

                    int hi = 0;
                    int mi = 0;
                    int si = 0;
                    // Takes the same three two-character slices from cDataImpressora.
                    // cHoraImpressora, filled by the same call, is not examined.
                    int.TryParse(cDataImpressora.Substring(0, 2), out hi);
                    int.TryParse(cDataImpressora.Substring(2, 2), out mi);
                    int.TryParse(cDataImpressora.Substring(4, 2), out si);

                    // The else-if chain sets Pendente when any one pair has the printer-side value
                    // greater, whatever the other pairs hold. With h, m, s = 14, 30, 05 and hi,
                    // mi, si = 13, 45, 00, mi > m sets it even though hi < h.
                    if (si > s)
                    {
                        Pendente = true;
                    }
                    else if (mi > m)
                    {
                        Pendente = true;
                    }
                    else if (hi > h)
                    {
                        Pendente = true;
                    }
                }
            }
            catch
            {
                ;
            }

            return sRetorno;
        }

        public static string Soften_Fechamentododia()
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                iRetorno = Elgin.Elgin_FechamentoDoDia();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch (Exception ex)
            {
                sRetorno = ex.Message;
            }

            return sRetorno;
        }

        /// <summary>
        /// Calls Elgin_VerificaImpressoraLigada with no arguments. An empty returned string is the
        /// only sign the call and the printer status were both clean.
        /// </summary>
        public static string Soften_VerificaLigado()
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                iRetorno = Elgin.Elgin_VerificaImpressoraLigada();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
                ;
            }

            return sRetorno;
        }

        public static string Soften_NumeroSerie(ref string Serie)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // Serie is blanked to 15 spaces before the call, so if the call throws, the caller
                // gets spaces rather than its earlier value.
                Serie = "".PadLeft(15, ' ');
                // Capacity and maximum capacity are both 15, so this buffer can never hold more
                // than 15 characters.
                StringBuilder cLinha = new StringBuilder(15, 15);
                iRetorno = Elgin.Elgin_NumeroSerie(cLinha);
                // Copied from the buffer whatever iRetorno is. If nothing was written into it,
                // Serie becomes an empty string.
                Serie = cLinha.ToString();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
                ;
            }

            return sRetorno;
        }

        public static string Soften_GrandeTotal(ref string ValorTotal)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // An 18-character buffer is handed to the printer call to receive the grand total,
                // and its text comes back through ValorTotal.
                ValorTotal = "".PadLeft(18, ' ');
                // Capacity comes from the blank ValorTotal, which is 18. Unlike the other buffers
                // here, no maximum capacity is set.
                StringBuilder Total = new StringBuilder(ValorTotal.Length);
                iRetorno = Elgin.Elgin_GrandeTotal(Total);
                // As with Serie, this is copied back whatever iRetorno turns out to be.
                ValorTotal = Total.ToString();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
                ;
            }

            return sRetorno;
        }

        public static string Soften_LeituraX()
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // The same single-call shape as Soften_VerificaLigado, here around Elgin_LeituraX.
                iRetorno = Elgin.Elgin_LeituraX();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // Both arguments are passed as empty strings.
                iRetorno = Elgin.Elgin_ReducaoZ("", "");

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }


        /// <summary>
        /// Opens with CPF. Only when the open returned 1 and the status text is empty does it read
        /// Cupom and CCF through six-character buffers. Otherwise both ref arguments keep the
        /// values the caller passed.
        /// </summary>
        public static string Soften_AbreCupom(string CPF, ref string Cupom, ref string CCF)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                iRetorno = Elgin.Elgin_AbreCupom(CPF);

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                    if (sRetorno == "")
                    {
                        iRetorno = 0;
                        // Cupom is blanked before its read, so an exception during the read leaves
                        // six spaces there.
                        Cupom = "".PadLeft(6, ' ');
                        StringBuilder cLinha = new StringBuilder(6, 6);
                        // The codes from Elgin_NumeroCupom and Elgin_ContadorCupomFiscalMFD
                        // overwrite iRetorno but are never examined, so the returned message
                        // reflects only the open.
                        iRetorno = Elgin.Elgin_NumeroCupom(cLinha);
                        Cupom = cLinha.ToString();

                        CCF = "".PadLeft(6, ' ');
                        StringBuilder cLinhaCCF = new StringBuilder(6, 6);
                        iRetorno = Elgin.Elgin_ContadorCupomFiscalMFD(cLinhaCCF);
                        CCF = cLinhaCCF.ToString();
                    }
                }
            }
            catch
            {
;
            }

            return sRetorno;
        }

        public static string Soften_VenderItem(string Codigo, string Descricao, string Aliquota, float Quantidade, float ValorUnitario, string Unidade, float VlDesconto)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // Truncates to the lengths this wrapper sends. Any rate code that is not 4 or 2
                // characters long is replaced with "FF". A null argument throws, and the catch
                // below returns the exception message.
                if (Codigo.Length > 13) Codigo = Codigo.Substring(0, 13);
                // A 40-character Descricao is cut to its first 29 characters, while a 13-character
                // Codigo passes unchanged.
                if (Descricao.Length > 29) Descricao = Descricao.Substring(0, 29);
                // A three-character code such as "ABC", or an empty string, is replaced with "FF"
                // before it is sent.
                if ((Aliquota.Length != 4) && (Aliquota.Length != 2)) Aliquota = "FF";


                // The quantity is formatted with three decimals and the unit price with two, both
                // using the current culture's separator. VlDesconto goes as the value discount
                // ("$") with two decimals.
                iRetorno = Elgin.Elgin_VendeItem(Codigo, Descricao, Aliquota, "F", string.Format("{0:00.000}", Quantidade), 2, string.Format("{0:00.00}", ValorUnitario), "$", string.Format("{0:00.00}", VlDesconto));

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch (Exception ex)
            {
                sRetorno = ex.Message;
            }

            return sRetorno;
        }

        /// <summary>
        /// Calls Elgin_CancelaItemAnterior with no item argument, unlike Soften_CancelaItem below.
        /// </summary>
        public static string Soften_CancelaItemAnterior()
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                iRetorno = Elgin.Elgin_CancelaItemAnterior();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // Item is padded with leading zeros to at least three characters: 7 gives "007"
                // and 42 gives "042". 1234 stays "1234" because PadLeft never shortens a string.
                iRetorno = Elgin.Elgin_CancelaItemGenerico(Item.ToString().PadLeft(3, '0'));
                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // Sends the fixed codes "D" and "$" with VlDesconto formatted to two decimals in
                // the current culture, so 0f is sent as "00.00".
                iRetorno = Elgin.Elgin_IniciaFechamentoCupom("D", "$", string.Format("{0:00.00}", VlDesconto));
                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // Forma is passed unchanged. ValorPago is formatted like the other amounts, so
                // 7.5f goes as "07.50" with the current culture's separator.
                iRetorno = Elgin.Elgin_EfetuaFormaPagamento(Forma, string.Format("{0:00.00}", ValorPago));
                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // An Obs longer than 320 characters is cut to its first 320. A null Obs throws
                // here, and the empty catch returns "".
                if (Obs.Length > 320) Obs = Obs.Substring(0, 320);

                iRetorno = Elgin.Elgin_TerminaFechamentoCupom(Obs);
                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        public static string Soften_CancelaCupom(ref string Cupom)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // The number is read before Elgin_CancelaCupom runs, so Cupom holds the number
                // seen before the cancel. The reset below discards this read's code, so a failed
                // read does not stop the cancel.
                Cupom = "".PadLeft(6, ' ');
                StringBuilder cLinha = new StringBuilder(6, 6);
                iRetorno = Elgin.Elgin_NumeroCupom(cLinha);
                Cupom = cLinha.ToString();

                iRetorno = 0;

                iRetorno = Elgin.Elgin_CancelaCupom();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                StringBuilder cLinha = new StringBuilder(6, 6);
                iRetorno = Elgin.Elgin_NumeroCupom(cLinha);
                Cupom = cLinha.ToString();

                // On a failing code the buffer text is discarded and Cupom becomes six spaces. An
                // exception during the read also leaves six spaces, from the blanking above.
                if (iRetorno != 1) Cupom = "".PadLeft(6, ' ');

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        /// <summary>
        /// Runs the open, text and close calls in sequence within one method. It returns "" only
        /// when OK is still 1 at the end.
        /// </summary>
        public static string Soften_CupomVinculado(string Forma, ref string Texto)
        {
            int OK = 1;
            string sRetorno = "";

            try
            {
                int iRetorno = 0;

                iRetorno = Elgin.Elgin_AbreComprovanteNaoFiscalVinculado(Forma, "", "");

                if (iRetorno != 1)
                {
                    // A failing open leaves iRetorno other than 1, which skips both the text and
                    // the close.
                    OK = 0;
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                    if (sRetorno != "")
                    {
                        // A printer-status message after a successful open counts as failure.
                        // Setting iRetorno to 0 skips the text and the close, and clearing OK
                        // keeps that message for the caller.
                        OK = 0;
                        iRetorno = 0;
                    }
                }

                if (iRetorno == 1)
                {
                    // Text longer than 480 characters is sent in two calls: the first 480
                    // characters, then the whole remainder in one piece. For example, 700
                    // characters go as 480 and then 220.
                    if (Texto.Length > 480)
                    {
                        iRetorno = Elgin.Elgin_UsaComprovanteNaoFiscalVinculado(Texto.Substring(0, 480));
                        if (iRetorno != 1)
                        {
                            // A failing first part clears OK and stores its message, but the
                            // remainder is still sent and the close still runs.
                            OK = 0;
                            sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                        }
                        else
                        {
                            sRetorno = Elgin.Analisa_RetornoImpressora();
                            if (sRetorno != "")
                            {
                                iRetorno = 0;
                            }
                        }

                        iRetorno = Elgin.Elgin_UsaComprovanteNaoFiscalVinculado(Texto.Substring(480));
                    }
                    else
                    {
                        iRetorno = Elgin.Elgin_UsaComprovanteNaoFiscalVinculado(Texto);
                    }

                    // Testing OK means a status text is read only when nothing has failed yet. An
                    // earlier failure message is replaced only by a later failing code.
                    if (iRetorno != 1)
                    {
                        OK = 0;
                        sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                    }
                    else if (OK == 1)
                    {
                        sRetorno = Elgin.Analisa_RetornoImpressora();
                    }

                    iRetorno = 0;
                    // The close is attempted whenever the open returned 1 with no status text,
                    // even after a failed text call. Its status text is not read on success.
                    iRetorno = Elgin.Elgin_FechaComprovanteNaoFiscalVinculado();

                    if (iRetorno != 1)
                    {
                        OK = 0;
                        sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                    }
                }

                // OK is cleared when a call returns something other than 1 or the open reports a
                // status message. Other status messages from calls that returned 1 are therefore
                // discarded.
                if (OK == 1)
                {
                    sRetorno = "";
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        /// <summary>
        /// This and the next two wrappers split the open, text and close steps that
        /// Soften_CupomVinculado runs in that order. Here the caller must call them in that
        /// sequence.
        /// </summary>
        public static string Soften_AbreCupomVinculado(string Forma)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                iRetorno = Elgin.Elgin_AbreComprovanteNaoFiscalVinculado(Forma, "", "");
                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // Texto is sent as given, with no 480-character split, unlike in
                // Soften_CupomVinculado.
                iRetorno = Elgin.Elgin_UsaComprovanteNaoFiscalVinculado(Texto);

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // Unlike the close inside Soften_CupomVinculado, this one reads the printer status
                // after a close that returned 1.
                iRetorno = Elgin.Elgin_FechaComprovanteNaoFiscalVinculado();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }


        public static string Soften_Gerencial(string Texto)
        {
            int OK = 1;
            string sRetorno = "";

            try
            {
                int iRetorno = 0;

                // StringReader.ReadLine splits on "\r\n", "\n" or "\r" and drops the terminator,
                // so each line is resent with "\r\n". For example, "A\nB" becomes two calls,
                // "A\r\n" and "B\r\n". A null Texto makes the StringReader constructor throw, and
                // the method returns "".
                using (StringReader reader = new StringReader(Texto))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        iRetorno = Elgin.Elgin_RelatorioGerencial(line + "\r\n");

                        // A failing line clears OK and its message replaces any earlier one, but
                        // the lines after it are still sent.
                        if (iRetorno != 1)
                        {
                            OK = 0;
                            sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                        }
                        else if (OK == 1)
                        {
                            sRetorno = Elgin.Analisa_RetornoImpressora();
                        }
                    }
                }

                // The close depends only on the last line's code, so the report is still closed
                // when an earlier line failed but the last one succeeded. An empty Texto yields no
                // lines and leaves iRetorno at 0. That skips the close, and with OK still 1 the
                // method returns "".
                if (iRetorno == 1)
                {
                    iRetorno = 0;

                    iRetorno = Elgin.Elgin_FechaRelatorioGerencial();

                    if (iRetorno != 1)
                    {
                        OK = 0;
                        sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                    }
                    else if (OK == 1)
                    {
                        sRetorno = Elgin.Analisa_RetornoImpressora();
                    }
                }

                if (OK == 1)
                {
                    sRetorno = "";
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        /// <summary>
        /// Sends Texto in one call, with no line splitting and no added line breaks, so the caller
        /// supplies any "\r\n". Soften_FechaGerencial is the separate close; Soften_Gerencial does
        /// both in one call.
        /// </summary>
        public static string Soften_UsaGerencial(string Texto)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                iRetorno = Elgin.Elgin_RelatorioGerencial(Texto);

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                iRetorno = Elgin.Elgin_FechaRelatorioGerencial();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        /// <summary>
        /// The code is never examined and sRetorno is never assigned, so this always returns "" and
        /// gives the caller no sign of failure.
        /// </summary>
        public static string Soften_ResetaImpressora()
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                iRetorno = 0;
                iRetorno = Elgin.Elgin_ResetaImpressora();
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
                // Calls Elgin_AcionaGaveta with no arguments, using the same code-then-status
                // shape as the other wrappers.
                iRetorno = Elgin.Elgin_AcionaGaveta();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }
        
        public static string Soften_CaixaSuprimento(float SaldoCaixa, string FormaPagamento)
        {
            // Runs first and outside the try. Since it always returns "", its outcome has no
            // effect on this method's result.
            Soften_ResetaImpressora();

            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // SaldoCaixa is formatted like the other amounts, so 50f goes as "50.00" with the
                // current culture's separator. FormaPagamento is passed unchanged.
                iRetorno = Elgin.Elgin_Suprimento(string.Format("{0:00.00}", SaldoCaixa), FormaPagamento);

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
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
                // Only the formatted amount is sent, with no payment-form argument, unlike in
                // Soften_CaixaSuprimento.
                iRetorno = Elgin.Elgin_Sangria(string.Format("{0:00.00}", SaldoCaixa));

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        public static string Soften_CupomSubtotal(ref float TotalCupom)
        {
            // Zeroed first, so a failure or exception before a successful parse reports 0.
            TotalCupom = 0;

            Soften_ResetaImpressora();

            int iRetorno = 0;
            string sRetorno = "";

            string cTotalCupom = "".PadLeft(14, ' ');

            try
            {
                // A 14-character buffer with a fixed maximum. Its text is read back whatever
                // iRetorno is.
                StringBuilder cLinha = new StringBuilder(14, 14);
                iRetorno = Elgin.Elgin_SubTotal(cLinha);
                cTotalCupom = cLinha.ToString();

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }

                // The trimmed text is parsed with the current culture. float.TryParse sets
                // TotalCupom to 0 when parsing fails, so non-numeric text reads as 0.
                if (cTotalCupom.Trim().Length > 0)
                {
                    float.TryParse(cTotalCupom.Trim(), out TotalCupom);
                }

                // A positive value is scaled down by 100, so "1234" becomes 12.34f. Zero and
                // negative values are left unscaled.
                if (TotalCupom > 0)
                {
                    TotalCupom = TotalCupom / 100;
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        public static string Soften_IdentificaConsumidor(string CPF, string NOME, string ENDERECO)
        {
            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // CPF, NOME and ENDERECO are passed unchanged, with no length checks.
                iRetorno = Elgin.Elgin_IdentificaConsumidor(CPF, NOME, ENDERECO);

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        public static string Soften_CodigoBarra(string Texto)
        {
            int OK = 1;
            string sRetorno = "";

            try
            {
                int iRetorno = 0;

                // Prints a fixed first line: 15 spaces, the text, then two line breaks.
                iRetorno = Elgin.Elgin_RelatorioGerencial("".PadLeft(15, ' ') + "APRESENTE NO CAIXA\r\n\r\n");

                if (iRetorno != 1)
                {
                    OK = 0;
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }

                // Texto is sent to Elgin_CodigoBarrasCODE128MFD only when the header call returned
                // 1. A status text after the header does not stop it.
                if (iRetorno == 1)
                {
                    iRetorno = 0;

                    iRetorno = Elgin.Elgin_CodigoBarrasCODE128MFD(Texto);

                    if (iRetorno != 1)
                    {
                        OK = 0;
                        sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                    }
                    else
                    {
                        sRetorno = Elgin.Analisa_RetornoImpressora();
                    }
                }

                iRetorno = 0;

                // The close runs even when the header or the second call failed, so it is
                // attempted on every path that does not throw.
                iRetorno = Elgin.Elgin_FechaRelatorioGerencial();

                if (iRetorno != 1)
                {
                    OK = 0;
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else if (OK == 1)
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }

                if (OK == 1)
                {
                    sRetorno = "";
                }
            }
            catch
            {
            }

            return sRetorno;
        }

        public static string Soften_DadosReducao(ref string Campo, 
                                                 ref string DTMOVIMENTO, ref string CRZ, ref string COO, ref string CRO, ref string DTEMISSAO, ref string HREMISSAO, ref string VENDABRUTA, ref string VENDACANCELADA, ref string VENDALIQUIDA, ref string CCF, ref string GRG, ref string GNF, ref string GTINICIAL, ref string GTFINAL, ref string VENDAF, ref string VENDAI, ref string VENDAN,
                                                 ref string ALIQ1, ref string ALIQ2, ref string ALIQ3, ref string ALIQ4, ref string ALIQ5, ref string ALIQ6, ref string ALIQ7, ref string ALIQ8, ref string ALIQ9, ref string ALIQ10, ref string ALIQ11, ref string ALIQ12, ref string ALIQ13, ref string ALIQ14, ref string ALIQ15, ref string ALIQ16,
                                                 ref string VENDAALIQ1, ref string VENDAALIQ2, ref string VENDAALIQ3, ref string VENDAALIQ4, ref string VENDAALIQ5, ref string VENDAALIQ6, ref string VENDAALIQ7, ref string VENDAALIQ8, ref string VENDAALIQ9, ref string VENDAALIQ10, ref string VENDAALIQ11, ref string VENDAALIQ12, ref string VENDAALIQ13, ref string VENDAALIQ14, ref string VENDAALIQ15, ref string VENDAALIQ16,
                                                 ref string NFABRICACAO, ref string MFADICIONAL, ref string TIPOECF, ref string MARCAECF, ref string MODELOECF, ref string VERSAOSB, ref string DATASB, ref string HORASB, ref string NSEQUENCIAECF, ref string CNPJUSUARIO, ref string IEUSUARIO, ref string NUSUARIO


            )
        {
            // Dados starts as 1242 spaces, the same length as the buffer filled below.
            string Dados = "".PadLeft(1242, ' ');

            // The reset runs before the read and its empty result is ignored.
            Soften_ResetaImpressora();

            int iRetorno = 0;
            string sRetorno = "";

            try
            {
                // Capacity and maximum capacity are both 1242, so the reply can never exceed that
                // many characters.
                StringBuilder cLinha = new StringBuilder(1242, 1242);
                iRetorno = Elgin.Elgin_DadosUltimaReducaoMFD(cLinha);

                if (iRetorno != 1)
                {
                    sRetorno = Elgin.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    sRetorno = Elgin.Analisa_RetornoImpressora();
                }

                // The buffer text is taken whatever iRetorno is, with leading and trailing spaces
                // trimmed.
                Dados = cLinha.ToString().Trim();

            }
            catch
            {
            }

            return sRetorno;
        }
    }
}
