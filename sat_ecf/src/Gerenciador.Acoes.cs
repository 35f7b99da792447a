/*
 * Manages a grid of SAT sales and the work around it: it classifies each row from its text
 * columns, exports authorized and cancelled XML files to a chosen folder, unblocks and resends a
 * sale, and marks sale items as cancelled. The selected PDV number is held in vlRBPDV, which the
 * radio-button handler sets. The unblock path reads it to pick one of the dbPAF connections and to
 * name the block file. A device status query gives the last communication date, and that date
 * drives the warning in textBox2. A TCP section starts a listener with two background threads,
 * pings every client, and drops idle or dead clients.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using AcessoDados;
using System.Collections;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Windows.Forms.VisualStyles;
using System.Data.SqlClient;
using System.Security.Policy;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace sat_ecf
{
    public partial class Gerenciador : System.Windows.Forms.Form
    {
        /// <summary>
        /// Works out a row's status from column 4 (issue text), column 5 (other results text) and
        /// column 8 (error flag). Later checks override earlier ones. For example, a row with the
        /// error flag true whose column 5 contains "cancelado com sucesso" ends as Cancelado. Only
        /// the all-lower and all-upper forms match, so "Cancelado com sucesso" is not recognized.
        /// </summary>
        private SatatusSAT VerificaTipo(int Linha)
        {
            SatatusSAT statusSAT = SatatusSAT.Aberto;
            bool erro = false;
            string necessario = "";
            string demaisRecursos = "";


            // If a row index is out of range or a value fails to convert, the catch keeps the
            // defaults: empty texts and no error, so the result is Aberto.
            try
            {
                necessario = Convert.ToString(dgVendas.Rows[Linha].Cells[4].Value);
                demaisRecursos = Convert.ToString(dgVendas.Rows[Linha].Cells[5].Value);
                erro = Convert.ToBoolean(dgVendas.Rows[Linha].Cells[8].Value);
            }
            catch
            {

            }

            try
            {
                if (erro)
                    statusSAT = SatatusSAT.Erro;

                // Checked after the error flag, so a success text replaces Erro with Autorizado.
                if (necessario.Contains("Emitido com sucesso") ||
                    necessario.Contains("EMITIDO COM SUCESSO"))
                {
                    statusSAT = SatatusSAT.Autorizado;
                }

                // Checked last, so a cancelled row reports Cancelado even if column 4 also says it
                // was issued.
                if (demaisRecursos.Contains("cancelado com sucesso") ||
                   demaisRecursos.Contains("CANCELADO COM SUCESSO"))
                {
                    statusSAT = SatatusSAT.Cancelado;
                }
            }
            catch
            {

            }

            return statusSAT;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: "d'agua"
        /// becomes "d''agua". A null value becomes an empty string, so the callers' concatenation
        /// always gets text.
        /// </summary>
        private static string EscapaSql(string valor)
        {
            if (valor == null)
                return "";

            return valor.Replace("'", "''");
        }


        /// <summary>
        /// Sets the CANCELADO flag on all SAT_VENDEITEM rows of one coupon and PDV, using the
        /// database connection for that PDV.
        /// </summary>
        private void AtualizaSatItemCancelado(String numeroCupom, String numeroPDV)
        {
            string SqlItens = "";
            // The PDV is parsed to an integer for the SQL, but the connection is chosen by exact
            // string compare. For example, "01" parses to 1 but matches no branch, so no statement
            // runs.
            int PDVU = int.Parse(numeroPDV);

            try
            {
                string sqlCancelado = "UPDATE SAT_VENDEITEM SET SAT_VENDEITEM.CANCELADO = True WHERE ((SAT_VENDEITEM.nCFE = '" + EscapaSql(numeroCupom) + "' AND SAT_VENDEITEM.PDV = " + PDVU + "))";

                // Only "1" to "10" have a connection. Any other text leaves SqlItens empty and
                // nothing is executed.
                if (numeroPDV == "1")
                {
                    SqlItens = dbPAF1.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "2")
                {
                    SqlItens = dbPAF2.Exec_SQL(sqlCancelado);
                }
                else  if (numeroPDV == "3")
                {
                    SqlItens = dbPAF3.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "4")
                {
                    SqlItens = dbPAF4.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "5")
                {
                    SqlItens = dbPAF5.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "6")
                {
                    SqlItens = dbPAF6.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "7")
                {
                    SqlItens = dbPAF7.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "8")
                {
                    SqlItens = dbPAF8.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "9")
                {
                    SqlItens = dbPAF9.Exec_SQL(sqlCancelado);
                }
                else if (numeroPDV == "10")
                {
                    SqlItens = dbPAF10.Exec_SQL(sqlCancelado);
                }
                                
                // The Exec_SQL result is compared with "OK", but both branches are empty, so
                // success and failure are handled the same way.
                if (!SqlItens.Equals("OK"))
                {
                }
                else
                {
                }
            }
            catch (Exception erro)
            {
            }
        }

        private void dgVendas_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Copies the XML of every grid row to a folder the user picks. Authorized files get the
        /// name PDVnSAT-&lt;key&gt;-Ass.XML, and cancelled rows also get
        /// PDVnSAT-&lt;key&gt;-Canc-Ass.XML. At the end it reports both counts.
        /// </summary>
        private void btnExportarXML_Click(object sender, EventArgs e)
        {
            int vlPDVExp = 0;
            int Vlexportados = 0;
            int VlexportadosCancelado = 0;
            string dir = "";

            // The PDV number goes only into the exported file names. If no radio button from 1 to
            // 5 is checked, the names fall back to PDV 1.
            if (rbPDV1.Checked == true)
            {
                vlPDVExp = 1;
            }
            else if (rbPDV2.Checked == true)
            {
                vlPDVExp = 2;
            }
            else if (rbPDV3.Checked == true)
            {
                vlPDVExp = 3;
            }
            else if (rbPDV4.Checked == true)
            {
                vlPDVExp = 4;
            }
            else if (rbPDV5.Checked == true)
            {
                vlPDVExp = 5;
            }
            else
            {
                vlPDVExp = 1;
            }

            RecuperaDataSelecionada();



            DirectoryDialog.ShowDialog();
            dir = DirectoryDialog.SelectedPath.ToString() + @"\";

            string dirOrigem = "";
            dirOrigem = Application.StartupPath + @"\CFE";

            DirectoryInfo dirInfo = new DirectoryInfo(dirOrigem);
            // These files are used only to check that the startup CFE folder has any XML. The
            // copies themselves come from the paths in columns 6 and 7.
            FileInfo[] Arquivos = dirInfo.GetFiles("*.XML");



            // A dialog closed with no folder chosen leaves only the separator, which is no folder.
            if (DirectoryDialog.SelectedPath == "" || !Directory.Exists(dir))
            {
                MessageBox.Show("Diretório invalido!");
            }
            else
            {


                if (Arquivos.Length == 0)
                {
                    MessageBox.Show("Não Existe Arquivos");
                }
                else
                {

                    for (int i = 0; i <= dgVendas.Rows.Count - 1; i++)
                    {
                        string nota;
                        string xmlOrigem;
                        string xmlOrigem2;
                        string xmlDestino;
                        string xmlDestino2;

                        // nota is read here but not used anywhere in the loop.
                        nota = Convert.ToString(dgVendas.Rows[i].Cells[9].Value);
                        xmlOrigem = Convert.ToString(dgVendas.Rows[i].Cells[6].Value);

                        try
                        {
                            if (System.IO.File.Exists(xmlOrigem))
                            {
                                // Takes 44 characters from index 3 of column 3. A value shorter
                                // than 47 characters throws here, the catch skips the row, and it
                                // is not counted.
                                xmlDestino = "PDV" + vlPDVExp + "SAT-" + Convert.ToString(dgVendas.Rows[i].Cells[3].Value).Substring(3, 44) + "-Ass.XML";

                                // Overwrites any file of the same name already in the destination
                                // folder.
                                System.IO.File.Copy(xmlOrigem, dir + xmlDestino, true);
                                Vlexportados = Vlexportados + 1;
                            }

                        }
                        catch (Exception ex)
                        {

                        }

                        string erroAutorizacao = "";
                        erroAutorizacao = dgVendas.Rows[i].Cells[5].Value.ToString();

                        // Column 5 is matched in lower or upper case, as in VerificaTipo.
                        if (erroAutorizacao.Contains("cancelado com sucesso") || erroAutorizacao.Contains("CANCELADO COM SUCESSO"))
                        {
                            // The cancellation XML path comes from column 7, and its key from
                            // column 10, taken the same way as in the authorized name.
                            xmlOrigem2 = Convert.ToString(dgVendas.Rows[i].Cells[7].Value);
                            try
                            {
                                if (System.IO.File.Exists(xmlOrigem2))
                                {
                                    xmlDestino2 = "PDV" + vlPDVExp + "SAT-" + Convert.ToString(dgVendas.Rows[i].Cells[10].Value).Substring(3, 44) + "-Canc-Ass.XML";
                                    System.IO.File.Copy(xmlOrigem2, dir + xmlDestino2, true);

                                    VlexportadosCancelado = VlexportadosCancelado + 1;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }


                    }


                }

                int qtdTotalExportado = 0;
                qtdTotalExportado = dgVendas.Rows.Count;

                // The counts cover only files that existed and copied without error, not the
                // number of grid rows.
                MessageBox.Show("Autorizada(s): " + Vlexportados + Environment.NewLine +  "Cancelada(s): " + VlexportadosCancelado  + Environment.NewLine + Environment.NewLine + "Fim da exportação!");
                if (Vlexportados > 0 || VlexportadosCancelado > 0)
                {
                    DialogResult result = MessageBox.Show("Deseja abrir a pasta", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                    if (result == DialogResult.Yes)
                    {
                        // Starting a process on a folder path opens that folder in the shell's
                        // file browser.
                        System.Diagnostics.Process.Start(dir);
                    }
                    else
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Shows the first N PDV radio buttons and hides the rest. Any value outside 1 to 5 matches
        /// no case and leaves visibility unchanged.
        /// </summary>
        private void liveraPDV(long quantidadePDV)
        {
            switch (quantidadePDV)
            {
                case 1:
                    rbPDV1.Visible = true;
                    rbPDV2.Visible = false;
                    rbPDV3.Visible = false;
                    rbPDV4.Visible = false;
                    rbPDV5.Visible = false;
                    break;

                case 2:
                    rbPDV1.Visible = true;
                    rbPDV2.Visible = true;
                    rbPDV3.Visible = false;
                    rbPDV4.Visible = false;
                    rbPDV5.Visible = false;
                    break;

                case 3:
                    rbPDV1.Visible = true;
                    rbPDV2.Visible = true;
                    rbPDV3.Visible = true;
                    rbPDV4.Visible = false;
                    rbPDV5.Visible = false;
                    break;

                case 4:
                    rbPDV1.Visible = true;
                    rbPDV2.Visible = true;
                    rbPDV3.Visible = true;
                    rbPDV4.Visible = true;
                    rbPDV5.Visible = false;
                    break;

                case 5:
                    rbPDV1.Visible = true;
                    rbPDV2.Visible = true;
                    rbPDV3.Visible = true;
                    rbPDV4.Visible = true;
                    rbPDV5.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Finds the first checked PDV button, stores its number in vlRBPDV and reloads the grid
        /// through btnLocalizar_Click. If no button is checked, neither the value nor the grid
        /// changes.
        /// </summary>
        private void rbPDV1_CheckedChanged(object sender, EventArgs e)
        {
            if (rbPDV1.Checked == true)
            {
                vlRBPDV = 1;
                btnLocalizar_Click(sender, e);
            }
            else if (rbPDV2.Checked == true)
            {
                vlRBPDV = 2;
                btnLocalizar_Click(sender, e);
            }
            else if (rbPDV3.Checked == true)
            {
                vlRBPDV = 3;
                btnLocalizar_Click(sender, e);
            }
            else if (rbPDV4.Checked == true)
            {
                vlRBPDV = 4;
                btnLocalizar_Click(sender, e);
            }
            else if (rbPDV5.Checked == true)
            {
                vlRBPDV = 5;
                btnLocalizar_Click(sender, e);
            }
        }

        /// <summary>
        /// Asks the device for its operating status and reads field 23 of the '|'-separated reply.
        /// Its first eight characters are taken as yyyyMMdd. When that date is more than ten days
        /// before the start date picked in DataInicial, a red warning is shown in textBox2.
        /// </summary>
        private void verificaSeEstaComunicancoSEFAZ()
        {
            string retStatus = "";
            string DataStatus = "";

            DateTime dataS1 = new DateTime();
            DateTime dataS2 = new DateTime();

            int sessao1 = 0;

            try
            {
                // The session number is random in the range 1 to 999999, because Next excludes its
                // upper bound.
                sessao1 = SessionRandom.Next(1, 1000000);
            }
            catch (Exception)
            {
            }

            try
            {
                System.IntPtr retorno = dimep.Dimep_ConsultarStatusOperacional(sessao1, dimep.EncodeUtf8FromString("123456789"));
                retStatus = dimep.DecodeUtf8FromString(retorno);
            }
            catch (Exception)
            {
            }

            // When the reply is one character or shorter, statusConectado is left untouched and
            // keeps the value from the previous call.
            if (retStatus.Length > 1)
            {
                string[] strStatus = retStatus.Split('|');
                statusConectado = "";

                try
                {
                    // A reply with fewer than 24 fields throws here, and the field stays empty.
                    statusConectado = strStatus[23];
                }
                catch (Exception)
                {

                }
            }

            try
            {
                DateTime ultimaComunicacao = DataInicial.Value;
                // Passing the date through its short-date text drops the time of day, so the
                // comparison works on whole days.
                ultimaComunicacao = Convert.ToDateTime(ultimaComunicacao.ToShortDateString());
                // Example: if the start date is the 20th of a month, the cutoff is the 10th. A
                // status date of the 5th of that month is earlier, so the warning appears.
                dataS2 = ultimaComunicacao.AddDays(-10);

                // Rebuilds "yyyyMMdd" as "yyyy/MM/dd" for Convert.ToDateTime. Text that is too
                // short or not a date lands in the catch, which clears statusConectado.
                DataStatus = statusConectado.Substring(0, 4) + "/" + statusConectado.Substring(4, 2) + "/" + statusConectado.Substring(6, 2);

                dataS1 = Convert.ToDateTime(DataStatus);
            }
            catch (Exception)
            {
                statusConectado = "";
            }

            try
            {
                if (statusConectado != "")
                {
                    // A date on or after the cutoff leaves textBox2 exactly as it is.
                    if (dataS1 < dataS2) // erro
                    {
                        textBox2.TextAlign = HorizontalAlignment.Center;
                        textBox2.Font = new Font("Microsoft Sans Serif", 15, FontStyle.Bold);
                        textBox2.ForeColor = Color.Red;
                        textBox2.Text = "SAT NÃO ESTA COMUNICANDO COM A SEFAZ" + Environment.NewLine + "DATA DA ULTIMA COMUNICAÇÃO" + Environment.NewLine + dataS1.ToString("dd/MM/yyyy");
                    }
                    else
                    {

                    }
                }
                else
                {
                    // With no usable date, only the text box style is reset to the normal small
                    // black left-aligned look. Its text is kept.
                    textBox2.TextAlign = HorizontalAlignment.Left;
                    textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                    textBox2.ForeColor = Color.Black;


                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Returns 1 when the second '|' field of the message is non-empty, otherwise 0. For
        /// example, "a|06000|x" gives 1. "abc" has no second field, so the index throws and the
        /// result is 0, and "a||x" also gives 0. A message of length 0 or 1 returns 0 without
        /// splitting.
        /// </summary>
        private int retornaStatus(string mensagem)
        {
            int retorno = 0;
            string retStatus = "";


            if (mensagem.Length > 1)
            {
                string[] strStatus = mensagem.Split('|');
                retStatus = "";

                try
                {
                    retStatus = strStatus[1];

                    if (retStatus != "")
                        retorno = 1;
                    else
                        retorno = 0;
                }
                catch (Exception)
                {
                    retorno = 0;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Creates the file, or truncates an existing one, and writes one line with the current
        /// local time. Any I/O failure returns false instead of throwing.
        /// </summary>
        public static bool CriaArquivoTEF(string path)
        {
            bool status = false;
            try
            {
                FileStream stream = new FileStream(path, FileMode.Create);
                StreamWriter w = new StreamWriter(stream);
                w.Write("Envio de CUPOM - SAT " + DateTime.Now.ToString());
                // Closing the writer also closes the underlying FileStream and releases the file.
                w.Close();
                status = true;
            }
            catch
            {
                status = false;
            }

            return status;

        }

        /// <summary>
        /// Polls once per second until the file exists and returns 1, or returns 0 once the
        /// attempts run out. The loop runs segunTimeOut + 1 times, so a value of 3 means up to four
        /// checks and about four seconds of sleeping.
        /// </summary>
        private static int Aguarda_Arquivo(string path, int segunTimeOut)
        {
            int retorno = 0;

            try
            {
                int tentativa = 0;

                for (tentativa = 0; tentativa <= segunTimeOut; tentativa++)
                {
                    if (File.Exists(path))
                    {
                        retorno = 1;
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000); //aguarda um segundo
                    }
                }
            }
            catch
            {

            }

            return retorno;
        }

        /// <summary>
        /// Deletes the file and retries while it still exists. It returns 1 when the file is gone
        /// or was never there. It returns 0 once the counter has passed 20 with the file still
        /// present.
        /// </summary>
        private static int Mata_Arquivo(string path)
        {
            int retorno = 0;
            int tentativas = 0;
            try
            {
                if (File.Exists(path))
                {
                    while (File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                            if (File.Exists(path) == false)
                            {
                                retorno = 1;
                            }
                            else
                            {
                                // The counter is tested before it is incremented, so the attempt
                                // that returns 0 is the 22nd one (counter values 0 to 21).
                                if(tentativas > 20)
                                {
                                    return 0;
                                }
                            }
                        }
                        catch
                        {
                            if (tentativas > 20)
                            {
                                return 0;
                            }
                        }
                        tentativas++;
                    }
                }
                else
                {
                    retorno = 1;
                }
            }
            catch
            {

            }

            return retorno;
        }




        /// <summary>
        /// Resends the selected sale. It takes the coupon number from column 0 and the error flag
        /// from column 8. When either conversion fails, or no row is selected, the method returns
        /// without doing anything.
        /// </summary>
        private void lblDesbloquear_Click(object sender, EventArgs e)
        {
            string nota = "";
            bool erro = false;


            if (dgVendas.RowCount > 0)
            {
                try
                {
                    nota = Convert.ToString(dgVendas.Rows[dgVendas.SelectedRows[0].Index].Cells[0].Value);
                }
                catch (Exception ex)
                {
                    return;
                }

                try
                {
                    erro = Convert.ToBoolean(dgVendas.Rows[dgVendas.SelectedRows[0].Index].Cells[8].Value);
                }
                catch (Exception ex)
                {
                    return;
                }


                // With AutoTCP set to 1, the resend runs even for rows that are not flagged as
                // errors.
                if(AutoTCP == 1)
                {
                    erro = true;
                }

                if (erro == true)
                {
                    // The block file name is "P", then the PDV number, then "c", then the coupon,
                    // then ".block", inside the startup CFE folder. Trim applies only to the
                    // ".block" literal.
                    string aCancelar = Application.StartupPath + @"\CFE\" + "P" + vlRBPDV + "c" + nota + ".block".Trim();
                    
                    Mata_Arquivo(aCancelar);
                    

                    // botar no bd para desbloquear a nota

                    try
                    {
                        string rs = "";
                        string sql = "UPDATE ECF_FECHACUPOM SET ECF_FECHACUPOM.BLOCK_ENVIO=No WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.NUMEROCUPOM)='" + EscapaSql(nota.ToString()) + "'));";

                        // Only PDV numbers 1 to 10 have a connection. Any other vlRBPDV leaves the
                        // block flag unchanged in the database.
                        if (vlRBPDV == 1)
                            rs = dbPAF1.Exec_SQL(sql);

                        if (vlRBPDV == 2)
                            rs = dbPAF2.Exec_SQL(sql);

                        if (vlRBPDV == 3)
                            rs = dbPAF3.Exec_SQL(sql);

                        if (vlRBPDV == 4)
                            rs = dbPAF4.Exec_SQL(sql);

                        if (vlRBPDV == 5)
                            rs = dbPAF5.Exec_SQL(sql);

                        if (vlRBPDV == 6)
                            rs = dbPAF6.Exec_SQL(sql);

                        if (vlRBPDV == 7)
                            rs = dbPAF7.Exec_SQL(sql);

                        if (vlRBPDV == 8)
                            rs = dbPAF8.Exec_SQL(sql);

                        if (vlRBPDV == 9)
                            rs = dbPAF9.Exec_SQL(sql);

                        if (vlRBPDV == 10)
                            rs = dbPAF10.Exec_SQL(sql);

                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        if (AutoTCP == 1)
                        {
                            // Called before the XML is built, so the TCP service is active when
                            // the sale is sent.
                            AtivaTCP();
                        }

                        textBox2.TextAlign = HorizontalAlignment.Left;
                        textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                        textBox2.ForeColor = Color.Black;

                        textBox2.AppendText("PDV " + vlRBPDV + ": Criar XML da venda " + nota + Environment.NewLine);

                        // The sale XML is built first, and that text is what EnviaVenda sends for
                        // the same coupon and PDV. The return value of the send is not used here.
                        string xCFe = CriarXML(nota, vlRBPDV.ToString());
                        textBox2.AppendText("PDV " + vlRBPDV + ": Enviando venda " + nota + Environment.NewLine);
                        string ret = EnviaVenda(xCFe, nota, vlRBPDV.ToString());
                    }
                    catch { }


                    try
                    {
                        // Reads taxes using the shared EnderecoXML and NPDV fields, not values
                        // computed in this method. Failures are ignored like the steps above.
                        LerImpostoSatXML(EnderecoXML, NPDV, nota);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns the result of the Funcoes license query for CNPJEmpresa, using two fixed product
        /// strings, an empty string and a fixed date.
        /// </summary>
        private bool liberaSistema()
        {
            string TipoProduto, TipoProduto2;

            DateTime Data;

            Data = new DateTime(2000, 1, 1);

            TipoProduto = "SIEM";
            TipoProduto2 = "soften";

           
            bool result = false;


            Funcoes.Funcoes funcoes = new Funcoes.Funcoes();

            result = funcoes.Consultar(CNPJEmpresa, TipoProduto2, TipoProduto, "", Data);

            if (result == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the sum of all digits in a CNPJ or CPF after removing dots, spaces, slashes,
        /// dashes and commas. The masks made of all 0s, all 1s, all 2s, or left blank return 0. For
        /// example, "12.345.678/0001-90" becomes "12345678000190", which sums to 46. Any other
        /// non-digit character makes Convert.ToInt32 throw.
        /// </summary>
        public Int64 RetResumoCNPJ(string Numero)
        {
            if (Numero == "00.000.000/0000-00" || Numero == "000.000.000-00")
            {
                return 0;
            }
            else
        if (Numero == "11.111.111/1111-11" || Numero == "111.111.111-11")
            {
                return 0;
            }
            else
        if (Numero == "22.222.222/2222-22" || Numero == "222.222.222-22")
            {
                return 0;
            }
            else
        if (Numero == "__.___.___/____-__" || Numero == "___.___.___-__")
            {
                return 0;
            }
            else
            {
                Int64 Soma = 0;

                Numero = Numero.Replace(".", "");
                Numero = Numero.Replace(" ", "");
                Numero = Numero.Replace("/", "");
                Numero = Numero.Replace("-", "");
                Numero = Numero.Replace(",", "");

                for (Int32 i = 0; i < Numero.Length; i++)
                {
                    System.Diagnostics.Debug.WriteLine(" Valor " + Numero.Substring(i, 1));
                    Soma = Soma + Convert.ToInt32(Numero.Substring(i, 1));
                }

                return Soma;
            }
        }

        /// <summary>
        /// Opens the serial link with the given port settings. Only a return code of 0 counts as
        /// success.
        /// </summary>
        private bool abrePorta(int commPort, int baud, int nBits, int paridade, int nStops)
        {
            int ret = dimep.Dimep_AbreSerialSAT(commPort, baud, nBits, paridade, nStops);

            if (ret == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the serial link and always reports true, whatever the native call did.
        /// </summary>
        private bool fechaPorta()
        {
            dimep.Dimep_CloseSerial();
            return true;
        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clicking the check box reruns the same search as the search button.
        /// </summary>
        private void checkBox1_Click(object sender, EventArgs e)
        {
            btnLocalizar_Click(sender, e);
        }

        /// <summary>
        /// Loads the license page for the company's CNPJ, then reads the inner text of each HTML
        /// element as an integer. Document is read right after Navigate, so it holds whatever page
        /// the browser has loaded at that point.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            webBrowser1.Navigate("https://licenca.example/liberacao?cli=" + CNPJEmpresa);

            if (webBrowser1.Document != null)
            {
                HtmlElementCollection elements = webBrowser1.Document.GetElementsByTagName("HTML");

                foreach (HtmlElement element in elements)
                {
                    string strr = "";

                    string capturaLicenca = element.InnerText;

                    int numeroLicenca = 0;

                    int.TryParse(capturaLicenca,out numeroLicenca);


                    if(numeroLicenca > 0 )
                    {
                         // The UPDATE has no WHERE clause, so every Cd_Empresa row gets the new
                         // license key. The license check is then run again.
                         strr = dbSIEM.Exec_SQL("UPDATE Cd_Empresa SET Cd_Empresa.CHAVELICENCA = '" + capturaLicenca + "';");

                        libera = liberaSistema();

                        if (libera == false)
                        {
                            libera = false;

                            // Each failed recheck raises the attempt counter shown in textBox2. On
                            // success the counter is set to 10.
                            tentivaLiberacao++;

                            textBox2.Text = "SISTEMA EXPIRADO, FAVOR ENTRAR EM CONTATO COM A LOJA MODELO INFORMATICA, POIS NÃO SERA POSSÍVEL O ENVIO DE CFe.";
                            textBox2.Text = textBox2.Text + Environment.NewLine + "Tentativa " + tentivaLiberacao + " - FALHA";
                        }
                        else
                        {
                            tentivaLiberacao = 10;
                        }
                    }
                    else
                    {
                        // Page text that is not a positive integer leaves the system locked and
                        // shows the expired message.
                        libera = false;
                        textBox2.Text = "SISTEMA EXPIRADO, FAVOR ENTRAR EM CONTATO COM A LOJA MODELO INFORMATICA, POIS NÃO SERA POSSÍVEL O ENVIO DE CFe.";
                    }
                }
            }
        }

        /// <summary>
        /// Queries the device state under a new random session number and returns the decoded reply
        /// text.
        /// </summary>
        private string statusSAT()
        {
            int sessao1 = 0;

            string strRetorno = "";

            sessao1 = SessionRandom.Next(1, 1000000);
            System.IntPtr retorno = dimep.Dimep_ConsultarSAT(sessao1);
            strRetorno = dimep.DecodeUtf8FromString(retorno);
            return strRetorno;
        }

        /// <summary>
        /// Copies an XML file to its destination, first deleting any old copy, and writes a row to
        /// the LOG table. When copyBKP is 1, it also copies the file into the SincronizadorSIEM
        /// folder under the startup path.
        /// </summary>
        public void copiarXML(string origem, string destino, string nota, Int64 copyBKP)
        {
            if (File.Exists(destino))
            {
                File.Delete(destino);
            }
            try
            {
                File.Copy(origem, destino, true);
                // DateTime.Now is written as text in the current culture's format. Only the coupon
                // number is passed through EscapaSql.
                dbSIEM.Exec_SQL("INSERT INTO LOG (DataHora, Usuario, NomeUsu, Descricao) VALUES ('" + DateTime.Now + "',1,'Copia de xml','Copia da sat (" + EscapaSql(nota) + ")');");
            }
            catch
            {
            }

            if (copyBKP == 1)
            {
                if (!Directory.Exists(Application.StartupPath + "\\SincronizadorSIEM"))
                {
                    Directory.CreateDirectory(Application.StartupPath + "\\SincronizadorSIEM");
                    Thread.Sleep(1000);
                }

                try
                {
                    // The backup name is the last 48 characters of the source path. For example, a
                    // 44-character name plus ".XML" keeps the name and drops the folders. A path
                    // shorter than 48 characters throws, and the catch skips the backup copy.
                    File.Copy(origem, Application.StartupPath + "\\SincronizadorSIEM\\" + origem.Substring(origem.Length - 48, 48), true);
                    dbSIEM.Exec_SQL("INSERT INTO LOG (DataHora, Usuario, NomeUsu, Descricao) VALUES ('" + DateTime.Now + "',1,'Copia de xml para api bkp','Copia do sat (" + EscapaSql(nota) + ")');");
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// vlClick chooses which list Lista builds (1 here, 2 in the cancelled handler) for the
        /// current PDV. The grid is then sorted again.
        /// </summary>
        private void lblAutorizadas_Click(object sender, EventArgs e)
        {
            vlClick = 1;
            Lista(vlRBPDV);
            ordenaDataGrid();
        }

        private void lblCanceladas_Click(object sender, EventArgs e)
        {
            vlClick = 2;
            Lista(vlRBPDV);
            ordenaDataGrid();
        }

        // ---------------------------------------------- TCP CODE ----------------------------------------------------



        // Start the TCP/IP Server
        private void StartPacketCommunicationsServiceThread()
        {
            // Everything the callbacks and threads use (events, the per-client raw packet
            // dictionary and the full packet queue) is created before the server starts listening.
            // Both threads are background threads, so they do not keep the process alive after the
            // form closes.
            try
            {
                // Create the Queue-processing threads
                autoEvent = new AutoResetEvent(false);
                autoEvent2 = new AutoResetEvent(false);
                DataProcessThread = new Thread(NormalizeThePackets) { IsBackground = true };
                FullPacketDataProcessThread = new Thread(ProcessReceivedData) { IsBackground = true };
                
                this.dClientRawPacketList = new Dictionary<int, MotherOfRawPackets>();
                this.FullPacketList = new Queue<FullPacket>();

                // Setup and Run the Server
                svr = new Server();
                // Start Listening at the specified port
                svr.Listen(MyPort);

                // The receive, connect and disconnect callbacks are attached to the server just
                // created. The two processing threads start after that.
                svr.OnReceiveData += new Server.ReceiveDataCallback(OnDataReceived);
                svr.OnClientConnect += new Server.ClientConnectCallback(NewClientConnected);
                svr.OnClientDisconnect += new Server.ClientDisconnectCallback(ClientDisconnect);


                // Start our packet process threads
                DataProcessThread.Start();
                FullPacketDataProcessThread.Start();

                OnCommunications(string.Format("TCPiP Server is listening on port {0}", MyPort), Gerenciador.INK.CLR_GREEN);


            }
            catch (Exception ep)
            {
                // Reports the inner exception's message when there is one, since it usually states
                // the real cause of a failed listen.
                string strException = ep.InnerException != null ? ep.InnerException.Message : ep.Message;
                OnCommunications(string.Format("EXCEPTION: TCPiP FAILED TO START, exception: {0}", strException), Gerenciador.INK.CLR_RED);
            }
        }


        /// <summary>
        /// Shuts down in order: stops the server, wakes and disposes the two events, clears the
        /// per-client packet lists, then drops the server reference. Each step has its own try, so
        /// a failure in one step does not skip the later ones.
        /// </summary>
        private void KillTheServer()
        {
            // Kill the Server first
            try
            {

                if (svr != null)
                {
                    svr.Stop();

                }
            }
            catch
            {
            }

            // Kill the thread that processes the packet queues
            try
            {
                if (autoEvent != null)
                {
                    // Set releases any thread waiting on the event before it is closed. The 30 ms
                    // pause gives that thread time to wake up first.
                    autoEvent.Set();
                    System.Threading.Thread.Sleep(30);
                    autoEvent.Close();
                    autoEvent.Dispose();
                    autoEvent = null;
                }
                
            }
            catch
            {
            }


            try
            {
                if (autoEvent2 != null)
                {
                    autoEvent2.Set();
                    System.Threading.Thread.Sleep(30);
                    autoEvent2.Close();
                    autoEvent2.Dispose();
                    autoEvent2 = null;
                }
             


            }
            catch
            {
            }


            System.Threading.Thread.Sleep(15);

            try
            {
                if (dClientRawPacketList != null)
                {
                    dClientRawPacketList.Clear();
                    dClientRawPacketList = null;
                }
            }
            catch
            {
            }

            // With svr set to null, PingTheConnections returns at once on later timer ticks.
            svr = null;
            

        }//===============================================================================
        private void timerPing_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            PingTheConnections();

        }

        /// <summary>
        /// Sends a 16-byte ping packet with the current UTC ticks to every connected client. Each
        /// client's clock is started just before its send, so the reply can be timed.
        /// </summary>
        private void PingTheConnections()
        {
            if (svr == null) return;

            try
            {
                PACKET_DATA pktPing = new PACKET_DATA();


                pktPing.Packet_Type = (byte)PACKET_FUNCTIONS.PACKET_TYPE.PING_PONG;
                pktPing.Data_Type = (byte)PACKET_FUNCTIONS.PING_TYPE.PingToClient;
                pktPing.Packet_Size = (16);
                pktPing.maskTo = (0);
                pktPing.idTo = (0);
                pktPing.idFrom = (0);
                pktPing.DataLong1 = DateTime.UtcNow.Ticks;

                byte[] bufferPing = PACKET_FUNCTIONS.StructureToByteArray(pktPing);

                // Locking workerSockets stops clients from being added or removed while the loop
                // walks through them. A failed send to one client does not stop the pings to the
                // others.
                lock (svr.workerSockets)
                {
                    foreach (var client in svr.workerSockets.Values)
                    {
                        client.PingStatClass.StartTheClock();

                        try
                        {
                            svr.SendMessage(client.iClientID, bufferPing);
                        }
                        catch
                        {
                        }

                    }
                }


            }
            catch
            {
            }

        }

        private void timerGarbagePatrol_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                this.CheckConnectionTimersGarbagePatrol();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collects the IDs of clients whose dTimer is 600 seconds (ten minutes) or older, or whose
        /// socket is no longer connected. The disconnect message and cleanup run after the lock is
        /// released, because cleanup removes entries from the same dictionary.
        /// </summary>
        private void CheckConnectionTimersGarbagePatrol()
        {
            List<int> IDS_to_remove = new List<int>();


            // If svr is null, this line throws, and the try in timerGarbagePatrol_Elapsed absorbs
            // the exception.
            Debug.WriteLine(String.Format("{0} - List Count: {1}", svr.workerSockets.Values.Count, svr.workerSockets.Values.Count));
            lock (svr.workerSockets)
            {
                foreach (var client in svr.workerSockets.Values)
                {
                    if ((DateTime.Now - client.dTimer).TotalSeconds >= 600 || !client.UserSocket.Connected)
                    {
                        IDS_to_remove.Add(client.iClientID);
                    }
                }
            }


            Debug.WriteLine(String.Format("{0} - Garbage Patrol num of IDs to remove: {1}", DateTime.Now.ToLongTimeString(), IDS_to_remove.Count));

            if (IDS_to_remove.Count > 0)
            {
                foreach (int i in IDS_to_remove)
                {
                    SendMessageOfClientDisconnect(i);
                    CleanupDeadClient(i);

                    // A 5 ms pause between removals spaces out the UI-thread invokes made by
                    // CleanupDeadClient.
                    Thread.Sleep(5);
                }
            }
        }

        // Trap the dead
        private void CleanupDeadClient(int clientNumber)
        {
            // Called from timer threads, this method calls itself again on the UI thread through
            // Invoke, so listView1 is only touched there. Invoke waits until that call has
            // finished.
            if (this.InvokeRequired)
            {
                //
                // Invoke if we are not operating on the UI thread
                //

                this.Invoke(new CleanupDeadClientDelegate(this.CleanupDeadClient), new object[] { clientNumber });
            }
            else
            {
                //
                // Do our updating here - remove their packet list
                // 

                try
                {
                    // The raw packet buffer is cleared before the key is removed, so its contents
                    // are emptied and not just dropped from the dictionary. A missing key is
                    // simply skipped.
                    lock (dClientRawPacketList)
                    {
                        if (dClientRawPacketList.ContainsKey(clientNumber))
                        {
                            dClientRawPacketList[clientNumber].ClearList();
                            dClientRawPacketList.Remove(clientNumber);
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    // Remove the client - the server should have already done this when the
                    // client/socket was determined to be disconnected
                    lock (svr.workerSockets)
                    {
                        if (svr.workerSockets.ContainsKey(clientNumber))
                        {
                            // The socket is closed before its entry is removed, so no open socket
                            // is left without a table entry.
                            svr.workerSockets[clientNumber].UserSocket.Close();
                            svr.workerSockets.Remove(clientNumber);
                        }
                    }
                }
                catch
                {
                }
           


                // remove from list view

                try
                {
                    // List view items are keyed by the client ID as a string, matching the key
                    // used when the client was added.
                    if (listView1.Items.ContainsKey(clientNumber.ToString()))
                    {
                        listView1.Items.RemoveByKey(clientNumber.ToString());
                    }
                }
                catch
                {
                }
            }
        }

    }
}
