/*
 * Drives a payment manager through an exchange of text files, where each request is a set of
 * "FFF-III = value" lines. CriaArquivoTEF writes each request to \CAIXAPDV_TECBAN\TEFTEMP.TXT and
 * copies it to \TEF_DISC\REQ\INTPOS.001, and the manager answers in \TEF_DISC\RESP as INTPOS.001
 * (replies) or INTPOS.STS (status). IniciaTEF opens a session by creating the lock file
 * EM_OP_TEF.TXT, and EncerraTEF removes it along with the exchange files. TestaTEFAberto runs the
 * usual order: an ATV probe, a CRT sale through TransacaoTEF, printing on the ImpressoraECF, then
 * a CNF through ConfirmaTef or an NCN through CancelaTef. TransacaoTEF, CancelaTransacao and
 * Administrativo match each reply to its request by field 001, a clock-based identification, and
 * gather field 029 lines into IMPRIME.TXT. QuedaEnergia and VerificaUltimaTransacao use the lock,
 * reply, backup and TEFTEMP files left on disk to resolve a session that did not finish.
 */
using System;
using System.Windows.Forms;
using ECF_Padrao;

namespace TEF_Padrao
{
    /// <summary>
    /// All methods are static, and all state lives in files on disk plus the static iTempo, so the
    /// lock file EM_OP_TEF.TXT is what ties separate calls into one session.
    /// </summary>
    public class TEF_tecban
    {
        /// <summary>
        /// Passed as the second argument to Funcoes.Mensagem only when an approved reply has a
        /// non-zero field 028; every other message passes 0. Aguarda_Arquivo declares a local of
        /// the same name, which hides this field there.
        /// </summary>
        public static int iTempo = 5; //Tempo que a tela fica aberta
        /// <summary>
        /// Holds no state; callers use the static methods directly.
        /// </summary>
        public TEF_tecban() { /* Construtor da Classe*/ }

        //Dados de formatação de comunicação
        //"FF-III = VVVVVVVVVVVVVVVVVVV\r\n"

        public static bool IniciaTEF()
        {
            // Returns true only when a new session was opened, meaning the manager answered the
            // ATV probe and no lock file existed; false covers an inactive manager, an existing
            // lock or any exception.
            bool Abriu = false;
            try
            {
                // Makes sure the local work folder exists before any file is created under it;
                // CreateDirectory does nothing when the folder is already there, and any error is
                // ignored here, so a missing folder shows up later as an exception that leaves
                // Abriu false.
                System.IO.Directory.CreateDirectory(@"\CAIXAPDV_TECBAN");
            }
            catch { }
            try
            {
                //Verifica a Existencia do Gerenciado
                if (!VerificaGerenciadorTEF())
                {
                    Abriu = false;
                    return Abriu;
                }

                //Verifica se existe outro processo TEF em aberto
                if (!System.IO.File.Exists(@"\CAIXAPDV_TECBAN\EM_OP_TEF.TXT"))
                {
                    // With no lock present, leftovers of an earlier exchange (request, reply,
                    // status, receipt text, backup and Ativo.001) are removed, so the next reply
                    // read cannot belong to an old request. Mata_Arquivo also returns 1 for a file
                    // that is already absent, so these calls do no harm on a clean disk.
                    Mata_Arquivo(@"\TEF_DISC\REQ\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS");
                    Mata_Arquivo(@"\CAIXAPDV_TECBAN\IMPRIME.TXT");
                    Mata_Arquivo(@"\CAIXAPDV_TECBAN\INTPOS.BKP");
                    Mata_Arquivo(@"\TEF_DISC\RESP\Ativo.001");
                    // The empty lock file marks the session as open; EncerraTEF deletes it, and
                    // TestaTEFAberto and QuedaEnergia treat its presence as a transaction still to
                    // be cancelled.
                    System.IO.FileStream fsT = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\EM_OP_TEF.TXT", System.IO.FileMode.Create);
                    fsT.Close();
                    Abriu = true;
                }
                else
                {
                    // An existing lock means an earlier session was not closed; ConfirmaTef,
                    // CancelaTef or QuedaEnergia has to resolve it before IniciaTEF can succeed
                    // again.
                    Abriu = false;
                }
            }
            catch { }
            return Abriu;
        }

        public static bool EncerraTEF()
        {
            // Returns true when the lock is gone afterwards. Because Mata_Arquivo returns 1 for a
            // file that was already absent, closing a session twice still returns true; false only
            // comes from a lock that could not be deleted, and in that case the other files are
            // left as they are.
            bool bRet = false;
            try
            {
                int iRet = 0;
                iRet = Mata_Arquivo(@"\CAIXAPDV_TECBAN\EM_OP_TEF.TXT");
                if (iRet == 1)
                {
                    // Clears the same exchange files that IniciaTEF clears, so the next session
                    // starts without a stale request, reply, status or backup.
                    Mata_Arquivo(@"\TEF_DISC\REQ\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001");
                    Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS");
                    Mata_Arquivo(@"\CAIXAPDV_TECBAN\IMPRIME.TXT");
                    Mata_Arquivo(@"\CAIXAPDV_TECBAN\INTPOS.BKP");
                    Mata_Arquivo(@"\TEF_DISC\RESP\Ativo.001");
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            catch { }
            return bRet;
        }

        public static int TransacaoTEF(string cIdentificacao, string NumeroCupom, string cValorPago, bool Cheque, ref Form Tela)
        {
            // Result: 0 when the manager is inactive, a stale file cannot be deleted, or a
            // declined reply has no field 030 message; 1 when field 009 is "0"; 2 when the request
            // cannot be written, a declined reply has a message, or an exception occurs.
            // TestaTEFAberto cancels on 2 and prints and confirms on 1.
            int ret = 0;
            try
            {
                // bImpSemDoc becomes true only when field 009 equals "0" and decides approval;
                // bExibeImpresso becomes true when field 028 is anything other than "0".
                bool bImpSemDoc = false;
                bool bExibeImpresso = false;
                string cValor = "";
                string cFuncao = "";
                string cRede = "";
                string cNSU = "";
                Funcoes.Mensagem MyMes;
                string cMensagem = "";

                //Em primeiro lugar, verifica se o Gerenciador está ativo
                if (!VerificaGerenciadorTEF()) { return 0; }

                // Replaces whatever the caller passed with the clock as hour, minute, second and
                // millisecond, each padded to at least two digits: 14:05:09.123 gives "140509123"
                // and 14:05:09.007 gives "14050907". The reply's field 001 must equal this value.
                cIdentificacao = string.Format("{0:00}", DateTime.Now.Hour) + string.Format("{0:00}", DateTime.Now.Minute) + string.Format("{0:00}", DateTime.Now.Second) + string.Format("{0:00}", DateTime.Now.Millisecond);
                if (cIdentificacao.Length > 10) { cIdentificacao = cIdentificacao.Substring(1, 9); }
                //Excluí qualquer arquivo de resposta remanescente na pasta RESP (por segurança)
                if (Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001") != 1)
                {
                    // This runs after the manager probe because VerificaGerenciadorTEF does not
                    // remove RESP\INTPOS.001, and a reply left there would otherwise be read as
                    // the answer to this request.
                    MessageBox.Show("No procedimento de transação TEF não foi possivel excluir o arquivo de resposta anterior (Sujeira).");
                    return 0;
                }

                string Texto;
                // Cheque chooses request type CHQ, otherwise CRT; both carry the same fields: 001
                // identification, 002 NumeroCupom, 003 amount and the closing 999-999 line.
                if (Cheque)
                {
                    Texto = "000-000 = CHQ\r\n";
                    Texto = Texto + "001-000 = " + cIdentificacao + "\r\n";

                    //Informações das Formas de Pagamento
                    Texto = Texto + "002-000 = " + NumeroCupom + "\r\n";

                    
                    // Commas are dropped so that "12,50" goes out as "1250", the form that other
                    // methods here divide by 100 for display.
                    Texto = Texto + "003-000 = " + cValorPago.Replace(",", "") + "\r\n";
                    
                    // The request ends with field 999-999 set to 0 and no trailing line break.
                    Texto = Texto + "999-999 = 0";
                }
                else
                {
                    Texto = "000-000 = CRT\r\n";
                    Texto = Texto + "001-000 = " + cIdentificacao + "\r\n";

                    Texto = Texto + "002-000 = " + NumeroCupom + "\r\n";

                    Texto = Texto + "003-000 = " + cValorPago.Replace(",", "") + "\r\n";
                    Texto = Texto + "999-999 = 0";
                }
                for (int I = 0; I <= 7; I++)
                {
                    if (CriaArquivoTEF(Texto) == true) { break; } else { System.Threading.Thread.Sleep(1000); }
                    if (I == 7) { return 2; }
                }

                //Aguarda o Retorno do TEF
                bool InUso = false;
                // Each pass waits for one reply file and parses it; a reply whose field 001
                // differs from cIdentificacao sets InUso false and is deleted, and the loop then
                // waits for the next reply.
                do
                {
                    InUso = true;
                    // Spins without pausing until the manager creates the reply; there is no
                    // timeout, so a manager that never answers keeps the caller here.
                    while (!System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001")) {  }
                    System.Threading.Thread.Sleep(1000);
                    //Excuí arquivo de backup anterior
                    if (Mata_Arquivo(@"\CAIXAPDV_TECBAN\INTPOS.BKP") != 1)
                    {
                        // A backup that cannot be deleted ends the transaction with 0 before the
                        // reply is copied over it.
                        MessageBox.Show("No procedimento transação TEF não foi possivel excluir o arquivo de backup anterior (Sujeira).");
                        return 0;
                    }
                    // The reply is parsed from the INTPOS.BKP copy, and on approval the original
                    // stays in RESP so that ConfirmaTef or CancelaTef can read it later.
                    if (System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001"))
                    {
                        //Copia o Arq de Retorno para o Disco para evitar erro de escrita/leitura
                        System.IO.File.Copy(@"\TEF_DISC\RESP\INTPOS.001", @"\CAIXAPDV_TECBAN\INTPOS.BKP", true);
                        while (!System.IO.File.Exists(@"\CAIXAPDV_TECBAN\INTPOS.BKP")) { }
                        //Lê o Arquivo em Disco
                        System.IO.FileStream fsT = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\INTPOS.BKP", System.IO.FileMode.Open);
                        System.IO.StreamReader Arquivo = new System.IO.StreamReader(fsT);
                        // Texto is reused to collect field 029 lines; the request it held is
                        // already on disk.
                        Texto = "";
                        String strLine = Arquivo.ReadLine();
                        // Each line is matched by its first three characters, and the value starts
                        // at column 10, just after "FFF-III = ", so "003-000 = 1250" gives "1250".
                        // A line too short for these Substring calls throws, which ends the method
                        // through the catch with result 2.
                        while (strLine != null)
                        {
                            //Verificando a identificação
                            if (string.Compare(strLine.Substring(0, 3), "001") == 0)
                            {
                                string s = "";
                                s = strLine.Substring(10, strLine.Length - 10);
                                // Once InUso is false, the rest of this reply's lines are skipped
                                // by the check below.
                                if (string.Compare(s, cIdentificacao) != 0) { InUso = false; }
                            }
                            if (InUso)
                            {
                                //Verifica o valor da transação
                                if (string.Compare(strLine.Substring(0, 3), "003") == 0)
                                {
                                    cValor = strLine.Substring(10, strLine.Length - 10);
                                }
                                //Verifica o retorno
                                if (string.Compare(strLine.Substring(0, 3), "009") == 0)
                                {
                                    cFuncao = strLine.Substring(10, strLine.Length - 10);
                                    // Field 009 "0" marks approval and any other value clears it;
                                    // if several 009 lines appear, the last one wins.
                                    if (string.Compare(strLine.Substring(10, strLine.Length - 10), "0") == 0) { bImpSemDoc = true; } //Aprovado
                                    if (string.Compare(strLine.Substring(10, strLine.Length - 10), "0") != 0) { bImpSemDoc = false; } //Não Aprovado
                                }
                                if (string.Compare(strLine.Substring(0, 3), "010") == 0)
                                {
                                    cRede = strLine.Substring(10, strLine.Length - 10);
                                }
                                if (string.Compare(strLine.Substring(0, 3), "012") == 0)
                                {
                                    cNSU = strLine.Substring(10, strLine.Length - 10);
                                }
                                //Verifica se a transação foi paga parcialmente (Comprovante será expresso)
                                if (string.Compare(strLine.Substring(0, 3), "028") == 0)
                                {
                                    // Any field 028 value other than "0" sets bExibeImpresso,
                                    // which later chooses the iTempo message and the
                                    // ImpressoraECF.IniciaModoTef call.
                                    if (string.Compare(strLine.Substring(10, strLine.Length - 10), "0") != 0)
                                    {
                                        bExibeImpresso = true;
                                    }
                                }
                                //Verifica a mensagem de retorno no caso de transação pendente de cancelamento
                                if (string.Compare(strLine.Substring(0, 3), "029") == 0)
                                {
                                    // Substring(11, Length - 12) drops the first and last
                                    // characters of the value, so 029-000 = "TOTAL" adds TOTAL;
                                    // the 029 lines are appended in file order, each ending in
                                    // CRLF.
                                    Texto = Texto + strLine.Substring(11, strLine.Length - 12).ToString() + "\r\n";
                                }
                                //Verifica a mensagem de retorno
                                if (string.Compare(strLine.Substring(0, 7), "030-000") == 0)
                                {
                                    //Retorno no caso de um erro na transação ou na comunicações com redes
                                    float fValor = 0;
                                    float.TryParse(cValor, out fValor);
                                    fValor = fValor / 100;

                                    cMensagem = "";
                                    // Each 030-000 line resets cMensagem, so only the last one is
                                    // kept; it is the text shown to the operator below.
                                    cMensagem = strLine.Substring(10, strLine.Length - 10) + System.Environment.NewLine;
                                }
                            }
                            strLine = Arquivo.ReadLine();
                        }
                        Arquivo.Close();

                        // Receipt lines go to IMPRIME.TXT, which is created fresh each time; with
                        // no 029 lines the file is not touched, and IniciaTEF and EncerraTEF
                        // delete it between sessions.
                        if (Texto != "")
                        {
                            System.IO.FileStream fst = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\IMPRIME.TXT", System.IO.FileMode.Create);
                            System.IO.StreamWriter WriteFile = new System.IO.StreamWriter(fst);
                            WriteFile.Write(Texto);
                            WriteFile.Close();
                        }

                        // An approved reply gives 1 whether or not a message was shown, and leaves
                        // RESP\INTPOS.001 in place for the later CNF or NCN request.
                        if (bImpSemDoc)
                        {
                            if (bExibeImpresso)
                            {
                                if (cMensagem != "")
                                {
                                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter("\\exemplo.txt", true))
                                    {
                                        sw.Write("Exemplo .net ");
                                        sw.WriteLine("Quase tudo para Visual Basic");
                                        sw.WriteLine("http://www.exemplo.example");
                                    }
                                    // When field 028 is non-zero and a message exists, the printer
                                    // is switched with ImpressoraECF.IniciaModoTef before the
                                    // message is shown with iTempo.
                                    ImpressoraECF.IniciaModoTef();
                                    MyMes = new Funcoes.Mensagem(cMensagem, iTempo, "");
                                    MyMes.ShowDialog();
                                }
                            }
                            else
                            {
                                if (cMensagem != "")
                                {
                                    MyMes = new Funcoes.Mensagem(cMensagem, 0, "");
                                    MyMes.ShowDialog();
                                }
                            }
                            ret = 1;
                        }
                        else
                        {
                            // A declined reply yields 2 only when it has a 030 message; without
                            // one, ret stays 0. In both cases the reply file is deleted, so
                            // ConfirmaTef then finds nothing to confirm.
                            if (cMensagem != "")
                            {
                                MyMes = new Funcoes.Mensagem(cMensagem, 0, "");
                                MyMes.ShowDialog();
                                ret = 2;
                            }
                            Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001");
                        }
                    }
                    // A mismatched reply is deleted before the next pass, so the wait at the top
                    // of the loop stops only for a new file.
                    if (!InUso) { Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001"); }
                } while (!InUso);
            }
            catch
            {
                // Any exception, including one from a short line in the reply, shows this box and
                // reports 2, which makes TestaTEFAberto cancel.
                MessageBox.Show("O TEF Apresentou Erro! Tente Novamente.", "CAIXAPDV TEF", MessageBoxButtons.OK, MessageBoxIcon.Information);
                ret = 2;
            }
            // This final one-second pause runs on every path that reaches the end, but the early
            // returns above skip it.
            System.Threading.Thread.Sleep(1000);
            return ret;
        }

        public static bool CancelaTransacao(string cValor, string cNomeRede, string cNumeroDOC, string cData, string cHora)
        {
            // Returns true once a reply to the CNC request has been read to the end with a
            // matching identification, whatever that reply says. It returns false when the manager
            // is inactive, a stale file cannot be deleted, eight writes fail, the reply belongs to
            // another request, or an exception occurs.
            bool rT = false;
            try
            {
                string cVal = "";
                string cRed = "";
                string cMensagem = "";
                //Em primeiro lugar, verifica se o Gerenciador está ativo
                if (!VerificaGerenciadorTEF()) { return false; }

                //Excluí qualquer arquivo de resposta remanescente na pasta RESP (por segurança)
                if (Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001") != 1)
                {
                    MessageBox.Show("No procedimento de cancelamento da transação não foi possivel excluir o arquivo de resposta anterior (Sujeira).");
                    return false;
                }

                string Texto;
                // Uses the same clock-based identification as TransacaoTEF, for example
                // "140509123" at 14:05:09.123.
                string cIdentificacao = string.Format("{0:00}", DateTime.Now.Hour) + string.Format("{0:00}", DateTime.Now.Minute) + string.Format("{0:00}", DateTime.Now.Second) + string.Format("{0:00}", DateTime.Now.Millisecond);
                if (cIdentificacao.Length > 10) { cIdentificacao = cIdentificacao.Substring(1, 9); }
                Texto = "000-000 = CNC\r\n";
                Texto = Texto + "001-000 = " + cIdentificacao + "\r\n";
                // cValor, cNomeRede, cNumeroDOC, cData and cHora go into fields 003, 010, 012, 022
                // and 023 exactly as passed, with no reformatting.
                Texto = Texto + "003-000 = " + cValor + "\r\n";
                Texto = Texto + "010-000 = " + cNomeRede + "\r\n";
                Texto = Texto + "012-000 = " + cNumeroDOC + "\r\n";
                Texto = Texto + "022-000 = " + cData + "\r\n";
                Texto = Texto + "023-000 = " + cHora + "\r\n";
                Texto = Texto + "999-999 = 0";

                // The same eight-attempt write as in TransacaoTEF, except that a final failure
                // returns false.
                for (int I = 0; I <= 7; I++)
                {
                    if (CriaArquivoTEF(Texto) == true) { break; } else { System.Threading.Thread.Sleep(1000); }
                    if (I == 7) { return false; }
                }

                //Aguarda o Retorno do TEF
                while (!System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001")) { }

                //Excuí arquivo de backup anterior
                if (Mata_Arquivo(@"\CAIXAPDV_TECBAN\INTPOS.BKP") != 1)
                {
                    // A backup that cannot be deleted stops the cancellation with false before the
                    // reply is copied.
                    MessageBox.Show("No procedimento de cancelamento da transação não foi possivel excluir o arquivo de backup anterior (Sujeira).");
                    return false;
                }

                //Copia o Arq de Retorno para o Disco para evitar erro de escrita/leitura
                System.IO.File.Copy(@"\TEF_DISC\RESP\INTPOS.001", @"\CAIXAPDV_TECBAN\INTPOS.BKP", true);
                // Waits until the copy is visible and then parses the copy; this method does not
                // delete RESP\INTPOS.001 afterwards.
                while (!System.IO.File.Exists(@"\CAIXAPDV_TECBAN\INTPOS.BKP")) { }
                //Lê o Arquivo em Disco
                System.IO.FileStream fsT = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\INTPOS.BKP", System.IO.FileMode.Open);
                System.IO.StreamReader Arquivo = new System.IO.StreamReader(fsT);
                Texto = "";
                String strLine = Arquivo.ReadLine();
                while (strLine != null)
                {
                    //Verificando a identificação
                    if (string.Compare(strLine.Substring(0, 3), "001") == 0)
                    {
                        String s = "";
                        s = strLine.Substring(10, strLine.Length - 10);
                        // A reply to another request closes the file and ends the method with
                        // false.
                        if (string.Compare(s, cIdentificacao) != 0) { Arquivo.Close(); return false; }
                    }
                    // The message is built as soon as the 030-000 line is read, so fields 003 and
                    // 010 must come before that line to be part of it.
                    if (string.Compare(strLine.Substring(0, 3), "003") == 0) cVal = strLine.Substring(10, strLine.Length - 10);
                    if (string.Compare(strLine.Substring(0, 3), "010") == 0) cRed = strLine.Substring(10, strLine.Length - 10);
                    // Field 029 loses its first and last characters, as in TransacaoTEF, and the
                    // lines are gathered for IMPRIME.TXT.
                    if (string.Compare(strLine.Substring(0, 3), "029") == 0) Texto = Texto + strLine.Substring(11, strLine.Length - 12).ToString() + "\r\n";
                    //Verifica a mensagem de retorno
                    if (string.Compare(strLine.Substring(0, 7), "030-000") == 0)
                    {
                        //Retorno no caso de um erro na transação ou na comunicações com redes
                        float fValor = 0;
                        float.TryParse(cVal, out fValor);
                        // Field 003 is divided by 100, so "1250" shows as 12.50; a value that is
                        // missing or cannot be parsed stays 0, and the threshold below leaves out
                        // the Valor line.
                        fValor = fValor / 100;

                        cMensagem = "";
                        cMensagem = strLine.Substring(10, strLine.Length - 10) + " - " + System.Environment.NewLine + System.Environment.NewLine;
                        if (cRed.Length > 0) { cMensagem = cMensagem + "Rede....: " + cRed + System.Environment.NewLine; }
                        // The NSU shown is the caller's cNumeroDOC, not a value taken from the
                        // reply.
                        if (cNumeroDOC.Length > 0) { cMensagem = cMensagem + "NSU.....: " + cNumeroDOC + System.Environment.NewLine; }
                        // The 0.009 threshold lets through any amount of at least 0.01, so "1"
                        // gives 0.01 and is shown, while 0 is left out.
                        if (fValor >= 0.009) { cMensagem = cMensagem + "Valor...: " + String.Format("{0:0.00}", fValor).ToString(); }

                        // A dialog opens for each 030-000 line while the file is still open.
                        Funcoes.Mensagem MyMes = new Funcoes.Mensagem(cMensagem, 0, "");
                        MyMes.ShowDialog();
                    }
                    strLine = Arquivo.ReadLine();
                }
                Arquivo.Close();

                // Receipt text is written only when at least one 029 line arrived.
                if (Texto != "")
                {
                    System.IO.FileStream fStreem = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\IMPRIME.TXT", System.IO.FileMode.Create);
                    System.IO.StreamWriter WriteFile = new System.IO.StreamWriter(fStreem);
                    WriteFile.Write(Texto);
                    WriteFile.Close();
                };
                rT = true;
            }
            catch { }
            return rT;
        }

        public static bool ConfirmaTef(ref ImpressoraECF MinhaECF)
        {
            // Returns true once a CNF for the reply in RESP\INTPOS.001 has been written, the
            // management receipt closed and the reply deleted. With no reply file it returns false
            // without contacting the manager, and it does not wait for an answer to the CNF.
            bool Confirmou = false;
            try
            {
                if (System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001"))
                {
                    // travaEsperandoVerificarGerenciador only returns true, so this loop makes a
                    // single call that blocks until the ATV probe passes; that probe deletes
                    // REQ\INTPOS.001, INTPOS.STS and Ativo.001 but not the reply read below.
                    while (!travaEsperandoVerificarGerenciador()) { }
                    string Texto;
                    string cIdentificacao = string.Format("{0:00}", DateTime.Now.Hour) + string.Format("{0:00}", DateTime.Now.Minute) + string.Format("{0:00}", DateTime.Now.Second) + string.Format("{0:00}", DateTime.Now.Millisecond);
                    if (cIdentificacao.Length > 10) { cIdentificacao = cIdentificacao.Substring(1, 9); }
                    Texto = "000-000 = CNF\r\n";
                    Texto = Texto + "001-000 = " + cIdentificacao + "\r\n";

                    // Reads the reply in place rather than the backup and copies its 010, 012, 027
                    // and 999 lines word for word, so the CNF names the same network and NSU as
                    // the transaction and ends with the reply's own 999 line.
                    System.IO.FileStream fsT = new System.IO.FileStream(@"\TEF_DISC\RESP\INTPOS.001", System.IO.FileMode.Open);
                    System.IO.StreamReader Arquivo = new System.IO.StreamReader(fsT);
                    String strLine = Arquivo.ReadLine();
                    while (strLine != null)
                    {
                        if (string.Compare(strLine.Substring(0, 3), "010") == 0 || string.Compare(strLine.Substring(0, 3), "012") == 0 ||
                            string.Compare(strLine.Substring(0, 3), "027") == 0 || string.Compare(strLine.Substring(0, 3), "999") == 0)
                            Texto = Texto + strLine + "\r\n";
                        strLine = Arquivo.ReadLine();
                    }
                    Arquivo.Close();
                    // Eight write attempts; a final failure returns false with the reply still in
                    // place, so the session stays open and TestaTEFAberto then cancels it.
                    for (int I = 0; I <= 7; I++)
                    {
                        if (CriaArquivoTEF(Texto) == true) { break; } else { System.Threading.Thread.Sleep(1000); }
                        if (I == 7) { return false; }
                    }
                    // The management receipt is closed only after the CNF is written, and the
                    // reply is deleted last, so a second ConfirmaTef call returns false.
                    MinhaECF.FechaComprovanteGerencial();
                    Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001");
                    Confirmou = true;
                }
                else
                {
                    Confirmou = false;
                }
            }
            catch { };
            System.Threading.Thread.Sleep(1000);
            return Confirmou;
        }


        public static bool VerificaUltimaTransacao()
        {
            // Reports a cancellation left by CancelaTef. CriaArquivoTEF keeps the last request in
            // TEFTEMP.TXT, and if that request is an NCN, its amount, network and NSU are shown
            // and the file is deleted. Returns false when the file is absent or cannot be read.
            bool bTEF = false;
            try
            {
                string cVal = "";
                string cRed = "";
                string cMensagem = "";
                string cNumeroDOC = "";
                //Verifica se tem alguma transação TEF em aberto
                if (System.IO.File.Exists(@"\CAIXAPDV_TECBAN\TEFTEMP.TXT"))
                {
                    System.IO.FileStream fsT = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\TEFTEMP.TXT", System.IO.FileMode.Open);
                    System.IO.StreamReader Arquivo = new System.IO.StreamReader(fsT);
                    String strLine = Arquivo.ReadLine();
                    while (strLine != null)
                    {
                        // Only the NCN requests that CancelaTef writes are reported. Any other
                        // request type in field 000 closes the file, leaves it and returns false.
                        if (string.Compare(strLine.Substring(0, 3), "000") == 0)
                        {
                            // cVal briefly holds the request type; the 003 line below replaces
                            // it with the amount.
                            cVal = strLine.Substring(10, strLine.Length - 10);
                            if (string.Compare(strLine.Substring(10, strLine.Length - 10), "NCN") != 0)
                            {
                                Arquivo.Close();
                                return false;
                            }
                        }
                        // If the file had no 003 line, cVal would still be "NCN", which TryParse
                        // turns into 0, so the Valor line would be left out.
                        if (string.Compare(strLine.Substring(0, 3), "003") == 0) { cVal = strLine.Substring(10, strLine.Length - 10); }
                        if (string.Compare(strLine.Substring(0, 3), "010") == 0) { cRed = strLine.Substring(10, strLine.Length - 10); }
                        if (string.Compare(strLine.Substring(0, 3), "012") == 0) { cNumeroDOC = strLine.Substring(10, strLine.Length - 10); }
                        strLine = Arquivo.ReadLine();
                    }
                    Arquivo.Close();
                    // Deleting the file means the report appears only once; later calls return
                    // false until another request is written.
                    System.IO.File.Delete(@"\CAIXAPDV_TECBAN\TEFTEMP.TXT");


                    float fValor = 0;
                    float.TryParse(cVal, out fValor);
                    // For example, "1250" displays as 12.50, and an amount under 0.01 is left out
                    // by the 0.009 threshold.
                    fValor = fValor / 100;

                    cMensagem = "";
                    cMensagem = "Última Transação TEF foi Cancelada" + System.Environment.NewLine + System.Environment.NewLine;
                    if (cRed.Length > 0) { cMensagem = cMensagem + "Rede....: " + cRed + System.Environment.NewLine; }
                    if (cNumeroDOC.Length > 0) { cMensagem = cMensagem + "NSU.....: " + cNumeroDOC + System.Environment.NewLine; }
                    if (fValor >= 0.009) { cMensagem = cMensagem + "Valor...: " + String.Format("{0:0.00}", fValor).ToString(); }

                    Funcoes.Mensagem MyMes = new Funcoes.Mensagem(cMensagem, 0, "");
                    MyMes.ShowDialog();
                    bTEF = true;
                }
            }
            catch
            {
            }
            return bTEF;
        }

        public static bool CancelaTef(ref ImpressoraECF MinhaECF)
        {
            // Sends an NCN for the last reply, taken from RESP\INTPOS.001 or, if that is missing,
            // from the INTPOS.BKP copy, then closes both open receipts on the printer. Returns
            // true once the request is written; false when neither file exists, eight writes fail,
            // or an exception occurs. Neither reply file is deleted here.
            bool Cancelou = false;
            try
            {
                //Verifica se no arq de resp existe o status de confirmação
                bool Mostra = true;
                // fl, tipoPag and rede take fields 012, 003 and 010 for the on-screen summary;
                // Mostra stays true unless field 009 is "FF".
                string fl = "";
                string tipoPag = "";
                string rede = "";
                if (System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001") || System.IO.File.Exists(@"\CAIXAPDV_TECBAN\INTPOS.BKP"))
                {
                    // The manager probe loops until it passes; it clears REQ\INTPOS.001 but leaves
                    // the reply and backup that this method reads.
                    while (!travaEsperandoVerificarGerenciador()) { }
                    string Texto;
                    string cIdentificacao = string.Format("{0:00}", DateTime.Now.Hour) + string.Format("{0:00}", DateTime.Now.Minute) + string.Format("{0:00}", DateTime.Now.Second) + string.Format("{0:00}", DateTime.Now.Millisecond);
                    if (cIdentificacao.Length > 10) { cIdentificacao = cIdentificacao.Substring(1, 9); }
                    Texto = "000-000 = NCN\r\n";
                    Texto = Texto + "001-000 = " + cIdentificacao + "\r\n";
                    System.IO.FileStream fsT;
                    // The live reply is used in preference to the backup when both exist.
                    if (System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001"))
                    {
                        fsT = new System.IO.FileStream(@"\TEF_DISC\RESP\INTPOS.001", System.IO.FileMode.Open);
                    }
                    else
                    {
                        fsT = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\INTPOS.BKP", System.IO.FileMode.Open);
                    }
                    System.IO.StreamReader Arquivo = new System.IO.StreamReader(fsT);
                    String strLine = Arquivo.ReadLine();
                    while (strLine != null)
                    {
                        // The inner try lets a bad line show an error and be skipped while the
                        // rest of the file is still copied into the request.
                        try
                        {
                            //Verifica o status (009-000             = FF ou 009-000             = 00 )
                            if (string.Compare(strLine.Substring(0, 3), "009") == 0)
                            {
                                // A 009 value of "FF" hides the cancellation dialog; any other
                                // value, including "0", lets it show.
                                if (strLine.Substring(10, strLine.Length - 10) == "FF")
                                {
                                    Mostra = false;
                                }
                            }
                            if (string.Compare(strLine.Substring(0, 3), "003") == 0) { tipoPag = strLine.Substring(10, strLine.Length - 10); }
                            if (string.Compare(strLine.Substring(0, 3), "010") == 0) { rede = strLine.Substring(10, strLine.Length - 10); }
                            if (string.Compare(strLine.Substring(0, 3), "012") == 0) { fl = strLine.Substring(10, strLine.Length - 10); }
                            // Fields 003, 010, 012, 027 and 999 are copied word for word, so the
                            // NCN carries the amount, network, NSU and the reply's closing line;
                            // the CNF in ConfirmaTef copies the same set without 003.
                            if (string.Compare(strLine.Substring(0, 3), "003") == 0 || string.Compare(strLine.Substring(0, 3), "010") == 0 ||
                                string.Compare(strLine.Substring(0, 3), "012") == 0 || string.Compare(strLine.Substring(0, 3), "027") == 0 ||
                                string.Compare(strLine.Substring(0, 3), "999") == 0)
                            {
                                Texto = Texto + strLine + "\r\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Erro do desfecho cancelamento: " + ex.Message);
                        }

                        strLine = Arquivo.ReadLine();
                    }
                    Arquivo.Close();
                    Arquivo = null;
                    // Eight write attempts as elsewhere; after a final failure the printer
                    // receipts stay open and false is returned.
                    for (int I = 0; I <= 7; I++)
                    {
                        if (CriaArquivoTEF(Texto) == true) { break; } else { System.Threading.Thread.Sleep(1000); }
                        if (I == 7) { return false; }
                    }

                    float fValor = 0;
                    // tipoPag holds field 003 and is divided by 100 for display, so "1250" shows
                    // as 12.50, and a value under 0.01 is left out.
                    float.TryParse(tipoPag, out fValor);
                    fValor = fValor / 100;

                    string Imp = "";
                    Imp = "Última Transação TEF foi Cancelada" + System.Environment.NewLine + System.Environment.NewLine;
                    if (rede.Length > 0) { Imp = Imp + "Rede....: " + rede + System.Environment.NewLine; }
                    if (fl.Length > 0) { Imp = Imp + "NSU.....: " + fl + System.Environment.NewLine; }
                    if (fValor >= 0.009) { Imp = Imp + "Valor...: " + String.Format("{0:0.00}", fValor).ToString(); }
                    if (Mostra)
                    {
                        Funcoes.Mensagem MyMes = new Funcoes.Mensagem(Imp, 0, "");
                        MyMes.ShowDialog();
                    }
                    // Both the linked and the management receipts are closed after the NCN is
                    // written, whether or not the dialog was shown.
                    MinhaECF.FechaComprovanteVinculado();
                    MinhaECF.FechaComprovanteGerencial();
                    Cancelou = true;
                }
                else
                {
                    Cancelou = false;
                }
            }
            catch (Exception ex) { MessageBox.Show("Erro no cancelamento: " + ex.Message); };
            return Cancelou;
        }

        public static bool VerificaGerenciadorTEF()
        {
            // Probes the manager with an ATV request. The files it may answer with are cleared
            // first so that only a fresh INTPOS.STS counts, the request is written once with no
            // retry, and INTPOS.STS is awaited for about 2.4 seconds. Returns true only when it
            // appears; each failing step shows a message and returns false.
            bool Abriu = false;
            try
            {
                int iRet = 0;
                // Deleting REQ\INTPOS.001 discards any request still waiting, so callers write
                // their own request only after this probe, as TransacaoTEF, CancelaTransacao and
                // Administrativo do.
                iRet = Mata_Arquivo(@"\TEF_DISC\REQ\INTPOS.001");
                if (iRet != 1)
                {
                    MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel excluir o arquivo REQ\\INTPOS.001");
                    return false;
                }
                iRet = 0;
                iRet = Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS");
                if (iRet != 1)
                {
                    MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel excluir o arquivo RESP\\INTPOS.STS");
                    return false;
                }
                iRet = 0;
                iRet = Mata_Arquivo(@"\TEF_DISC\RESP\Ativo.001");
                if (iRet != 1)
                {
                    MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel excluir o arquivo RESP\\Ativo.001");
                    return false;
                }

                string cIdentificacao = "0000000001";
                cIdentificacao = string.Format("{0:00}", DateTime.Now.Hour) + string.Format("{0:00}", DateTime.Now.Minute) + string.Format("{0:00}", DateTime.Now.Second) + string.Format("{0:00}", DateTime.Now.Millisecond);
                if (cIdentificacao.Length > 10) { cIdentificacao = cIdentificacao.Substring(1, 9); }
                Abriu = false;
                // A failed write shows both the box from CriaArquivoTEF and the one below, then
                // returns false.
                Abriu = CriaArquivoTEF("000-000 = ATV\r\n001-000 = " + cIdentificacao + "\r\n999-999 = 0");
                if (Abriu == false)
                {
                    MessageBox.Show("Na funcao VerificaGerenciadorTEF não foi possivel criar o arquivo REQ\\INTPOS.001");
                    return false;
                }
                Abriu = false;
                iRet = 0;
                // With 7, Aguarda_Arquivo checks the file eight times, 300 ms apart, so the
                // manager has about 2.4 seconds to answer.
                iRet = Aguarda_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS", 7);
                if (iRet == 1)
                {
                    Abriu = true; Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS");
                }
                // The status file is removed once found and again here regardless, so no
                // INTPOS.STS is left for the next probe on either path.
                Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS");

                if (Abriu == false)
                {
                    // Each failed probe shows this dialog, so a caller looping through
                    // travaEsperandoVerificarGerenciador sees it once per attempt.
                    Funcoes.Mensagem MyMes = new Funcoes.Mensagem("Gerenciador Padrão do TEF não está ativo!", 0, "");
                    MyMes.ShowDialog();
                    return false;
                }
            }
            catch { }
            return Abriu;
        }

        public static int Administrativo(ref bool Imp)
        {
            // Result: 0 when the manager is inactive, a cleanup deletion fails, or an exception
            // occurs; 2 when the ADM request cannot be written, the reply's identification sorts
            // after cIdentificacao, or field 009 is not "0"; 1 on approval, which also sets Imp to
            // whether field 028 was non-zero.
            int ret = 0;
            try
            {
                bool bImpSemDoc = false;
                bool bExibeImpresso = false;
                string cValor = "";
                string cFuncao = "";
                string cRede = "";
                string cNSU = "";
                Funcoes.Mensagem MyMes;
                string cMensagem = "";
                //Em primeiro lugar, verifica se o Gerenciador está ativo
                if (!VerificaGerenciadorTEF()) { return 0; }

                string cIdentificacao = string.Format("{0:00}", DateTime.Now.Hour) + string.Format("{0:00}", DateTime.Now.Minute) + string.Format("{0:00}", DateTime.Now.Second) + string.Format("{0:00}", DateTime.Now.Millisecond);
                if (cIdentificacao.Length > 10) { cIdentificacao = cIdentificacao.Substring(1, 9); }
                //Excluí arquivo de status anterior
                if (Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS") != 1)
                {
                    MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de resposta (STS) anterior (Sujeira).");
                    return 0;
                }
                try
                {
                    //Excluí qualquer arquivo de resposta remanescente na pasta RESP (por segurança)
                    if (Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.001") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de resposta (001) anterior (Sujeira).");
                        return 0;
                    }
                }
                catch { }
                //Excluí qualquer arquivo de requisição remanescente na pasta REQ (por segurança)
                try
                {
                    if (Mata_Arquivo(@"\TEF_DISC\REQ\INTPOS.001") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de requisição anterior (Sujeira).");
                        return 0;
                    }
                }
                catch { }
                //Excluí o backup de resposta remanescente (por segurança)
                try
                {
                    if (Mata_Arquivo(@"\CAIXAPDV_TECBAN\INTPOS.BKP") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de backup de resposta anterior (Sujeira).");
                        return 0;
                    }
                }
                catch { }
                //***************************************************************************************
                //*** Envia Transação ADM para GP TEF
                //***************************************************************************************
                for (int I = 0; I <= 7; I++)
                {
                    // ADM requests carry only the identification and the closing line; after eight
                    // failed attempts the method returns 2.
                    if (CriaArquivoTEF("000-000 = ADM\r\n001-000 = " + cIdentificacao + "\r\n999-999 = 0") == true) { break; } else { System.Threading.Thread.Sleep(1000); }
                    if (I == 7) { return 2; }
                }

                // Spins with no pause and no timeout until the reply appears.
                while (!System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001"))
                {
                }


                try
                {
                    // Copies again and again, ignoring errors, until INTPOS.BKP exists, so a reply
                    // that cannot yet be copied is retried instead of failing; the backup was
                    // deleted above, so an old copy cannot end this loop.
                    while (!System.IO.File.Exists(@"\CAIXAPDV_TECBAN\INTPOS.BKP"))
                    {
                        try
                        {
                            //Copia o Arq de Retorno para o Disco para evitar erro de escrita/leitura
                            System.IO.File.Copy(@"\TEF_DISC\RESP\INTPOS.001", @"\CAIXAPDV_TECBAN\INTPOS.BKP", true);
                        }
                        catch { }
                    }
                }
                catch
                { }
                // Once the backup exists, the status file and the ADM request are cleared again,
                // leaving only the reply and its backup from this exchange.
                while (!System.IO.File.Exists(@"\CAIXAPDV_TECBAN\INTPOS.BKP"))
                {
                }

                //Excluí arquivo de status anterior
                if (Mata_Arquivo(@"\TEF_DISC\RESP\INTPOS.STS") != 1)
                {
                    MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de resposta (STS) anterior (Sujeira).");
                    return 0;
                }
                try
                {
                    //Excluí qualquer arquivo de requisição remanescente na pasta REQ (por segurança)
                    if (Mata_Arquivo(@"\TEF_DISC\REQ\INTPOS.001") != 1)
                    {
                        MessageBox.Show("No procedimento Administrativo não foi possivel excluir o arquivo de requisição anterior (Sujeira).");
                        return 0;
                    }
                }
                catch { }
                //Lê o Arquivo em Disco
                System.IO.FileStream fsT = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\INTPOS.BKP", System.IO.FileMode.Open);
                System.IO.StreamReader Arquivo = new System.IO.StreamReader(fsT);
                string Texto = "";
                string strLine1 = Arquivo.ReadLine();
                while (strLine1 != null)
                {
                    //Verificando a identificação e retornar o identicador de erro
                    if (string.Compare(strLine1.Substring(0, 3), "001") == 0)
                    {
                        // A reply whose field 001 sorts after cIdentificacao, for example
                        // "140510000" against "140509123", makes string.Compare return 1; the file
                        // is then closed and the method returns 2. An equal value or one that
                        // sorts before lets reading continue.
                        if (string.Compare(strLine1.Substring(10, strLine1.Length - 10), cIdentificacao) == 1)
                        {
                            Arquivo.Close();
                            return 2;
                        }
                    }
                    //Verifica o valor da transação
                    if (string.Compare(strLine1.Substring(0, 3), "003") == 0)
                    {
                        cValor = strLine1.Substring(10, strLine1.Length - 10);
                    }
                    //Verifica o retorno da transação (009-000             = X - Aprovada sem documento, X - Aprovada com documento)
                    if (string.Compare(strLine1.Substring(0, 3), "009") == 0)
                    {
                        cFuncao = strLine1.Substring(10, strLine1.Length - 10);
                        // Field 009 "0" approves; any other value, or no 009 line at all, leads to
                        // result 2.
                        if (string.Compare(strLine1.Substring(10, strLine1.Length - 10), "0") == 0) { bImpSemDoc = true; } //Aprovado
                        if (string.Compare(strLine1.Substring(10, strLine1.Length - 10), "0") != 0) { bImpSemDoc = false; } //Não Aprovado
                    }
                    //Verifica identificação da rede
                    if (string.Compare(strLine1.Substring(0, 3), "010") == 0)
                    {
                        cRede = strLine1.Substring(10, strLine1.Length - 10);
                    }
                    if (string.Compare(strLine1.Substring(0, 3), "012") == 0)
                    {
                        cNSU = strLine1.Substring(10, strLine1.Length - 10);
                    }
                    //Verifica se a transação foi paga parcialmente (Comprovante será expresso)
                    if (string.Compare(strLine1.Substring(0, 3), "028") == 0)
                    {
                        // A non-zero 028 sets bExibeImpresso, which is copied to Imp on approval
                        // and chooses the iTempo message with ImpressoraECF.IniciaModoTef.
                        if (string.Compare(strLine1.Substring(10, strLine1.Length - 10), "0") != 0)
                        {
                            bExibeImpresso = true;
                        }
                    }
                    //Verifica a mensagem de retorno
                    if (string.Compare(strLine1.Substring(0, 3), "029") == 0)
                    {
                        // Field 029 loses its first and last characters, and the lines build the
                        // receipt text written to IMPRIME.TXT.
                        Texto = Texto + strLine1.Substring(11, strLine1.Length - 12).ToString() + "\r\n";
                    }
                    //Verifica a mensagem de retorno
                    if (string.Compare(strLine1.Substring(0, 7), "030-000") == 0)
                    {
                        //Retorno no caso de um erro na transação ou na comunicações com redes
                        float fValor = 0;
                        float.TryParse(cValor, out fValor);
                        fValor = fValor / 100;

                        cMensagem = "";
                        // The last 030-000 line becomes the message; with none, the dialogs below
                        // still open with an empty message.
                        cMensagem = strLine1.Substring(10, strLine1.Length - 10) + System.Environment.NewLine;
                    }
                    strLine1 = Arquivo.ReadLine();
                }
                Arquivo.Close();

                if (Texto != "")
                {
                    System.IO.FileStream fStreem = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\IMPRIME.TXT", System.IO.FileMode.Create);
                    System.IO.StreamWriter WriteFile = new System.IO.StreamWriter(fStreem);
                    WriteFile.Write(Texto);
                    WriteFile.Close();
                }

                // Unlike TransacaoTEF, a message dialog opens on every outcome, and
                // RESP\INTPOS.001 is not deleted here.
                if (bImpSemDoc)
                {
                    if (bExibeImpresso)
                    {
                        ImpressoraECF.IniciaModoTef();
                        MyMes = new Funcoes.Mensagem(cMensagem, iTempo, "");
                        MyMes.ShowDialog();
                    }
                    else
                    {
                        MyMes = new Funcoes.Mensagem(cMensagem, 0, "");
                        MyMes.ShowDialog();
                    }
                    Imp = bExibeImpresso;
                    ret = 1;
                }
                else
                {
                    MyMes = new Funcoes.Mensagem(cMensagem, 0, "");
                    MyMes.ShowDialog();
                    ret = 2;
                }
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }

        public static void TestaTEFAberto(string Cupom, string Valor, ref ImpressoraECF MinhaECF, ref System.Windows.Forms.Form Tela)
        {
            try
            {
                // Runs one card sale from start to finish: manager probe, lock through IniciaTEF,
                // CRT request, receipt printing, then CNF or NCN. At the end it removes the lock
                // whatever happened. If the probe fails, only the final lock check and EncerraTEF
                // run.
                if (VerificaGerenciadorTEF())
                {
                    //Inicia o TEF
                    if (!IniciaTEF())
                    {
                        // IniciaTEF probes the manager a second time; a false result here comes
                        // from an existing lock, a failed second probe or an exception.
                        MessageBox.Show("Existe transações esperando confirmação!", "CAIXAPDV TEF", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    int ret;
                    DateTime dDate = DateTime.Now;
                    dDate = Convert.ToDateTime(dDate.ToString());
                    // The HHmmss value passed as identification is replaced inside TransacaoTEF by
                    // its own clock-based one, and commas are removed from Valor, so "12,50"
                    // becomes "1250".
                    ret = TransacaoTEF(dDate.ToString("HHmmss"), Cupom, Valor.Replace(",", ""), false, ref Tela);
                    // Result 2 sends an NCN and closes the session; result 0 skips both branches
                    // and falls through to the lock check at the end.
                    if (ret == 2)
                    {
                        //Cancela o Cupom O Serviço TEF
                        CancelaTef(ref MinhaECF); EncerraTEF();
                    }
                    // Only an approved sale (1) prints its receipt and is confirmed.
                    //Loop de segurança
                    while (ret == 1)
                    {
                        //Imprime Comprovante TEF
                        if (!MinhaECF.ImprimeTEFtecban(" ", true))
                        {
                            // When printing fails, the operator chooses: Yes repeats the print on
                            // the next pass of the loop, and No closes the linked receipt, cancels
                            // with an NCN and ends the session.
                            if (MessageBox.Show("Impressora Não Responde, Tentar Imprimir Novamente?", "TEF CAIXAPDV", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                //Cancela essa Transacao TEF
                                MinhaECF.FechaComprovanteVinculado();
                                CancelaTef(ref MinhaECF);
                                EncerraTEF();
                                break;
                            }
                        }
                        else
                        {
                            //Confirma o TEF no Gerenciador
                            // A failed confirmation keeps the session, so the check below undoes it.
                            if (ConfirmaTef(ref MinhaECF))
                                EncerraTEF();
                            // After a successful print the loop always ends, whether or not the
                            // confirmation went through.
                            break;
                        }
                    }
                }
                //Cancela o TEF Se tiver em Aberto e não confirmou a Transação
                if (System.IO.File.Exists(@"\CAIXAPDV_TECBAN\EM_OP_TEF.TXT")) CancelaTef(ref MinhaECF);
                // EncerraTEF runs again even when the session was already closed above; with the
                // lock gone it still clears the exchange files and returns true.
                EncerraTEF();
            }
            catch { }
        }
        public static bool CriaArquivoTEF(string Texto)
        {
            // Builds the request in TEFTEMP.TXT and only then copies it over REQ\INTPOS.001, so
            // the request file appears in a single copy. TEFTEMP.TXT stays on disk and is what
            // VerificaUltimaTransacao reads. On failure it shows a box and returns false; every
            // caller except VerificaGerenciadorTEF retries up to eight times.
            bool Criado = false;
            try
            {
                // The previous request is removed first, and Create truncates anyway, so
                // TEFTEMP.TXT holds only the latest request.
                Mata_Arquivo(@"\CAIXAPDV_TECBAN\TEFTEMP.TXT");
                System.IO.FileStream fStreem = new System.IO.FileStream(@"\CAIXAPDV_TECBAN\TEFTEMP.TXT", System.IO.FileMode.Create);
                System.IO.StreamWriter WriteFile = new System.IO.StreamWriter(fStreem);
                WriteFile.Write(Texto);
                WriteFile.Close();
                // The copy overwrites any request still waiting in REQ.
                System.IO.File.Copy(@"\CAIXAPDV_TECBAN\TEFTEMP.TXT", @"\TEF_DISC\REQ\INTPOS.001", true);
                Criado = true;
            }
            catch
            {
                MessageBox.Show("Erro ao Criar ou Copiar Arquivo\r\nO Arquivo Pode Estar sendo Utilizado Pelo Gerenciador Padrao", "Mensagem TEF", MessageBoxButtons.OK, MessageBoxIcon.Stop); Criado = false;
            }
            return Criado;
        }
        //Retrona 1 quando o arquivo existe e 0 quando o arquivo não existe 
        //valor segundo determina quantas vezes a funcao deve verificar o arquivo para ela fazer a certificacao se o arquivo existe ou n
        private static int Aguarda_Arquivo(string path, int segundo)
        {
            // Checks path segundo + 1 times with a 300 ms sleep after each miss, returning 1 on
            // the first hit and 0 otherwise; segundo = 7 gives eight checks and at most about 2.4
            // seconds.
            int ex = 0;
            try
            {
                // This local iTempo hides the static field of the same name, so the loop does not
                // change the message display time.
                int iTempo = 0;
                iTempo = 0;
                for (; iTempo <= segundo; iTempo++)
                {
                    if (System.IO.File.Exists(path)) { ex = 1; break; }
                    System.Threading.Thread.Sleep(300);
                }
            }
            catch { }
            return ex;
        }

        //Retrona 1 quando o arquivo não existe mais e 0 quando não foi possivel exclui-lo
        private static int Mata_Arquivo(string path)
        {
            int ex = 0; int iTentar = 0;
            try
            {
                if (System.IO.File.Exists(path))
                {
                    // Retries the delete back to back with no pause; a failed or refused attempt
                    // returns 0 once iTentar is above 20, which is the twenty-second attempt
                    // (iTentar 0 through 21).
                    while (System.IO.File.Exists(path))
                    {
                        try
                        {
                            System.IO.File.Delete(path);
                            // Success is judged by File.Exists after the call, so a delete that
                            // returns without removing the file counts as a failure and is
                            // retried.
                            if (!System.IO.File.Exists(path))
                            {
                                ex = 1;
                            }
                            else
                            {
                                if (iTentar > 20) { return 0; }
                            }
                        }
                        catch
                        {
                            if (iTentar > 20) { return 0; }
                        }
                        iTentar++;
                    }
                }
                else
                {
                    // A file that is already absent counts as success, which lets callers clear
                    // files that may never have existed.
                    ex = 1;
                }
            }
            catch { }
            return ex;
        }

        public static bool travaEsperandoVerificarGerenciador()
        {
            // Repeats VerificaGerenciadorTEF until it passes, so it only ever returns true. Each
            // failed probe takes about 2.4 seconds and shows the inactive-manager dialog, with no
            // limit on attempts.
            bool vGP = false;
            while (!vGP)
            {
                vGP = VerificaGerenciadorTEF();
                if (vGP)
                {
                    break;
                }
            }
            return vGP;
        }
        public static bool QuedaEnergia(ref ImpressoraECF MinhaECF)
        {
            // Recovers an interrupted session. With a reply or lock file on disk, it waits for the
            // manager, sends an NCN through CancelaTef and closes the session. Returns true when
            // nothing was pending or EncerraTEF succeeded; false when the cancel left files behind
            // or an exception occurred.
            bool b = false;
            try
            {
                // A reply alone or a lock alone is enough to start recovery; this check does not
                // look at INTPOS.BKP.
                if (System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001") || System.IO.File.Exists(@"\CAIXAPDV_TECBAN\EM_OP_TEF.TXT"))
                {
                    while (!travaEsperandoVerificarGerenciador())
                    {
                    }
                    bool bOk = false;
                    // CancelaTef always runs first; the file checks after || run only when it
                    // returns false, for example when only the lock exists and there is no reply
                    // or backup to cancel.
                    bOk = CancelaTef(ref MinhaECF) || !System.IO.File.Exists(@"\TEF_DISC\RESP\INTPOS.001") && !System.IO.File.Exists(@"\CAIXAPDV_TECBAN\INTPOS.BKP");
                    // EncerraTEF runs after a successful cancel, or when no reply or backup is left
                    // to cancel, so a failed cancel leaves the lock file in place for the next attempt.
                    if (bOk)
                    {
                        bOk = false;
                        bOk = EncerraTEF();
                        b = bOk;
                    }
                }
                else
                {
                    // Nothing on disk means there is no session to recover, so the result is true
                    // without contacting the manager.
                    b = true;
                }
            }
            catch { }
            return b;
        }
    }
}
