/*
 * Wraps calls into BemaFI32 for a fiscal printer: opening and closing the day, selling and
 * cancelling items, closing coupons, linked and management reports, cash movements, fiscal-memory
 * readings and exports, and reading back the last Z reduction. Nearly every public method makes
 * one BemaFI32 call, or a short fixed chain of them. It turns a return other than 1 into text with
 * Analisa_iRetorno, and on success usually asks Analisa_RetornoImpressora for status text. Values
 * read from the printer come back through ref parameters, pre-filled with fixed-width blank
 * strings before each call. The class holds no fields, so any sequence the printer expects between
 * calls must be kept by the caller. The export methods share ChavesRSA for their key pair and
 * write under Application.StartupPath.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ECF_Bematech
{
   /// <summary>
   /// Static wrappers over the BemaFI32 calls. Each method returns a message string: the decoded
   /// error when the call does not return 1, otherwise the printer status text from
   /// Analisa_RetornoImpressora. Soften_Fechamentododia and Soften_VenderItem return the message
   /// of an exception. Every other exception is swallowed, so a failure inside the try returns
   /// whatever message was set so far, which is often empty.
   /// </summary>
   public class Funcoes
    {
       /// <summary>
       /// Chooses 32 when PROCESSOR_ARCHITECTURE is missing or empty, or begins with "x86" in any
       /// letter case, and 64 for every other value, such as "AMD64".
       /// </summary>
       private static int GetOSArchitecture()
       {
           string Arquitetura = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
           // The comparison covers only the first three characters and ignores case, so "X86"
           // gives 32, while a shorter value such as "x" compares unequal and gives 64.
           return (string.IsNullOrEmpty(Arquitetura) || string.Compare(Arquitetura, 0, "x86", 0, 3, true) == 0) ? 32 : 64;
       }

       /// <summary>
        /// Executa o método para metódos da DLL - Software Basico
        /// </summary>
       public static string Soften_Abertuadodia(float SaldoCaixa, string FormaPagamento)
       {
           // The same shape repeats in most wrappers below: start with an empty message, make the
           // call, and map a return of 1 to status text and anything else to decoded error text.
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // "{0:00.00}" gives at least two integer digits and exactly two decimals, with the
               // decimal separator of the current culture: 5f becomes 05.00 and 150.5f becomes
               // 150.50; larger amounts are never cut. FormaPagamento is passed through unchanged.
               iRetorno = BemaFI32.Bematech_FI_AberturaDoDia(string.Format("{0:00.00}", SaldoCaixa), FormaPagamento); 
               // Only a return of exactly 1 counts as success; zero, negative and any other
               // positive code all take the error branch.
               if(iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno); 
               }
               else
               {
                   // Success still produces text, taken from the printer status, so the caller
                   // gets a string on both paths.
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       /// <summary>
       /// Sets Pendente when the movement date held by the printer is older than the printer's
       /// current date. A failed movement-date read keeps its message; the clock read's message
       /// replaces it only when the clock read fails.
       /// </summary>
       public static string Soften_ReducaoZPendente(ref bool Pendente)
       {
           //verificar se existe reducao z pendente
           Pendente = false;
           // Mensagem stays empty until the first read sets it, which is what lets the clock read
           // below add its status text only when nothing has been recorded yet.
           string Mensagem = "";
           try
           {
               int iRetorno = 0;
               // Data starts as six spaces; if the movement-date read fails it may keep them, but
               // the comparison further down only runs when both reads returned 1.
               string Data = "".PadLeft(6, ' ');
               iRetorno = BemaFI32.Bematech_FI_DataMovimento(ref Data);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }


               // A separate return variable keeps the first read's result available for the
               // combined success test below.
               int iRetorno1 = 0;
               string DataDia = "".PadLeft(6, ' ');
               string Hora = "".PadLeft(6, ' ');

               // DataDia and Hora are pre-filled with six spaces each; only DataDia is used by the
               // comparison.
               iRetorno1 = BemaFI32.Bematech_FI_DataHoraImpressora(ref DataDia, ref Hora);
               if (iRetorno1 != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno1);
               }
               else if (Mensagem == "")
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }

               // Both reads must have returned 1; otherwise Pendente stays false and the message
               // from the reads is returned as is.
               if (iRetorno == 1 && iRetorno1 == 1)
               {
                   // Only the exact text "000000" takes the closed branch; any other six
                   // characters, even spaces, are compared as numbers.
                   if (Data != "000000")
                   {
                       //se a data de movimento eh diferente de 000000 caixa aberto

                       int Ano = 0;
                       int Mes = 0;
                       int Dia = 0;
                       // Each two-character pair is parsed on its own; a pair that is not numeric,
                       // such as two spaces, parses to 0 because TryParse writes 0 on failure.
                       int.TryParse(Data.Substring(0, 2), out Ano);
                       int.TryParse(Data.Substring(2, 2), out Mes);
                       int.TryParse(Data.Substring(4, 2), out Dia);

                       int AnoAtual = 0;
                       int MesAtual = 0;
                       int DiaAtual = 0;
                       // The printer's current date is cut into the same three pairs at the same
                       // offsets as the movement date, so the two can be compared pair by pair.
                       int.TryParse(DataDia.Substring(0, 2), out AnoAtual);
                       int.TryParse(DataDia.Substring(2, 2), out MesAtual);
                       int.TryParse(DataDia.Substring(4, 2), out DiaAtual);

                       // The last pair is tested first, then the middle, then the first, and any
                       // current pair larger than the movement pair sets Pendente. With movement
                       // pairs 20, 05, 30 and current pairs 15, 06, 30, the last pairs tie, the
                       // middle 06 beats 05, and Pendente becomes true even though the first pair
                       // 15 is smaller than 20.
                       if (DiaAtual > Dia)
                       {
                           Pendente = true;
                       }
                       else if (MesAtual > Mes)
                       {
                           Pendente = true;
                       }
                       else if (AnoAtual > Ano)
                       {
                           Pendente = true;
                       }

                   }
                   else
                   {
                       //se a data de movimento for igual a 000000 caixa fechado, redução já emitida hoje
                       //Cupons já fechados hoje.
                       Mensagem = "Caixa fechado! Redução Z já emitida!";
                   }
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_Fechamentododia()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // A single call with no arguments; its result is turned into text by the shared
               // pattern.
               iRetorno = BemaFI32.Bematech_FI_FechamentoDoDia();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch (Exception ex)
           {
               Mensagem = ex.Message;
           }
           return Mensagem;
       }

       public static string Soften_VerificaLigado()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // On success nothing is fetched, so this wrapper returns an empty string when the
               // call returns 1 and text only for a failure code.
               iRetorno = BemaFI32.Bematech_FI_VerificaImpressoraLigada();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_NumeroSerie(ref string Serie)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Serie is overwritten with 15 spaces before the call, so whatever the caller
               // passed in is discarded; after a failed call it may still hold those spaces.
               Serie = "".PadLeft(15, ' ');
               iRetorno = BemaFI32.Bematech_FI_NumeroSerie(ref Serie);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_GrandeTotal(ref string ValorTotal)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // ValorTotal is reset to 18 spaces before the call, so the caller's earlier value
               // never survives, even on failure.
               ValorTotal = "".PadLeft(18, ' ');
               iRetorno = BemaFI32.Bematech_FI_GrandeTotal(ref ValorTotal);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }


       public static string Soften_ReducaoZ()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Both arguments are passed as empty strings; nothing from the caller reaches this
               // call.
               iRetorno = BemaFI32.Bematech_FI_ReducaoZ("", "");
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch 
           {

           }
           return Mensagem;
       }


       public static string Soften_AbreCupom(string CPF, ref string Cupom, ref string CCF)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
             // CPF is passed through unchanged, with no length or format check here.
             iRetorno = BemaFI32.Bematech_FI_AbreCupom(CPF);
             if (iRetorno != 1)
             {
                 Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
             }
             else
             {
                 Mensagem = BemaFI32.Analisa_RetornoImpressora();
             }

             // The coupon number and counter are read whatever the opening returned, and their
             // return codes are overwritten without being turned into text, so Mensagem reflects
             // only the opening call.
             iRetorno = 0;
             Cupom = "".PadLeft(6, ' ');
             iRetorno = BemaFI32.Bematech_FI_NumeroCupom(ref Cupom);


             iRetorno = 0;
             // CCF is pre-filled with six spaces, the same width as Cupom.
             CCF = "".PadLeft(6, ' ');
             iRetorno = BemaFI32.Bematech_FI_ContadorCupomFiscalMFD(ref CCF);
            

           }
           catch 
           {

           }
           return Mensagem;
       }

       public static string Soften_VenderItem(string Codigo, string Descricao, string Aliquota, float Quantidade, float ValorUnitario, string Unidade, float VlDesconto)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Codigo is cut to its first 13 characters and Descricao to its first 29; a null in
               // either throws, and the catch returns the exception's message.
               if (Codigo.Length > 13) Codigo = Codigo.Substring(0, 13);
               if (Descricao.Length > 29) Descricao = Descricao.Substring(0, 29);

               // An Aliquota of length 2 or 4, such as "T1" or "1800", passes through; any other
               // length, such as "T" or the five characters "18,00", is replaced by "FF".
               if (Aliquota.Length != 4 && Aliquota.Length != 2) Aliquota = "FF";

               iRetorno = 0;
               // Unit price and quantity are formatted with three decimals and the discount with
               // two, all using the current culture's separator: ValorUnitario 2.5f gives 02.500,
               // Quantidade 1f gives 01.000 and VlDesconto 0f gives 00.00. The unit price precedes
               // the quantity in the argument list, and the literal "00,00" keeps its comma
               // whatever the culture.
               iRetorno = BemaFI32.Bematech_FI_VendeItemDepartamento(Codigo, Descricao, Aliquota, (string.Format("{0:00.000}", ValorUnitario)), (string.Format("{0:00.000}", Quantidade)), "00,00", (string.Format("{0:00.00}", VlDesconto)), "00", Unidade);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch (Exception ex)
           {
               Mensagem = ex.Message;
           }
           return Mensagem;
       }

       public static string Soften_CancelaItemAnterior()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Takes no arguments, so it cancels whatever the printer holds as the previous
               // item.
               iRetorno = BemaFI32.Bematech_FI_CancelaItemAnterior();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_CancelaItem(int Item)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // The item number is left-padded with zeros to three digits: 7 gives "007" and 45
               // gives "045"; PadLeft never shortens, so 1234 stays "1234".
               iRetorno = BemaFI32.Bematech_FI_CancelaItemGenerico(Item.ToString().PadLeft(3, '0'));
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_IniciaFechamentoCupom(float VlDesconto)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // The first two arguments are fixed as "D" and "$"; only the amount comes from the
               // caller, formatted with two decimals, so 1.5f gives 01.50.
               iRetorno = BemaFI32.Bematech_FI_IniciaFechamentoCupom("D", "$", (string.Format("{0:00.00}", VlDesconto)));
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_FormaPagamento(string Forma, float ValorPago)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {

               // The payment form text goes through unchanged, and the amount takes two decimals:
               // 10f gives 10.00 and 123.456f rounds to 123.46.
               iRetorno = BemaFI32.Bematech_FI_EfetuaFormaPagamento(Forma, (string.Format("{0:00.00}", ValorPago)));
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_FechaCupom(string Obs)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Observations longer than 320 characters are cut to the first 320; a null Obs
               // throws inside the try and the method returns an empty string.
               if (Obs.Length > 320) Obs = Obs.Substring(0, 320);
               iRetorno = BemaFI32.Bematech_FI_TerminaFechamentoCupom(Obs);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_CancelaCupom(ref string Cupom)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // The current coupon number is read before cancelling, so the caller receives the
               // number of the coupon being cancelled; this read's return code is overwritten
               // unchecked.
               Cupom = "".PadLeft(6, ' ');
               iRetorno = BemaFI32.Bematech_FI_NumeroCupom(ref Cupom);

                //busca cupom anterior
                iRetorno = 0;
                iRetorno = BemaFI32.Bematech_FI_CancelaCupom();
                // On a failed cancellation Cupom is blanked back to six spaces, so a number
                // reaches the caller only when the cancellation returned 1.
                if (iRetorno != 1) Cupom = "".PadLeft(6, ' ');

                if (iRetorno != 1)
                {
                    Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
                }
                else
                {
                    Mensagem = BemaFI32.Analisa_RetornoImpressora();
                }
           }
           catch
           {

           }
           return Mensagem;
       }

       /// <summary>
        /// Trata de Cupom Vinculado
        /// </summary>
       public static string Soften_NumeroCupom(ref string Cupom)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Cupom is pre-filled with six spaces and reset to six spaces again on failure, so
               // the caller never sees a partial value from a failed read.
               Cupom = "".PadLeft(6, ' ');
               iRetorno = BemaFI32.Bematech_FI_NumeroCupom(ref Cupom);
               //busca cupom anterior
               if (iRetorno != 1) Cupom = "".PadLeft(6, ' ');
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }

           }
           catch 
           {

           }
           return Mensagem;
       }

       /// <summary>
        /// Trata de Vinculado
        /// </summary>
       public static string Soften_CupomVinculado(string Forma, ref string Texto)
       {
           // Resultado1 starts at 1 and drops to 0 on any failing step; only if it stays 1 is the
           // message cleared at the end. Success therefore returns an empty string, and failure
           // returns the text of the last step that failed.
           int Resultado1 = 1;
           string Mensagem = "";
           try
           {
               int iRetorno = 0;
               // The two trailing arguments are empty strings; if opening fails, nothing else is
               // sent or closed.
               iRetorno = BemaFI32.Bematech_FI_AbreComprovanteNaoFiscalVinculado(Forma, "", "");
               if (iRetorno != 1)
               {
                   Resultado1 = 0;
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }

               int iRetorno1 = 0;
               if (iRetorno == 1)
               {
                   // Text over 480 characters goes in two calls: the first 480, then the whole
                   // remainder at once, so 1000 characters become 480 and 520. Texto is a ref
                   // parameter but is never assigned here.
                   if (Texto.Length > 480)
                   {
                       iRetorno1 = BemaFI32.Bematech_FI_UsaComprovanteNaoFiscalVinculado(Texto.Substring(0, 480));
                       if (iRetorno1 != 1)
                       {
                           Resultado1 = 0;
                           Mensagem = BemaFI32.Analisa_iRetorno(iRetorno1);
                       }
                       iRetorno1 = BemaFI32.Bematech_FI_UsaComprovanteNaoFiscalVinculado(Texto.Substring(480));
                       if (iRetorno1 != 1)
                       {
                           Resultado1 = 0;
                           Mensagem = BemaFI32.Analisa_iRetorno(iRetorno1);
                       }
                   }
                   else
                   {
                       iRetorno1 = BemaFI32.Bematech_FI_UsaComprovanteNaoFiscalVinculado(Texto);
                       if (iRetorno1 != 1)
                       {
                           Resultado1 = 0;
                           Mensagem = BemaFI32.Analisa_iRetorno(iRetorno1);
                       }
                   }
                   // Closing is attempted whenever the opening succeeded, even after a failed text
                   // call, so the linked receipt is not left open by a bad text line.
                   iRetorno1 = 0;
                   iRetorno1 = BemaFI32.Bematech_FI_FechaComprovanteNaoFiscalVinculado();
                   if (iRetorno1 != 1)
                   {
                       Resultado1 = 0;
                       Mensagem = BemaFI32.Analisa_iRetorno(iRetorno1);
                   }
               }
               if (Resultado1 == 1)
               {
                   Mensagem = "";
               }

           }
           catch
           {

           }
           return Mensagem;
       }


        /// <summary>
        /// Abre Cupom Vinculado com a Forma de Pagamento informado
        /// </summary>
       public static string Soften_AbreCupomVinculado(string Forma)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Same opening call as Soften_CupomVinculado, but the receipt is left open for
               // Soften_UsaCupomVinculado and Soften_FechaCupomVinculado to continue.
               iRetorno = BemaFI32.Bematech_FI_AbreComprovanteNaoFiscalVinculado(Forma, "", "");
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

        /// <summary>
        /// Insere texto em cupom vinculado aberto
        /// </summary>
       public static string Soften_UsaCupomVinculado(string Texto)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               
               // The text is sent in a single call with no 480-character split, unlike
               // Soften_CupomVinculado.
               iRetorno = BemaFI32.Bematech_FI_UsaComprovanteNaoFiscalVinculado(Texto);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
             
           }
           catch
           {

           }
           return Mensagem;
       }

         /// <summary>
        /// Fecha Cupom Vinculado Aberto
        /// </summary>
       public static string Soften_FechaCupomVinculado()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               iRetorno = 0;
               // Closes the linked receipt opened by Soften_AbreCupomVinculado; it takes no
               // arguments.
               iRetorno = BemaFI32.Bematech_FI_FechaComprovanteNaoFiscalVinculado();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       /// <summary>
        /// Trata de Gerencial
        /// </summary>
       public static string Soften_Gerencial(string Texto)
       {
           
           // Resultado1 records whether every line and the close returned 1; the final test clears
           // the message only in that case.
           int Resultado1 = 1;
           string Mensagem = "";
           try
           {
               

               int iRetorno =0;
               int iRetorno1 = 0;
               // StringReader.ReadLine splits on "\n", "\r\n" or "\r" and drops the break, and
               // each line is sent in its own call with "\r\n" appended, so "A\nB" becomes the two
               // calls "A\r\n" and "B\r\n".
               using (StringReader RelatorioDoCupom = new StringReader(Texto))
               {
                       string text;
                       while ((text = RelatorioDoCupom.ReadLine()) != null)
                       {
                           iRetorno = BemaFI32.Bematech_FI_RelatorioGerencial(text + "\r\n");
                           if (iRetorno != 1)
                           {
                               Resultado1 = 0;
                               Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
                           }
                           else if (Resultado1 == 1)
                           {
                               // Status text is fetched only while no line has failed, so it never
                               // overwrites an error message from an earlier line.
                               Mensagem = BemaFI32.Analisa_RetornoImpressora();
                           }
                       }
               }
               // iRetorno holds only the last line's result, so the report is closed whenever the
               // last line succeeded, even if an earlier one failed. Empty Texto sends no lines,
               // leaves iRetorno at 0, skips the close and returns an empty string.
               if (iRetorno == 1)
               {
                   iRetorno1 = 0;
                   iRetorno1 = BemaFI32.Bematech_FI_FechaRelatorioGerencial();
                   if (iRetorno1 != 1)
                   {
                       Resultado1 = 0;
                       Mensagem = BemaFI32.Analisa_iRetorno(iRetorno1);
                   }
                   else if (Resultado1 == 1)
                   {
                       Mensagem = BemaFI32.Analisa_RetornoImpressora();
                   }
               }
               // A failure on an earlier line sets Resultado1 to 0, and its message is kept over
               // the status text of later lines or the close.
               if (Resultado1 == 1)
               {
                   Mensagem = "";
               }
           }
           catch
           {

           }
           return Mensagem;
       }

        /// <summary>
        /// Insere texto em gerencial aberto
        /// </summary>
       public static string Soften_UsaGerencial(string Texto)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {

               // Texto goes to the printer as a single call, with no line splitting and no
               // appended line break; the caller supplies any breaks.
               iRetorno = BemaFI32.Bematech_FI_RelatorioGerencial(Texto);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
               
           }
           catch
           {

           }
           return Mensagem;
       }

         /// <summary>
        /// Fecha Cupom gerencial Aberto
        /// </summary>
       public static string Soften_FechaGerencial()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               iRetorno = 0;
               // Closes a management report left open by Soften_UsaGerencial calls; on success the
               // printer status text is returned.
               iRetorno = BemaFI32.Bematech_FI_FechaRelatorioGerencial();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }
       
        /// <summary>
        /// Inicia o Modo TEF
        /// </summary>
       public static string Soften_IniciaModoTEF()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // On success no status text is fetched, so an empty string means the call returned
               // 1.
               iRetorno = BemaFI32.Bematech_FI_IniciaModoTEF();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
               }
           }
           catch
           {

           }
           return Mensagem;
       }

        /// <summary>
        /// Finaliza Modo TEF
        /// </summary>
       public static string Soften_FinalizaModoTEF()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Unlike Soften_IniciaModoTEF, success here does fetch the printer status text.
               iRetorno = BemaFI32.Bematech_FI_FinalizaModoTEF();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_ResetaImpressora()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               iRetorno = 0;
               // The return value is stored but never read, and Mensagem is never changed, so this
               // method always returns an empty string.
               iRetorno = BemaFI32.Bematech_FI_ResetaImpressora();
           }
           catch
           {

           }
           return Mensagem;
       }


       public static string Soften_Gaveta()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Takes no arguments; the result follows the shared success and failure pattern.
               iRetorno = BemaFI32.Bematech_FI_AcionaGaveta();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_CaixaSuprimento(float SaldoCaixa, string FormaPagamento)
       {
           // The reset runs first and its result is ignored, so the supply call below is attempted
           // whatever the reset did.
           Soften_ResetaImpressora();
           
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // The amount takes two decimals in the current culture's format: 50f gives 50.00;
               // FormaPagamento is passed through unchanged.
               iRetorno = BemaFI32.Bematech_FI_Suprimento(string.Format("{0:00.00}", SaldoCaixa), FormaPagamento);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_CaixaSangria(float SaldoCaixa)
       {
           // As in Soften_CaixaSuprimento, the reset's outcome is ignored before the withdrawal
           // call.
           Soften_ResetaImpressora();
           
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Only the amount is passed, formatted with two decimals: 20.5f gives 20.50.
               iRetorno = BemaFI32.Bematech_FI_Sangria(string.Format("{0:00.00}", SaldoCaixa));
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_CupomSubtotal(ref float TotalCupom)
       {
           // TotalCupom is zeroed before anything else, so every failure path returns 0 as the
           // subtotal.
           TotalCupom = 0;
           Soften_ResetaImpressora();
           
           int iRetorno = 0;
           string Mensagem = "";
           // Sub is a 14-space buffer; if the read fails it stays blank and is not parsed.
           string Sub = "".PadLeft(14, ' ');
           try
           {
               iRetorno = BemaFI32.Bematech_FI_SubTotal(ref Sub);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
               // The subtotal is parsed even when SubTotal did not return 1; text that is not a
               // number leaves TotalCupom at 0 because TryParse writes 0 on failure.
               if (Sub.Trim().Length > 0)
               {
                   float.TryParse(Sub.Trim(), out TotalCupom);
               }
               
               // The printer value is read as whole cents: "00000000012345" parses to 12345 and
               // becomes 123.45; zero stays zero.
               if (TotalCupom > 0)
               {
                   TotalCupom = TotalCupom / 100;
               }

           }
           catch
           {

           }
           return Mensagem;
       }


        /// <summary>
        ///Tratar CPF, NOME, ENDEREÇO
        /// </summary>
       public static string Soften_IdentificaConsumidor(string CPF, string NOME, string ENDERECO)
       {
           
           // Unlike the other wrappers this starts as "ERRO", so an exception before the
           // assignment returns "ERRO" instead of an empty string.
           string Retorno = "ERRO";
           try
           {
               // CPF, NOME and ENDERECO are passed through unchanged, with no trimming or length
               // limit here.
               int iRetorno = BemaFI32.Bematech_FI_IdentificaConsumidor(CPF, NOME, ENDERECO);
               if (iRetorno != 1)
               {
                   Retorno = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Retorno = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Retorno;
       }


        /// <summary>
        /// Trata CodigoBarra
        /// </summary>
        /// <param name="Texto">Codigo do Cliente</param>
       public static string Soften_CodigoBarra(string Texto)
       {
           
           // Resultado1 starts at 1 and falls to 0 on any failed step; only when it stays 1 is the
           // message cleared at the end.
           int Resultado1 = 1;
           string Mensagem = "";
           try
           {
               int iRetorno = 0;
               // The header is 15 spaces, the fixed text and two line breaks, sent as
               // management-report text.
               iRetorno = BemaFI32.Bematech_FI_RelatorioGerencial("".PadLeft(15, ' ') + "APRESENTE NO CAIXA\r\n\r\n");
               if (iRetorno != 1)
               {
                   Resultado1 = 0;
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
               
               // The barcode is printed only if the header was accepted; Texto goes to the CODE128
               // call unchanged.
               if (iRetorno == 1)
               {
                   iRetorno = 0;
                   iRetorno = BemaFI32.Bematech_FI_CodigoBarrasCODE128MFD(Texto);
                   if (iRetorno != 1)
                   {
                       Resultado1 = 0;
                       Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
                   }
                   else
                   {
                       Mensagem = BemaFI32.Analisa_RetornoImpressora();
                   }
               }
               iRetorno = 0;
               // The close is attempted in every case, even when the header failed and no barcode
               // was sent.
               iRetorno = BemaFI32.Bematech_FI_FechaRelatorioGerencial();
               if (iRetorno != 1)
               {
                   Resultado1 = 0;
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else if (Resultado1 == 1)
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
               // An empty string therefore means all three steps returned 1; otherwise the last
               // failing step's text is returned.
               if (Resultado1 == 1)
               {
                   Mensagem = "";
               }

           }
           catch
           {

           }
           return Mensagem;
       }

       public static void ChavesRSA(ref string ChavePrivada, ref string ChavePublica)
       {
           // Both keys are assigned fixed strings on every call, which overwrites whatever the
           // caller passed in.
           ChavePrivada = "CHAVE_PRIVADA_PLACEHOLDER";
           ChavePublica = "B91DD8D560609DF5D1A4BBE52002527E81ED03A601E008E09FB196CF7AB9E99C79009EE4A91AE5C5C61B939DDFA80CE8D4BA7B3D88A2F3CCA45B746900FBBB9E9C9CDC94B7F65CE19E519332C2AC5605BDE192D958D895638615A4DF6AB24BE18997A187D708D36DD88E34B6A92E666A38BD4D1E4C810EEEB101B4296A1C97A5";
           // When either key string is empty, genkkey fills two 256-capacity StringBuilders with a
           // new pair, copies them out, and saves them to a file.
           if (ChavePublica == "" || ChavePrivada == "")
           {
               StringBuilder KeyPrivada = new StringBuilder(256);
               StringBuilder KeyPublica = new StringBuilder(256);
               BemaFI32.genkkey(KeyPublica, KeyPrivada);
               ChavePublica = KeyPublica.ToString();
               ChavePrivada = KeyPrivada.ToString();


               string Texto = "";
               // The file holds two lines, each a label followed directly by its key and ended
               // with Environment.NewLine.
               Texto = "CHAVEPRIVADA" + KeyPrivada.ToString() + Environment.NewLine + "CHAVEPUBLICA" + KeyPublica.ToString() + Environment.NewLine;
               // FileMode.Create replaces any existing soften.kei in the startup folder; closing
               // the StreamWriter also closes the FileStream under it.
               FileStream FileSoftEN = new FileStream(Application.StartupPath + "\\soften.kei", FileMode.Create);
               StreamWriter fSoftEN = new StreamWriter(FileSoftEN);
               fSoftEN.Write(Texto);
               fSoftEN.Close();
           }
       }

       public static string Soften_LeituraX()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Takes no arguments; the reading's outcome follows the shared pattern.
               iRetorno = BemaFI32.Bematech_FI_LeituraX();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_LeituraXSerial()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Same pattern as Soften_LeituraX, calling the serial variant instead.
               iRetorno = BemaFI32.Bematech_FI_LeituraXSerial();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_LMFC(int Tipo, string FiltroI, string FiltroF)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Tipo 1 selects the reduction-range reading, and any other value, including 0 or
               // negative, selects the LeituraMemoriaFiscalDataMFD call; both receive FiltroI and
               // FiltroF unchanged and the third argument "c".
               if (Tipo == 1)
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalReducaoMFD(FiltroI, FiltroF, "c");
               }
               else
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalDataMFD(FiltroI, FiltroF, "c");
               }
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_LMFCEspelho(int Tipo, string FiltroI, string FiltroF)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Same Tipo split as Soften_LMFC, calling the serial variants with the third
               // argument "c".
               if (Tipo == 1)
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalSerialReducaoMFD(FiltroI, FiltroF, "c");
               }
               else
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalSerialDataMFD(FiltroI, FiltroF, "c");
               }
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
               
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_LMFCCotepe(int Tipo, string FiltroI, string FiltroF)
       {
           int iRetorno = 0;
           string Mensagem = "";
           string ChavePrivada = "";
           string ChavePublica = "";
           // The key pair is fetched on every call, before the try, so an exception from ChavesRSA
           // is not caught here.
           ChavesRSA(ref ChavePrivada, ref ChavePublica);
           try
           {
               if (Tipo == 1)
               {
                   // Tipo 1 passes "C" and any other value "D"; the sixth argument is 0 here and 1
                   // in Soften_MFDCotepe, the only difference between the two methods.
                   iRetorno = BemaFI32.Bematech_FI_ArquivoMFD("", FiltroI, FiltroF, "C", "01", 0, ChavePublica, ChavePrivada, 1);
               }
               else
               {
                   iRetorno = BemaFI32.Bematech_FI_ArquivoMFD("", FiltroI, FiltroF, "D", "01", 0, ChavePublica, ChavePrivada, 1);
               }
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_LMFS(int Tipo, string FiltroI, string FiltroF)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Same as Soften_LMFC except that the third argument is "s".
               if (Tipo == 1)
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalReducaoMFD(FiltroI, FiltroF, "s");
               }
               else
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalDataMFD(FiltroI, FiltroF, "s");
               }
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_LMFSEspelho(int Tipo, string FiltroI, string FiltroF)
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Same as Soften_LMFCEspelho except that the third argument is "s".
               if (Tipo == 1)
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalSerialReducaoMFD(FiltroI, FiltroF, "s");
               }
               else
               {
                   iRetorno = BemaFI32.Bematech_FI_LeituraMemoriaFiscalSerialDataMFD(FiltroI, FiltroF, "s");
               }
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_MFDEspelho(int Tipo, string FiltroI, string FiltroF)
       {
           int iRetorno = 0;
           string Mensagem = "";
           string ChavePrivada = "";
           string ChavePublica = "";
           // As in the other exports, the key pair is obtained outside any try.
           ChavesRSA(ref ChavePrivada, ref ChavePublica);

           try
           {
               // Any DOWNLOAD.MFD left in the nAssinado folder is deleted first; this has its own
               // try, so a failed delete does not stop the export below.
               if (File.Exists(Application.StartupPath + "\\nAssinado\\DOWNLOAD.MFD"))
               {
                   File.Delete(Application.StartupPath + "\\nAssinado\\DOWNLOAD.MFD");
               }
           }
           catch
           {

           }

           try
           {
               if (Tipo == 1)
               {
                   // The output goes to EspelhoMFD.txt in the nAssinado folder; Tipo 1 passes "C"
                   // and any other value "D", with "1" as the fifth argument.
                   iRetorno = BemaFI32.Bematech_FI_EspelhoMFD(Application.StartupPath + "\\nAssinado\\EspelhoMFD.txt", FiltroI, FiltroF, "C", "1", ChavePublica, ChavePrivada);
               }
               else
               {
                   iRetorno = BemaFI32.Bematech_FI_EspelhoMFD(Application.StartupPath + "\\nAssinado\\EspelhoMFD.txt", FiltroI, FiltroF, "D", "1", ChavePublica, ChavePrivada);
               }
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }

           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_MFDCotepe(int Tipo, string FiltroI, string FiltroF)
       {

           int iRetorno = 0;
           string Mensagem = "";
           string ChavePrivada = "";
           string ChavePublica = "";
           ChavesRSA(ref ChavePrivada, ref ChavePublica);
           try
           {
               if (Tipo == 1)
               {
                   // Same call as Soften_LMFCCotepe with the sixth argument set to 1; Tipo again
                   // picks "C" or "D".
                   iRetorno = BemaFI32.Bematech_FI_ArquivoMFD("", FiltroI, FiltroF, "C", "01", 1, ChavePublica, ChavePrivada, 1);
               }
               else
               {
                   iRetorno = BemaFI32.Bematech_FI_ArquivoMFD("", FiltroI, FiltroF, "D", "01", 1, ChavePublica, ChavePrivada, 1);
               }
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_DadosReducao(ref string Campo, ref string DTMOVIMENTO, ref string CRZ, ref string COO, ref string CRO, ref string DTEMISSAO, ref string HREMISSAO, ref string VENDABRUTA, ref string VENDACANCELADA, ref string VENDALIQUIDA, ref string CCF, ref string GRG, ref string GNF, ref string GTINICIAL, ref string GTFINAL, ref string VENDAF, ref string VENDAI, ref string VENDAN, ref string ALIQ1, ref string ALIQ2, ref string ALIQ3, ref string ALIQ4, ref string ALIQ5, ref string ALIQ6, ref string ALIQ7, ref string ALIQ8, ref string ALIQ9, ref string ALIQ10, ref string ALIQ11, ref string ALIQ12, ref string ALIQ13, ref string ALIQ14, ref string ALIQ15, ref string ALIQ16, ref string VENDAALIQ1, ref string VENDAALIQ2, ref string VENDAALIQ3, ref string VENDAALIQ4, ref string VENDAALIQ5, ref string VENDAALIQ6, ref string VENDAALIQ7, ref string VENDAALIQ8, ref string VENDAALIQ9, ref string VENDAALIQ10, ref string VENDAALIQ11, ref string VENDAALIQ12, ref string VENDAALIQ13, ref string VENDAALIQ14, ref string VENDAALIQ15, ref string VENDAALIQ16, ref string NFABRICACAO, ref string MFADICIONAL, ref string TIPOECF, ref string MARCAECF, ref string MODELOECF, ref string VERSAOSB, ref string DATASB, ref string HORASB, ref string NSEQUENCIAECF, ref string CNPJUSUARIO, ref string IEUSUARIO, ref string NUSUARIO)
       {
          // Mensagem is never assigned anything but an empty string, so this method always returns
          // ""; each BemaFI32 return code below is stored but not checked, and results reach the
          // caller only through the ref parameters.
          int iRetorno = 0;
          string Mensagem = "";
          decimal nvGrandeTotalFinalAux;
          decimal nvVendaBrutaFinal;
          decimal nvVendaLiquida;
          decimal nvGrandeTotalFinal;
          decimal nVendaCancelada;
          // Each read sits in its own try, so a failure leaves unchanged only the parameters of
          // that block not yet assigned, and the later reads still run.
          try
          {
              string AuxNUSUARIO = new string(' ', 2);
              iRetorno = BemaFI32.Bematech_FI_NumeroSubstituicoesProprietario(ref AuxNUSUARIO);
              // A reply shorter than two characters is left-padded with zeros and anything longer
              // is cut: "5" gives "05".
              NUSUARIO = AuxNUSUARIO.PadLeft(2, '0').Substring(0, 2);
          }
          catch 
          {

          }
          try
          {
              string Auxiliar = new string(' ', 1278);
              StringBuilder Dados = new StringBuilder(1278);
              iRetorno = BemaFI32.Bematech_FI_DadosUltimaReducaoMFD(Dados);
              // Commas are removed before slicing, so every offset below counts positions in the
              // text without commas; Campo keeps the raw text.
              Auxiliar = Dados.ToString().Replace(",", "");
              // Padding on the right to 1278 with '0' lets every Substring succeed on a short
              // reply, and any missing tail reads as zeros.
              CRZ = Auxiliar.PadRight(1278, '0').Substring(6, 4); //6 até 10
              COO = Auxiliar.PadRight(1278, '0').Substring(10, 6);//10 até 16
              CRO = Auxiliar.PadRight(1278, '0').Substring(2, 4); //2 até 6
              CCF = Auxiliar.PadRight(1278, '0').Substring(22, 6);//22 até 28
              GRG = Auxiliar.PadRight(1278, '0').Substring(28, 6);//28 até 34
              GNF = Auxiliar.PadRight(1278, '0').Substring(16, 6);//16 até 22
              // Six characters from offset 1236 are reordered pair by pair, last pair first,
              // behind "20": "aabbcc" becomes "20ccbbaa".
              DTMOVIMENTO = "20" + Auxiliar.PadRight(1278, '0').Substring(1240, 2) + Auxiliar.PadRight(1278, '0').Substring(1238, 2) + Auxiliar.PadRight(1278, '0').Substring(1236, 2);//1236 até 1242
              VENDACANCELADA = Auxiliar.PadRight(1278, '0').Substring(682, 14);//682 até 696
              GTFINAL = Auxiliar.PadRight(1278, '0').Substring(300, 18);//300 até 318
              VENDAF = Auxiliar.PadRight(1278, '0').Substring(570, 14);
              VENDAI = Auxiliar.PadRight(1278, '0').Substring(542, 14);
              VENDAN = Auxiliar.PadRight(1278, '0').Substring(556, 14);
              // The sixteen four-character slots from 1172 to 1235 are padded with spaces instead
              // of zeros, so a missing slot is blank; a slot reading "0000" is also turned into
              // four spaces.
              ALIQ1 = Auxiliar.PadRight(1278, ' ').Substring(1172, 4).Replace("0000", "    ");//1172 até 1176
              ALIQ2 = Auxiliar.PadRight(1278, ' ').Substring(1176, 4).Replace("0000", "    ");//1176 até 1180
              ALIQ3 = Auxiliar.PadRight(1278, ' ').Substring(1180, 4).Replace("0000", "    ");//1180 até 1184
              ALIQ4 = Auxiliar.PadRight(1278, ' ').Substring(1184, 4).Replace("0000", "    ");//1184 até 1188
              ALIQ5 = Auxiliar.PadRight(1278, ' ').Substring(1188, 4).Replace("0000", "    ");//1188 até 1192
              ALIQ6 = Auxiliar.PadRight(1278, ' ').Substring(1192, 4).Replace("0000", "    ");//1192 até 1196
              ALIQ7 = Auxiliar.PadRight(1278, ' ').Substring(1196, 4).Replace("0000", "    ");//1196 até 1200
              ALIQ8 = Auxiliar.PadRight(1278, ' ').Substring(1200, 4).Replace("0000", "    ");//1200 até 1204
              ALIQ9 = Auxiliar.PadRight(1278, ' ').Substring(1204, 4).Replace("0000", "    ");//1204 até 1208
              ALIQ10 = Auxiliar.PadRight(1278, ' ').Substring(1208, 4).Replace("0000", "    ");//1208 até 1212
              ALIQ11 = Auxiliar.PadRight(1278, ' ').Substring(1212, 4).Replace("0000", "    ");//1212 até 1216
              ALIQ12 = Auxiliar.PadRight(1278, ' ').Substring(1216, 4).Replace("0000", "    ");//1216 até 1220
              ALIQ13 = Auxiliar.PadRight(1278, ' ').Substring(1220, 4).Replace("0000", "    ");//1220 até 1224
              ALIQ14 = Auxiliar.PadRight(1278, ' ').Substring(1224, 4).Replace("0000", "    ");//1224 até 1228
              ALIQ15 = Auxiliar.PadRight(1278, ' ').Substring(1228, 4).Replace("0000", "    ");//1228 até 1232
              ALIQ16 = Auxiliar.PadRight(1278, ' ').Substring(1232, 4).Replace("0000", "    ");//1232 até 1236
              // The sixteen 14-character totals run from 318 in steps of 14, ending at 541;
              // VENDAI, VENDAN and VENDAF take the next three 14-character slots at 542, 556 and
              // 570.
              VENDAALIQ1 = Auxiliar.PadRight(1278, '0').Substring(318, 14);
              VENDAALIQ2 = Auxiliar.PadRight(1278, '0').Substring(332, 14);
              VENDAALIQ3 = Auxiliar.PadRight(1278, '0').Substring(346, 14);
              VENDAALIQ4 = Auxiliar.PadRight(1278, '0').Substring(360, 14);
              VENDAALIQ5 = Auxiliar.PadRight(1278, '0').Substring(374, 14);
              VENDAALIQ6 = Auxiliar.PadRight(1278, '0').Substring(388, 14);
              VENDAALIQ7 = Auxiliar.PadRight(1278, '0').Substring(402, 14);
              VENDAALIQ8 = Auxiliar.PadRight(1278, '0').Substring(416, 14);
              VENDAALIQ9 = Auxiliar.PadRight(1278, '0').Substring(430, 14);
              VENDAALIQ10 = Auxiliar.PadRight(1278, '0').Substring(444, 14);
              VENDAALIQ11 = Auxiliar.PadRight(1278, '0').Substring(458, 14);
              VENDAALIQ12 = Auxiliar.PadRight(1278, '0').Substring(472, 14);
              VENDAALIQ13 = Auxiliar.PadRight(1278, '0').Substring(486, 14);
              VENDAALIQ14 = Auxiliar.PadRight(1278, '0').Substring(500, 14);
              VENDAALIQ15 = Auxiliar.PadRight(1278, '0').Substring(514, 14);
              VENDAALIQ16 = Auxiliar.PadRight(1278, '0').Substring(528, 14);
              Campo = Dados.ToString();
          }
          catch 
          {

          }
          try
          {
              string Data = new string(' ', 6);
              string Hora = new string(' ', 6);
              iRetorno = BemaFI32.Bematech_FI_DataHoraReducao(ref Data, ref Hora);
              // The six-character date is reordered pair by pair, last pair first, behind "20";
              // PadLeft only acts when the reply is shorter than six characters.
              DTEMISSAO = "20" + Data.PadLeft(6, '0').Substring(4, 2) + Data.PadLeft(6, '0').Substring(2, 2) + Data.PadLeft(6, '0').Substring(0, 2);
              HREMISSAO = Hora.PadLeft(6, '0').Substring(0, 6);
          }
          catch 
          {

          }
          try
          {
              string VendaBruta = new string(' ', 18);
              iRetorno = BemaFI32.Bematech_FI_VendaBruta(ref VendaBruta);
              // VENDABRUTA is left-padded with zeros to 18 characters and cut to 18, so it always
              // has that width after a successful read.
              VENDABRUTA = VendaBruta.PadLeft(18, '0').Substring(0, 18);
          }
          catch 
          {

          }
          
          try
          {
              string Auxiliar = new string(' ', 15);
              iRetorno = BemaFI32.Bematech_FI_NumeroSerieMFD(ref Auxiliar);
              // The 15-character buffer is padded with spaces to 20, the width given to
              // NFABRICACAO.
              NFABRICACAO = Auxiliar.PadRight(20, ' ').Substring(0, 20);
          }
          catch 
          {

          }
          
          try
          {
              ///Parte INFO SB
              string DataSB = new string(' ', 21);
              string HoraSB = new string(' ', 21);
              string MFAD = new string(' ', 1);
              int iRetorno1 = 0;
              iRetorno1 = BemaFI32.Bematech_FI_DataHoraGravacaoUsuarioSWBasicoMFAdicional(ref DataSB, ref HoraSB, ref MFAD);
              // Both DATASB and HORASB are cut from HoraSB: DATASB joins characters 6 to 9, 3 to 4
              // and 0 to 1, and HORASB takes six characters from index 11 after colons are
              // removed. A reply too short for these offsets throws inside Substring and is
              // swallowed.
              DATASB = HoraSB.PadLeft(6, '0').Substring(6, 4) + HoraSB.PadLeft(6, '0').Substring(3, 2) + HoraSB.PadLeft(6, '0').Substring(0, 2);
              HORASB = HoraSB.PadLeft(6, '0').Replace(":", "").Substring(11, 6);
              // MFADICIONAL is always a single space when this line is reached; the MFAD value
              // read is not copied.
              MFADICIONAL = " ";
          }
          catch 
          {

          }
          try
          {
              string Marca = new string(' ', 15);
              string Modelo = new string(' ', 20);
              string Tipo = new string(' ', 7);
              iRetorno = BemaFI32.Bematech_FI_MarcaModeloTipoImpressoraMFD(ref Marca, ref Modelo, ref Tipo);
              // Brand and model are padded or cut to 20 characters and the type to 7.
              MARCAECF = Marca.PadRight(20, ' ').Substring(0, 20);
              MODELOECF = Modelo.PadRight(20, ' ').Substring(0, 20);
              TIPOECF = Tipo.PadRight(7, ' ').Substring(0, 7);
          }
          catch 
          {

          }

          try
          {
              string VersaoFW = new string(' ', 4);
              iRetorno = BemaFI32.Bematech_FI_VersaoFirmware(ref VersaoFW);
              // The four-character firmware buffer is padded with spaces to 10 characters.
              VERSAOSB = VersaoFW.PadRight(10, ' ').Substring(0, 10);
          }
          catch 
          {

          }
          try
          {
              string NumCaixa = new string(' ', 4);
              iRetorno = BemaFI32.Bematech_FI_NumeroCaixa(ref NumCaixa);
              // PadLeft to 3 has no effect on a reply of four or more characters, and Substring(1,
              // 3) drops the first one: "0001" gives "001".
              NSEQUENCIAECF = NumCaixa.PadLeft(3,'0').Substring(1, 3);
          }
          catch 
          {

          }
          try
          {
              string CNPJ = new string(' ', 20);
              iRetorno = BemaFI32.Bematech_FI_CNPJMFD(ref CNPJ);
              // Dots, dashes and slashes are removed and spaces turn into zeros before padding, so
              // trailing blanks in the 20-character buffer become trailing zeros: "1234" followed
              // by spaces gives "12340000000000".
              CNPJUSUARIO = CNPJ.Replace(".", "").Replace("-", "").Replace("/", "").Replace(" ", "0").PadLeft(14, '0').Substring(0, 14);
          }
          catch 
          {

          }
          try
          {
              string IE = new string(' ', 20);
              iRetorno = BemaFI32.Bematech_FI_InscricaoEstadualMFD(ref IE);
              // Unlike the CNPJ, spaces are kept, and the value is padded on the right with spaces
              // to 14 characters.
              IEUSUARIO = IE.Replace(".", "").Replace("-", "").Replace("/", "").PadRight(14, ' ').Substring(0, 14);
          }
          catch 
          {

          }
          ///Zera as variaveis

          VENDALIQUIDA = "".PadLeft(14, '0');
          // From here on the code runs outside any try, after every read has been attempted.
          GTINICIAL = "".PadLeft(18, '0');
          nvGrandeTotalFinalAux = 0;
          nvVendaBrutaFinal = 0;
          nvVendaLiquida = 0;
          nvGrandeTotalFinal = 0;
          nVendaCancelada = 0;

          // A failed parse leaves 0, since TryParse writes 0 on failure; VENDACANCELADA is parsed
          // without trimming.
          decimal.TryParse(GTFINAL.Trim(), out nvGrandeTotalFinalAux);
          decimal.TryParse(VENDABRUTA.Trim(), out nvVendaBrutaFinal);
          decimal.TryParse(VENDACANCELADA, out nVendaCancelada);
          // The printer totals are whole cents, so dividing by 100 gives currency units: 150000
          // becomes 1500.
          nvGrandeTotalFinalAux = nvGrandeTotalFinalAux / 100;
          nvVendaBrutaFinal = nvVendaBrutaFinal / 100;
          nVendaCancelada = nVendaCancelada / 100;
          
          // GTINICIAL is GTFINAL minus VENDABRUTA, in cents: GTFINAL 150000 and VENDABRUTA 20000
          // give 1500 − 200 = 1300, ×100 = 130000, padded to 18 digits. With GTFINAL zero,
          // GTINICIAL stays eighteen zeros.
          if (nvGrandeTotalFinalAux > 0 && nvVendaBrutaFinal >= 0)
          {
              nvGrandeTotalFinal = nvGrandeTotalFinalAux - nvVendaBrutaFinal;
              nvGrandeTotalFinal = nvGrandeTotalFinal * 100;
              nvGrandeTotalFinal = Math.Truncate(nvGrandeTotalFinal);
          }
          
          // VENDALIQUIDA is VENDABRUTA minus VENDACANCELADA, in cents: 20000 and 500 give 200 − 5
          // = 195, ×100 = 19500. With VENDABRUTA zero it stays fourteen zeros.
          if (nvVendaBrutaFinal > 0 && nVendaCancelada >= 0)
          {
              nvVendaLiquida = nvVendaBrutaFinal - nVendaCancelada;
              nvVendaLiquida = nvVendaLiquida * 100;
              nvVendaLiquida = Math.Truncate(nvVendaLiquida);
          }
          VENDALIQUIDA = nvVendaLiquida.ToString().PadLeft(14, '0');
          GTINICIAL = nvGrandeTotalFinal.ToString().PadLeft(18, '0');
          
           return Mensagem;
           
       }

       public static string Soften_Sintegra60M()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Takes no arguments; the outcome follows the shared pattern.
               iRetorno = BemaFI32.Bematech_FI_RelatorioTipo60Mestre();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }

       public static string Soften_Sintegra60A()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               // Same pattern as Soften_Sintegra60M, calling the analytic report.
               iRetorno = BemaFI32.Bematech_FI_RelatorioTipo60AnaliticoMFD();
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
               else
               {
                   Mensagem = BemaFI32.Analisa_RetornoImpressora();
               }
           }
           catch
           {

           }
           return Mensagem;
       }


       public static string Soften_DuasLinha()
       {
           int iRetorno = 0;
           string Mensagem = "";
           try
           {
               int iDesliga = 0;
               // iDesliga is passed by reference as 0; only a failure produces text, so success
               // returns an empty string.
               iRetorno = BemaFI32.Bematech_FI_AtivaDesativaVendaUmaLinhaMFD(ref iDesliga);
               if (iRetorno != 1)
               {
                   Mensagem = BemaFI32.Analisa_iRetorno(iRetorno);
               }
           }
           catch
           {

           }
           return Mensagem;
       }
    }
}
