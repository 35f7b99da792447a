/*
 * Wraps calls to the DarumaFramework fiscal printer library in static methods that return a
 * message string, where an empty string counts as success and any other text is the message from
 * Confere_Erro or a fixed message. Most receipt and report methods make a single framework call,
 * so callers drive the sequence of open, sell, total, pay and close. Soften_CupomVinculado,
 * Soften_Gerencial and Soften_CodigoBarra run several steps themselves and report the first
 * failure. The file-report methods first call LocalArquivo, which points two framework settings at
 * the nAssinado folder. AssinarArquivos later signs each file there and moves it to the Assinado
 * folder. Soften_DadosReducao slices one long fixed-width answer at fixed offsets and derives
 * gross and net sales from two totals.
 */
using System;
using System.Text;
using System.IO;

namespace ECF_Daruma
{
    /// <summary>
    /// Has no fields of its own and only static methods; each method calls DarumaFramework
    /// directly, and in most of them an exception is caught and leaves the empty string in place.
    /// </summary>
    public class Funcoes
    {
        /// <summary>
        /// Records a cash supply with the given payment form. The balance is formatted with at
        /// least two integer digits and two decimals in the current culture, so 5.5 becomes "05,50"
        /// under a comma culture. The starting "00,00" is always overwritten before use.
        /// </summary>
        public static string Soften_Abertuadodia(float SaldoCaixa, string FormaPagamento)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                string SCX = "00,00";
                SCX = string.Format("{0:00.00}", SaldoCaixa);
                rt = DarumaFramework.iSuprimento_ECF_Daruma(SCX, FormaPagamento);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Reports whether a Z reduction is pending. Pendente is cleared first, so it ends true
        /// only when the status text is exactly "1". A failing call or an exception leaves it
        /// false.
        /// </summary>
        public static string Soften_ReducaoZPendente(ref bool Pendente)
        {
            string retorno = "";
            try
            {
                Pendente = false;
                int rt = 0;
                // Status starts as a single space, so the string handed to the framework by
                // reference is not empty.
                string Status = " ";
                rt = DarumaFramework.rVerificarReducaoZ_ECF_Daruma(ref Status);
                retorno = DarumaFramework.Confere_Erro(rt);
                if (Status == "1")
                {
                    Pendente = true;
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Issues the Z reduction with the current local date as ddMMyy and time as HHmmss, each
        /// read from DateTime.Now at the call. Unlike Soften_ReducaoZ, it returns the exception
        /// message when the call throws, so a crash is not mistaken for success.
        /// </summary>
        public static string Soften_Fechamentododia()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iReducaoZ_ECF_Daruma(DateTime.Now.ToString("ddMMyy"), DateTime.Now.ToString("HHmmss"));
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch (Exception ex)
            {
                retorno = ex.Message;
            }
            return (retorno);
        }
        /// <summary>
        /// Selects the framework's "FISCAL" product and discards its return code. There is no try
        /// block, so this returns an empty string unless the call throws, and then the exception
        /// reaches the caller.
        /// </summary>
        public static string Soften_DefineECF()
        {
            DarumaFramework.eDefinirProduto_Daruma("FISCAL");
            return ("");
        }
        /// <summary>
        /// Returns empty when the printer answers as switched on, otherwise the Confere_Erro
        /// message. Soften_DadosReducao stops early on any non-empty result from here.
        /// </summary>
        public static string Soften_VerificaLigado()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.rVerificarImpressoraLigada_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Fills Serie from information index "77". Serie is first reset to 20 spaces so a sized
        /// string goes to the framework. The text is returned as received, with no trimming.
        /// </summary>
        public static string Soften_NumeroSerie(ref string Serie)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                Serie = "".PadLeft(20, ' ');
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("77", ref Serie);
                retorno = DarumaFramework.Confere_Erro(rt);

            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Reads information index "1" into a 20-space string and leaves it as text. No parsing or
        /// scaling is done here, unlike Soften_CupomSubtotal.
        /// </summary>
        public static string Soften_GrandeTotal(ref string ValorTotal)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                ValorTotal = "".PadLeft(20, ' ');
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("1", ref ValorTotal);
                retorno = DarumaFramework.Confere_Erro(rt);

            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Issues the same Z reduction call as Soften_Fechamentododia, but an exception is
        /// swallowed and an empty string comes back.
        /// </summary>
        public static string Soften_ReducaoZ()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iReducaoZ_ECF_Daruma(DateTime.Now.ToString("ddMMyy"), DateTime.Now.ToString("HHmmss"));
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Opens a fiscal receipt for the CPF with empty name and address. Only when that returns
        /// no message does it fill Cupom through Soften_NumeroCupom and CCF from index "30". If the
        /// open fails, both ref values stay as the caller passed them. The returned text reflects
        /// only the open call, not the two reads.
        /// </summary>
        public static string Soften_AbreCupom(string CPF, ref string Cupom, ref string CCF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = -1;
                rt = DarumaFramework.iCFAbrir_ECF_Daruma(CPF, "", "");
                retorno = DarumaFramework.Confere_Erro(rt);
                if (retorno == "")
                {
                    Cupom = "".PadLeft(6, ' ');
                    // The message from Soften_NumeroCupom is ignored; that method blanks Cupom to
                    // six spaces itself when its read fails.
                    Soften_NumeroCupom(ref Cupom);
                    CCF = "".PadLeft(6, ' ');
                    rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("30", ref CCF);
                    // A failing CCF read resets CCF to six spaces, so the caller sees a blank
                    // field rather than partial text.
                    if (rt != 1)
                    {
                        CCF = "".PadLeft(6, ' ');
                    }
                }

            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Sells one item, discounted by a value. Inputs are cut to fixed lengths first: the code
        /// to 13 characters and the description to 29. Any tax code whose length is neither 4 nor 2
        /// becomes "FF", and the unit is passed unchanged. Unlike most methods here, an exception
        /// such as a null Codigo returns the exception message.
        /// </summary>
        public static string Soften_VenderItem(string Codigo, string Descricao, string Aliquota, float Quantidade, float ValorUnitario, string Unidade, float VlDesconto)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                if (Codigo.Length > 13) Codigo = Codigo.Substring(0, 13);
                if (Descricao.Length > 29) Descricao = Descricao.Substring(0, 29);
                // For example "18,00" has five characters and becomes "FF", while "1800" or "AB"
                // pass through unchanged.
                if ((Aliquota.Length != 4) && (Aliquota.Length != 2)) Aliquota = "FF";
                // Quantity and unit price use three decimals in the current culture. For example
                // 1.5 becomes "01,500". The discount goes as a value discount ("D$") with two
                // decimals.
                rt = DarumaFramework.iCFVender_ECF_Daruma(Aliquota, string.Format("{0:00.000}", Quantidade), string.Format("{0:00.000}", ValorUnitario), "D$", string.Format("{0:00.00}", VlDesconto), Codigo, Unidade, Descricao);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch (Exception ex)
            {
                retorno = ex.Message;
            }
            return (retorno);
        }
        /// <summary>
        /// Cancels the last item sold on the open receipt in one framework call.
        /// </summary>
        public static string Soften_CancelaItemAnterior()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCFCancelarUltimoItem_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Cancels an item by number, sent with leading zeros to at least three digits. 7 becomes
        /// "007", while 1234 stays "1234" because PadLeft never truncates. A negative number keeps
        /// its sign, so -5 is sent as "0-5".
        /// </summary>
        public static string Soften_CancelaItem(int Item)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCFCancelarItem_ECF_Daruma(Item.ToString().PadLeft(3, '0'));
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Starts totalling the receipt with a value discount ("D$") formatted with two decimals. A
        /// discount of 0 goes as "00,00" under a comma culture.
        /// </summary>
        public static string Soften_IniciaFechamentoCupom(float VlDesconto)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCFTotalizarCupom_ECF_Daruma("D$", string.Format("{0:00.00}", VlDesconto));
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Records one payment of ValorPago under the payment form text Forma, with an empty third
        /// argument. The amount is formatted like the other two-decimal values here.
        /// </summary>
        public static string Soften_FormaPagamento(string Forma, float ValorPago)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCFEfetuarPagamento_ECF_Daruma(Forma, string.Format("{0:00.00}", ValorPago), "");
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Closes the receipt with the first argument fixed as "0" and Obs cut to 320 characters. A
        /// null Obs throws inside the try, and the method then returns empty.
        /// </summary>
        public static string Soften_FechaCupom(string Obs)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                if (Obs.Length > 320) Obs = Obs.Substring(0, 320);
                rt = DarumaFramework.iCFEncerrar_ECF_Daruma("0", Obs);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Reads index "50" into a six-space field, parses it, writes it back zero-padded to six
        /// digits and then cancels the receipt. Int32.TryParse allows surrounding spaces, so "
        /// 1234" gives Cupom "001234". Unparsable text leaves iCNFL at 0, which passes the negative
        /// check, so Cupom becomes "000000" and the cancel still runs. Only a parsed negative
        /// number returns the fixed message without cancelling.
        /// </summary>
        public static string Soften_CancelaCupom(ref string Cupom)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                int iCNFL = 0;
                rt = 0;
                Cupom = "".PadLeft(6, ' ');
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("50", ref Cupom);
                Int32.TryParse(Cupom, out iCNFL);
                if (iCNFL < 0)
                {
                    return ("Não foi possivel obter o número do cupom!");
                }
                else
                {
                    Cupom = iCNFL.ToString().PadLeft(6, '0');
                    rt = 0;
                    rt = DarumaFramework.iCFCancelar_ECF_Daruma();
                    retorno = DarumaFramework.Confere_Erro(rt);
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Reads index "26" into a six-space field. When rt is not 1, Cupom is reset to six spaces,
        /// while the Confere_Erro text is still returned to the caller.
        /// </summary>
        public static string Soften_NumeroCupom(ref string Cupom)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                Cupom = "".PadLeft(6, ' ');
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("26", ref Cupom);
                retorno = DarumaFramework.Confere_Erro(rt);
                if (rt != 1)
                {
                    Cupom = "".PadLeft(6, ' ');
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Opens a linked receipt, prints Texto and closes it. Printing and closing run only when
        /// the open returned exactly 1. Text longer than 480 characters goes in two calls: the
        /// first 480, then the whole rest in one piece. So 700 characters are sent as 480 and 220,
        /// and 1200 as 480 and 720.
        /// </summary>
        public static string Soften_CupomVinculado(string Forma, ref string Texto)
        {
            int rt = 1;
            string retorno = "";
            try
            {
                int rt2 = 0;
                rt2 = DarumaFramework.iCCDAbrirPadrao_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt2);
                if (retorno != "")
                {
                    // rt works as a sticky success flag. Any step that returns a message clears
                    // it, and retorno keeps the first such message.
                    rt = 0;
                }
                int rt3 = 0;
                if (rt2 == 1)
                {
                    if (Texto.Length > 480)
                    {
                        rt3 = DarumaFramework.iCCDImprimirTexto_ECF_Daruma(Texto.Substring(0, 480));
                        // In the long-text branch, the first chunk's message replaces retorno
                        // whatever the open left in it.
                        retorno = DarumaFramework.Confere_Erro(rt3);
                        if (retorno != "")
                        {
                            rt = 0;
                        }
                        rt3 = DarumaFramework.iCCDImprimirTexto_ECF_Daruma(Texto.Substring(480));
                        // Once rt is 0, later messages no longer overwrite retorno, so the first
                        // failure's text is the one returned.
                        if (rt == 1) retorno = DarumaFramework.Confere_Erro(rt3);
                        if (retorno != "")
                        {
                            rt = 0;
                        }
                    }
                    else
                    {
                        rt3 = DarumaFramework.iCCDImprimirTexto_ECF_Daruma(Texto);
                        retorno = DarumaFramework.Confere_Erro(rt3);
                        if (retorno != "")
                        {
                            rt = 0;
                        }
                    }
                    rt3 = DarumaFramework.iCCDFechar_ECF_Daruma();
                    // The close runs even after a print step failed, so the linked receipt is not
                    // left open by this method.
                    if (rt == 1) retorno = DarumaFramework.Confere_Erro(rt3);
                    if (retorno != "")
                    {
                        rt = 0;
                    }
                }
                // When no step recorded a failure, any leftover text is cleared and the method
                // returns empty.
                if (rt == 1)
                {
                    retorno = "";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Opens a linked receipt with the framework's default call; Forma is not passed on.
        /// Printing and closing are left to Soften_UsaCupomVinculado and
        /// Soften_FechaCupomVinculado.
        /// </summary>
        public static string Soften_AbreCupomVinculado(string Forma)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCCDAbrirPadrao_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Prints Texto on the open linked receipt in one call, with no 480-character split as in
        /// Soften_CupomVinculado.
        /// </summary>
        public static string Soften_UsaCupomVinculado(string Texto)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCCDImprimirTexto_ECF_Daruma(Texto);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Closes the linked receipt opened by Soften_AbreCupomVinculado.
        /// </summary>
        public static string Soften_FechaCupomVinculado()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCCDFechar_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Prints Texto on a management report line by line and then closes it. This method does
        /// not open the report; Soften_UsaGerencial is the method here that does. Empty text reads
        /// no lines and leaves rt2 at 0, so nothing is printed or closed and empty is returned. A
        /// null Texto makes StringReader throw, and the method then returns empty.
        /// </summary>
        public static string Soften_Gerencial(string Texto)
        {
            int rt = 1;
            string retorno = "";
            try
            {
                int rt2 = 0;
                int rt3 = 0;
                using (StringReader reader = new StringReader(Texto))
                {
                    string line;
                    // ReadLine splits on \r\n, \n or \r and drops the separator, so each line is
                    // re-terminated. "A\nB" is sent as "A\r\n" and then "B\r\n".
                    while ((line = reader.ReadLine()) != null)
                    {
                        rt2 = DarumaFramework.iRGImprimirTexto_ECF_Daruma(line + "\r\n");
                        if (rt == 1) retorno = DarumaFramework.Confere_Erro(rt2);
                        if (retorno != "")
                        {
                            rt = 0;
                        }
                    }
                }
                // rt2 holds only the last line's result, so the close depends on that line alone
                // and not on earlier lines.
                if (rt2 == 1)
                {
                    rt3 = 0;
                    rt3 = DarumaFramework.iRGFechar_ECF_Daruma();
                    if (rt == 1) retorno = DarumaFramework.Confere_Erro(rt3);
                    if (retorno != "")
                    {
                        rt = 0;
                    }
                }
                if (rt == 1)
                {
                    retorno = "";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Opens a management report with an empty title and prints Texto in one call. The open's
        /// return code is overwritten before it is checked, so the message reflects only the print.
        /// </summary>
        public static string Soften_UsaGerencial(string Texto)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iRGAbrir_ECF_Daruma("");
                rt = DarumaFramework.iRGImprimirTexto_ECF_Daruma(Texto);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Closes the management report opened by Soften_UsaGerencial.
        /// </summary>
        public static string Soften_FechaGerencial()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iRGFechar_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Makes no framework call and always returns an empty string. Soften_CaixaSuprimento,
        /// Soften_CaixaSangria and Soften_CupomSubtotal call it first and ignore its result.
        /// </summary>
        public static string Soften_ResetaImpressora()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = 0;
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Opens the cash drawer through the framework and returns its message.
        /// </summary>
        public static string Soften_Gaveta()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.eAbrirGaveta_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Makes the same supply call as Soften_Abertuadodia. The amount has two decimals, so 100
        /// becomes "100,00" under a comma culture.
        /// </summary>
        public static string Soften_CaixaSuprimento(float SaldoCaixa, string FormaPagamento)
        {
            Soften_ResetaImpressora();
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iSuprimento_ECF_Daruma(string.Format("{0:00.00}", SaldoCaixa), FormaPagamento);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Records a cash withdrawal of SaldoCaixa, formatted with two decimals, with an empty
        /// second argument.
        /// </summary>
        public static string Soften_CaixaSangria(float SaldoCaixa)
        {
            Soften_ResetaImpressora();
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iSangria_ECF_Daruma(string.Format("{0:00.00}", SaldoCaixa), "");
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Reads the open receipt's subtotal into a StringBuilder of capacity 12 and parses it with
        /// the current culture. The result is divided by 100 only when it is positive, so "1550"
        /// becomes 15.5. TotalCupom is cleared first, and unparsable or blank text leaves it at 0.
        /// </summary>
        public static string Soften_CupomSubtotal(ref float TotalCupom)
        {
            TotalCupom = 0;
            Soften_ResetaImpressora();
            int rt = 0;
            string retorno = "";
            string Resultado = "".PadLeft(14, ' ');
            try
            {
                StringBuilder ptValor = new StringBuilder(12);
                rt = DarumaFramework.rCFSubTotal_ECF_Daruma(ptValor);
                retorno = DarumaFramework.Confere_Erro(rt);
                Resultado = ptValor.ToString();
                if (Resultado.Trim().Length > 0)
                {
                    float.TryParse(Resultado.Trim(), out TotalCupom);
                }
                if (TotalCupom > 0)
                {
                    TotalCupom = TotalCupom / 100;
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Identifies the consumer. The framework call takes name, address and then CPF, a
        /// different order from this method's parameters.
        /// </summary>
        public static string Soften_IdentificaConsumidor(string CPF, string NOME, string ENDERECO)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iCFIdentificarConsumidor_ECF_Daruma(NOME, ENDERECO, CPF);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Prints a pre-sale ticket as a management report. It opens with a fixed title, prints a
        /// caption indented by 15 spaces, prints Texto as a barcode with fixed settings and a
        /// closing caption, and then closes. Each step has its own try, so a throw in one step does
        /// not skip the next, and the close is attempted after earlier failures.
        /// </summary>
        public static string Soften_CodigoBarra(string Texto)
        {
            int rt = 1;
            string retorno = "";
            int RetAux = 0;
            try
            {
                try
                {
                    RetAux = 0;
                    RetAux = DarumaFramework.iRGAbrir_ECF_Daruma("TICKET PRE-VENDA");
                    // The open's message goes into retorno but does not clear rt, and the text
                    // step then overwrites it. So only failures from the text step onward are kept
                    // as the returned message.
                    retorno = DarumaFramework.Confere_Erro(RetAux);
                }
                catch
                {
                }
                try
                {
                    RetAux = DarumaFramework.iRGImprimirTexto_ECF_Daruma("".PadLeft(15, ' ') + "APRESENTE NO CAIXA\r\n\r\n");
                    retorno = DarumaFramework.Confere_Erro(RetAux);
                    if (retorno != "")
                    {
                        rt = 0;
                    }
                }
                catch
                {
                }
                try
                {
                    RetAux = 0;
                    RetAux = DarumaFramework.iImprimirCodigoBarras_ECF_Daruma("5", "2", "162", "1", Texto, "1", " \r\n" + "".PadLeft(18, ' ') + "BOAS COMPRAS\r\n");
                    // The barcode and close steps only record their message while rt is still 1,
                    // so the earliest failure from the text step on is the one returned.
                    if (rt == 1) retorno = DarumaFramework.Confere_Erro(RetAux);
                    if (retorno != "")
                    {
                        rt = 0;
                    }
                }
                catch
                {
                }
                try
                {
                    RetAux = 0;
                    RetAux = DarumaFramework.iRGFechar_ECF_Daruma();
                    if (rt == 1) retorno = DarumaFramework.Confere_Erro(RetAux);
                    if (retorno != "")
                    {
                        rt = 0;
                    }
                }
                catch
                {
                }
                if (rt == 1)
                {
                    retorno = "";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Builds the path of the nAssinado folder under the application startup folder, creates
        /// it, stores it in two framework settings under START and returns it. If reading the
        /// startup path throws, the starting "\PAF-ECF\" path is used instead. When the folder
        /// still does not exist, the user sees a message and an empty string comes back. The
        /// file-report methods treat that as a reason not to call the framework.
        /// </summary>
        public static string LocalArquivo()
        {
            int rt = 0;
            string Retorno = @"\PAF-ECF\";
            try
            {
                Retorno = System.Windows.Forms.Application.StartupPath.ToString() + @"\nAssinado\";
            }
            catch
            {
            }
            try
            {
                System.IO.Directory.CreateDirectory(Retorno);
            }
            catch
            {
            }
            try
            {
                // The results of the two setting writes are not checked; only whether the folder
                // exists decides the return value.
                rt = DarumaFramework.regAlterarValor_Daruma(@"START\LocalArquivosRelatorios", Retorno);
            }
            catch
            {
            }
            try
            {
                rt = DarumaFramework.regAlterarValor_Daruma(@"START\LocalArquivos", Retorno);
            }
            catch
            {
            }
            try
            {
                if (!System.IO.Directory.Exists(Retorno))
                {
                    System.Windows.Forms.MessageBox.Show("Não foi possivel criar o diretorio " + Retorno + Environment.NewLine + "Não foi possivel gerar o arquivo!");
                    Retorno = "";
                }
            }
            catch
            {
            }
            return (Retorno);
        }
        /// <summary>
        /// Passes every file in the nAssinado folder to Assinar and collects one line for each file
        /// it reports as moved. A throw for one file is swallowed, so the loop goes on. Afterwards
        /// it writes the public-key XML. GetFiles is outside any try, so a missing folder throws to
        /// the caller. When the key file is absent, Assinar shows a message box for each file.
        /// </summary>
        public static string AssinarArquivos()
        {
            string Retorno = "";
            string diretorio = System.Windows.Forms.Application.StartupPath + @"\nAssinado\";
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(diretorio);
            System.IO.FileInfo[] infoarquivos = dir.GetFiles("*.*");
            foreach (System.IO.FileInfo arqs in infoarquivos)
            {
                try
                {
                    string caminho = "";
                    caminho = arqs.FullName;
                    if (System.IO.File.Exists(caminho))
                    {
                        string ret = "";
                        ret = Assinar(caminho);
                        if (ret.Length > 0)
                        {
                            Retorno = Retorno + ret + Environment.NewLine;
                        }
                    }
                }
                catch
                {
                }
            }
            try
            {
                ArqXML_Assinatura();
            }
            catch
            {
            }
            return (Retorno);
        }
        /// <summary>
        /// Signs one file with the key file in the startup folder and moves it from nAssinado to
        /// Assinado. It returns the new path, or empty when the file is skipped or the signing or
        /// move did not succeed. The Assinado folder is created first so the move has a target.
        /// </summary>
        public static string Assinar(string Arquivo)
        {
            string Retorno = "";
            try
            {
                System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + @"\Assinado\");
            }
            catch
            {
            }
            int rt = 0;
            if (System.IO.File.Exists(System.Windows.Forms.Application.StartupPath + @"\soften.key"))
            {
                // Files ending in ".log" and names starting with "Auditoria_ECF" are skipped
                // without a message. Both checks are case-sensitive, so ".LOG" is not skipped.
                if (Arquivo.EndsWith(".log"))
                {
                    return "";
                }
                if (System.IO.Path.GetFileName(Arquivo).StartsWith("Auditoria_ECF"))
                {
                    return "";
                }
                if (System.IO.File.Exists(Arquivo))
                {
                    try
                    {
                        rt = DarumaFramework.eRSAAssinarArquivo_ECF_Daruma(Arquivo, System.Windows.Forms.Application.StartupPath + @"\soften.key");
                    }
                    catch
                    {
                    }
                    if (rt == 1)
                    {
                        Retorno = Arquivo;
                        // The target path replaces every "nAssinado" in the full path, so
                        // "...\nAssinado\r1.txt" becomes "...\Assinado\r1.txt".
                        Retorno = Retorno.Replace("nAssinado", "Assinado").ToString();
                        try
                        {
                            // Any file already at the target is deleted first, because File.Move
                            // throws when the destination exists.
                            if (System.IO.File.Exists(Retorno))
                            {
                                System.IO.File.Delete(Retorno);
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            System.IO.File.Move(Arquivo, Retorno);
                        }
                        catch
                        {
                        }
                        try
                        {
                            // If the move did not land, no file exists at the target, so the path
                            // is cleared and AssinarArquivos does not list it.
                            if (!System.IO.File.Exists(Retorno))
                            {
                                Retorno = "";
                                rt = 0;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Não foi localizado o arquivo " + Arquivo);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Não foi possivel localizar o arquivo Soften.key");
            }
            return (Retorno);
        }
        /// <summary>
        /// Reads the public modulus and exponent from the key file into 256-space strings. When the
        /// read returns 1, it writes both into an XML file in the Assinado folder. The exponent is
        /// trimmed and left-padded with zeros to 256 characters, so a 6-character value gets 250
        /// leading zeros. FileMode.Create replaces an earlier file, and a missing Assinado folder
        /// throws to the caller.
        /// </summary>
        public static void ArqXML_Assinatura()
        {
            string CaminhoPublica = "";
            CaminhoPublica = System.Windows.Forms.Application.StartupPath + @"\soften.key";
            string Modulo = "".PadLeft(256, ' ');
            string Expoente = "".PadLeft(256, ' ');
            int rt = 0;
            if (System.IO.File.Exists(CaminhoPublica))
            {
                rt = DarumaFramework.rRSAChavePublica_ECF_Daruma(CaminhoPublica, ref Modulo, ref Expoente);
                if (rt == 1)
                {
                    if (Modulo.Length > 0 && Expoente.Length > 0)
                    {
                        string ArqChave = "";
                        ArqChave = "<?xml version=\"1.0\"?><empresa_desenvolvedora><nome>Norsadex Nornedor Garrifen Me</nome><chave><modulo>" + Modulo.Trim() + "</modulo><expoente_publico>" + Expoente.Trim().PadLeft(256, '0') + "</expoente_publico></chave></empresa_desenvolvedora>";
                        FileStream GeraArq = new FileStream(System.Windows.Forms.Application.StartupPath + @"\Assinado\Norsadex Nornedor Garrifen Me.xml", FileMode.Create);
                        StreamWriter gravador = new StreamWriter(GeraArq);
                        gravador.Write(ArqChave);
                        gravador.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Asks the framework for a file's MD5 values: the first builder's text goes to MD5H and
        /// the second to MD5A, each builder with capacity 300. Both outputs are cleared first, so a
        /// missing file or a throw leaves them empty. The framework's return code is stored in the
        /// shared DarumaFramework.iRetorno rather than returned.
        /// </summary>
        public static void MD5(string Arquivo, ref string MD5H, ref string MD5A)
        {
            MD5A = "";
            MD5H = "";
            try
            {
                if (System.IO.File.Exists(Arquivo))
                {
                    StringBuilder Hash = new StringBuilder(300);
                    StringBuilder MD5Hex = new StringBuilder(300);
                    int i = 0;
                    DarumaFramework.iRetorno = DarumaFramework.rCalcularMD5_ECF_Daruma(Arquivo, Hash, MD5Hex);
                    DarumaFramework.Confere_Erro(i);
                    MD5H = Hash.ToString();
                    MD5A = MD5Hex.ToString();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Prints an X reading on the printer and returns its message.
        /// </summary>
        public static string Soften_LeituraX()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.iLeituraX_ECF_Daruma();
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Produces the X reading through the framework's file-generating call, after LocalArquivo
        /// has set the output folder. If no folder is available, it returns the fixed message
        /// without calling the framework.
        /// </summary>
        public static string Soften_LeituraXSerial()
        {
            int rt = 0;
            string retorno = "";
            try
            {
                string Local = "";
                Local = LocalArquivo();
                if (Local != "")
                {
                    rt = DarumaFramework.rLeituraX_ECF_Daruma();
                    retorno = DarumaFramework.Confere_Erro(rt);
                }
                else
                {
                    retorno = "Não foi possivel definir o endereço para gerar o arquivo!";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Sets the framework's LMFCompleta setting to "1" and then reads the fiscal memory between
        /// the two filters. The setting write has its own try, so a failure there does not stop the
        /// read.
        /// </summary>
        public static string Soften_LMFC(string FiltroI, string FiltroF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.regAlterarValor_Daruma("ECF\\LMFCompleta", "1");
            }
            catch
            {
            }
            try
            {
                rt = DarumaFramework.iMFLer_ECF_Daruma(FiltroI, FiltroF);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Uses the same "1" setting as Soften_LMFC, but reads through the serial call into the
        /// folder set by LocalArquivo. It skips the read and returns the fixed message when no
        /// folder is available.
        /// </summary>
        public static string Soften_LMFCEspelho(string FiltroI, string FiltroF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.regAlterarValor_Daruma("ECF\\LMFCompleta", "1");
            }
            catch
            {
            }
            try
            {
                string Local = "";
                Local = LocalArquivo();
                if (Local != "")
                {
                    rt = DarumaFramework.iMFLerSerial_ECF_Daruma(FiltroI, FiltroF);
                    retorno = DarumaFramework.Confere_Erro(rt);
                }
                else
                {
                    retorno = "Não foi possivel definir o endereço para gerar o arquivo!";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Generates a report from the "MF" source after setting LMFCompleta to "1". Tipo 1 passes
        /// "CRZ" as the filter kind, and any other value passes "DATAM".
        /// </summary>
        public static string Soften_LMFCCotepe(int Tipo, string FiltroI, string FiltroF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.regAlterarValor_Daruma("ECF\\LMFCompleta", "1");
            }
            catch
            {
            }
            try
            {
                string Local = "";
                Local = LocalArquivo();
                if (Local != "")
                {
                    if (Tipo == 1)
                    {
                        rt = DarumaFramework.rGerarRelatorio_ECF_Daruma("MF", "CRZ", FiltroI, FiltroF);
                    }
                    else
                    {
                        rt = DarumaFramework.rGerarRelatorio_ECF_Daruma("MF", "DATAM", FiltroI, FiltroF);
                    }
                    retorno = DarumaFramework.Confere_Erro(rt);
                }
                else
                {
                    retorno = "Não foi possivel definir o endereço para gerar o arquivo!";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Sets LMFCompleta to "0" before the same fiscal-memory read as Soften_LMFC; the two
        /// differ only in this setting value.
        /// </summary>
        public static string Soften_LMFS(string FiltroI, string FiltroF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.regAlterarValor_Daruma("ECF\\LMFCompleta", "0");
            }
            catch
            {
            }
            try
            {
                rt = DarumaFramework.iMFLer_ECF_Daruma(FiltroI, FiltroF);
                retorno = DarumaFramework.Confere_Erro(rt);
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Serial counterpart of Soften_LMFS, writing to the folder from LocalArquivo, with
        /// LMFCompleta set to "0".
        /// </summary>
        public static string Soften_LMFSEspelho(string FiltroI, string FiltroF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                rt = DarumaFramework.regAlterarValor_Daruma("ECF\\LMFCompleta", "0");
            }
            catch
            {
            }
            try
            {
                string Local = "";
                Local = LocalArquivo();
                if (Local != "")
                {
                    rt = DarumaFramework.iMFLerSerial_ECF_Daruma(FiltroI, FiltroF);
                    retorno = DarumaFramework.Confere_Erro(rt);
                }
                else
                {
                    retorno = "Não foi possivel definir o endereço para gerar o arquivo!";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Generates the MFD mirror into the LocalArquivo folder. Tipo 1 passes "2" as the first
        /// argument, and any other value passes "1".
        /// </summary>
        public static string Soften_MFDEspelho(int Tipo, string FiltroI, string FiltroF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                string Local = "";
                Local = LocalArquivo();
                if (Local != "")
                {
                    if (Tipo == 1)
                    {
                        rt = DarumaFramework.rGerarEspelhoMFD_ECF_Daruma("2", FiltroI, FiltroF);
                    }
                    else
                    {
                        rt = DarumaFramework.rGerarEspelhoMFD_ECF_Daruma("1", FiltroI, FiltroF);
                    }
                    retorno = DarumaFramework.Confere_Erro(rt);
                }
                else
                {
                    retorno = "Não foi possivel definir o endereço para gerar o arquivo!";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Same choice as Soften_LMFCCotepe, but with the "MFD" source: Tipo 1 selects "CRZ" and
        /// anything else "DATAM". LMFCompleta is not changed here.
        /// </summary>
        public static string Soften_MFDCotepe(int Tipo, string FiltroI, string FiltroF)
        {
            int rt = 0;
            string retorno = "";
            try
            {
                string Local = "";
                Local = LocalArquivo();
                if (Local != "")
                {
                    if (Tipo == 1)
                    {
                        rt = DarumaFramework.rGerarRelatorio_ECF_Daruma("MFD", "CRZ", FiltroI, FiltroF);
                    }
                    else
                    {
                        rt = DarumaFramework.rGerarRelatorio_ECF_Daruma("MFD", "DATAM", FiltroI, FiltroF);
                    }
                    retorno = DarumaFramework.Confere_Erro(rt);
                }
                else
                {
                    retorno = "Não foi possivel definir o endereço para gerar o arquivo!";
                }
            }
            catch
            {
            }
            return (retorno);
        }
        /// <summary>
        /// Fills the ref strings with the last reduction's values and the printer's identity, then
        /// derives gross and net sales. It returns at once with the Soften_VerificaLigado message
        /// when the printer is not reported on. Each read is in its own try, and the rt codes are
        /// never checked. On a throw, outputs assigned before it keep their new values and the rest
        /// stay as passed in. The returned string is the Soften_VerificaLigado result, so it is
        /// empty on every path that reaches the end.
        /// </summary>
        public static string Soften_DadosReducao(ref string Campo, ref string DTMOVIMENTO, ref string CRZ, ref string COO, ref string CRO, ref string DTEMISSAO, ref string HREMISSAO, ref string VENDABRUTA, ref string VENDACANCELADA, ref string VENDALIQUIDA, ref string CCF, ref string GRG, ref string GNF, ref string GTINICIAL, ref string GTFINAL, ref string VENDAF, ref string VENDAI, ref string VENDAN, ref string ALIQ1, ref string ALIQ2, ref string ALIQ3, ref string ALIQ4, ref string ALIQ5, ref string ALIQ6, ref string ALIQ7, ref string ALIQ8, ref string ALIQ9, ref string ALIQ10, ref string ALIQ11, ref string ALIQ12, ref string ALIQ13, ref string ALIQ14, ref string ALIQ15, ref string ALIQ16, ref string VENDAALIQ1, ref string VENDAALIQ2, ref string VENDAALIQ3, ref string VENDAALIQ4, ref string VENDAALIQ5, ref string VENDAALIQ6, ref string VENDAALIQ7, ref string VENDAALIQ8, ref string VENDAALIQ9, ref string VENDAALIQ10, ref string VENDAALIQ11, ref string VENDAALIQ12, ref string VENDAALIQ13, ref string VENDAALIQ14, ref string VENDAALIQ15, ref string VENDAALIQ16, ref string NFABRICACAO, ref string MFADICIONAL, ref string TIPOECF, ref string MARCAECF, ref string MODELOECF, ref string VERSAOSB, ref string DATASB, ref string HORASB, ref string NSEQUENCIAECF, ref string CNPJUSUARIO, ref string IEUSUARIO, ref string NUSUARIO)
        {
            int rt = 0;
            string retorno = "";
            retorno = Soften_VerificaLigado();
            if (retorno.Length > 0)
            {
                return (retorno);
            }
            try
            {
                string Aux1 = new String(' ', 2);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("94", ref Aux1);
                // PadLeft only pads and never trims, so "5" becomes "05", while Substring keeps
                // the first two characters of a longer answer.
                NUSUARIO = Aux1.PadLeft(2, '0').Substring(0, 2);
            }
            catch
            {
            }
            try
            {
                // The answer is read as a fixed-width record: it is left-padded with zeros to 1164
                // characters, then each value is a Substring at a fixed offset, so CRZ is
                // characters 926 to 929. A shorter answer gets zeros at the front and shifts every
                // field right.
                string Aux1 = new String(' ', 1164);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("140", ref Aux1);
                CRZ = Aux1.PadLeft(1164, '0').Substring(926, 4);
                COO = Aux1.PadLeft(1164, '0').Substring(934, 6);
                CRO = Aux1.PadLeft(1164, '0').Substring(922, 4);
                // Reorders the first eight characters as 4 to 7, then 2 to 3, then 0 to 1, so
                // "ABCDEFGH" becomes "EFGHCDAB".
                DTMOVIMENTO = Aux1.PadLeft(1164, '0').Substring(4, 4) + Aux1.PadLeft(1164, '0').Substring(2, 2) + Aux1.PadLeft(1164, '0').Substring(0, 2);
                VENDACANCELADA = Aux1.PadLeft(1164, '0').Substring(72, 14);
                GTINICIAL = Aux1.PadLeft(1164, '0').Substring(26, 18);
                GTFINAL = Aux1.PadLeft(1164, '0').Substring(8, 18);
                CCF = Aux1.PadLeft(1164, '0').Substring(946, 6);
                GRG = Aux1.PadLeft(1164, '0').Substring(958, 6);
                GNF = Aux1.PadLeft(1164, '0').Substring(940, 6);
                VENDAF = Aux1.PadLeft(1164, '0').Substring(352, 14);
                VENDAI = Aux1.PadLeft(1164, '0').Substring(380, 14);
                VENDAN = Aux1.PadLeft(1164, '0').Substring(408, 14);
                // Tax-rate slots are four characters at steps of five from offset 843. An all-zero
                // slot becomes four spaces; in a four-character slot, Replace can match only the
                // whole value.
                ALIQ1 = Aux1.PadLeft(1164, '0').Substring(843, 4).Replace("0000", "    ");
                ALIQ2 = Aux1.PadLeft(1164, '0').Substring(848, 4).Replace("0000", "    ");
                ALIQ3 = Aux1.PadLeft(1164, '0').Substring(853, 4).Replace("0000", "    ");
                ALIQ4 = Aux1.PadLeft(1164, '0').Substring(858, 4).Replace("0000", "    ");
                ALIQ5 = Aux1.PadLeft(1164, '0').Substring(863, 4).Replace("0000", "    ");
                ALIQ6 = Aux1.PadLeft(1164, '0').Substring(868, 4).Replace("0000", "    ");
                ALIQ7 = Aux1.PadLeft(1164, '0').Substring(873, 4).Replace("0000", "    ");
                ALIQ8 = Aux1.PadLeft(1164, '0').Substring(878, 4).Replace("0000", "    ");
                ALIQ9 = Aux1.PadLeft(1164, '0').Substring(883, 4).Replace("0000", "    ");
                ALIQ10 = Aux1.PadLeft(1164, '0').Substring(888, 4).Replace("0000", "    ");
                ALIQ11 = Aux1.PadLeft(1164, '0').Substring(893, 4).Replace("0000", "    ");
                ALIQ12 = Aux1.PadLeft(1164, '0').Substring(898, 4).Replace("0000", "    ");
                ALIQ13 = Aux1.PadLeft(1164, '0').Substring(903, 4).Replace("0000", "    ");
                ALIQ14 = Aux1.PadLeft(1164, '0').Substring(908, 4).Replace("0000", "    ");
                ALIQ15 = Aux1.PadLeft(1164, '0').Substring(913, 4).Replace("0000", "    ");
                ALIQ16 = Aux1.PadLeft(1164, '0').Substring(918, 4).Replace("0000", "    ");
                // Sales per rate are 14-character fields placed back to back from offset 128. Slot
                // n starts at 128 + 14 × (n − 1), so slot 16 starts at 338.
                VENDAALIQ1 = Aux1.PadLeft(1164, '0').Substring(128, 14);
                VENDAALIQ2 = Aux1.PadLeft(1164, '0').Substring(142, 14);
                VENDAALIQ3 = Aux1.PadLeft(1164, '0').Substring(156, 14);
                VENDAALIQ4 = Aux1.PadLeft(1164, '0').Substring(170, 14);
                VENDAALIQ5 = Aux1.PadLeft(1164, '0').Substring(184, 14);
                VENDAALIQ6 = Aux1.PadLeft(1164, '0').Substring(198, 14);
                VENDAALIQ7 = Aux1.PadLeft(1164, '0').Substring(212, 14);
                VENDAALIQ8 = Aux1.PadLeft(1164, '0').Substring(226, 14);
                VENDAALIQ9 = Aux1.PadLeft(1164, '0').Substring(240, 14);
                VENDAALIQ10 = Aux1.PadLeft(1164, '0').Substring(254, 14);
                VENDAALIQ11 = Aux1.PadLeft(1164, '0').Substring(268, 14);
                VENDAALIQ12 = Aux1.PadLeft(1164, '0').Substring(282, 14);
                VENDAALIQ13 = Aux1.PadLeft(1164, '0').Substring(296, 14);
                VENDAALIQ14 = Aux1.PadLeft(1164, '0').Substring(310, 14);
                VENDAALIQ15 = Aux1.PadLeft(1164, '0').Substring(324, 14);
                VENDAALIQ16 = Aux1.PadLeft(1164, '0').Substring(338, 14);
                // Campo gets the raw answer, not the zero-padded copy the slices were taken from.
                Campo = Aux1.ToString();
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 15);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("154", ref Aux1);
                // The date is reordered as in DTMOVIMENTO, and the time is characters 8 to 13. An
                // answer shorter than 14 characters makes Substring throw, and the throw is caught
                // here.
                DTEMISSAO = Aux1.Substring(4, 4) + Aux1.Substring(2, 2) + Aux1.Substring(0, 2);
                HREMISSAO = Aux1.Substring(8, 6);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 20);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("78", ref Aux1);
                NFABRICACAO = Aux1.PadRight(20, ' ').Substring(0, 20);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 15);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("76", ref Aux1);
                DATASB = Aux1.Substring(4, 4) + Aux1.Substring(2, 2) + Aux1.Substring(0, 2);
                HORASB = Aux1.Substring(8, 6);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 2);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("150", ref Aux1);
                // Only the second character of the two-character answer is kept.
                MFADICIONAL = Aux1.Substring(1, 1);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 20);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("80", ref Aux1);
                MARCAECF = Aux1.PadRight(20, ' ').Substring(0, 20);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 20);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("81", ref Aux1);
                MODELOECF = Aux1.PadRight(20, ' ').Substring(0, 20);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 7);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("79", ref Aux1);
                TIPOECF = Aux1.PadRight(7, ' ').Substring(0, 7);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 6);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("83", ref Aux1);
                // The answer is right-padded to 10 and cut to 10, so VERSAOSB is always 10
                // characters although the field starts at 6.
                VERSAOSB = Aux1.PadRight(10, ' ').Substring(0, 10);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 3);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("107", ref Aux1);
                NSEQUENCIAECF = Aux1.PadLeft(3, '0').Substring(0, 3);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 20);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("90", ref Aux1);
                // Dots, dashes and slashes are removed and spaces become zeros, then the value is
                // left-padded to 14 and cut to 14. "12.345/6-7" becomes "1234567" and then
                // "00000001234567".
                CNPJUSUARIO = Aux1.Replace(".", "").Replace("-", "").Replace("/", "").Replace(" ", "0").PadLeft(14, '0').Substring(0, 14);
            }
            catch
            {
            }
            try
            {
                string Aux1 = new String(' ', 20);
                rt = DarumaFramework.rRetornarInformacao_ECF_Daruma("91", ref Aux1);
                // Unlike CNPJUSUARIO, spaces are kept and the padding goes on the right.
                IEUSUARIO = Aux1.Replace(".", "").Replace("-", "").Replace("/", "").PadRight(14, ' ').Substring(0, 14);
            }
            catch
            {
            }
            decimal GTInicialZ = 0;
            decimal GTFinalZ = 0;
            decimal VENDABRUTA1 = 0;
            decimal VendaCanc = 0;
            decimal VENDALIQ = 0;

            // A TryParse failure leaves the value at 0. VENDACANCELADA is not trimmed, but default
            // decimal parsing already allows surrounding spaces.
            Decimal.TryParse(GTFINAL.Trim(), out GTFinalZ);
            Decimal.TryParse(GTINICIAL.Trim(), out GTInicialZ);
            Decimal.TryParse(VENDACANCELADA, out VendaCanc);

            // The stored totals are in cents; dividing by 100 gives currency units, so
            // "000000000000123456" becomes 1234.56.
            GTFinalZ = GTFinalZ / 100;
            GTInicialZ = GTInicialZ / 100;
            VendaCanc = VendaCanc / 100;

            // Gross sales are computed only when the final total is positive, and net sales only
            // when gross is positive. A day with no sales therefore writes zeros for both.
            if (GTFinalZ > 0 && GTInicialZ >= 0)
            {
                VENDABRUTA1 = GTFinalZ - GTInicialZ;
            }
            if (VENDABRUTA1 > 0 && VendaCanc >= 0)
            {
                VENDALIQ = VENDABRUTA1 - VendaCanc;
                // Net sales go back to cents and are truncated. With a final total of 1500.00, an
                // initial total of 1000.00 and 20.50 cancelled, gross is 500.00 and net is 479.50.
                VENDALIQ = VENDALIQ * 100;
                VENDALIQ = Math.Truncate(VENDALIQ);
            }
            try
            {
                VENDABRUTA1 = VENDABRUTA1 * 100;
                VENDABRUTA1 = Math.Truncate(VENDABRUTA1);
            }
            catch
            {
            }
            // Both values are written as integer cents left-padded to 14 digits, so the example
            // above gives "00000000047950" for net and "00000000050000" for gross.
            VENDALIQUIDA = VENDALIQ.ToString().PadLeft(14, '0');
            VENDABRUTA = VENDABRUTA1.ToString().PadLeft(14, '0');
            return (retorno);
        }
    }
}
