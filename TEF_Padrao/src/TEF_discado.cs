/*
 * Runs card and cheque payments through an external TEF manager by exchanging files. Each request
 * is written to \SOLVEDEX\TEFTEMP.TXT and copied to \TEF_DIAL\REQ\INTPOS.001, and replies arrive
 * as \TEF_DIAL\RESP\INTPOS.001 (or INTPOS.STS for the liveness check) with lines of the form
 * "NNN-NNN = value". The transaction, cancel, confirm and administrative operations first wait for
 * the manager to answer an ATV request, then send a request tagged with a time-based
 * identification. A session starts when IniciaTEF creates the marker \SOLVEDEX\EM_OP_TEF.TXT and
 * ends when EncerraTEF deletes it along with the exchange files. In between, an approved reply
 * stays in RESP until ConfirmaTef sends CNF or CancelaTef sends NCN from it or from its
 * \SOLVEDEX\INTPOS.BKP copy. TestaTEFAberto and QuedaEnergia chain these steps and undo any
 * session that was left open.
 */
using Funcoes;
using ECF_Padrao;
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace TEF_Padrao
{
    /// <summary>
    /// Every member is static, so the files under \SOLVEDEX and \TEF_DIAL on the current drive's
    /// root are the only state shared between calls; the constructor has nothing to set up.
    /// </summary>
    public class TEF_discado
    {
        /// <summary>
        /// Passed as the second Mensagem argument only when an approved reply asks for printing, in
        /// TransacaoTEF and Administrativo; every other dialog in this class passes 0.
        /// </summary>
        public static int iTempo = 5;

        public TEF_discado()
        {
        }

        /// <summary>
        /// Opens a TEF session. It returns false when the manager does not answer or when the
        /// marker EM_OP_TEF.TXT already exists from a session that was never closed. Only in the
        /// true case are the leftover request, reply, status, print and backup files removed and
        /// the marker created.
        /// </summary>
        public static bool IniciaTEF()
        {
            bool lRetorna = false;
            try
            {
                // Any error here is swallowed; if the folder is really missing, creating the
                // marker below throws and the outer catch returns false.
                Directory.CreateDirectory(@"\SOLVEDEX");
            }
            catch
            {
            }

            try
            {//Verifico se a loja possui Gerenciador Padrao ativo
                // VerificaGerenciadorTEF shows its own dialog on failure and already deletes
                // REQ\INTPOS.001, STS and Ativo.001, so nothing more is shown here.
                if (!VerificaGerenciadorTEF())
                {
                    lRetorna = false;
                    return lRetorna;
                }
                //Se não existe o arquivo que esta operando a transacao tef cria-o
                if (!File.Exists(@"\SOLVEDEX\EM_OP_TEF.TXT"))
                {
                    //Mata_Arquivo os arquivos de requisicao e resposta da transacao
                    Mata_Arquivo(@"\TEF_DIAL\REQ\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS");
                    Mata_Arquivo(@"\SOLVEDEX\IMPRIME.TXT");
                    Mata_Arquivo(@"\SOLVEDEX\INTPOS.BKP");
                    Mata_Arquivo(@"\TEF_DIAL\RESP\Ativo.001");


                    //Crio o arquivo C:\SOLVEDEX\EM_OP_TEF.TXT
                    FileStream ArquivoEmOpTef;
                    // The empty marker is the session flag; TestaTEFAberto and QuedaEnergia treat
                    // its presence as a transaction that still has to be undone.
                    ArquivoEmOpTef = new FileStream(@"\SOLVEDEX\EM_OP_TEF.TXT", FileMode.Create);
                    ArquivoEmOpTef.Close();
                    lRetorna = true;
                }
                else
                {
                    lRetorna = false;
                }
            }
            catch { }
            return lRetorna;
        }

        /// <summary>
        /// Closes the session by deleting the marker first. Mata_Arquivo returns 1 both when it
        /// deleted the marker and when the marker never existed, and only then are the exchange
        /// files cleared and true returned. A marker that cannot be deleted leaves every other file
        /// in place and returns false.
        /// </summary>
        public static bool EncerraTEF()
        {
            bool lRetorna = false;
            try
            {
                int iRetorno = 0;
                iRetorno = Mata_Arquivo(@"\SOLVEDEX\EM_OP_TEF.TXT");
                if (iRetorno != 1)
                {
                    lRetorna = false;
                }
                else
                {
                    //Mata_Arquivo os arquivos de requisicao e resposta da transacao
                    Mata_Arquivo(@"\TEF_DIAL\REQ\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS");
                    Mata_Arquivo(@"\SOLVEDEX\IMPRIME.TXT");
                    Mata_Arquivo(@"\SOLVEDEX\INTPOS.BKP");
                    Mata_Arquivo(@"\TEF_DIAL\RESP\Ativo.001");
                    lRetorna = true;
                }
            }
            catch { }
            return lRetorna;
        }

        /// <summary>
        /// Sends a sale (CRT) or cheque (CHQ) request and waits for the reply carrying the same
        /// identification. Returns 1 when the reply's 009 status is "0". Returns 2 on eight failed
        /// writes, a refusal with a 030-000 message, or any exception. Returns 0 when the manager
        /// is inactive, a stale file cannot be removed, or a refusal has no message. An approved
        /// reply is left in RESP for ConfirmaTef or CancelaTef; a refused one is deleted.
        /// </summary>
        public static int TransacaoTEF(String cIdentificacao, String NumeroCupom, String cValorPago, Boolean Cheque, ref Form Tela)
        {
            int lRetorna = 0;
            try
            {
                bool lConfirma = false;
                bool lImpressao = false;
                String sValor = "";
                String sRede = "";
                String ConteudoImpressao = "";
                String Status = "";
                Mensagem N;
                String sMensagemAdicional = "";

                //Verifico se a loja possui Gerenciador Padrao ativo
                if (!VerificaGerenciadorTEF()) { return 0; }
                // Hour, minute, second and millisecond are each padded to at least two digits:
                // 14:05:09.123 gives "140509123" and 14:05:09.007 gives "14050907". This replaces
                // whatever the caller passed, and the reply's 001-000 line must carry the same
                // text to be accepted.
                cIdentificacao = String.Format("{0:00}", DateTime.Now.Hour) + String.Format("{0:00}", DateTime.Now.Minute) + String.Format("{0:00}", DateTime.Now.Second) + String.Format("{0:00}", DateTime.Now.Millisecond);
                if (cIdentificacao.Length > 10) { cIdentificacao = cIdentificacao.Substring(1, 9); }

                //Exclui o arquivo de resposta anterior
                if (Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001") != 1)
                {
                    MessageBox.Show("No procedimento de transação TEF não foi possivel excluir o arquivo de resposta anterior (Sujeira).");
                    return 0;
                }

                //Monta o arquivo
                String ConteudoArquivo;

                // The two layouts differ only in the 000-000 operation code. 002-000 carries the
                // coupon number and 003-000 the amount with commas stripped, so "12,50" is sent as
                // "1250".
                if (Cheque == true)
                {//Cheque
                    //000-000 = CHQ
                    //001-000 = ID
                    //002-000 = CNF
                    //003-000 = VVV
                    //999-999 = 0

                    ConteudoArquivo = "000-000 = CHQ" + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "001-000 = " + cIdentificacao + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "002-000 = " + NumeroCupom + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "003-000 = " + cValorPago.Replace(",", "") + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "999-999 = 0";
                }
                else
                {
                    //000-000 = CRT
                    //001-000 = CCCCC
                    //002-000 = CN
                    //003-000 = VVVVVVVV
                    //999-999 = 0

                    ConteudoArquivo = "000-000 = CRT" + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "001-000 = " + cIdentificacao + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "002-000 = " + NumeroCupom + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "003-000 = " + cValorPago.Replace(",", "") + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "999-999 = 0";
                }

                //Crio o meu Arquivo Order.
                for (int i = 0; i <= 7; i++)
                {
                    // Up to eight attempts one second apart. CriaArquivoTEF shows an error dialog
                    // on each failure, and after the eighth the method returns 2.
                    if (CriaArquivoTEF(ConteudoArquivo) == true)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                    if (i == 7) //Tenta 8 vezes 
                    {
                        return 2; //Saida intervensora de erro
                    }
                }

                // lMostra turns false when the reply carries another identification. That reply is
                // deleted and the loop waits for a new file, so a stale answer is skipped instead
                // of processed.
                bool lMostra;
                do
                {
                    lMostra = true;
                    //Espera a resposta do Pinpad em arquivo
                    while (!File.Exists(@"\TEF_DIAL\RESP\INTPOS.001")) { }

                    // The wait above spins with no sleep and no timeout until the reply exists;
                    // this one-second pause comes before the copy is taken.
                    Thread.Sleep(1000);

                    //Mata_Arquivo o arquivo de backup da resposta TEF
                    if (Mata_Arquivo(@"\SOLVEDEX\INTPOS.BKP") != 1)
                    {
                        MessageBox.Show("No procedimento transação TEF não foi possivel excluir o arquivo de backup anterior (Sujeira).");
                        return 0;
                    }

                    if (File.Exists(@"\TEF_DIAL\RESP\INTPOS.001"))
                    {
                        // The reply is parsed from a copy in C:\SOLVEDEX. The original stays in
                        // RESP for ConfirmaTef or CancelaTef, and CancelaTef falls back to this
                        // copy when the original is gone.
                        File.Copy(@"\TEF_DIAL\RESP\INTPOS.001", @"\SOLVEDEX\INTPOS.BKP", true);
                        // Spins until the backup copy is visible before opening it.
                        while (!File.Exists(@"\SOLVEDEX\INTPOS.BKP")) { }
                        FileStream ArquivoBackup = new FileStream(@"\SOLVEDEX\INTPOS.BKP", FileMode.Open);
                        StreamReader leitor = new StreamReader(ArquivoBackup);
                        ConteudoArquivo = "";
                        string sLinha = leitor.ReadLine();
                        // Each line is "NNN-NNN = value". The code is the first three characters
                        // and the value starts at index 10, so "009-000 = 0" yields "0".
                        while (sLinha != null)
                        {
                            // Identificação conferência
                            if (String.Compare(sLinha.Substring(0, 3), "001") == 0)
                            {
                                string sIdent = "";
                                sIdent = sLinha.Substring(10, sLinha.Length - 10);
                                // A mismatch only stops the lines after this one from being
                                // stored; any fields that came earlier in the file have already
                                // been kept.
                                if (String.Compare(sIdent, cIdentificacao) != 0)
                                {
                                    lMostra = false;
                                }
                            }

                            if (lMostra == true)
                            {
                                // Valor da transação
                                if (String.Compare(sLinha.Substring(0, 3), "003") == 0) { sValor = sLinha.Substring(10, sLinha.Length - 10); }

                                if (String.Compare(sLinha.Substring(0, 3), "009") == 0)
                                {
                                    // Status is kept as text, and lConfirma follows the last 009
                                    // line: true only for exactly "0", so "00" or "5" counts as a
                                    // refusal.
                                    Status = sLinha.Substring(10, sLinha.Length - 10);
                                    if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), "0") == 0)
                                    {
                                        lConfirma = true;
                                    }
                                    if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), "0") != 0)
                                    {
                                        lConfirma = false;
                                    }
                                }
                                // Nome da Rede
                                if (String.Compare(sLinha.Substring(0, 3), "010") == 0) { sRede = sLinha.Substring(10, sLinha.Length - 10); }

                                // Numero DOC
                                if (String.Compare(sLinha.Substring(0, 3), "012") == 0) { NumeroCupom = sLinha.Substring(10, sLinha.Length - 10); }

                                // Indica se a loja confirma ou cancela imediatamente
                                if (String.Compare(sLinha.Substring(0, 3), "028") == 0)
                                {
                                    // Any 028 value other than "0" selects the approval branch
                                    // that calls ImpressoraECF.IniciaModoTef before the message
                                    // dialog.
                                    if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), "0") != 0)
                                    {
                                        lImpressao = true;
                                    }
                                }

                                // Conteudo das Linhas para impressão nao fiscal
                                if (String.Compare(sLinha.Substring(0, 3), "029") == 0)
                                {
                                    // A print line loses the first character of its value and the
                                    // last character of the line. For example, 029-001 = "TOTAL"
                                    // becomes TOTAL, and each line is appended with CRLF.
                                    ConteudoArquivo = ConteudoArquivo + sLinha.Substring(11, sLinha.Length - 12).ToString() + "\r\n";
                                }

                                //Mensagem Adicional
                                if (String.Compare(sLinha.Substring(0, 7), "030-000") == 0)
                                {
                                    float sValorTEFAux = 0;
                                    float.TryParse(sValor, out sValorTEFAux);
                                    sValorTEFAux = sValorTEFAux / 100;
                                    sMensagemAdicional = "";
                                    // A later 030-000 line replaces an earlier one. Longer codes
                                    // such as 030-001 do not match the seven-character key.
                                    sMensagemAdicional = sLinha.Substring(10, sLinha.Length - 10) + System.Environment.NewLine;
                                }

                            }

                            sLinha = leitor.ReadLine();
                        }

                        leitor.Close();
                        //Cria arquivo com informações para imprimir no cupom
                        if (ConteudoArquivo != "")
                        {
                            // IMPRIME.TXT is rewritten only when the reply had 029 lines;
                            // otherwise any earlier IMPRIME.TXT is left as it was.
                            FileStream ArquivoCriado;
                            ArquivoCriado = new FileStream(@"\SOLVEDEX\IMPRIME.TXT", FileMode.Create);
                            StreamWriter escritor = new StreamWriter(ArquivoCriado);
                            escritor.Write(ConteudoArquivo);
                            escritor.Close();
                        }

                        // Approval returns 1 whatever the message. The reply is not deleted, so
                        // ConfirmaTef can build its CNF from it.
                        if (lConfirma == true)
                        {
                            //Se Confirma Imediatamente
                            if (lImpressao == true)
                            {
                                //Imprime
                                if (sMensagemAdicional != "")
                                {
                                    // The ECF is put in TEF mode only when printing was asked for
                                    // and a message exists; without a message neither the mode
                                    // change nor the dialog happens.
                                    ImpressoraECF.IniciaModoTef();
                                    N = new Mensagem(sMensagemAdicional, iTempo, "");
                                    N.ShowDialog();
                                }
                            }
                            else
                            {
                                //Não Imprime
                                if (sMensagemAdicional != "")
                                {
                                    N = new Mensagem(sMensagemAdicional, 0, "");
                                    N.ShowDialog();
                                }
                            }
                            lRetorna = 1;
                        }
                        else
                        {
                            //Transação nao aceita
                            if (sMensagemAdicional != "")
                            {
                                // A refusal returns 2 only when it carries a message; otherwise
                                // lRetorna stays 0. In both cases the refused reply is deleted
                                // below, while its backup in \SOLVEDEX remains.
                                N = new Mensagem(sMensagemAdicional, 0, "");
                                N.ShowDialog();
                                lRetorna = 2;
                            }
                            Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001");
                        }
                    }
                    // Deleting a mismatched reply lets the wait at the top of the loop block again
                    // until a new reply arrives.
                    if (!lMostra)
                    {
                        Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001");
                    }
                } while (lMostra == false);
            }
            catch {
                // Any exception during the exchange lands here, shows the dialog and returns 2.
                MessageBox.Show("O TEF Apresentou Erro! Tente Novamente.", "SOFTEN TEF",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                lRetorna = 2;
            }
            // Early returns above skip this pause; it runs only after the normal end and after the
            // error dialog.
            Thread.Sleep(1000);
            return lRetorna;
        }

        /// <summary>
        /// Asks the manager to cancel an earlier transaction (CNC), identified by amount, network,
        /// document number, date and time sent as given. Returns true once the reply has been read,
        /// whatever its status code. Returns false when the manager is inactive, a stale file
        /// cannot be removed, eight writes fail, the reply carries another identification, or an
        /// exception occurs. The reply stays in RESP and its copy in \SOLVEDEX.
        /// </summary>
        public static bool CancelaTransacao(String cValor, String cNomeRede, String cNumeroDOC, String cData, String cHora)
        {
            bool lRetorna = false;
            try
            {
                String sValor = "";
                String sRede = "";
                String Status = "";

                //Verifico se a loja possui Gerenciador Padrao ativo
                if (!VerificaGerenciadorTEF()) { return false; }

                //Exclui o arquivo de resposta anterior
                if (Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001") != 1)
                {
                    MessageBox.Show("No procedimento de cancelamento da transação não foi possivel excluir o arquivo de resposta anterior (Sujeira).");
                    return false;
                }

                //Identificação para a transacao
                String sIdentificacao = String.Format("{0:00}", DateTime.Now.Hour) + String.Format("{0:00}", DateTime.Now.Minute) + String.Format("{0:00}", DateTime.Now.Second) + String.Format("{0:00}", DateTime.Now.Millisecond);
                if (sIdentificacao.Length > 10)
                {
                    sIdentificacao = sIdentificacao.Substring(1, 9);
                }

                String ConteudoArquivo;

                ConteudoArquivo = "000-000 = CNC" + "\r\n";
                ConteudoArquivo = ConteudoArquivo + "001-000 = " + sIdentificacao + "\r\n";
                // cValor is written exactly as received; TransacaoTEF strips commas from its
                // amount, but this method does not.
                ConteudoArquivo = ConteudoArquivo + "003-000 = " + cValor + "\r\n";
                ConteudoArquivo = ConteudoArquivo + "010-000 = " + cNomeRede + "\r\n";
                ConteudoArquivo = ConteudoArquivo + "012-000 = " + cNumeroDOC + "\r\n";
                ConteudoArquivo = ConteudoArquivo + "022-000 = " + cData + "\r\n";
                ConteudoArquivo = ConteudoArquivo + "023-000 = " + cHora + "\r\n";
                ConteudoArquivo = ConteudoArquivo + "999-999 = 0";

                //Crio o meu Arquivo Order.
                for (int i = 0; i <= 7; i++)
                {
                    if (CriaArquivoTEF(ConteudoArquivo) == true)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                    if (i == 7) //Tenta 8 vezes 
                    {
                        return false;//Saida intervensora de erro
                    }
                }

                //Espero a resposta em arquivo do Pinpad
                while (!File.Exists(@"\TEF_DIAL\RESP\INTPOS.001")) { }

                //Mata_Arquivo o arquivo de backup
                if (Mata_Arquivo(@"\SOLVEDEX\INTPOS.BKP") != 1)
                {
                    MessageBox.Show("No procedimento de cancelamento da transação não foi possivel excluir o arquivo de backup anterior (Sujeira).");
                    return false;
                }

                //Copia o arquivo de resposta para criar uma BKP
                File.Copy(@"\TEF_DIAL\RESP\INTPOS.001", @"\SOLVEDEX\INTPOS.BKP", true);
                // Spins until the backup copy is visible. Unlike TransacaoTEF, there is no
                // one-second pause between the reply appearing and the copy.
                while (!File.Exists(@"\SOLVEDEX\INTPOS.BKP")) { }

                FileStream ArquivoBackup = new FileStream(@"\SOLVEDEX\INTPOS.BKP", FileMode.Open);
                StreamReader leitor = new StreamReader(ArquivoBackup);
                ConteudoArquivo = "";
                string sLinha = leitor.ReadLine();
                while (sLinha != null)
                {
                    // Identificação da Transação
                    if (String.Compare(sLinha.Substring(0, 3), "001") == 0)
                    {
                        // A mismatched identification closes the reader and returns at once,
                        // leaving the reply in place.
                        if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), sIdentificacao) != 0)
                        {
                            leitor.Close();
                            return false;
                        }
                    }
                    // Valor
                    if (String.Compare(sLinha.Substring(0, 3), "003") == 0) { sValor = sLinha.Substring(10, sLinha.Length - 10); }

                    // Nome da Rede
                    if (String.Compare(sLinha.Substring(0, 3), "010") == 0) { sRede = sLinha.Substring(10, sLinha.Length - 10); }

                    //Conteudo das Linhas para impressão nao fiscal
                    if (String.Compare(sLinha.Substring(0, 3), "029") == 0)
                    {
                        ConteudoArquivo = ConteudoArquivo + sLinha.Substring(11, sLinha.Length - 12).ToString() + "\r\n";
                    }

                    //Mensagem Adicional
                    if (String.Compare(sLinha.Substring(0, 7), "030-000") == 0)
                    {
                        float sValorTEFAux = 0;
                        float.TryParse(sValor, out sValorTEFAux);
                        sValorTEFAux = sValorTEFAux / 100;
                        Mensagem N;
                        string sMensagemAdicional = "";
                        // The dialog text is the reply's message followed by optional Rede, NSU
                        // and Valor lines; it is shown while the reply is still being read.
                        sMensagemAdicional = sLinha.Substring(10, sLinha.Length - 10) + " - " + Status + System.Environment.NewLine + System.Environment.NewLine;

                        if (sRede.Length > 0)
                        {
                            sMensagemAdicional = sMensagemAdicional + "Rede....: " + sRede + System.Environment.NewLine;
                        }
                        // The NSU line shows the caller's cNumeroDOC, not the reply's 012 field.
                        if (cNumeroDOC.Length > 0)
                        {
                            sMensagemAdicional = sMensagemAdicional + "NSU.....: " + cNumeroDOC + System.Environment.NewLine;
                        }
                        // sValor holds the amount in cents: "1250" becomes 12.5 and prints as
                        // "12.50", with the decimal separator of the current culture. Zero or
                        // unparsable text falls under the 0.009 threshold, so the line is left
                        // out.
                        if (sValorTEFAux >= 0.009)
                        {
                            sMensagemAdicional = sMensagemAdicional + "Valor...: " + String.Format("{0:0.00}", sValorTEFAux).ToString();
                        }

                        N = new Mensagem(sMensagemAdicional, 0, "");
                        N.ShowDialog();
                    }
                    sLinha = leitor.ReadLine();
                }

                leitor.Close();

                //Cria arquivo com informações para impressão
                if (ConteudoArquivo != "")
                {
                    FileStream ArquivoCriado;
                    ArquivoCriado = new FileStream(@"\SOLVEDEX\IMPRIME.TXT", FileMode.Create);
                    StreamWriter escritor = new StreamWriter(ArquivoCriado);
                    escritor.Write(ConteudoArquivo);
                    escritor.Close();
                }

                // Success does not depend on the reply's status code.
                lRetorna = true;
            }
            catch { }
            return lRetorna;
        }

        /// <summary>
        /// Sends CNF for the reply still in RESP. The request is a fresh identification followed by
        /// the reply's 003, 010, 012, 027 and 999 lines in file order. Returns false when no reply
        /// exists or eight writes fail. On success the ECF gerencial receipt is closed and the
        /// reply deleted. Before anything is sent, it waits with no limit for the manager to
        /// answer.
        /// </summary>
        public static bool ConfirmaTef(ref ImpressoraECF MinhaECF)
        {
            bool lRetorna = false;
            try
            {
                if (File.Exists(@"\TEF_DIAL\RESP\INTPOS.001"))
                {
                    //Espero enquanto Verifica Gerenciador
                    while (travaEsperandoVerificarGerenciador() == false) { }

                    // travaEsperandoVerificarGerenciador returns only after the manager answers,
                    // so the loop around it never repeats. That check deletes REQ and STS but not
                    // the RESP reply read below.
                    String ConteudoArquivo;

                    //Identificação para a transacao
                    String sIdentificacao = String.Format("{0:00}", DateTime.Now.Hour) + String.Format("{0:00}", DateTime.Now.Minute) + String.Format("{0:00}", DateTime.Now.Second) + String.Format("{0:00}", DateTime.Now.Millisecond);
                    if (sIdentificacao.Length > 10)
                    {
                        sIdentificacao = sIdentificacao.Substring(1, 9);
                    }

                    ConteudoArquivo = "000-000 = CNF" + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "001-000 = " + sIdentificacao + "\r\n";

                    // The reply is read from RESP itself, not from the backup, so this method
                    // needs the original file.
                    FileStream ArquivoResposta = new FileStream(@"\TEF_DIAL\RESP\INTPOS.001", FileMode.Open);
                    StreamReader leitor = new StreamReader(ArquivoResposta);
                    String sLinha = leitor.ReadLine();
                    while (sLinha != null)
                    {
                        // Matching lines are forwarded verbatim, including the reply's own 999
                        // line, which becomes the request's terminator. A reply without a 999 line
                        // produces a CNF with no 999-999 line.
                        if (String.Compare(sLinha.Substring(0, 3), "003") == 0 || String.Compare(sLinha.Substring(0, 3), "010") == 0 || String.Compare(sLinha.Substring(0, 3), "012") == 0 || String.Compare(sLinha.Substring(0, 3), "027") == 0 ||
                                 String.Compare(sLinha.Substring(0, 3), "999") == 0)
                        {
                            ConteudoArquivo = ConteudoArquivo + sLinha + "\r\n";
                        }
                        sLinha = leitor.ReadLine();
                    }
                    leitor.Close();

                    //Crio o meu Arquivo Order.
                    for (int i = 0; i <= 7; i++)
                    {
                        if (CriaArquivoTEF(ConteudoArquivo) == true)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                        if (i == 7) //Tenta 8 vezes 
                        {
                            return false;//Saida intervensora de erro
                        }
                    }
                    // The receipt is closed and the reply deleted only after CNF reaches REQ. The
                    // early return inside the retry loop keeps the reply, so CancelaTef can still
                    // use it.
                    MinhaECF.FechaComprovanteGerencial();
                    Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001");
                    lRetorna = true;
                }
                else
                {
                    lRetorna = false;
                }
            }
            catch { }
            // The pause also follows a false result, but not the return inside the retry loop.
            Thread.Sleep(1000);
            return lRetorna;
        }

        /// <summary>
        /// Reads TEFTEMP.TXT, the copy of the last request written by CriaArquivoTEF. It reports a
        /// cancellation only when that request was NCN; any other request type closes the file,
        /// leaves it and returns false.
        /// </summary>
        public static bool VerificaUltimaTransacao()
        {//Verifica em arquivo se a última transação foi cancelada durante a emissão da CCF
            bool lRetorna = false;
            try
            {
                String sValor = "";
                String sRede = "";
                String sNumeroDOC = "";

                // Every CriaArquivoTEF call overwrites TEFTEMP.TXT, including the ATV check in
                // VerificaGerenciadorTEF, so an NCN survives here only if no request was written
                // after it.
                if (File.Exists(@"\SOLVEDEX\TEFTEMP.TXT"))
                {
                    FileStream ArquivoBackup = new FileStream(@"\SOLVEDEX\TEFTEMP.TXT", FileMode.Open);
                    StreamReader leitor = new StreamReader(ArquivoBackup);
                    string sLinha = leitor.ReadLine();

                    while (sLinha != null)
                    {
                        if (String.Compare(sLinha.Substring(0, 3), "000") == 0)
                        {
                            // sValor first takes the operation code and a later 003 line replaces
                            // it. Without a 003 line, "NCN" fails float.TryParse and the amount
                            // line is left out.
                            sValor = sLinha.Substring(10, sLinha.Length - 10);
                            if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), "NCN") != 0)
                            {
                                leitor.Close();
                                return false;
                            }
                        }

                        // Valor da transação
                        if (String.Compare(sLinha.Substring(0, 3), "003") == 0) { sValor = sLinha.Substring(10, sLinha.Length - 10); }
                        // Nome da Rede
                        if (String.Compare(sLinha.Substring(0, 3), "010") == 0) { sRede = sLinha.Substring(10, sLinha.Length - 10); }
                        // Numero DOC
                        if (String.Compare(sLinha.Substring(0, 3), "012") == 0) { sNumeroDOC = sLinha.Substring(10, sLinha.Length - 10); }

                        sLinha = leitor.ReadLine();
                    }

                    leitor.Close();
                    // The file is deleted before the dialog, so the same cancellation is not
                    // reported on the next call.
                    File.Delete(@"\SOLVEDEX\TEFTEMP.TXT");
                    float sValorTEFAux = 0;
                    float.TryParse(sValor, out sValorTEFAux);
                    sValorTEFAux = sValorTEFAux / 100;
                    string sMensagemAdicional = "";
                    sMensagemAdicional = "Última Transação TEF foi Cancelada" + System.Environment.NewLine + System.Environment.NewLine;

                    if (sRede.Length > 0)
                    {
                        sMensagemAdicional = sMensagemAdicional + "Rede....: " + sRede + System.Environment.NewLine;
                    }
                    if (sNumeroDOC.Length > 0)
                    {
                        sMensagemAdicional = sMensagemAdicional + "NSU.....: " + sNumeroDOC + System.Environment.NewLine;
                    }
                    if (sValorTEFAux >= 0.009)
                    {
                        sMensagemAdicional = sMensagemAdicional + "Valor...: " + String.Format("{0:0.00}", sValorTEFAux).ToString();
                    }

                    Mensagem N = new Mensagem(sMensagemAdicional, 0, "");
                    N.ShowDialog();
                    lRetorna = true;
                }
            }
            catch { }
            return lRetorna;
        }

        /// <summary>
        /// Undoes the last transaction (NCN) from the reply in RESP or, failing that, from its
        /// backup. Returns false when neither file exists or the send fails.
        /// </summary>
        public static bool CancelaTef(ref ImpressoraECF MinhaECF)
        {// Faz o cancelamento da última transação TEF
            bool lRetorna = false;
            try
            {
                // A 009 status of "FF" only suppresses the final dialog; the NCN is still sent and
                // both receipts are still closed.
                bool lMostraMensagem = true;
                String sValor = "";
                String sRede = "";
                String sNumeroDOC = "";

                if (File.Exists(@"\TEF_DIAL\RESP\INTPOS.001") || File.Exists(@"\SOLVEDEX\INTPOS.BKP"))
                {
                    //Espero enquanto Verifica Gerenciador
                    while (travaEsperandoVerificarGerenciador() == false) { }

                    String ConteudoArquivo = "";

                    //Identificação para a transacao
                    String sIdentificacao = String.Format("{0:00}", DateTime.Now.Hour) + String.Format("{0:00}", DateTime.Now.Minute) + String.Format("{0:00}", DateTime.Now.Second) + String.Format("{0:00}", DateTime.Now.Millisecond);
                    if (sIdentificacao.Length > 10)
                    {
                        sIdentificacao = sIdentificacao.Substring(1, 9);
                    }

                    ConteudoArquivo = "000-000 = NCN" + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "001-000 = " + sIdentificacao + "\r\n";

                    // The RESP reply is preferred, and the backup is used only when the reply is
                    // gone, for example after TransacaoTEF deleted a refused reply.
                    FileStream ArquivoResposta;
                    //Se ainda existe o arquivo resposta
                    if (File.Exists(@"\TEF_DIAL\RESP\INTPOS.001"))
                    {
                        ArquivoResposta = new FileStream(@"\TEF_DIAL\RESP\INTPOS.001", FileMode.Open);
                    }
                    else
                    {//Caso nao exista o arquivo resposta deve existir um backup para utilizar
                        ArquivoResposta = new FileStream(@"\SOLVEDEX\INTPOS.BKP", FileMode.Open);
                    }

                    StreamReader leitor = new StreamReader(ArquivoResposta);

                    String sLinha = leitor.ReadLine();
                    while (sLinha != null)
                    {
                        // Errors are caught per line, so one malformed line shows a dialog and the
                        // rest of the file is still read.
                        try
                        {
                            if (String.Compare(sLinha.Substring(0, 3), "009") == 0)
                            {
                                if (sLinha.Substring(10, sLinha.Length - 10) == "FF")
                                {
                                    lMostraMensagem = false;
                                }
                            }

                            // Valor
                            if (String.Compare(sLinha.Substring(0, 3), "003") == 0) { sValor = sLinha.Substring(10, sLinha.Length - 10); }
                            // Nome da Rede
                            if (String.Compare(sLinha.Substring(0, 3), "010") == 0) { sRede = sLinha.Substring(10, sLinha.Length - 10); }
                            // Numero DOC
                            if (String.Compare(sLinha.Substring(0, 3), "012") == 0) { sNumeroDOC = sLinha.Substring(10, sLinha.Length - 10); }

                            // Same forwarding rule as ConfirmaTef: the 003, 010, 012, 027 and 999
                            // lines are appended verbatim after the NCN header.
                            if (String.Compare(sLinha.Substring(0, 3), "003") == 0 || String.Compare(sLinha.Substring(0, 3), "010") == 0 || String.Compare(sLinha.Substring(0, 3), "012") == 0 || String.Compare(sLinha.Substring(0, 3), "027") == 0 ||
                            String.Compare(sLinha.Substring(0, 3), "999") == 0)
                            {
                                ConteudoArquivo = ConteudoArquivo + sLinha + "\r\n";
                            }
                        }
                        catch (System.Exception EXCT)
                        {
                            System.Windows.Forms.MessageBox.Show("Erro do desfecho cancelamento: " + EXCT.Message);
                        }
                        sLinha = leitor.ReadLine();
                    }
                    leitor.Close();
                    leitor = null;

                    //Crio o meu Arquivo Order.
                    for (int i = 0; i <= 7; i++)
                    {
                        if (CriaArquivoTEF(ConteudoArquivo) == true)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                        if (i == 7) //Tenta 8 vezes 
                        {
                            return false;//Saida intervensora de erro
                        }
                    }

                    float sValorTEFAux = 0;
                    float.TryParse(sValor, out sValorTEFAux);
                    // The amount is again in cents: "500" becomes 5 and is shown as "5.00".
                    sValorTEFAux = sValorTEFAux / 100;
                    string sMensagemAdicional = "";
                    sMensagemAdicional = "Última Transação TEF foi Cancelada" + System.Environment.NewLine + System.Environment.NewLine;

                    if (sRede.Length > 0)
                    {
                        sMensagemAdicional = sMensagemAdicional + "Rede....: " + sRede + System.Environment.NewLine;
                    }
                    if (sNumeroDOC.Length > 0)
                    {
                        sMensagemAdicional = sMensagemAdicional + "NSU.....: " + sNumeroDOC + System.Environment.NewLine;
                    }
                    if (sValorTEFAux >= 0.009)
                    {
                        sMensagemAdicional = sMensagemAdicional + "Valor...: " + String.Format("{0:0.00}", sValorTEFAux).ToString();
                    }
                    if (lMostraMensagem == true)
                    {
                        Mensagem N = new Mensagem(sMensagemAdicional, 0, "");
                        N.ShowDialog();
                    }
                    // Both ECF receipt kinds are closed after every NCN that was written, whether
                    // or not the dialog appeared. Deleting the reply and backup is left to
                    // EncerraTEF.
                    MinhaECF.FechaComprovanteVinculado();
                    MinhaECF.FechaComprovanteGerencial();
                    lRetorna = true;
                }
                else
                {
                    lRetorna = false;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erro no cancelamento: " + ex.Message);
            }
            return lRetorna;
        }

        /// <summary>
        /// Checks that the manager is alive: clears REQ\INTPOS.001, RESP\INTPOS.STS and
        /// RESP\Ativo.001, sends ATV, and takes the appearance of INTPOS.STS as the answer. Every
        /// failure shows its own dialog and returns false. RESP\INTPOS.001 is not touched, so a
        /// pending reply survives the check.
        /// </summary>
        public static bool VerificaGerenciadorTEF()
        {
            bool lRetorna = false;
            try
            {//Verifico se ja existe um processo  Gerenciador Padrao em execucao
                int iRetorno = 0;
                // Stale files go first because an old STS would otherwise be taken as an immediate
                // answer to this ATV.
                iRetorno = Mata_Arquivo(@"\TEF_DIAL\REQ\INTPOS.001");
                if (iRetorno != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel excluir o arquivo REQ\\INTPOS.001");
                    return false;
                }
                iRetorno = 0;
                iRetorno = Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS");
                if (iRetorno != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel excluir o arquivo RESP\\INTPOS.STS");
                    return false;
                }
                iRetorno = 0;
                iRetorno = Mata_Arquivo(@"\TEF_DIAL\RESP\Ativo.001");
                if (iRetorno != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel excluir o arquivo RESP\\Ativo.001");
                    return false;
                }

                //Identificação para a transacao
                String sIdentificacao = "0000000001";
                // The preset value is replaced by the same time-based identification used
                // elsewhere, for example "140509123".
                sIdentificacao = String.Format("{0:00}", DateTime.Now.Hour) + String.Format("{0:00}", DateTime.Now.Minute) + String.Format("{0:00}", DateTime.Now.Second) + String.Format("{0:00}", DateTime.Now.Millisecond);
                if (sIdentificacao.Length > 10)
                {
                    sIdentificacao = sIdentificacao.Substring(1, 9);
                }

                //Executa comando para verificar se o Gerenciador Responde
                lRetorna = false;
                // CriaArquivoTEF is tried once here, with no retry loop; it shows its own error
                // dialog before the one below.
                lRetorna = CriaArquivoTEF("000-000 = ATV" + "\r\n" + "001-000 = " + sIdentificacao + "\r\n" + "999-999 = 0");
                if (lRetorna == false)
                {
                    System.Windows.Forms.MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel criar o arquivo REQ\\INTPOS.001");
                    return false;
                }
                lRetorna = false;
                iRetorno = 0;
                // A count of 7 means eight polls 300 ms apart, so the manager has about 2.4
                // seconds to write INTPOS.STS.
                iRetorno = Aguarda_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS", 7);
                if (iRetorno == 1)//Se arquivo retorna informando atividade ok
                {
                    lRetorna = true;
                    Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS");
                }
                // On the failure path this is the only deletion of STS; on success it runs a
                // second time.
                Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS");//Parece redundante mas necessario

                if (lRetorna == false)
                {
                    Mensagem N;
                    // travaEsperandoVerificarGerenciador repeats this check, so this dialog
                    // reappears after each dismissal while the manager is silent.
                    N = new Mensagem("Gerenciador Padrão do TEF não está ativo!", 0, "");
                    N.ShowDialog();
                    return false;
                }
            }
            catch { }
            return lRetorna;
        }

        /// <summary>
        /// Runs an administrative (ADM) operation. Returns 1 when the 009 status is "0", and then
        /// sets Imp to whether 028 asked for printing. Returns 2 on refusal, on eight failed
        /// writes, or when the reply's identification orders after the one sent. Returns 0 when the
        /// manager is inactive, a stale file cannot be removed, or an exception occurs.
        /// </summary>
        public static int Administrativo(ref Boolean Imp)
        {
            int lRetorna = 0;
            try
            {
                bool lConfirma = false;
                bool lImpressao = false;
                String sValor = "";
                String sRede = "";
                String sNumeroDOC = "";
                String Status = "";
                Mensagem N;
                String sMensagemAdicional = "";

                //Verifico se a loja possui Gerenciador Padrao ativo
                if (!VerificaGerenciadorTEF()) { return 0; }

                //Identificação para a transacao
                String sIdentificacao = String.Format("{0:00}", DateTime.Now.Hour) + String.Format("{0:00}", DateTime.Now.Minute) + String.Format("{0:00}", DateTime.Now.Second) + String.Format("{0:00}", DateTime.Now.Millisecond);
                if (sIdentificacao.Length > 10)
                {
                    sIdentificacao = sIdentificacao.Substring(1, 9);
                }

                //Exclui o arquivo de resposta anterior
                if (Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS") != 1)
                {
                    MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de resposta (STS) anterior (Sujeira).");
                    return 0;
                }

                try
                {
                    //Exclui o arquivo de resposta anterior
                    if (Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.001") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de resposta (001) anterior (Sujeira).");
                        return 0;
                    }
                }
                catch
                {
                }
                try
                {
                    //Exclui o arquivo de requisição anterior
                    if (Mata_Arquivo(@"\TEF_DIAL\REQ\INTPOS.001") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de requisição anterior (Sujeira).");
                        return 0;
                    }
                }
                catch
                {
                }
                try
                {
                    //Exclui o arquivo de backup anterior
                    if (Mata_Arquivo(@"\SOLVEDEX\INTPOS.BKP") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de backup de resposta anterior (Sujeira).");
                        return 0;
                    }
                }
                catch { }

                String ConteudoArquivo;
                //Crio o meu Arquivo Order.
                for (int i = 0; i <= 7; i++)
                {
                    //Monta o arquivo

                    ConteudoArquivo = "000-000 = ADM" + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "001-000 = " + sIdentificacao + "\r\n";
                    ConteudoArquivo = ConteudoArquivo + "999-999 = 0";

                    // The request is rebuilt on every attempt, but the text is the same each time
                    // because the identification was fixed above.
                    if (CriaArquivoTEF(ConteudoArquivo) == true)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                    if (i == 7) //Tenta 8 vezes 
                    {
                        return 2;//Saida intervensora de erro
                    }
                }

                //Espero a resposta do Pinpad em arquivo
                while (!File.Exists(@"\TEF_DIAL\RESP\INTPOS.001")) { }

                //Copio a resposta TEF para o arquivo de backup
                try
                {
                    // Keeps copying the reply into the backup, ignoring copy errors, until the
                    // backup exists. The copy starts as soon as the reply appears, with no pause.
                    while (!File.Exists(@"\SOLVEDEX\INTPOS.BKP"))
                    {
                        try
                        {
                            File.Copy(@"\TEF_DIAL\RESP\INTPOS.001", @"\SOLVEDEX\INTPOS.BKP", true);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                //Verifico se o arquivo existe
                while (!File.Exists(@"\SOLVEDEX\INTPOS.BKP")) { }

                //Mata_Arquivo o arquivo de resposta do Pinpad
                if (Mata_Arquivo(@"\TEF_DIAL\RESP\INTPOS.STS") != 1)
                {
                    // Once the reply is backed up, STS and the ADM request are removed. A failure
                    // to remove either returns 0 even though the manager has already answered.
                    MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de resposta (STS) anterior (Sujeira).");
                    return 0;
                }
                try
                {
                    //Exclui o arquivo de requisição anterior
                    if (Mata_Arquivo(@"\TEF_DIAL\REQ\INTPOS.001") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de requisição anterior (Sujeira).");
                        return 0;
                    }
                }
                catch
                {
                }
                //Leio o arquivo de backup
                FileStream ArquivoBackup = new FileStream(@"\SOLVEDEX\INTPOS.BKP", FileMode.Open);
                // Parsing uses the backup, so the RESP reply stays in place for ConfirmaTef or
                // CancelaTef.
                StreamReader leitor = new StreamReader(ArquivoBackup);
                ConteudoArquivo = "";
                string sLinha = leitor.ReadLine();
                while (sLinha != null)
                {
                    if (String.Compare(sLinha.Substring(0, 3), "001") == 0)
                    {
                        // String.Compare returns 1 only when the reply's identification orders
                        // after the one sent, so equal or earlier values go on to be parsed.
                        if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), sIdentificacao) == 1)
                        {
                            leitor.Close();
                            return 2;
                        }
                    }
                    // Valor da transação
                    if (String.Compare(sLinha.Substring(0, 3), "003") == 0) { sValor = sLinha.Substring(10, sLinha.Length - 10); }

                    if (String.Compare(sLinha.Substring(0, 3), "009") == 0)
                    {
                        Status = sLinha.Substring(10, sLinha.Length - 10);
                        if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), "0") == 0)
                        {
                            lConfirma = true;
                        }

                        if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), "0") != 0)
                        {
                            lConfirma = false;
                        }
                    }
                    // Nome da Rede
                    if (String.Compare(sLinha.Substring(0, 3), "010") == 0) { sRede = sLinha.Substring(10, sLinha.Length - 10); }
                    if (String.Compare(sLinha.Substring(0, 3), "012") == 0) { sNumeroDOC = sLinha.Substring(10, sLinha.Length - 10); }
                    // Indica se a loja confirma ou cancela imediatamente
                    if (String.Compare(sLinha.Substring(0, 3), "028") == 0)
                    {
                        if (String.Compare(sLinha.Substring(10, sLinha.Length - 10), "0") != 0)
                        {
                            lImpressao = true;
                        }
                    }

                    // Conteudo das Linhas para impressão nao fiscal
                    if (String.Compare(sLinha.Substring(0, 3), "029") == 0)
                    {
                        ConteudoArquivo = ConteudoArquivo + sLinha.Substring(11, sLinha.Length - 12).ToString() + "\r\n";
                    }

                    //Mensagem Adicional
                    if (String.Compare(sLinha.Substring(0, 7), "030-000") == 0)
                    {
                        float sValorTEFAux = 0;
                        float.TryParse(sValor, out sValorTEFAux);
                        sValorTEFAux = sValorTEFAux / 100;
                        sMensagemAdicional = "";
                        sMensagemAdicional = sLinha.Substring(10, sLinha.Length - 10) + System.Environment.NewLine;
                    }
                    sLinha = leitor.ReadLine();
                }

                leitor.Close();
                //Cria arquivo com informações para imprimir no cupom
                if (ConteudoArquivo != "")
                {
                    FileStream ArquivoCriado;
                    ArquivoCriado = new FileStream(@"\SOLVEDEX\IMPRIME.TXT", FileMode.Create);
                    StreamWriter escritor = new StreamWriter(ArquivoCriado);
                    escritor.Write(ConteudoArquivo);
                    escritor.Close();
                }

                // Unlike TransacaoTEF, the dialog appears even with an empty message, and a
                // refusal always returns 2.
                if (lConfirma == true)
                {
                    //Se Confirma Imediatamente
                    if (lImpressao == true)
                    {
                        //Imprime

                        ImpressoraECF.IniciaModoTef();
                        // IniciaModoTef runs before the dialog only when 028 asked for printing.
                        N = new Mensagem(sMensagemAdicional, iTempo, "");

                        N.ShowDialog();
                    }
                    else
                    {
                        //Não Imprime

                        N = new Mensagem(sMensagemAdicional, 0, "");
                        N.ShowDialog();
                    }
                    // Imp is written only on approval; after a refusal the caller's value is kept.
                    Imp = lImpressao;
                    lRetorna = 1;
                }
                else
                {
                    //Transação nao aceita

                    N = new Mensagem(sMensagemAdicional, 0, "");
                    N.ShowDialog();

                    lRetorna = 2;
                }
            }
            catch
            {
                lRetorna = 0;
            }
            return lRetorna;
        }

        /// <summary>
        /// Runs one card sale from start to finish. An error result (2) is cancelled straight away.
        /// An approval is printed until printing succeeds or the operator declines, and declining
        /// closes the linked receipt and cancels. A marker still present at the end is cancelled
        /// before the final EncerraTEF, which runs on every path except a refused IniciaTEF.
        /// </summary>
        public static void TestaTEFAberto(string Cupom, string Valor, ref ImpressoraECF MinhaECF, ref Form Tela)
        {
            try
            {
                if (VerificaGerenciadorTEF())
                {
                    // IniciaTEF checks the manager again. It returns false either when the manager
                    // stopped answering or when an earlier session's marker exists, and the
                    // message below covers the second case.
                    if (!IniciaTEF())
                    {
                        MessageBox.Show("Existe transações esperando confirmação!", "SOFTEN TEF",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    int iTransacaoTEF;
                    DateTime DT01 = DateTime.Now;
                    DT01 = Convert.ToDateTime(DT01.ToString());
                    // Commas are stripped here and again inside TransacaoTEF, so "15,90" is sent
                    // as "1590".
                    iTransacaoTEF = TransacaoTEF(DT01.ToString("HHmmss"), Cupom, Valor.Replace(",", ""), false, ref Tela);
                    // Result 2 covers a write failure, an exception and a refusal with a message.
                    // Each is answered with an NCN built from whatever reply or backup exists, and
                    // then the session is closed.
                    if (iTransacaoTEF == 2)
                    {
                        CancelaTef(ref MinhaECF);
                        EncerraTEF();
                    }
                    // Only an approved sale (1) prints its receipt and is confirmed.
                    //IMPRIMIR NÃO FISCAL DO CARTAO
                    while (iTransacaoTEF == 1)
                    {
                        //Imprimi o comprovante para autenticacao
                        if (!MinhaECF.ImprimeTEF(" ", true))
                        {
                            // Answering Yes retries the print; No closes the linked receipt,
                            // cancels and closes the session.
                            if (MessageBox.Show("Impressora Não Responde, Tentar Imprimir Novamente?", "TEF SOFTEN",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                MinhaECF.FechaComprovanteVinculado();
                                CancelaTef(ref MinhaECF);
                                EncerraTEF();
                                break;
                            }
                        }
                        else
                        {
                            //CONFIRMA A TRANSAÇÃO TEF
                            // A failed confirmation keeps the session, so the check below undoes it.
                            if (ConfirmaTef(ref MinhaECF))
                                EncerraTEF();
                            break;
                        }
                    }
                }
                //Verifica se esta em operacao de TEF
                if (File.Exists(@"\SOLVEDEX\EM_OP_TEF.TXT"))
                    CancelaTef(ref MinhaECF);
                // EncerraTEF also returns true when the marker is already gone. After a confirmed
                // sale, this call just clears the exchange files again.
                EncerraTEF();
            }
            catch { }
            return;
        }

        /// <summary>
        /// Writes a request to \SOLVEDEX\TEFTEMP.TXT and copies it over REQ\INTPOS.001. The temp
        /// file is kept and is what VerificaUltimaTransacao reads. Any exception, such as the
        /// manager holding the request file, shows an error dialog and returns false. The
        /// transaction, cancel, confirm and administrative senders retry up to eight times.
        /// </summary>
        public static bool CriaArquivoTEF(String Texto)
        {
            bool lRetorna = false;
            try
            {
                Mata_Arquivo(@"\SOLVEDEX\TEFTEMP.TXT");
                FileStream ArquivoCriado = new FileStream(@"\SOLVEDEX\TEFTEMP.TXT", FileMode.Create);
                StreamWriter escritor = new StreamWriter(ArquivoCriado);
                escritor.Write(Texto);
                escritor.Close();
                // The full text is written to a closed temp file first, so REQ receives the whole
                // request in a single copy instead of being written piece by piece.
                File.Copy(@"\SOLVEDEX\TEFTEMP.TXT", @"\TEF_DIAL\REQ\INTPOS.001", true);
                lRetorna = true;
            }
            catch
            {
                MessageBox.Show("Erro ao Criar ou Copiar Arquivo\r\nO Arquivo Pode Estar sendo Utilizado Pelo Gerenciador Padrao", "Mensagem TEF",
                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                lRetorna = false;
            }
            return lRetorna;
        }

        /// <summary>
        /// Checks for the file segundo + 1 times with 300 ms between checks and returns 1 as soon
        /// as it exists, otherwise 0. A value of 7 gives eight checks over about 2.4 seconds.
        /// </summary>
        private static int Aguarda_Arquivo(String path, int segundo)
        {
            int iRetorno = 0;
            try
            {
                int ContIt = 0;
                ContIt = 0;
                while (ContIt <= segundo)
                {
                    if (File.Exists(path))
                    {
                        iRetorno = 1;
                        break;
                    }
                    Thread.Sleep(300);
                    ContIt = ContIt + 1;
                }
            }
            catch { }
            return iRetorno;
        }

        /// <summary>
        /// Returns 1 when the file is absent afterwards, including when it never existed. Returns 0
        /// once more than 20 deletes have run, failed or not, and the file is still present.
        /// </summary>
        private static int Mata_Arquivo(String path)
        {
            int iRetorno = 0;
            int ContIt = 0;
            try
            {
                if (File.Exists(path))
                {
                    while (File.Exists(path))
                    {
                        try
                        {
                            // Attempts follow each other with no delay. Because ContIt is checked
                            // before it is incremented, the attempt made with ContIt = 21, the
                            // 22nd, is the first one that can return 0.
                            File.Delete(path);
                            if (!File.Exists(path))
                            {
                                iRetorno = 1;
                            }
                            else
                            {
                                if (ContIt > 20)
                                {
                                    return 0;
                                }
                            }
                        }
                        catch { if (ContIt > 20) { return 0; } }
                        ContIt++;
                    }
                }
                else
                {
                    iRetorno = 1;
                }
            }
            catch { }
            return iRetorno;
        }

        /// <summary>
        /// Repeats VerificaGerenciadorTEF until it succeeds, so it can only return true. Each
        /// failed check shows modal dialogs, which pace the loop, and nothing ends it while the
        /// manager stays silent.
        /// </summary>
        public static bool travaEsperandoVerificarGerenciador()
        {
            bool bVerificaGerenciador = false;
            while (!bVerificaGerenciador)
            {
                bVerificaGerenciador = VerificaGerenciadorTEF();
                if (bVerificaGerenciador)
                {
                    break;
                }
            }
            return bVerificaGerenciador;
        }

        /// <summary>
        /// Power-failure recovery. If a reply or the session marker survived, waits for the
        /// manager, cancels the last transaction and closes the session; a marker with no reply or
        /// backup has nothing to cancel and is only closed. Returns true when nothing was pending
        /// or both steps succeeded.
        /// </summary>
        public static bool QuedaEnergia(ref ImpressoraECF MinhaECF)
        {
            bool lRetorna = false;
            try
            {
                if (File.Exists(@"\TEF_DIAL\RESP\INTPOS.001") || File.Exists(@"\SOLVEDEX\EM_OP_TEF.TXT"))
                {
                    //Espero enquanto Verifica Gerenciador
                    while (travaEsperandoVerificarGerenciador() == false) { }

                    bool lRetornoCancela = false;
                    // && binds tighter than ||, so this reads CancelaTef || (no reply && no
                    // backup). CancelaTef returns false at once when both files are missing, and
                    // the second term lets a session with only the marker still be closed.
                    lRetornoCancela = CancelaTef(ref MinhaECF) || !File.Exists(@"\TEF_DIAL\RESP\INTPOS.001") && !File.Exists(@"\SOLVEDEX\INTPOS.BKP");
                    if (lRetornoCancela == true)
                    {
                        lRetornoCancela = false;
                        // The result is true only when EncerraTEF could delete the marker. A
                        // failed cancel skips EncerraTEF and returns false, leaving the session
                        // open for the next recovery.
                        lRetornoCancela = EncerraTEF();
                        lRetorna = lRetornoCancela;
                    }
                }
                else
                {
                    lRetorna = true;
                }
            }
            catch { }
            return lRetorna;
        }
    }
}
