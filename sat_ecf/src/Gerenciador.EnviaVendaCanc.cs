/*
 * Sends the cancellation of a SAT coupon through the dimep library and records the result, and
 * reads the items and taxes of a SAT coupon XML into form fields. EnviaVendaCanc picks one of ten
 * PDV databases from the nPDV text and looks up the coupon's key. It then sends the cancellation
 * and writes the raw reply and the signed XML under the CFE folder. Finally it inserts a
 * SAT_CUPOMCANCELADO row and flags ECF_CANCELACUPOM, retrying each database write.
 * LerImpostoSatXML parses the XML at EnderecoXML into header, recipient and item data, fills
 * shared fields for each item before calling InserirDadosSatXML, and clears them at the end.
 */
#pragma warning disable 1591

namespace sat_ecf
{
    using System;
    using System.Data;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using AcessoDados;


    public partial class Gerenciador : System.Windows.Forms.Form
    {
        /// <summary>
        /// Always returns an empty string, so results show only in textBox2, message boxes, files
        /// and database rows. nPDV must be the text "1" to "10" to select dbPAF1 to dbPAF10; any
        /// other text matches no branch.
        /// </summary>
        string EnviaVendaCanc(string XML, string Cupom, string nPDV)
        {
            try
            {
                // Single quotes are doubled so the coupon number can sit inside the quoted SQL
                // literals here and in the UPDATE below, e.g. O'1 becomes O''1.
                string cupomSql = (Cupom ?? "").Replace("'", "''");
                string CHAVE = "";
                // The Exec_MAX_String result is the key passed to the cancellation call; if nPDV
                // matches no branch the key stays empty.
                if (nPDV == "1")
                    CHAVE = dbPAF1.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "2")
                    CHAVE = dbPAF2.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "3")
                    CHAVE = dbPAF3.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "4")
                    CHAVE = dbPAF4.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "5")
                    CHAVE = dbPAF5.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "6")
                    CHAVE = dbPAF6.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "7")
                    CHAVE = dbPAF7.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "8")
                    CHAVE = dbPAF8.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "9")
                    CHAVE = dbPAF9.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");
                if (nPDV == "10")
                    CHAVE = dbPAF10.Exec_MAX_String("SELECT SAT_CUPOMAUTORIZADO.CHAVE FROM SAT_CUPOMAUTORIZADO WHERE (((SAT_CUPOMAUTORIZADO.NUMEROCUPOM)='" + cupomSql + "'));");

                // Random.Next excludes its upper bound, so the session number falls in 1 to
                // 999999.
                Int32 iNumeroSessao = SessionRandom.Next(1, 1000000);
                IntPtr retornoEnviadoCanc = dimep.Dimep_CancelarUltimaVenda(iNumeroSessao, dimep.EncodeUtf8FromString("123456789"), dimep.EncodeUtf8FromString(CHAVE), dimep.EncodeUtf8FromString(XML)); // Envia XML de venda cancelado
                // The reply pointer is decoded from UTF-8 and split on '|', and the fields are
                // then read by position.
                string retCancSat = dimep.DecodeUtf8FromString(retornoEnviadoCanc);
                string[] vetorRetCanc = retCancSat.Split('|');
                // Fewer than six fields means the message fields are missing, so the raw reply is
                // logged whole instead.
                if (vetorRetCanc.Length < 6)
                    textBox2.AppendText("Retorno do sat canc: " + retCancSat);

                //Variaveis
                string tb_SessaoRetorno = "";
                string tb_CodigoRetorno = "";
                string tb_CODCRetorno = "";
                string tb_MsgErroRetorno = "";
                string tb_Timestamp = "";
                string tb_MensagemSefaz = "";

                //Recebe Variaveis
                try
                {
                    // Each positional read is wrapped so that a short reply leaves the field empty
                    // instead of throwing. Only the error message (index 3) and the Sefaz message
                    // (index 5) are shown or stored later.
                    tb_SessaoRetorno = vetorRetCanc[0].ToString();
                }
                catch
                {
                }

                try
                {
                    tb_CodigoRetorno = vetorRetCanc[1].ToString();
                }
                catch
                {
                }

                try
                {
                    tb_CODCRetorno = vetorRetCanc[2].ToString();
                }
                catch
                {
                }

                try
                {
                    tb_MsgErroRetorno = vetorRetCanc[3].ToString();
                }
                catch
                {
                }

                try
                {
                    tb_Timestamp = vetorRetCanc[4].ToString();
                }
                catch
                {
                }

                try
                {
                    tb_MensagemSefaz = vetorRetCanc[5].ToString();
                }
                catch
                {
                }


                // Trimming makes a reply holding only spaces count as no error, so nothing is
                // logged for it.
                tb_MsgErroRetorno = tb_MsgErroRetorno.Trim();
                //TEXTBOX2
                if (tb_MsgErroRetorno.Length > 0)
                    //TEXTBOX2
                    textBox2.AppendText("Erro no cancelamento da venda (" + Cupom + "):" + tb_MsgErroRetorno + Environment.NewLine);

                //Mensagem Sefaz
                tb_MensagemSefaz = tb_MensagemSefaz.Trim();
                if (tb_MensagemSefaz.Length > 0)
                    //TEXTBOX2
                    textBox2.AppendText("Mensagem da sefaz no cancelamento (" + Cupom + "):" + tb_MensagemSefaz + Environment.NewLine);

                //Verificar se gerou o XML Assinado
                string var_xmlAssinado = "";
                string var_chaveCFno = "";
                string var_Timestamp = "";
                string var_TotalCupom = "";
                string var_chaveNFCeQRCode = "";
                string var_CNPJdoCliente = "";

                //SESSAO DE RECUPERAÇÃO DO CUPOM RETORNO - OBRIGATORIO
                //CRIAR PASTA
                string arqSatXMLRetorno = Application.StartupPath + "\\CFE\\" + Cupom + "\\PDV" + nPDV + "SAT-" + Cupom + "-Canc-Retorno.txt".Trim();
                try
                {
                    System.IO.Directory.CreateDirectory(Application.StartupPath + "\\CFE\\" + Cupom);
                }
                catch
                {
                }

                // Deleting first and then writing replaces a reply left by an earlier attempt on
                // the same coupon.
                if (File.Exists(arqSatXMLRetorno))
                {
                    //Apaga se Existir
                    File.Delete(arqSatXMLRetorno);
                }
                if (!File.Exists(arqSatXMLRetorno))
                {
                    File.WriteAllText(arqSatXMLRetorno, retCancSat, Encoding.UTF8);
                }

                //XML ASSINADO GERADO COM SUCESSO
                if (vetorRetCanc.Length > 6)
                {
                    //RECEBE XML
                    try
                    {
                        // More than six fields is taken as success: field 6 is the signed XML in
                        // Base64 and is decoded as UTF-8. Text that is not valid Base64 leaves it
                        // empty.
                        var_xmlAssinado = Encoding.UTF8.GetString(Convert.FromBase64String(vetorRetCanc[6]));
                    }
                    catch
                    {
                    }
                    try
                    {
                        // Fields 7 to 11 hold the timestamp, key, total, client document and QR
                        // code signature. Each is read the same guarded way.
                        var_Timestamp = vetorRetCanc[7].ToString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The file paths below take Substring(3, 44) of this value, so it must be
                        // at least 47 characters long: the first three are skipped and 44 are
                        // kept. For example, ABC followed by 44 digits gives the 44 digits. A
                        // shorter value throws out to the outer catch, so no file or database step
                        // runs.
                        var_chaveCFno = vetorRetCanc[8].ToString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        var_TotalCupom = vetorRetCanc[9].ToString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        var_CNPJdoCliente = vetorRetCanc[10].ToString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        var_chaveNFCeQRCode = vetorRetCanc[11].ToString();
                    }
                    catch
                    {
                    }

                    //Cria o arquivo assinado na pasta do cupom
                    string arqSatCaminhoXModelo = Application.StartupPath + "\\CFE\\" + Cupom + "\\PDV" + nPDV + "SAT-" + var_chaveCFno.Substring(3, 44) + "-Canc-Ass.XML".Trim();
                    try
                    {
                        System.IO.Directory.CreateDirectory(Application.StartupPath + "\\CFE\\" + Cupom);
                    }
                    catch
                    {
                    }

                    //Verificar se existe e se existir Cancela ||Existe====>Deleta|Criar|Salvar
                    if (File.Exists(arqSatCaminhoXModelo))
                    {
                        //Apaga se Existir
                        File.Delete(arqSatCaminhoXModelo);
                    }
                    //Caso não exista cria e salva o arquivo
                    if (!File.Exists(arqSatCaminhoXModelo))
                    {
                        // Delete-then-write here also replaces an earlier signed file for the same
                        // key.
                        File.WriteAllText(arqSatCaminhoXModelo, var_xmlAssinado, Encoding.UTF8);
                    }

                    //Copia para a pasta CFE
                    string TESTEXMM = Application.StartupPath + "\\CFE\\PDV" + nPDV + "SAT-" + var_chaveCFno.Substring(3, 44) + "-Canc-Ass.XML".Trim();
                    try
                    {
                        // File.Copy without overwrite throws if the copy in the CFE root already
                        // exists. The empty catch keeps that existing file, and the root path is
                        // still stored in ARQ_ASSINADO.
                        System.IO.File.Copy(arqSatCaminhoXModelo, TESTEXMM);
                    }
                    catch
                    {
                    }

                    //Inserir Retorno
                    try
                    {
                        // Set_DS answers the exact text "Salvo com sucesso" on success; any other
                        // text counts as a failure.
                        string AVAL = "";
                        int Contador30 = 0;
                        // Each failure is logged. When the counter passes 100, i.e. after the
                        // 101st failed attempt, a message box is shown and the loop ends with no
                        // row saved.
                        while (AVAL != "Salvo com sucesso")
                        {
                            DataSet DSs1 = new DataSet();
                            // The query filters on NUMEROCUPOM='0' to get the table's columns into
                            // a DataSet, so that a new row can be built with them; Set_DS then
                            // writes that row.
                            string ComandoSQL = "SELECT " +
                                        "SERIE, " +
                                        "NUMEROCUPOM, " +
                                        "VLTOTAL, " +
                                        "ERRO, " +
                                        "MENSAGEM, " +
                                        "TIMEST, " +
                                        "CHAVE, " +
                                        "CPF, " +
                                        "ASSQRCODE, " +
                                        "ARQ_ASSINADO " +
                                        "FROM SAT_CUPOMCANCELADO WHERE NUMEROCUPOM ='0'";
                            // Each attempt builds a fresh DataSet, so a failed row is not carried
                            // into the next try. With no matching PDV, DSs1 has no tables, and
                            // Tables[0] throws into the catch below.
                            if (nPDV == "1")
                                DSs1 = dbPAF1.Get_DS(ComandoSQL);
                            if (nPDV == "2")
                                DSs1 = dbPAF2.Get_DS(ComandoSQL);
                            if (nPDV == "3")
                                DSs1 = dbPAF3.Get_DS(ComandoSQL);
                            if (nPDV == "4")
                                DSs1 = dbPAF4.Get_DS(ComandoSQL);
                            if (nPDV == "5")
                                DSs1 = dbPAF5.Get_DS(ComandoSQL);
                            if (nPDV == "6")
                                DSs1 = dbPAF6.Get_DS(ComandoSQL);
                            if (nPDV == "7")
                                DSs1 = dbPAF7.Get_DS(ComandoSQL);
                            if (nPDV == "8")
                                DSs1 = dbPAF8.Get_DS(ComandoSQL);
                            if (nPDV == "9")
                                DSs1 = dbPAF9.Get_DS(ComandoSQL);
                            if (nPDV == "10")
                                DSs1 = dbPAF10.Get_DS(ComandoSQL);

                            // Every column is set as text, and values whose reply field was
                            // missing go in as empty strings.
                            DataRow novalinha1 = DSs1.Tables[0].NewRow();
                            //Inserir valores na tabela de cupons cancelados
                            novalinha1["SERIE"] = "CFe-SAT";
                            novalinha1["NUMEROCUPOM"] = Cupom.ToString();
                            // The decimal point becomes a comma, e.g. 12.50 becomes 12,50.
                            novalinha1["VLTOTAL"] = var_TotalCupom.ToString().Replace(".", ",");
                            novalinha1["ERRO"] = tb_MsgErroRetorno.ToString();
                            novalinha1["MENSAGEM"] = tb_MensagemSefaz.ToString();
                            novalinha1["TIMEST"] = var_Timestamp.ToString();
                            novalinha1["CHAVE"] = var_chaveCFno.ToString();
                            novalinha1["CPF"] = var_CNPJdoCliente.ToString();
                            novalinha1["ASSQRCODE"] = var_chaveNFCeQRCode.ToString();
                            // Stores the path of the copy in the CFE root, not the file in the
                            // coupon folder.
                            novalinha1["ARQ_ASSINADO"] = TESTEXMM;
                            //Inserir Dados
                            DSs1.Tables[0].Rows.Add(novalinha1);
                            if (nPDV == "1")
                                AVAL = dbPAF1.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "2")
                                AVAL = dbPAF2.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "3")
                                AVAL = dbPAF3.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "4")
                                AVAL = dbPAF4.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "5")
                                AVAL = dbPAF5.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "6")
                                AVAL = dbPAF6.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "7")
                                AVAL = dbPAF7.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "8")
                                AVAL = dbPAF8.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "9")
                                AVAL = dbPAF9.Set_DS(DSs1.Tables[0]);
                            if (nPDV == "10")
                                AVAL = dbPAF10.Set_DS(DSs1.Tables[0]);

                            Contador30++;
                            if (AVAL != "Salvo com sucesso")
                            {
                                //TEXTBOX2
                                textBox2.AppendText("Não foi possivel salvar o cancelamento do SAT do cupom: " + Cupom.ToString() + " Erro: " + AVAL + Environment.NewLine);
                                if (Contador30 > 100)
                                {
                                    MessageBox.Show("Não foi possivel salvar o cancelamento do SAT do cupom: " + Cupom + " Motivo: " + AVAL);
                                    break;
                                }

                            }
                        }
                    }
                    catch (Exception evq)
                    {
                        // An exception here ends the insert retries, but the flagging step below
                        // still runs.
                        MessageBox.Show("Não foi possivel salvar retorno do cancelamento SAT do cupom: " + Cupom + " Erro: " + evq.Message);
                    }

                    //MARCA CUPOM COMO CANCELADO NA PRINCIPAL
                    try
                    {
                        string AVAL = "";
                        int Contador30 = 0;
                        // Same retry pattern with "OK" as success. The flag is set only after the
                        // cancelled-coupon step has finished or given up; then the coupon's items
                        // are flagged cancelled on its PDV.
                        while (AVAL != "OK")
                        {
                            // Sets the SAT flag on the coupon's CFe-SAT row; Exec_SQL reports
                            // success as "OK".
                            string ComandoSQL = "UPDATE ECF_CANCELACUPOM SET ECF_CANCELACUPOM.SAT=Yes WHERE (((ECF_CANCELACUPOM.SERIE)='CFe-SAT') AND ((ECF_CANCELACUPOM.NUMEROCUPOM)='" + cupomSql + "'));";
                            if (nPDV == "1")
                                AVAL = dbPAF1.Exec_SQL(ComandoSQL);
                            if (nPDV == "2")
                                AVAL = dbPAF2.Exec_SQL(ComandoSQL);
                            if (nPDV == "3")
                                AVAL = dbPAF3.Exec_SQL(ComandoSQL);
                            if (nPDV == "4")
                                AVAL = dbPAF4.Exec_SQL(ComandoSQL);
                            if (nPDV == "5")
                                AVAL = dbPAF5.Exec_SQL(ComandoSQL);
                            if (nPDV == "6")
                                AVAL = dbPAF6.Exec_SQL(ComandoSQL);
                            if (nPDV == "7")
                                AVAL = dbPAF7.Exec_SQL(ComandoSQL);
                            if (nPDV == "8")
                                AVAL = dbPAF8.Exec_SQL(ComandoSQL);
                            if (nPDV == "9")
                                AVAL = dbPAF9.Exec_SQL(ComandoSQL);
                            if (nPDV == "10")
                                AVAL = dbPAF10.Exec_SQL(ComandoSQL);

                            Contador30++;
                            if (AVAL != "OK")
                            {
                                //TEXTBOX2
                                textBox2.AppendText("Não foi possivel atualizar o cancelamento do SAT: " + Cupom.ToString() + " erro: " + AVAL + Environment.NewLine);
                                if (Contador30 > 100)
                                {
                                    MessageBox.Show("Não foi possivel atualizar o cancelamento do SAT: " + Cupom.ToString() + " motivo: " + AVAL);
                                    break;
                                }

                            }
                        }
                        // Runs even after the flag update gave up following 101 failed attempts.
                        AtualizaSatItemCancelado(Cupom, nPDV);
                    }
                    catch (Exception eeddv)
                    {
                        MessageBox.Show("Erro ao marcar o cancelamento do Cupom: " + eeddv.Message);
                    }
                }
            }
            catch (Exception eeddvd)
            {
                // Catches failures of the key lookup, the device call, the reply file writes or
                // the key Substring. No newline is added, so the next log entry continues on the
                // same line.
                textBox2.AppendText("Erro ao enviar cancelamento: " + eeddvd.Message);
            }
            return "";
        }

        /// <summary>
        /// Reads the file named by the form field EnderecoXML and does nothing when that file does
        /// not exist. numeroCupom becomes NumeroCFe, and numeroPDV is passed to InserirDadosSatXML
        /// for each item.
        /// </summary>
        private void LerImpostoSatXML(string endereco, string numeroPDV, string numeroCupom)
        {
            if (File.Exists(EnderecoXML))
            {
                try
                {
                    //ler cupom
                    DataSet DSSatC = new DataSet();
                    InSatPrincipal InteirCup = new InSatPrincipal();
                    // The first row of the first table holds the coupon header. An empty table
                    // throws at Rows[0], and the header fields keep their earlier values.
                    DSSatC = InteirCup.GeraDsSatPrincipal(EnderecoXML);
                    try
                    {
                        DataRow SatCup = DSSatC.Tables[0].Rows[0];
                        //Descobre Equipamaneto SAT relacionado
                        EquipamentoSAT = DSSatC.Tables[0].Rows[0]["nserieSAT"].ToString();
                        //Numero da NF-e-SAT
                        NumeroCFe = numeroCupom;
                        //DataRecuperada
                        DataRecuperada = DSSatC.Tables[0].Rows[0]["dEmi"].ToString();
                        // dEmi is read as YYYYMMDD and rebuilt as DD/MM/YYYY. A value shorter than
                        // eight characters throws here, and DataMontada is not set.
                        Dia = DataRecuperada.Substring(6, 2);
                        Mes = DataRecuperada.Substring(4, 2);
                        Ano = DataRecuperada.Substring(0, 4);
                        DataMontada = Dia + "/" + Mes + "/" + Ano;

                    }
                    catch
                    {
                    }

                    //ler cpf
                    DataSet DSSatDest = new DataSet();
                    InSatDestinatario InteirDest = new InSatDestinatario();
                    DSSatDest = InteirDest.GeraDsSatDestinatario(EnderecoXML);
                    try
                    {
                        DataRow SatDest = DSSatDest.Tables[0].Rows[0];
                        // When there is no recipient row, CPF keeps its earlier value.
                        CPF = DSSatDest.Tables[0].Rows[0]["CPF"].ToString();
                    }
                    catch
                    {
                    }

                    //Produtos|||||||||||||||||||||||||||||||
                    DataSet DSs5 = new DataSet();
                    InSatProdutos IntProd2 = new InSatProdutos();
                    DSs5 = IntProd2.GeraDsSAT(EnderecoXML);

                    try
                    {
                        // Reading Rows[0] first makes an empty product table throw into the catch,
                        // so no item is inserted.
                        DataRow linha1 = DSs5.Tables[0].Rows[0];
                        foreach (DataRow row in DSs5.Tables[0].Rows)
                        {
                            CodItem = row["cProd"].ToString();
                            DescricaoItem = row["xProd"].ToString();
                            CFOPItem = row["CFOP"].ToString();
                            // Quantities and money values switch the decimal point to a comma to
                            // match the other values handed on.
                            QntItem = row["qCom"].ToString().Replace(".", ",");
                            TItem = row["vItem"].ToString().Replace(".", ",");
                            NCMItem = row["NCM"].ToString();
                            //Variaveis Imposto
                            CSTICMSItem = row["CSTICMS"].ToString();
                            // The ICMS base is taken from vItem, the item total; an item with no
                            // ICMS rate gets a base of "0" below.
                            VlBCICMSItem = row["vItem"].ToString().Replace(".", ","); ;
                            AliqICMSItem = row["pICMS"].ToString().Replace(".", ",");
                            VlICMSItem = row["VLICMS"].ToString().Replace(".", ",");
                            CSTPISItem = row["CSTPIS"].ToString();
                            VlPISItem = row["VLPIS"].ToString().Replace(".", ",");

                            //Monta Aliquota PIS
                            Double ValorPIS = 0;
                            // The rate is parsed in the current culture after the point becomes a
                            // comma, then scaled by 100. For example, 0.0165 becomes 1,65 where
                            // comma is the decimal separator. Empty or unparseable text gives 0.
                            double.TryParse(row["pPIS"].ToString().Replace(".", ","), out ValorPIS);
                            if (ValorPIS > 0)
                                ValorPIS = ValorPIS * 100;
                            AliqPISItem = ValorPIS.ToString();
                            VLPISSTItem = row["VLPISST"].ToString().Replace(".", ",");

                            CSTCOFINSItem = row["CSTCOFINS"].ToString();
                            VlCOFINSItem = row["VLCOFINS"].ToString().Replace(".", ",");
                            //Monta Aliquota COFINS
                            Double ValorCOFINS = 0;
                            double.TryParse(row["pCOFINS"].ToString().Replace(".", ","), out ValorCOFINS);
                            if (ValorCOFINS > 0)
                                ValorCOFINS = ValorCOFINS * 100;
                            AliqCOFINSItem = ValorCOFINS.ToString();
                            VLCOFINSSTItem = row["VLCOFINSST"].ToString().Replace(".", ",");

                            VLDESCONTOItem = row["VLDESCONTO"].ToString().Replace(".", ",");

                            VLBCPISItem = row["vBCPIS"].ToString().Replace(".", ",");
                            VLBCCOFINSItem = row["vBCCOFINS"].ToString().Replace(".", ",");

                            // Every empty text is replaced by "0", so the insert step gets a
                            // number for each value.
                            if (VlBCICMSItem == "") { VlBCICMSItem = "0"; }
                            if (AliqICMSItem == "") { AliqICMSItem = "0"; VlBCICMSItem = "0"; }
                            if (VlICMSItem == "") { VlICMSItem = "0"; }
                            if (VlPISItem == "") { VlPISItem = "0"; }
                            if (AliqPISItem == "") { AliqPISItem = "0"; }
                            if (VLPISSTItem == "") { VLPISSTItem = "0"; }
                            if (VlCOFINSItem == "") { VlCOFINSItem = "0"; }
                            if (AliqCOFINSItem == "") { AliqCOFINSItem = "0"; }
                            if (VLCOFINSSTItem == "") { VLCOFINSSTItem = "0"; }
                            if (VLDESCONTOItem == "") { VLDESCONTOItem = "0"; }

                            if (VLBCPISItem == "") { VLBCPISItem = "0"; }
                            if (VLBCCOFINSItem == "") { VLBCCOFINSItem = "0"; }

                            // InserirDadosSatXML receives only numeroPDV, so this item's values
                            // are in the form fields set above when it runs. The call must stay
                            // after them.
                            InserirDadosSatXML(numeroPDV);
                        }
                    }
                    catch
                    {
                    }

                }
                catch
                {
                }
                // Clears the item fields once the file is processed, also when reading failed, but
                // only when the file existed.
                limpaVariavelProduto();
            }
        }
    }
}

#pragma warning restore 1591
