/*
 * Drives a fuel-pump controller over a serial port and records what it reports in two databases.
 * Fluxo loops forever and, unless Pausa is set, polls for one fueling per cycle, with or without
 * an RFID seller tag depending on the configuration. The reply is parsed at fixed character
 * offsets, its nozzle is mapped to a product through the Firebird MERCADORIA table, and a row is
 * appended to POSTO_COMPANYTEC in PostgreSQL; the increment command is sent only after that save
 * succeeds. The price, status, totals, clock and mode commands set Pausa while they use the port
 * and clear it at the end, so polling stops meanwhile. Each command opens the port, writes a
 * frame, waits for Conteudo to fill and closes the port again.
 */
using System;
using System.Data;

namespace PAF_Posto
{
    public class Companytec
    {
        /// <summary>
        /// Shared link used by polling, increment, price, totals and mode commands; each of them
        /// opens it, writes one frame and closes it, and Conectar clears the previous reply each
        /// time.
        /// </summary>
        Serial COMUNIC;
        public AcessoDados.ConexaoDB Dados;
        public AcessoDados.ConexaoDB DadosLocal;
        public string PortaCOM = "";
        /// <summary>
        /// Set by the command methods while they use the port; Fluxo skips polling while it is true
        /// but keeps sleeping and looping.
        /// </summary>
        public bool Pausa = false;
        /// <summary>
        /// 1 makes Fluxo call LeituraAbastecimentoIdenfi; 0 makes it call LeituraAbastecimento.
        /// </summary>
        int Rfid = 0;
        /// <summary>
        /// Builds the port name from the number, so 3 gives COM3; the port itself is opened only by
        /// each command. Only config_33 equal to 1 turns on the RFID poll.
        /// </summary>
        public Companytec(Int64 Porta, ECF_Padrao.Configuracoes configDefine)
        {
            PortaCOM = "COM" + Porta.ToString();
            COMUNIC = new Serial();
            Dados = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.PostgreSQL);
            DadosLocal = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Firebird);
            if (configDefine.config_33 == 1)
            {
                Rfid = 1;
            }
        }
        /// <summary>
        /// Never returns, so it blocks its calling thread for good. Any exception from a poll is
        /// dropped here and the next cycle tries again.
        /// </summary>
        public void Fluxo()
        {
            while (true)
            {
                if (!Pausa)
                {
                    try
                    {
                        if (Rfid == 1)
                        {
                            LeituraAbastecimentoIdenfi();
                        }
                        else
                        {
                            LeituraAbastecimento();
                        }
                    }
                    catch
                    {
                    }
                }
                // Waits 100 ms between cycles, also while paused, so a paused loop does not spin.
                System.Threading.Thread.Sleep(100);
            }
        }
        
        /// <summary>
        /// Runs one poll cycle: sends the read request, takes whatever reply has arrived, closes
        /// the port, and if the reply holds a fueling stores it and acknowledges it with
        /// LeituraIncremente. On an empty reply or "(0)" nothing is stored and nothing is
        /// acknowledged.
        /// </summary>
        public void LeituraAbastecimento()
        {
            try
            {
                COMUNIC.Conectar(PortaCOM);
                COMUNIC.EscreveNaPorta("(&A)");
                
                int vai = 0;
                // Waits at most three times 200 ms and stops as soon as the first bytes are in
                // Conteudo; with no reply resp stays empty and the cycle ends quietly.
                while (COMUNIC.Conteudo.Length == 0 && vai < 3)
                {
                    vai++;
                    System.Threading.Thread.Sleep(200);
                }

                string resp = "";
                resp = COMUNIC.Conteudo;

                // The port is closed before the database work, so LeituraIncremente can open it
                // again on the same COMUNIC.
                COMUNIC.Desconectar();

                // Any reply shorter than 47 characters throws on Substring. The inner catch
                // swallows that, and the pointer stays, so that fueling is read again next cycle.
                if ((resp != "") && (resp != "(0)"))
                {
                    bool salvo = false;
                    try
                    {
                        float valorpagar = 0;
                        float litragem = 0;
                        float precounitario = 0;
                        Double tempo = 0;
                        string Bico = "";
                        float sequencia = 0;
                        float eneran = 0;
                        float bicoMercadoria = 0;
                        // Fields sit at fixed offsets of the reply: 1-6 amount, 7-12 volume, 13-16
                        // unit price, 19-22 time, 23-24 nozzle, 33-36 sequence, 37-46 the
                        // ENCERRANTE reading; a field that fails to parse stays 0.
                        float.TryParse(resp.Substring(1, 6), out valorpagar);
                        float.TryParse(resp.Substring(7, 6), out litragem);
                        float.TryParse(resp.Substring(13, 4), out precounitario);
                        Double.TryParse(resp.Substring(19, 4), out tempo);
                        Bico = resp.Substring(23, 2);
                        float.TryParse(resp.Substring(33, 4), out sequencia);
                        float.TryParse(resp.Substring(37, 10), out eneran);
                        // The reply carries whole numbers: volume and price in thousandths,
                        // ENCERRANTE in hundredths, so 012345 becomes 12.345 and 5499 becomes
                        // 5.499.
                        litragem /= 1000;
                        precounitario /= 1000;
                        eneran /= 100;

                        // The amount read at offset 1 is replaced by volume times price rounded to
                        // two places, e.g. 12.345 × 5.499 = 67.885155, stored as 67.89.
                        valorpagar = (float)Math.Round(litragem * precounitario, 2);

                        AcessoDados.ConexaoDB DadosFireBird = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Firebird);

                        // The two-character nozzle code is matched against MERCADORIA.CODIGO_CBC,
                        // and the product code found, not the raw nozzle, goes into the BICO
                        // column.
                        bicoMercadoria = DadosFireBird.Exec_MAX_Float("SELECT MERCADORIA.CODIGO FROM MERCADORIA WHERE (((MERCADORIA.CODIGO_CBC)='" + Bico.Replace("'", "''") + "'))");

                        string Retorno = "";
                        Retorno = "";
                        // Loads the rows that have no CUPOMFISCAL yet; the table supplies the
                        // column layout for the new row, which is appended to it and written back
                        // through Set_DS.
                        DataSet dsVendas = Dados.Get_DS("SELECT VALORPAGAR, LITRAGEM, PRECOUNITARIO, TEMPO, BICO, DATAHORA, SEQUENCIA, ENCERRANTE, LINHAORIGINAL, VENDEDORid, VENDEDORNome FROM POSTO_COMPANYTEC WHERE (((CUPOMFISCAL) Is Null))");
                        DataRow linhaVendas = dsVendas.Tables[0].NewRow();
                        // Each column is set in its own try, so one failed assignment leaves that
                        // column unset without losing the rest of the row.
                        try
                        {
                            linhaVendas["VALORPAGAR"] = valorpagar.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["LITRAGEM"] = litragem.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["PRECOUNITARIO"] = precounitario.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["TEMPO"] = tempo.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["BICO"] = bicoMercadoria.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            // DATAHORA is built as the current year from this machine, then reply
                            // characters 31-32 and 25-26, a space, then characters 27-30; the
                            // reply itself gives no year.
                            linhaVendas["DATAHORA"] = System.DateTime.Today.Year.ToString().PadLeft(4, '0') + resp.Substring(31, 2).PadLeft(2, '0') + resp.Substring(25, 2).PadLeft(2, '0') + " " + resp.Substring(27, 2).PadLeft(2, '0') + resp.Substring(29, 2).PadLeft(2, '0');
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["SEQUENCIA"] = sequencia.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["ENCERRANTE"] = eneran.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["LINHAORIGINAL"] = resp.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            // The plain poll carries no seller tag, so seller id 0 and an empty
                            // name are stored.
                            linhaVendas["VENDEDORid"] = 0;
                            linhaVendas["VENDEDORNome"] = "";
                        }
                        catch
                        {
                        }

                        dsVendas.Tables[0].Rows.Add(linhaVendas);
                        Retorno = Dados.Set_DS(dsVendas.Tables[0]);
                        // Success is known only by this exact text from Set_DS; any other return
                        // shows the message and keeps salvo false.
                        salvo = Retorno == "Salvo com sucesso";
                        if (!salvo)
                        {
                            System.Windows.Forms.MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Retorno);
                        }
                        dsVendas = null;
                    }
                    catch
                    {
                    }
                    // The pointer is advanced only after the fueling is saved; otherwise it is
                    // read again.
                    try
                    {
                        if (salvo)
                            LeituraIncremente();
                    }
                    catch
                    {
                    }
                }
                
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erro na leitura: " + ex.Message + " - " + ex.Source + " - " + ex.StackTrace);
                COMUNIC.Desconectar();
            }
        }

        /// <summary>
        /// Turns a hex string into bytes, ignoring dashes: "0A-1B" becomes {0x0A, 0x1B}. With an
        /// odd count of hex digits the last one is dropped, since the length is halved by integer
        /// division; a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        public static byte[] FromHex(string hex)
        {
            hex = hex.Replace("-", "");
            byte[] raw = new byte[hex.Length / 2];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return raw;
        }

        /// <summary>
        /// Same cycle as LeituraAbastecimento, but with the request (&amp;A67), whose reply puts
        /// every field one character further along and also carries a 16-character RFID tag from
        /// offset 50, used to look up the seller in the local VENDEDOR table.
        /// </summary>
        public void LeituraAbastecimentoIdenfi()
        {
            try
            {
                COMUNIC.Conectar(PortaCOM);
                COMUNIC.EscreveNaPorta("(&A67)");
                int vai = 0;
                while (COMUNIC.Conteudo.Length == 0 && vai < 3)
                {
                    vai++;
                    System.Threading.Thread.Sleep(200);
                }
                string resp = "";
                resp = COMUNIC.Conteudo;
                COMUNIC.Desconectar();
                if ((resp != "") && (resp != "(0)"))
                {
                    bool salvo = false;
                    try
                    {
                        float valorpagar = 0;
                        float litragem = 0;
                        float precounitario = 0;
                        Double tempo = 0;
                        string Bico = "";
                        float sequencia = 0;
                        float eneran = 0;
                        float bicoMercadoria = 0;
                        string RFID = "";
                        // Offsets are those of the plain poll plus one: 2-7 amount, 8-13 volume,
                        // 14-17 unit price, 20-23 time, 24-25 nozzle, 34-37 sequence, 38-47
                        // ENCERRANTE.
                        float.TryParse(resp.Substring(2, 6), out valorpagar);
                        float.TryParse(resp.Substring(8, 6), out litragem);
                        float.TryParse(resp.Substring(14, 4), out precounitario);
                        Double.TryParse(resp.Substring(20, 4), out tempo);
                        Bico = resp.Substring(24, 2);
                        float.TryParse(resp.Substring(34, 4), out sequencia);
                        float.TryParse(resp.Substring(38, 10), out eneran);

                        int Vendedor = 0;
                        string VendedorNome = "";
                        try
                        {
                            // The tag is matched against VENDEDOR.HEXA_RFID. With no match a
                            // message is shown and the row is still stored with seller 0 and an
                            // empty name; a reply too short for the tag throws here and ends the
                            // same way.
                            RFID = resp.Substring(50, 16);
                            DataTable tabRFID = DadosLocal.Get_DS("SELECT VENDEDOR.CODIGO, VENDEDOR.NOME FROM VENDEDOR WHERE (((VENDEDOR.HEXA_RFID)='" + RFID.Replace("'", "''") + "'));").Tables[0];
                            if (tabRFID.Rows.Count > 0)
                            {
                                int.TryParse(tabRFID.Rows[0]["CODIGO"].ToString(), out Vendedor);
                                VendedorNome = tabRFID.Rows[0]["NOME"].ToString();
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Vendedor não localizado: " + RFID);
                            }
                        }
                        catch
                        {
                        }

                        litragem /= 1000;
                        precounitario /= 1000;
                        eneran /= 100;

                        valorpagar = (float)Math.Round(litragem * precounitario, 2);

                        AcessoDados.ConexaoDB DadosFireBird = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Firebird);

                        bicoMercadoria = DadosFireBird.Exec_MAX_Float("SELECT MERCADORIA.CODIGO FROM MERCADORIA WHERE (((MERCADORIA.CODIGO_CBC)='" + Bico.Replace("'", "''") + "'))");

                        string Retorno = "";
                        Retorno = "";
                        DataSet dsVendas = Dados.Get_DS("SELECT VALORPAGAR, LITRAGEM, PRECOUNITARIO, TEMPO, BICO, DATAHORA, SEQUENCIA, ENCERRANTE, LINHAORIGINAL, VENDEDORid, VENDEDORNome FROM POSTO_COMPANYTEC WHERE (((CUPOMFISCAL) Is Null))");
                        DataRow linhaVendas = dsVendas.Tables[0].NewRow();
                        try
                        {
                            linhaVendas["VALORPAGAR"] = valorpagar.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["LITRAGEM"] = litragem.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["PRECOUNITARIO"] = precounitario.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["TEMPO"] = tempo.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["BICO"] = bicoMercadoria.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            // Date and time characters sit at 26-33 here, one later than in the
                            // plain poll, and are assembled in the same order.
                            linhaVendas["DATAHORA"] = System.DateTime.Today.Year.ToString().PadLeft(4, '0') + resp.Substring(32, 2).PadLeft(2, '0') + resp.Substring(26, 2).PadLeft(2, '0') + " " + resp.Substring(28, 2).PadLeft(2, '0') + resp.Substring(30, 2).PadLeft(2, '0');
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["SEQUENCIA"] = sequencia.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["ENCERRANTE"] = eneran.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            linhaVendas["LINHAORIGINAL"] = resp.ToString();
                        }
                        catch
                        {
                        }
                        try
                        {
                            // Carries the seller found from the tag, or 0 and an empty name.
                            linhaVendas["VENDEDORid"] = Vendedor;
                            linhaVendas["VENDEDORNome"] = VendedorNome;
                        }
                        catch
                        {
                        }

                        dsVendas.Tables[0].Rows.Add(linhaVendas);
                        Retorno = Dados.Set_DS(dsVendas.Tables[0]);
                        salvo = Retorno == "Salvo com sucesso";
                        if (!salvo)
                        {
                            System.Windows.Forms.MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Retorno);
                        }
                        dsVendas = null;
                    }
                    catch
                    {
                    }
                    try
                    {
                        if (salvo)
                            LeituraIncremente();
                    }
                    catch
                    {
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erro na leitura: " + ex.Message + " - " + ex.Source + " - " + ex.StackTrace);
                COMUNIC.Desconectar();
            }
        }

        /// <summary>
        /// Sends the increment command on its own connection and reads no reply; both poll methods
        /// call it only after a save succeeded. On failure it shows a message and closes the port.
        /// </summary>
        public void LeituraIncremente()
        {
            try
            {
                COMUNIC.Conectar(PortaCOM);
                COMUNIC.EscreveNaPorta("(&I)");
                COMUNIC.Desconectar();
                // Gives the controller 200 ms after the increment before Fluxo's next cycle can
                // open the port.
                System.Threading.Thread.Sleep(200);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Erro no incremento");
                COMUNIC.Desconectar();
            }
        }

        /// <summary>
        /// Pauses polling, asks the controller for its status and shows the raw reply in a message
        /// box; nothing is stored.
        /// </summary>
        public void LeituraStatus()
        {
            Pausa = true;
            try
            {
                // Waits so a poll cycle already under way can finish and close COMUNIC before the
                // port is opened again.
                System.Threading.Thread.Sleep(500);
                // Uses its own Serial object, so COMUNIC's Conteudo is left alone; the COM port is
                // the same.
                Serial ComunicConfing = new Serial();
                ComunicConfing.Conectar(PortaCOM);
                ComunicConfing.EscreveNaPorta("(&S)");

                int vai = 0;
                // Waits up to five times 500 ms, longer than the poll does.
                while (ComunicConfing.Conteudo.Length == 0 && vai < 5)
                {
                    vai++;
                    System.Threading.Thread.Sleep(500);
                }
                if (ComunicConfing.Conteudo.Length > 0)
                {
                    System.Windows.Forms.MessageBox.Show(ComunicConfing.Conteudo);
                }
                ComunicConfing.Desconectar();
            }
            catch
            {
                Pausa = false;
            }
            // Pausa is cleared on both paths, so polling resumes even when the status read fails.
            Pausa = false;
        }

        /// <summary>
        /// Sends the unit price of each fuel product in MERCADORIA to the controller, one frame per
        /// nozzle, while polling is paused. An exception stops the remaining nozzles, and the end
        /// message is shown only when the loop ran through.
        /// </summary>
        public void MudaPreco()
        {
            Pausa = true;
            try
            {
                System.Threading.Thread.Sleep(1000);

                AcessoDados.ConexaoDB DadosFireBird = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Firebird);
                // Fuel products are those with ESPECIAL 'P' or 'POSTO', as in LeTotal and Modo;
                // CODIGO_CBC is their nozzle code.
                DataTable dsCombustivel = DadosFireBird.Get_DS("SELECT CODIGO_CBC, VALORUNITARIO FROM MERCADORIA WHERE ((ESPECIAL = 'P') OR (ESPECIAL = 'POSTO'))").Tables[0];
                foreach (DataRow linha in dsCombustivel.Rows)
                {
                    string Bico = "";
                    float Preco = 0;
                    string strPreco = "";
                    // A one-digit code is padded, so "1" becomes "01".
                    Bico = linha["CODIGO_CBC"].ToString().Trim().PadLeft(2, '0');
                    strPreco = linha["VALORUNITARIO"].ToString().Trim();
                    float.TryParse(strPreco, out Preco);
                    strPreco = "";
                    // The price goes out in thousandths with at least four digits: 5.499 becomes
                    // 5499 and 0.8 becomes 0800.
                    Preco = Preco * 1000;
                    strPreco = String.Format("{0:0000}", Preco);
                    string TxtPreco = "";
                    int soma = 0;
                    TxtPreco = "&U" + Bico + "00" + strPreco;
                    // The checksum is the sum of the character codes of the frame body, without
                    // the parentheses: "&U01005499" sums to 535, which is 0x217, and its last two
                    // hex digits 17 give the frame (&U0100549917).
                    for (int i = 0; i < TxtPreco.Length; i++)
                    {
                        soma += TxtPreco[i];
                    }
                    // X2 only sets a minimum width, so the last two digits are cut off below,
                    // which keeps the sum modulo 256.
                    string somaHex = soma.ToString("X2");

                    COMUNIC.Conectar(PortaCOM);
                    COMUNIC.EscreveNaPorta("(" + TxtPreco + somaHex.Substring(somaHex.Length - 2, 2) + ")");

                    int vai = 0;
                    // Waits up to three times 500 ms for an answer before the port is closed and
                    // the next nozzle follows.
                    while (COMUNIC.Conteudo.Length == 0 && vai < 3)
                    {
                        vai++;
                        System.Threading.Thread.Sleep(500);
                    }

                    string resp = "";
                    resp = COMUNIC.Conteudo;

                    COMUNIC.Desconectar();

                    COMUNIC.Desconectar();

                    // One second between nozzles before the next frame is sent.
                    System.Threading.Thread.Sleep(1000);
                }
                System.Windows.Forms.MessageBox.Show("Fim da atualização!!!");
            }
            catch
            {
                Pausa = false;
            }
            Pausa = false;
        }

        /// <summary>
        /// Reads the totalizer for each product in the given mode and stores it in POSTO_TOTAIS,
        /// dated today. The nozzle is MERCADORIA.CODIGO_CBC, as in MudaPreco.
        /// </summary>
        public void LeTotal(string Tipo)
        {
            Pausa = true;
            try
            {
                System.Threading.Thread.Sleep(1000);

                AcessoDados.ConexaoDB DadosFireBird = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Firebird);
                DataTable dsCombustivel = DadosFireBird.Get_DS("SELECT CODIGO_CBC FROM MERCADORIA WHERE ((ESPECIAL = 'P') OR (ESPECIAL = 'POSTO'))").Tables[0];
                foreach (DataRow linha in dsCombustivel.Rows)
                {
                    string Bico = "";
                    Bico = linha["CODIGO_CBC"].ToString().Trim().PadLeft(2, '0');

                    string TxtTotal = "";
                    int soma = 0;
                    // The totals frame is &T, the nozzle and the mode string, checked like the
                    // price frame: for nozzle "01" and mode "L" the sum is 38+84+48+49+76 = 295,
                    // which is 0x127, giving (&T01L27).
                    TxtTotal = "&T" + Bico + Tipo;
                    for (int i = 0; i < TxtTotal.Length; i++)
                    {
                        soma += TxtTotal[i];
                    }
                    string somaHex = soma.ToString("X2");

                    COMUNIC.Conectar(PortaCOM);
                    COMUNIC.EscreveNaPorta("(&T" + Bico + Tipo + somaHex.Substring(somaHex.Length - 2, 2) + ")");

                    int vai = 0;
                    while (COMUNIC.Conteudo.Length == 0 && vai < 3)
                    {
                        vai++;
                        System.Threading.Thread.Sleep(1000);
                    }

                    string resp = "";
                    resp = COMUNIC.Conteudo;

                    COMUNIC.Desconectar();

                    if ((resp != "") && (resp != "(0)"))
                    {
                        DateTime data = System.DateTime.Now.Date;
                        int BICOTOTAL = 0;
                        string MODOTOTAL = "";
                        float QUANTIDATOTAL = 0;

                        // The reply gives the mode at character 2, the nozzle number at 3-4 and
                        // the total at 5-12 in hundredths, so 00123456 is stored as 1234.56; the
                        // nozzle stored is the one the reply names.
                        MODOTOTAL = resp.Substring(2, 1);
                        int.TryParse(resp.Substring(3, 2), out BICOTOTAL);
                        float.TryParse(resp.Substring(5, 8), out QUANTIDATOTAL);
                        QUANTIDATOTAL /= 100;

                        string Retorno = "";
                        Retorno = "";
                        // The query supplies the column layout; the new row is appended and
                        // written with Set_DS, and a failed save shows a message while the loop
                        // goes on to the next nozzle.
                        DataSet dsTotal = Dados.Get_DS("SELECT DATA, BICO, MODO, QUANTIDA FROM POSTO_TOTAIS WHERE (((BICO) Is Null))");
                        DataRow linhaTotal = dsTotal.Tables[0].NewRow();
                        linhaTotal["DATA"] = data;
                        linhaTotal["BICO"] = BICOTOTAL;
                        linhaTotal["MODO"] = MODOTOTAL;
                        linhaTotal["QUANTIDA"] = QUANTIDATOTAL;
                        dsTotal.Tables[0].Rows.Add(linhaTotal);
                        Retorno = Dados.Set_DS(dsTotal.Tables[0]);
                        if (Retorno != "Salvo com sucesso")
                        {
                            System.Windows.Forms.MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Retorno);
                        }
                    }

                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch
            {
                Pausa = false;
            }
            Pausa = false;
        }

        /// <summary>
        /// Sets the controller's clock to this machine's day, hour and minute; the frame has no
        /// checksum and no reply is read.
        /// </summary>
        public void Hora()
        {
            Pausa = true;
            try
            {
                System.Threading.Thread.Sleep(1000);
                Serial ComunicConfing = new Serial();
                ComunicConfing.Conectar(PortaCOM);
                // Each part is two digits, so the 5th at 09:07 gives (&H050907).
                ComunicConfing.EscreveNaPorta("(&H" + System.DateTime.Now.Day.ToString().PadLeft(2, '0') + System.DateTime.Now.Hour.ToString().PadLeft(2, '0') + System.DateTime.Now.Minute.ToString().PadLeft(2, '0') + ")");
                System.Threading.Thread.Sleep(500);
                ComunicConfing.Desconectar();
            }
            catch
            {
                Pausa = false;
            }
            Pausa = false;
        }

        /// <summary>
        /// Sends the mode command with L to each fuel nozzle, one second apart, without reading a
        /// reply.
        /// </summary>
        public void Modo()
        {
            Pausa = true;
            try
            {
                System.Threading.Thread.Sleep(1000);

                AcessoDados.ConexaoDB DadosFireBird = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Firebird);
                DataTable dsCombustivel = DadosFireBird.Get_DS("SELECT CODIGO_CBC FROM MERCADORIA WHERE ((ESPECIAL = 'P') OR (ESPECIAL = 'POSTO'))").Tables[0];
                foreach (DataRow linha in dsCombustivel.Rows)
                {
                    string Bico = "";
                    Bico = linha["CODIGO_CBC"].ToString().Trim().PadLeft(2, '0');

                    string TxtMODO = "";
                    int soma = 0;
                    // Checked as in MudaPreco: "&M01L" sums to 38+77+48+49+76 = 288, which is
                    // 0x120, giving (&M01L20).
                    TxtMODO = "&M" + Bico + "L";
                    for (int i = 0; i < TxtMODO.Length; i++)
                    {
                        soma += TxtMODO[i];
                    }
                    string somaHex = soma.ToString("X2");

                    COMUNIC.Conectar(PortaCOM);
                    COMUNIC.EscreveNaPorta("(&M" + Bico + "L" + somaHex.Substring(somaHex.Length - 2, 2) + ")");
                    COMUNIC.Desconectar();

                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch
            {
                Pausa = false;
            }
            Pausa = false;
        }

    }
}
