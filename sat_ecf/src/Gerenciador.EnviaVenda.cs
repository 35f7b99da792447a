/*
 * Sends one coupon's sale XML to the SAT device, stores the reply, and builds the XML that cancels
 * an authorized coupon. EnviaVenda checks a per-PDV, per-coupon .block path with Aguarda_Arquivo;
 * on a match it sets BLOCK_ENVIO and returns "ERRO". Otherwise it sends, splits the pipe-separated
 * reply, saves the raw reply and the decoded signed XML under CFE\<coupon>, inserts a
 * SAT_CUPOMAUTORIZADO row, clears BLOCK_ENVIO and sets ECF_FECHACUPOM.SAT. CriarXMLCanc later
 * reads the key stored by that insert. Every database call picks dbPAF1 to dbPAF10 by nPDV "1" to
 * "10".
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Windows.Forms;
using AcessoDados;


namespace sat_ecf {
    public partial class Gerenciador: Form { 

        // ENVIAR VENDA
        private String EnviaVenda(String XML, String Cupom, String nPDV) {
            // Return contract: "ERRO" when the coupon is blocked, the decoded signed XML when the
            // device returned it, and "" in every other case.
            String XMLRetorno = "";
            // Quotes are doubled so the coupon can sit inside a SQL string literal, e.g. O'1
            // becomes O''1; a null coupon becomes "" here, though the path below still uses the
            // raw value.
            String cupomSQL = (Cupom ?? "").Replace("'", "''");
            
            // TRAVAR ENVIO SE O CUPOM JA FOI ENVIADO
            string arquivoTemp = Application.StartupPath + "\\CFE\\P"+ nPDV + "c" + Cupom + ".block".Trim();            
            // A result of 1 from Aguarda_Arquivo is treated as "already sent": nothing reaches the
            // device and the method exits early.
            if (Aguarda_Arquivo(arquivoTemp, 1) == 1) {
                // bloqueia envio do cupom
                try {
                    String retBloq = "";
                    // Marks the coupon row as blocked so the block is also recorded in the PDV
                    // database, not only in the file check.
                    String SQLBloq = "UPDATE ECF_FECHACUPOM SET ECF_FECHACUPOM.BLOCK_ENVIO=Yes WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.NUMEROCUPOM)='" + cupomSQL + "'));";
                    // If nPDV is outside "1" to "10" no branch runs and the UPDATE is skipped
                    // without error.
                    if (nPDV == "1") retBloq = dbPAF1.Exec_SQL(SQLBloq);
                    if (nPDV == "2") retBloq = dbPAF2.Exec_SQL(SQLBloq);
                    if (nPDV == "3") retBloq = dbPAF3.Exec_SQL(SQLBloq);
                    if (nPDV == "4") retBloq = dbPAF4.Exec_SQL(SQLBloq);
                    if (nPDV == "5") retBloq = dbPAF5.Exec_SQL(SQLBloq);
                    if (nPDV == "6") retBloq = dbPAF6.Exec_SQL(SQLBloq);
                    if (nPDV == "7") retBloq = dbPAF7.Exec_SQL(SQLBloq);
                    if (nPDV == "8") retBloq = dbPAF8.Exec_SQL(SQLBloq);
                    if (nPDV == "9") retBloq = dbPAF9.Exec_SQL(SQLBloq);
                    if (nPDV == "10") retBloq = dbPAF10.Exec_SQL(SQLBloq); 
                } catch (Exception ErroUP) {

                    // A failed UPDATE is only shown to the user; the method still logs and returns
                    // "ERRO".
                    MessageBox.Show("ERRO UPDATE ECF_FECHACUPOM " + ErroUP.Message);
                }
                textBox2.AppendText("Cupom já enviado! Cupom bloqueado! Solicitar reenvio."+Cupom+ Environment.NewLine);                
                return "ERRO";
            }
            try {
                // ENVIA VENDA E RECEBE RETORNO
                long sessaosat = SessionRandom.Next(1, 1000000);
                String ret_vend_sat = "";
                // Exceptions from the device call are swallowed, leaving ret_vend_sat as "", which
                // splits into a single empty field and follows the failure path below.
                try {
                    // ENVIO DO ARQUIVO XML
                    IntPtr retD4 = dimep.Dimep_EnviarDadosVenda((int)sessaosat, dimep.EncodeUtf8FromString("123456789"), dimep.EncodeUtf8FromString(XML));
                    ret_vend_sat = dimep.DecodeUtf8FromString(retD4);
                } catch (Exception ex) {
                }
                // The reply is read by position: index 3 is logged as an error text, index 5 as
                // the sefaz message, and indexes 6 to 11 carry the signed-sale data used below.
                string[] retorno_venda = ret_vend_sat.Split('|');

                // Fewer than six fields means only the raw reply is shown; no newline is added
                // after it.
                if (retorno_venda.Length < 6) textBox2.AppendText("Retorno do sat: " + ret_vend_sat);

                string numero_sessao = "";
                string cod_resposta = "";
                string num_logico = "";
                string reservado = "";
                string msg_retorno = "";
                string msg_retorno2 = "";
                string xml_cfe_base64 = "";
                string timestamp = "";
                string codigo_assinatura = "";
                string chave_consulta_cfe = "";
                string valor_venda = "";
                string cpfcnpjvalue = "";

                // Each field read is guarded on its own so a short reply leaves the missing fields
                // as "" instead of stopping the method.
                try {
                    numero_sessao = retorno_venda[0].ToString();
                } catch { }
                try {
                    cod_resposta = retorno_venda[1].ToString();
                } catch { }
                try {
                    num_logico = retorno_venda[2].ToString();
                } catch { }
                try {
                    reservado = retorno_venda[3].ToString();
                } catch { }
                try {
                    msg_retorno = retorno_venda[4].ToString();
                } catch { }
                try {
                    msg_retorno2 = retorno_venda[5].ToString();
                } catch { }
                reservado = reservado.Trim();
                // Any non-empty text in field 3 is logged as an error for this coupon, even on a
                // reply that also carries a signed XML.
                if (reservado.Length > 0) textBox2.AppendText("Erro no envio da venda (" + Cupom + "):" + reservado + Environment.NewLine);
                msg_retorno2 = msg_retorno2.Trim();
                if (msg_retorno2.Length > 0) textBox2.AppendText("Mensagem da sefaz na venda (" + Cupom + "):" + msg_retorno2 + Environment.NewLine);

                // salva retorno SAT
                numRet += 1;
                // numRet grows on every send, so repeated sends of one coupon get distinct names,
                // e.g. the third send writes ...SAT-150-Retorno3.txt.
                string arquivoret = Application.StartupPath + "\\CFE\\" + Cupom + "\\PDV" + nPDV + "SAT-" + Cupom + "-Retorno" + numRet.ToString() + ".txt".Trim();
                try {
                    // Creating the per-coupon folder first lets the writes below succeed; an
                    // existing folder is not an error for Directory.CreateDirectory.
                    Directory.CreateDirectory(Application.StartupPath + "\\CFE\\" + Cupom);
                } catch { }
                // Deleting first makes the write below replace any old file, since WriteAllText
                // then runs on a path known to be free.
                if (File.Exists(arquivoret)) {
                    File.Delete(arquivoret);
                }
                if (!File.Exists(arquivoret)) {
                    File.WriteAllText(arquivoret, ret_vend_sat, System.Text.Encoding.UTF8);
                }



                // BASE64 <cfeVenda> corresponde aos dados da venda (SIGNATURE)
                if (retorno_venda.Length > 6) {
                    try {
                        // Field 6 is Base64; invalid Base64 is swallowed and leaves the XML text
                        // as "", so an empty file is written and the method returns "".
                        xml_cfe_base64 = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(retorno_venda[6]));
                    } catch { }
                   
                    try {
                        timestamp = retorno_venda[7].ToString();
                    } catch { }
                    try {
                        chave_consulta_cfe = retorno_venda[8].ToString();
                    } catch { }
                    try {
                        valor_venda = retorno_venda[9].ToString();
                    } catch { }
                    try {
                        cpfcnpjvalue = retorno_venda[10].ToString();
                    } catch { }
                    try {
                        codigo_assinatura = retorno_venda[11].ToString();
                    } catch { }

                    // salvar arquivo
                    string arquivo = Application.StartupPath + "\\CFE\\" + Cupom + "\\PDV" + nPDV + "SAT-" + chave_consulta_cfe.Substring (3, 44) + "-Ass.XML".Trim();
                    // Form fields shared with the rest of the class: the signed XML path and its
                    // PDV number.
                    EnderecoXML = arquivo;
                    NPDV = nPDV;                                        
                    try {
                        Directory.CreateDirectory(Application.StartupPath + "\\CFE\\" + Cupom);
                    } catch { }
                    if (File.Exists(arquivo)) {
                        File.Delete(arquivo);
                    }
                    if (!File.Exists(arquivo)) {
                        File.WriteAllText(arquivo, xml_cfe_base64, System.Text.Encoding.UTF8);
                    }
                    // gerar arquivo na pasta inicial
                    String arquivo2 = "";                    
                    try {                        
                        arquivo2 = Application.StartupPath + "\\CFE\\PDV" + nPDV + "SAT-" + chave_consulta_cfe.Substring(3, 44) + "-Ass.XML".Trim();
                        // File.Copy is called without overwrite, so an existing copy makes it
                        // throw; that is swallowed and arquivo2 still holds the path saved as
                        // ARQ_ASSINADO.
                        File.Copy(arquivo, arquivo2);
                    } catch (Exception erroFile) { }

                    // Sends a further copy to caminhoCopiaXML, passing the coupon and the usaBKP
                    // flag to copiarXML.
                    copiarXML(arquivo, caminhoCopiaXML + "\\PDV" + nPDV + "SAT - " + chave_consulta_cfe.Substring(3, 44) + " - Ass.XML".Trim(),Cupom, usaBKP);                    

                    // MATAR ARQUIVO PARA PROSSEGUIR COM A VENDA
                    CriaArquivoTEF(arquivoTemp);

                    // AJUSTA FECHA CUPOM                    
                    try {
                        // Retries the insert until Set_DS returns "Salvo com sucesso"; ret1 counts
                        // attempts and the loop gives up after the 101st failure, showing a
                        // dialog.
                        String Cmd_Limpa = "";
                        Int32 ret1 = 0;
                        while (Cmd_Limpa != "Salvo com sucesso") {
                            DataSet ds1 = new DataSet();
                            // Querying coupon number '0' supplies a DataTable with the
                            // SAT_CUPOMAUTORIZADO columns, from which NewRow builds the row to
                            // insert.
                            String SQL1 = "SELECT SERIE, NUMEROCUPOM, VLTOTAL, ERRO, MENSAGEM, TIMEST, CHAVE, CPF, ASSQRCODE, ARQ_ASSINADO, Nome, CAMINHO FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM =" + "'" + "0" + "'";
                            // With nPDV outside "1" to "10" ds1 has no tables, so Tables[0] below
                            // throws and the outer catch shows "Erro ao salvar dados".
                            if (nPDV == "1") ds1 = dbPAF1.Get_DS(SQL1);
                            if (nPDV == "2") ds1 = dbPAF2.Get_DS(SQL1);
                            if (nPDV == "3") ds1 = dbPAF3.Get_DS(SQL1);
                            if (nPDV == "4") ds1 = dbPAF4.Get_DS(SQL1);
                            if (nPDV == "5") ds1 = dbPAF5.Get_DS(SQL1);
                            if (nPDV == "6") ds1 = dbPAF6.Get_DS(SQL1);
                            if (nPDV == "7") ds1 = dbPAF7.Get_DS(SQL1);
                            if (nPDV == "8") ds1 = dbPAF8.Get_DS(SQL1);
                            if (nPDV == "9") ds1 = dbPAF9.Get_DS(SQL1);
                            if (nPDV == "10") ds1 = dbPAF10.Get_DS(SQL1);
                            DataRow dr1 = ds1.Tables[0].NewRow();
                            dr1["SERIE"] = "CFe-SAT";
                            dr1["NUMEROCUPOM"] = Cupom.ToString();
                            // Switches the decimal separator, e.g. "12.50" becomes "12,50".
                            dr1["VLTOTAL"] = valor_venda.ToString().Replace(".", ",");
                            // This warning about the input layout version is kept as a success:
                            // with a key longer than 44 characters the stored text gets the
                            // "Emitido com sucesso + " prefix; otherwise the warning is stored as
                            // it is.
                            if (reservado.Contains("Alerta: Versão do leiaute do arquivo de entrada do SAT não é a mais atual")){
                                if (chave_consulta_cfe.Length > 44) {
                                    dr1["ERRO"] = "Emitido com sucesso + " + reservado.ToString();
                                }else {
                                    dr1["ERRO"] = reservado.ToString();
                                }
                             
                            }else {
                                dr1["ERRO"] = reservado.ToString();
                            }


                            dr1["MENSAGEM"] = msg_retorno2.ToString();
                            dr1["TIMEST"] = timestamp.ToString();
                            dr1["CHAVE"] = chave_consulta_cfe.ToString();
                            // The key is also kept in the form field CHAVE for other code in the
                            // class.
                            CHAVE = chave_consulta_cfe.ToString();
                            dr1["CPF"] = cpfcnpjvalue.ToString();
                            dr1["ASSQRCODE"] = codigo_assinatura.ToString();
                            // Stores the copy path in the CFE root, not the per-coupon path.
                            dr1["ARQ_ASSINADO"] = arquivo2;
                            dr1["Nome"] = NOMECLIENTE;
                            dr1["CAMINHO"] = Application.StartupPath + "\\CFE";
                            ds1.Tables[0].Rows.Add(dr1);
                            if (nPDV == "1") Cmd_Limpa = dbPAF1.Set_DS(ds1.Tables[0]);
                            if (nPDV == "2") Cmd_Limpa = dbPAF2.Set_DS(ds1.Tables[0]);
                            if (nPDV == "3") Cmd_Limpa = dbPAF3.Set_DS(ds1.Tables[0]);
                            if (nPDV == "4") Cmd_Limpa = dbPAF4.Set_DS(ds1.Tables[0]);
                            if (nPDV == "5") Cmd_Limpa = dbPAF5.Set_DS(ds1.Tables[0]);
                            if (nPDV == "6") Cmd_Limpa = dbPAF6.Set_DS(ds1.Tables[0]);
                            if (nPDV == "7") Cmd_Limpa = dbPAF7.Set_DS(ds1.Tables[0]);
                            if (nPDV == "8") Cmd_Limpa = dbPAF8.Set_DS(ds1.Tables[0]);
                            if (nPDV == "9") Cmd_Limpa = dbPAF9.Set_DS(ds1.Tables[0]);
                            if (nPDV == "10") Cmd_Limpa = dbPAF10.Set_DS(ds1.Tables[0]);
                            ret1 += 1;
                            if (Cmd_Limpa != "Salvo com sucesso") {
                                textBox2.AppendText("Não foi possivel salvar retorno SAT do cupom: " + Cupom.ToString() + " Erro: " + Cmd_Limpa + Environment.NewLine);
                                // Each failed attempt is logged; at ret1 101 the user is told and
                                // the loop ends without clearing the block.
                                if (ret1 > 100) {                                    
                                    MessageBox.Show("Não foi possivel salvar retorno SAT do cupom: " + Cupom + " Motivo: " + Cmd_Limpa);
                                    break;
                                }
                            } else {
                                // DESTRAVA CUPOM PARA ENVIO 
                                try {
                                    String retBloq = "";
                                    // Runs only after a successful insert, so BLOCK_ENVIO returns
                                    // to False only when the authorization row was saved.
                                    String SQLBloq = "UPDATE ECF_FECHACUPOM SET ECF_FECHACUPOM.BLOCK_ENVIO=False WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.NUMEROCUPOM)='" + cupomSQL + "'));";
                                    if (nPDV == "1") retBloq = dbPAF1.Exec_SQL(SQLBloq);
                                    if (nPDV == "2") retBloq = dbPAF2.Exec_SQL(SQLBloq);
                                    if (nPDV == "3") retBloq = dbPAF3.Exec_SQL(SQLBloq);
                                    if (nPDV == "4") retBloq = dbPAF4.Exec_SQL(SQLBloq);
                                    if (nPDV == "5") retBloq = dbPAF5.Exec_SQL(SQLBloq);
                                    if (nPDV == "6") retBloq = dbPAF6.Exec_SQL(SQLBloq);
                                    if (nPDV == "7") retBloq = dbPAF7.Exec_SQL(SQLBloq);
                                    if (nPDV == "8") retBloq = dbPAF8.Exec_SQL(SQLBloq);
                                    if (nPDV == "9") retBloq = dbPAF9.Exec_SQL(SQLBloq);
                                    if (nPDV == "10") retBloq = dbPAF10.Exec_SQL(SQLBloq); 

                                } catch (Exception ErroUP) {

                                    MessageBox.Show("ERRO UPDATE ECF_FECHACUPOM BLOQUEADO" + ErroUP.Message);
                                }
                            }
                        }
                    } catch (Exception ERROInnoSetup) {
                        MessageBox.Show("Erro ao salvar dados dos CF-e Sat: " + ERROInnoSetup.Message);
                    }

                    // MARCA O CUPOM COMO UTILIZADO PELO SAT
                    try {
                        String Cmd_Limpa = "";
                        Int32 ret1 = 0;
                        // Same retry pattern, but success here is the text "OK" from Exec_SQL;
                        // with nPDV outside "1" to "10" Cmd_Limpa stays "" and the loop runs 101
                        // times before the dialog.
                        while (Cmd_Limpa != "OK") {
                            // SAT=Yes is one of the conditions of the confirmation query at the
                            // end, which decides whether Mata_Arquivo runs.
                            String SQL = "UPDATE ECF_FECHACUPOM SET ECF_FECHACUPOM.SAT=Yes WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.NUMEROCUPOM)='" + cupomSQL + "'));";
                            if (nPDV == "1") Cmd_Limpa = dbPAF1.Exec_SQL(SQL);
                            if (nPDV == "2") Cmd_Limpa = dbPAF2.Exec_SQL(SQL);
                            if (nPDV == "3") Cmd_Limpa = dbPAF3.Exec_SQL(SQL);
                            if (nPDV == "4") Cmd_Limpa = dbPAF4.Exec_SQL(SQL);
                            if (nPDV == "5") Cmd_Limpa = dbPAF5.Exec_SQL(SQL);
                            if (nPDV == "6") Cmd_Limpa = dbPAF6.Exec_SQL(SQL);
                            if (nPDV == "7") Cmd_Limpa = dbPAF7.Exec_SQL(SQL);
                            if (nPDV == "8") Cmd_Limpa = dbPAF8.Exec_SQL(SQL);
                            if (nPDV == "9") Cmd_Limpa = dbPAF9.Exec_SQL(SQL);
                            if (nPDV == "10") Cmd_Limpa = dbPAF10.Exec_SQL(SQL);
                            ret1 = (ret1 + 1);
                            if (Cmd_Limpa != "OK") {
                                textBox2.AppendText("Não foi possivel atualizar fechamento do SAT: " + Cupom.ToString() + " erro: " + Cmd_Limpa + Environment.NewLine);
                                if (ret1 > 100) {
                                    MessageBox.Show("Não foi possivel atualizar fechamento do SAT: " + Cupom.ToString() + " motivo: " + Cmd_Limpa);
                                    break;
                                }
                            }
                        }
                    } catch (Exception ERROInnoSetup) {
                        MessageBox.Show("Erro ao marcar Cupom: " + ERROInnoSetup.Message);
                    }
                } else {
                    // DESTRAVAR MESMO SE DER ERRO - NOVA ROTINA
                    CriaArquivoTEF(arquivoTemp);
                }



                // Re-encoding and decoding UTF-8 gives back the same text, so XMLRetorno is the
                // decoded XML; it stays "" when nothing was decoded.
                if (xml_cfe_base64.Length > 0) {
                    byte[] bytes = Encoding.UTF8.GetBytes(xml_cfe_base64);
                    XMLRetorno = Encoding.UTF8.GetString(bytes); // XML BASE4 DECODIFICADO
                }
            } catch (Exception ex) {
                // Any failure in sending, file writing or key slicing ends here with a log line;
                // the confirmation step below still runs.
                textBox2.AppendText("Erro ao enviar venda: " + ex.Message);
            }
            String MaxCupom = "";
            String SQLMaxCupom = "";
            try {
                // MATAR ARQUIVO PARA PROSSEGUIR COM A VENDA
                SQLMaxCupom = "SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM INNER JOIN SAT_CUPOMAUTORIZADO ON ECF_FECHACUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.NUMEROCUPOM)='" + cupomSQL + "') AND ((ECF_FECHACUPOM.SAT)=True) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0));";
                if (nPDV == "1") MaxCupom = dbPAF1.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "2") MaxCupom = dbPAF2.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "3") MaxCupom = dbPAF3.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "4") MaxCupom = dbPAF4.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "5") MaxCupom = dbPAF5.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "6") MaxCupom = dbPAF6.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "7") MaxCupom = dbPAF7.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "8") MaxCupom = dbPAF8.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "9") MaxCupom = dbPAF9.Exec_MAX_String(SQLMaxCupom);
                if (nPDV == "10") MaxCupom = dbPAF10.Exec_MAX_String(SQLMaxCupom); 
            } catch (Exception ErroMaxCupom) {

                MessageBox.Show("ERRO " + ErroMaxCupom.Message);
            }
            try {
                // Mata_Arquivo is called on the block path only when the confirmation query
                // returned this same coupon; a blank or different value leaves it uncalled.
                if (MaxCupom == Cupom) {
                    Mata_Arquivo(arquivoTemp);
                }
            } catch (Exception ErroMataTemp) {

                MessageBox.Show("ERRO MATAR ARQUIVO " + ErroMataTemp.Message);
            }
            return XMLRetorno;
        } // fim de envio venda

        // CRIAR O XML DO CANCELAMENTO
        private String CriarXMLCanc(String Cupom, String nPDV) {
            String XMLCanc = "";
            try {
                String cupomSQL = (Cupom ?? "").Replace("'", "''");
                string chaveCan = "";
                // The key comes from the SAT_CUPOMAUTORIZADO row that EnviaVenda inserts; with no
                // row the chCanc attribute gets whatever Exec_MAX_String returns.
                if (nPDV == "1") chaveCan = dbPAF1.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "2") chaveCan = dbPAF2.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "3") chaveCan = dbPAF3.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "4") chaveCan = dbPAF4.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "5") chaveCan = dbPAF5.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "6") chaveCan = dbPAF6.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "7") chaveCan = dbPAF7.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "8") chaveCan = dbPAF8.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "9") chaveCan = dbPAF9.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                if (nPDV == "10") chaveCan = dbPAF10.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSQL + "'));");
                String fc = "";
                // Trim on each piece strips the indentation, so the XML is built on one line with
                // no whitespace between elements, e.g. "   <infCFe chCanc=..." becomes "<infCFe
                // chCanc=...".
                fc += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>".Trim();
                fc += "<CFeCanc>".Trim();
                fc += ("   <infCFe chCanc=\"" + chaveCan + "\">").Trim();
                // The check runs after the key lookup: a CNPJ not exactly 14 characters or an
                // empty signature shows a dialog and returns "" before any file is written.
                if ((ACCNPJ.Length != 14 || ACSIGN.Length == 0)) {
                    MessageBox.Show("Configurar assinatura digital da AC-SAT é inválida!");
                    return "";
                }
                fc += "      <ide>".Trim();
                fc += ("         <CNPJ>"+ACCNPJ+"</CNPJ>").Trim();
                fc += ("         <signAC>" + ACSIGN + "</signAC>").Trim();
                // The cash register number is fixed at 001 whatever nPDV is.
                fc += "         <numeroCaixa>001</numeroCaixa>".Trim();
                fc += "      </ide>".Trim();	
                fc += "      <emit>".Trim();

                fc += "      </emit>".Trim();

                // CPF CNPJ + NOME - CUPOM ABERTO
                String CPF_CNPJ = "";
                String NOME_ = "";
                // Like the other lookups, an nPDV outside "1" to "10" leaves this empty table, so
                // no destination document is added.
                DataTable dt = new DataTable();
                string SQL = "SELECT ECF_ABRECUPOM.CPFCNPJ, ECF_ABRECUPOM.NOMECLIENTE FROM ECF_ABRECUPOM WHERE (((ECF_ABRECUPOM.SERIE)='CFe-SAT') AND ((ECF_ABRECUPOM.NUMEROCUPOM)='" + cupomSQL + "'));";
                if (nPDV == "1") dt = dbPAF1.Get_DS(SQL).Tables[0];
                if (nPDV == "2") dt = dbPAF2.Get_DS(SQL).Tables[0];
                if (nPDV == "3") dt = dbPAF3.Get_DS(SQL).Tables[0];
                if (nPDV == "4") dt = dbPAF4.Get_DS(SQL).Tables[0];
                if (nPDV == "5") dt = dbPAF5.Get_DS(SQL).Tables[0];
                if (nPDV == "6") dt = dbPAF6.Get_DS(SQL).Tables[0];
                if (nPDV == "7") dt = dbPAF7.Get_DS(SQL).Tables[0];
                if (nPDV == "8") dt = dbPAF8.Get_DS(SQL).Tables[0];
                if (nPDV == "9") dt = dbPAF9.Get_DS(SQL).Tables[0];
                if (nPDV == "10") dt = dbPAF10.Get_DS(SQL).Tables[0];
                if (dt.Rows.Count > 0) {
                    // Removes the mask characters, so "111.222.333-44" becomes 11 digits and a
                    // formatted CNPJ becomes 14.
                    CPF_CNPJ = dt.Rows[0]["CPFCNPJ"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
                    NOME_ = dt.Rows[0]["NOMECLIENTE"].ToString().Replace("&", "").Replace("(", "").Replace(")", "").Replace("*", "").Replace("+", "").Replace("-", "");
                }
                fc += "      <dest>".Trim();
                // Only lengths 11 (CPF) and 14 (CNPJ) produce a document; any other length leaves
                // <dest></dest> empty.
                if (CPF_CNPJ.Length == 11) fc += ("         <CPF>" + CPF_CNPJ + "</CPF>").Trim();
                if (CPF_CNPJ.Length == 14) fc += ("         <CNPJ>" + CPF_CNPJ + "</CNPJ>").Trim();
                fc += "      </dest>".Trim();
                fc += "      <total/>".Trim();
                fc += "   </infCFe>".Trim();
                fc += "</CFeCanc>".Trim();

                // Same per-coupon folder as the sale files, with a -Canc suffix instead of the
                // access key.
                string arquivoCanc = Application.StartupPath + "\\CFE\\" + Cupom + "\\PDV" + nPDV + "SAT-" + Cupom + "-Canc.XML".Trim();
                try {
                    Directory.CreateDirectory(Application.StartupPath + "\\CFE\\" + Cupom);
                } catch { }
                // Delete-then-write replaces any earlier cancellation file for this coupon.
                if (File.Exists(arquivoCanc)) {
                    File.Delete(arquivoCanc);
                }
                if (!File.Exists(arquivoCanc)) {
                    File.WriteAllText(arquivoCanc, fc, System.Text.Encoding.UTF8);
                }

                // The returned string is rebuilt from bytes in the system default encoding read
                // back as UTF-8, while the file above is written directly as UTF-8.
                byte[] bytes = Encoding.Default.GetBytes(fc);
                XMLCanc = Encoding.UTF8.GetString(bytes);
            } catch (Exception ex) {
                // Errors are only logged; XMLCanc is still "" here, so callers get an empty
                // string.
                textBox2.AppendText("Erro ao criar XML de cancelamento: " + ex.Message);
            }
            return XMLCanc;
        }
    }
} // namespace sat_ecf
