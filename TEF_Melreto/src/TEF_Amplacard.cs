/*
 * Talks to an external card authorizer through files. Each public method deletes stale files,
 * writes a fixed-width request to a .TMP file, copies it into the PED folder, waits for a reply of
 * the same name in the RET folder, reads that reply by character position and shows the result in
 * modal forms. Files are named from Loja and Caixa, so each store and till pair has its own
 * request and reply slot. The constructor asks for the card number first, and VerificaCartao then
 * fills TipoVenda, Desconto, ParcelaMax and PedeSenha. Vender sends TipoVenda, ParcelaMax and
 * PedeSenha together with Itens and ValorVenda. Each method returns 1 on success and 0 otherwise,
 * and swallows any exception raised inside it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace TEF_Melreto
{
    public class TEF_Amplacard
    {
        /// <summary>
        /// Loja and Caixa are joined to name every request and reply file, so the defaults give
        /// 07295001.TMP, 07295001.PED and 07295001.RET. Sales, cancellations and item queries also
        /// send Loja in full but only the last two characters of Caixa, "01" for "001".
        /// </summary>
        public String Loja = "07295";                                                                                   //  NUMERO DA LOJA
        public String Caixa = "001";                                                                                    //  NUMERO DO CAIXA
        /// <summary>
        /// Operadora is sent only by ConsultaConveniado, left-padded with zeros to three
        /// characters, so "25" becomes "025".
        /// </summary>
        public String Operadora = "25";                                                                                 //  CODIGO DA OPERADORA
        /// <summary>
        /// Set by the constructor from the card entry form. Every request pads it on the left with
        /// zeros to 16 characters, except ConsultaConveniado, which pads it on the right with
        /// spaces to 40.
        /// </summary>
        public String CartaoN = "";                                                                                     //  NUMERO DO CARTAO WINGUEST DO CLIENTE
        
        /// <summary>
        /// Set to true by VerificaCartao when the reply holds "S" at position 183, and never set
        /// back to false in this class. Vender then asks for a password; otherwise it sends six
        /// zeros in its place.
        /// </summary>
        private Boolean PedeSenha = false;                                                                              //  SE O CLIENTE DEVERA ENVIAR A SENHA (CONFIGURADO NO WINGUEST)    
        /// <summary>
        /// Three-digit code of the sale type picked in VerificaCartao, sent left-padded with zeros
        /// in the Vender header.
        /// </summary>
        private int TipoVenda = 1;                                                                                      //  TIPO VENDA SELECIONADO
        /// <summary>
        /// Filled by VerificaCartao and stored as a fraction; none of this class's requests send
        /// it.
        /// </summary>
        public float Desconto = 0;                                                                                      //  PERCENTUAL DE DESCONTO (EX: 0,15 * 100 = 15,00%)
        /// <summary>
        /// Filled by VerificaCartao and handed to the Parcela form as its limit. The form's choice
        /// is stored in ParcelaEsc and sent by Vender as two digits.
        /// </summary>
        public int ParcelaMax = 1;                                                                                      //  QUANTIDADE MAXIMA DE PARCELAS AUTORIZADA
        public int ParcelaEsc = 1;                                                                                      //  QUANTIDADE DE PARCELAS ESCOLHIDAS PELO CLIENTE
        /// <summary>
        /// Sent by Vender in cents as twelve digits, so 12.34 becomes 1234 and is padded to
        /// "000000001234".
        /// </summary>
        public float ValorVenda = 0;                                                                                    //  VALOR TOTAL DA COMPRA
        /// <summary>
        /// Vender and CancelarVenda take a ref parameter named Cupom, which hides this field inside
        /// them, so those methods fill the caller's string and not this field.
        /// </summary>
        public String Cupom ="";                                                                                        //  CUPOM DE RETORNO

        /// <summary>
        /// The caller fills this list before calling Vender. Each entry becomes one item line of
        /// the sale request, and the number of entries goes into the header.
        /// </summary>
        public List<EspelhoItens> Itens = new List<EspelhoItens>();                                                     //  LISTA DE ITENS
        public int nItens = 0;                                                                                          //  LISTAR POSIÇÃO DOS ITENS NA PARCELA


        /// <summary>
        /// Opens the card entry form modally and keeps the number typed in CartaoN. If anything
        /// throws, the exception is swallowed and CartaoN keeps its initial value.
        /// </summary>
        public TEF_Amplacard()                                                                                         //------- Construtor (obter dados do cartão) -------------
        {
            try
            {
                EntraCartao cNum = new EntraCartao();
                cNum.ShowDialog();
                CartaoN = cNum.CartaoNum;
                cNum.Dispose();
            }
            catch
            {
            }            
        }

        /// <summary>
        /// Sends the fixed request "9002" through .STS files instead of .PED ones, and waits a
        /// shorter time. Characters 4 to 5 of the reply hold the status. "01" keeps the return
        /// value at 1. Any other code shows the reply text from position 7 on and returns 0. A
        /// reply line of five characters or fewer also returns 0.
        /// </summary>
        public int VerificaGP()                                                                                         //------- Visualiza Empresas Conveniadas -------------
        {
            int retorno = 0;
            try
            {
                // Stale files are cleared first because Aguarda_Arquivo only checks whether the
                // reply file exists. A reply left from an earlier request would otherwise be read
                // as the answer to this one.
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");                                                  // exclui arquivo temporario		
                Mata_Arquivo(@"\winguest\PED\" + Loja + Caixa + ".STS");                                              // exclui arquivo de solicitação
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".STS");                                              // exclui arquivo de resposta

                String pedido = "0000000001";
                pedido = DateTime.Today.Day.ToString() + DateTime.Today.Month.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                String StrSend = "";
                StrSend = "9002";                                                                                    //  monta a string do pedido

                // The request is written and closed in the .TMP file before it is copied into PED,
                // so the file in PED only appears once it holds the whole request. The copy
                // overwrites any file already there.
                FileStream fsSend = new FileStream(@"\winguest\" + Loja + Caixa + ".TMP", FileMode.Create);			// cria arquivo TMP do pedido
                StreamWriter swSend = new StreamWriter(fsSend);
                swSend.Write(StrSend);
                swSend.Close();
                System.IO.File.Copy(@"\winguest\" + Loja + Caixa + ".TMP", @"\winguest\PED\" + Loja + Caixa + ".STS", true);	// renomeiar o arquivo do pedido
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");

                // With 10 seconds, the wait is 3 seconds followed by up to 11 checks, one second
                // apart, about 14 seconds in all.
                retorno = Aguarda_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".STS", 10);                              // aguarda resposta da Ampla Card
                if (retorno == 1)
                {
                    StreamReader Response = new StreamReader(@"\winguest\RET\" + Loja + Caixa + ".STS");             // le o arquivo resposta
                    String strResponse = "";
                    strResponse = Response.ReadLine();
                    Response.Close();
                    if (strResponse.Length > 5)
                    {
                        if (strResponse.Substring(4, 2) != "01")																	// Verifica se houve erro
                        {
                            retorno = 0;
                            System.Windows.Forms.MessageBox.Show(strResponse.Substring(7));
                        }
                    }
                    else
                    {
                        retorno = 0;
                    }
                }
                else
                {
                    retorno = 0;
                }

                // The reply is deleted after reading so the next request on this till starts with
                // an empty slot. If an exception skips this step, the next call's opening
                // deletions remove the file.
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".STS");

            }
            catch
            {
            }
            return retorno;
        }

        /// <summary>
        /// Checks the card and lets the operator pick one of the three sale types offered in the
        /// reply. On success it sets TipoVenda, Desconto, ParcelaMax and PedeSenha for Vender and
        /// returns 1. It returns 0 for a short reply, for a status other than "01" or for a card
        /// that doesn't match, and a mismatch also shows a message.
        /// </summary>
        public int VerificaCartao()                                                                                     //------ Verificar Solicitação do Cartão --------------
        {
            int retorno = 0;
            try
            {
                Mata_Arquivo(@"\winguest\"+ Loja + Caixa + ".TMP");                                                   // exclui arquivo temporario		
                Mata_Arquivo(@"\winguest\PED\" + Loja + Caixa + ".PED");                                              // exclui arquivo de solicitação
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");                                              // exclui arquivo de resposta

                String pedido = "0000000001";
                pedido = DateTime.Today.Day.ToString() + DateTime.Today.Month.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                String StrSend = "";
                // The request is "0105" followed by the card number padded to 16 digits, 20
                // characters in all.
                StrSend = "0105" + CartaoN.PadLeft(16, '0');                                                                     //  monta a string do pedido

                FileStream fsSend = new FileStream(@"\winguest\"+ Loja + Caixa + ".TMP", FileMode.Create);			// cria arquivo TMP do pedido
                StreamWriter swSend = new StreamWriter(fsSend);
                swSend.Write(StrSend);
                swSend.Close();
                System.IO.File.Copy(@"\winguest\" + Loja + Caixa + ".TMP", @"\winguest\PED\" + Loja + Caixa + ".PED", true);	// renomeiar o arquivo do pedido
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");

                retorno = Aguarda_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET", 30);                              // aguarda resposta da Ampla Card
                if (retorno == 1)
                {
                    StreamReader Response = new StreamReader(@"\winguest\RET\" + Loja + Caixa + ".RET");             // le o arquivo resposta
                    String strResponse = "";
                    strResponse = Response.ReadLine();
                    Response.Close();
                    if (strResponse.Length > 551)
                    {
                        // The reply is read by fixed positions. Characters 4 to 19 echo the card
                        // and 20 to 21 hold the status, where "01" means the card is accepted. The
                        // length check above lets the Substring calls below reach offset 551.
                        if (strResponse.Substring(20, 2) == "01")                                                       // Verifica se o cartão confere
                        {
                            // The echo is compared with CartaoN zero-padded to 16 characters,
                            // the same form sent at 112.
                            if (CartaoN.PadLeft(16, '0') == strResponse.Substring(4, 16))
                            {
                                // The first dialog shows the company name (22 to 61), the
                                // instructions (62 to 141), the member name (143 to 182) and the
                                // password flag at 183, so the operator can confirm the card
                                // before choosing a sale type.
                                Conferencia infoCartao = new Conferencia();
                                infoCartao.Texto = "Empresa: " + strResponse.Substring(22, 40) + Environment.NewLine +
                                                   "Associado: " + strResponse.Substring(143, 40) + Environment.NewLine + 
                                                   "Pede senha: " + strResponse.Substring(183, 1) + Environment.NewLine +
                                                   Environment.NewLine + 
                                                   "Instruções de venda: " + strResponse.Substring(62, 80);
                                    infoCartao.ShowDialog();
                                    infoCartao.Dispose();

                                // The reply holds three sale-type blocks 124 characters apart,
                                // with names starting at 187, 311 and 435. Each block keeps the
                                // same layout relative to its name: the type code sits 3
                                // characters before the name, and the four-character discount
                                // follows it. After the discount come 80 characters of
                                // instructions, two digits of maximum installments and a
                                // one-character prescription flag. For the second block, 187 + 124
                                // gives 311, and 217 + 124 gives the discount at 341.
                                Selecao selVenda = new Selecao();
                                selVenda.Item1 = strResponse.Substring(187, 30)??"";
                                selVenda.Item2 = strResponse.Substring(311, 30)??"";
                                selVenda.Item3 = strResponse.Substring(435, 30)??"";
                                selVenda.ShowDialog();

                                Conferencia infoVenda = new Conferencia();
                                // A selection closed with no choice returns 0 at once. The reply
                                // file then stays in RET until the next request's opening
                                // deletions remove it.
                                if (selVenda.Retorno == "") { return 0; }
                                // The choice is matched by comparing the returned text with each
                                // 30-character name, and the three checks are independent. If two
                                // blocks share a name, the values of the later block are the ones
                                // kept. If none matches, TipoVenda, Desconto and ParcelaMax keep
                                // their earlier values.
                                if (selVenda.Retorno == strResponse.Substring(187, 30))
                                {
                                    infoVenda.Texto = "Você selecionou o tipo de venda " + strResponse.Substring(187, 30) + Environment.NewLine + 
                                                      "Percentual de desconto: " + strResponse.Substring(217, 4) + Environment.NewLine + 
                                                      "Máximo de parcelas: " + strResponse.Substring(301, 2) + Environment.NewLine + 
                                                      "Enviar receita: " + strResponse.Substring(303, 1) + Environment.NewLine + Environment.NewLine + 
                                                      "Instrução de venda: " + strResponse.Substring(221, 80);
                                    // TryParse writes 0 into the field when the text is not a
                                    // number, so a malformed field leaves 0 in place of the
                                    // earlier value.
                                    Int32.TryParse(strResponse.Substring(184, 3), out TipoVenda);
                                    Single.TryParse(strResponse.Substring(217, 4), out Desconto);
                                    Int32.TryParse(strResponse.Substring(301, 2), out ParcelaMax);
                                }
                                if (selVenda.Retorno == strResponse.Substring(311, 30)){
                                    infoVenda.Texto = "Você selecionou o tipo de venda " + strResponse.Substring(311, 30) + Environment.NewLine + 
                                                      "Percentual de desconto: " + strResponse.Substring(341, 4) + Environment.NewLine + 
                                                      "Máximo de parcelas: " + strResponse.Substring(425, 2) + Environment.NewLine + 
                                                      "Enviar receita: " + strResponse.Substring(427, 1) + Environment.NewLine + Environment.NewLine + 
                                                      "Instrução de venda: " + strResponse.Substring(345, 80);
                                    Int32.TryParse(strResponse.Substring(308, 3), out TipoVenda);
                                    Single.TryParse(strResponse.Substring(341, 4), out Desconto);
                                    Int32.TryParse(strResponse.Substring(425, 2), out ParcelaMax);
                                }
                                if (selVenda.Retorno == strResponse.Substring(435, 30)){
                                    infoVenda.Texto = "Você selecionou o tipo de venda " + strResponse.Substring(435, 30) + Environment.NewLine + 
                                                      "Percentual de desconto: " + strResponse.Substring(465, 4) + Environment.NewLine + 
                                                      "Máximo de parcelas: " + strResponse.Substring(549, 2) + Environment.NewLine + 
                                                      "Enviar receita: " + strResponse.Substring(551, 1) + Environment.NewLine + Environment.NewLine + 
                                                      "Instrução de venda: " + strResponse.Substring(469, 80);
                                    Int32.TryParse(strResponse.Substring(432, 3), out TipoVenda);
                                    Single.TryParse(strResponse.Substring(465, 4), out Desconto);
                                    Int32.TryParse(strResponse.Substring(549, 2), out ParcelaMax);
                                }
                                infoVenda.ShowDialog();
                                infoVenda.Dispose();

                                // These run after both dialogs. A discount written as a whole
                                // percentage, such as "0015", parses to 15 and becomes 0.15. A
                                // value of 1 or less is kept as it is.
                                if (strResponse.Substring(183, 1) == "S") PedeSenha = true;
                                if (Desconto > 1) Desconto = Desconto / 100 ;
                            }
                            else
                            {
                                retorno = 0;
                                System.Windows.Forms.MessageBox.Show("Cartão invalido!");
                            }
                        }
                        else
                        {
                            retorno = 0;
                        }
                    }
                    else
                    {
                        retorno = 0;
                    }
                }
                else
                {
                    retorno = 0;
                }

                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");

            }
            catch
            {
            }
            return retorno;
        }

        /// <summary>
        /// Sends the sale. It asks for the password when PedeSenha is set and opens the
        /// prescription and installment forms. It then builds a header line plus one line per entry
        /// in Itens and waits up to about 34 seconds. On approval it fills Cupom with the receipt
        /// lines, shows them with the authorization number and returns 1. A refusal shows the
        /// reply's first line and returns 0.
        /// </summary>
        public int Vender(ref String Cupom)                                                                            //------ Vender Produtos ----------------------------- 
        {
            int retorno=0;
            try 
            {
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");                                                 // exclui arquivo temporario		
                Mata_Arquivo(@"\winguest\PED\" + Loja + Caixa + ".PED");                                             // exclui arquivo de solicitação
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");                                             // exclui arquivo de resposta
                Cupom = "";

                String Senha = "000000";

                if (PedeSenha)
                {
                    TEF_Melreto.Senha senhaVenda = new TEF_Melreto.Senha();
                    senhaVenda.ShowDialog();
                    Senha = senhaVenda.Pasw;
                    senhaVenda.Dispose();
                }

                String dataEntrega = "";
                String recM = "";
                String recT = "";
                String recD = "";
                String recMed = "";
                Receita recEnviar = new Receita();
                recEnviar.ShowDialog();
                dataEntrega = recEnviar.sData;
                recM = recEnviar.ReceitaN;
                recT = recEnviar.Tipo;
                recD = recEnviar.Doc;
                recMed = recEnviar.Medico;
                // If the prescription number, document and doctor are all empty, every
                // prescription field and the delivery date are cleared. Each item line then takes
                // the branch without a date and carries only spaces in those places.
                if (recEnviar.ReceitaN.Length == 0 && recEnviar.Doc.Length == 0 && recEnviar.Medico.Length == 0) { recT = ""; dataEntrega = ""; recD = ""; recMed = ""; recM = ""; };

                Parcela qParcelas = new Parcela();
                qParcelas.ParcelaMax = ParcelaMax;
                qParcelas.ShowDialog();
                ParcelaEsc = qParcelas.ParcelaEsc;
                qParcelas.Dispose();

                String pedido = "";
                
                // The header holds, in order: "0305", Loja (5), the last two characters of Caixa,
                // the card (16), TipoVenda (3), ValorVenda in cents (12), installments (2), Cupom
                // padded with zeros to 6, 13 zeros, the item count (2) and the password, followed
                // by a line break. The amount is multiplied by 100, rounded to two places and then
                // truncated, so only whole cents are sent: 12.34 gives 1234.
                pedido = "0305" + Loja + Caixa.Substring(1,2) + CartaoN.PadLeft(16,'0') +                               // inicia geração do pedido
                            TipoVenda.ToString().PadLeft(3,'0') + Convert.ToString(Math.Truncate(Math.Round(ValorVenda * 100, 2))).PadLeft(12,'0') + ParcelaEsc.ToString().PadLeft(2, '0') + 
                            Cupom.PadLeft(6,'0') + "0000000000000" + Convert.ToString(Itens.Count).PadLeft(2,'0') + Senha + Environment.NewLine;

                // Each item becomes one line starting with "1802". The line carries the barcode
                // zero-padded to 16, the quantity to 5 and the two totals in cents to 8 each. Then
                // come the description space-padded to 40, an eight-character delivery date, the
                // prescription number (10), the type (8), the document (8) and the doctor (40).
                foreach (EspelhoItens item in Itens)                                                                    // Percorre itens do cupom
                {
                    if (dataEntrega == "")
                    {
                        pedido = pedido + "1802" + item.Barra.PadLeft(16, '0') +
                            item.Quantidade.ToString().PadLeft(5, '0') +
                            Convert.ToString(Math.Truncate(Math.Round(item.VlTotalCDesc * 100, 2))).PadLeft(8, '0') +
                            Convert.ToString(Math.Truncate(Math.Round(item.VlTotalSDesc * 100, 2))).PadLeft(8, '0') +
                            item.Descricao.PadRight(40, ' ') +
                            dataEntrega.PadRight(8, ' ') +
                            recM.PadRight(10, ' ') +
                            recT.PadRight(8, ' ') +
                            recD.PadRight(8, ' ') +
                            recMed.PadRight(40, ' ') + Environment.NewLine;
                    }
                    else
                    {
                        // The delivery date text is parsed and written as ddMMyyyy, eight digits,
                        // which matches the eight spaces used when no date was given.
                        DateTime datEntrega = DateTime.Now.Date;
                        DateTime.TryParse(dataEntrega, out datEntrega);
                        pedido = pedido + "1802" + item.Barra.PadLeft(16, '0') +
                            item.Quantidade.ToString().PadLeft(5, '0') +
                            Convert.ToString(Math.Truncate(Math.Round(item.VlTotalCDesc * 100, 2))).PadLeft(8, '0') +
                            Convert.ToString(Math.Truncate(Math.Round(item.VlTotalSDesc * 100, 2))).PadLeft(8, '0') +
                            item.Descricao.PadRight(40, ' ') +
                            string.Format("{0:ddMMyyyy}", datEntrega) +
                            recM.PadRight(10, ' ') +
                            recT.PadRight(8, ' ') +
                            recD.PadRight(8, ' ') +
                            recMed.PadRight(40, ' ') + Environment.NewLine;
                    }
                }

                FileStream fsSend = new FileStream(@"\winguest\" + Loja + Caixa + ".TMP", FileMode.Create);			// cria arquivo TMP do pedido
                StreamWriter swSend = new StreamWriter(fsSend);
                swSend.Write(pedido);
                swSend.Close();
                System.IO.File.Copy(@"\winguest\" + Loja + Caixa + ".TMP", @"\winguest\PED\" + Loja + Caixa + ".PED", true);	// renomeiar o arquivo do pedido
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");

                retorno = Aguarda_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET", 30);                             // aguarda resposta da Ampla Card
                if (retorno == 1)
                {
                    StreamReader Response = new StreamReader(@"\winguest\RET\" + Loja + Caixa + ".RET");              // le o arquivo resposta
                    String strResponse = "";
                    // Only the first line carries the status. The reader stays open so the loop
                    // below can read the receipt lines that follow.
                    strResponse = Response.ReadLine();                                                                  // le o 01 linha do cupom

                    if (strResponse.Length > 5)
                    {
                        // In a sale reply, positions 47 to 48 hold the approval status and 61 to
                        // 70 the authorization number. A line too short to reach them is shown as a
                        // refusal.
                        if (strResponse.Length > 70 && strResponse.Substring(47, 2) == "01")                            // Verifica se a venda foi aprovada
                        {
                            Conferencia nCupom = new Conferencia();
                            String nLinha = "";
                            nCupom.Texto = "CUPOM DE AUTORIZAÇÃO DE VENDA" + Environment.NewLine +
                                            "".PadRight(48, '-') + Environment.NewLine +
                                            "N. AUTORIZAÇÃO:" + strResponse.Substring(61, 10) + Environment.NewLine;
                        
                            // Each following line has its first six characters dropped, and the
                            // rest is appended to Cupom. Lines of six characters or fewer are
                            // skipped.
                            while ((nLinha = Response.ReadLine()) != null)                                              // percorre os dados do arquivo
                            {
                                if (nLinha.Length > 6) { Cupom = Cupom + nLinha.Substring(6) + Environment.NewLine; }
                            }
                            nCupom.Texto = nCupom.Texto + Cupom;
                            nCupom.ShowDialog();
                        }
                        else
                        {
                            retorno = 0;
                            // The whole first reply line is shown as the refusal text.
                            System.Windows.Forms.MessageBox.Show(strResponse);
                        }
                    }
                    else
                    {
                        retorno = 0;
                    }
                    Response.Close();
                }
                else
                {
                    retorno = 0;
                }
                
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");

            }
            catch
            { 
            }
            return retorno;
        }

        /// <summary>
        /// Cancels an earlier sale. The Autorizacao form supplies the authorization number and the
        /// amount. The request "0602" carries Loja, the last two characters of Caixa, the card, the
        /// authorization padded to 10 and the amount in cents padded to 12. The amount is rounded
        /// to the nearest cent, so 12.5 becomes "000000001250". Success needs a first line longer
        /// than 154 characters, with "01" at 47 to 48 and anything but "00" at 153 to 154; the
        /// receipt is then shown and 1 returned.
        /// </summary>
        public int CancelarVenda(ref String Cupom)                                                                      //------ Cancelar Venda -------------------------------
        {
            int retorno = 0;
            try
            {
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");                                                 // exclui arquivo temporario		
                Mata_Arquivo(@"\winguest\PED\" + Loja + Caixa + ".PED");                                             // exclui arquivo de solicitação
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");                                             // exclui arquivo de resposta
                
                String autorizacao = "";
                float vlVenda = 0;

                Autorizacao cVenda = new Autorizacao();
                cVenda.ShowDialog();
                autorizacao = cVenda.nAutorizacao;
                vlVenda = cVenda.VlVenda;
                cVenda.Dispose();

                String pedido = "0000000001";
                pedido = DateTime.Today.Day.ToString() + DateTime.Today.Month.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();

                String StrSend = "";
                StrSend = "0602" + Loja + Caixa.Substring(1,2) + CartaoN.PadLeft(16,'0') + autorizacao.PadLeft(10,'0') + Convert.ToString(Math.Round(vlVenda * 100, 0)).PadLeft(12, '0');

                FileStream fsSend = new FileStream(@"\winguest\" + Loja + Caixa + ".TMP", FileMode.Create);			// cria arquivo TMP do pedido
                StreamWriter swSend = new StreamWriter(fsSend);
                swSend.Write(StrSend);
                swSend.Close();
                System.IO.File.Copy(@"\winguest\" + Loja + Caixa + ".TMP", @"\winguest\PED\" + Loja + Caixa + ".PED", true);	// renomeiar o arquivo do pedido
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");

                retorno = Aguarda_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET", 30);
                if (retorno == 1)
                {
                    StreamReader Response = new StreamReader(@"\winguest\RET\" + Loja + Caixa + ".RET");
                    String strResponse = "";
                    strResponse = Response.ReadLine();
                    if (strResponse.Length > 154)
                    {
                        if (strResponse.Substring(47, 2) == "01" && strResponse.Substring(153,2)!="00")
                        {
                            Conferencia nCupom = new Conferencia();
                            String nLinha = "";
                            nCupom.Texto = "CUPOM DE CANCELAMENTO DE VENDA" + Environment.NewLine +
                                            "".PadRight(48, '-') + Environment.NewLine;

                            // Cupom is not cleared in this method, so the receipt lines are
                            // appended after whatever text the caller passed in.
                            while ((nLinha = Response.ReadLine()) != null)
                            {
                                if (nLinha.Length > 6) { Cupom = Cupom + nLinha.Substring(6) + Environment.NewLine; }
                            }
                            nCupom.Texto = nCupom.Texto + Cupom;
                            nCupom.ShowDialog();
                        }
                        else
                        {
                            retorno = 0;
                        }
                    }
                    else
                    {
                        retorno = 0;
                    }
                    Response.Close();
                }
                else
                {
                    retorno = 0;
                }
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");

            }
            catch
            {
            }
            return retorno;
        }
        
        /// <summary>
        /// Asks for the card balance with "0903", Loja and the card, without any till number. The
        /// reply must be longer than 38 characters with "01" at 25 to 26. The balance is then read
        /// from the twelve characters starting at 27 as cents, so "000000012345" gives 123.45.
        /// vlSaldo is set to 0 before the request, so a failed request leaves 0 in it.
        /// </summary>
        public int Saldo(ref float vlSaldo)                                                                             //------- Verificar Saldo ------------------------------
        {
            int retorno = 0;
            try
            {
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");                                                 // exclui arquivo temporario		
                Mata_Arquivo(@"\winguest\PED\" + Loja + Caixa + ".PED");                                             // exclui arquivo de solicitação
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");                                             // exclui arquivo de resposta

                vlSaldo = 0;

                String pedido = "0000000001";
                pedido = DateTime.Today.Day.ToString() + DateTime.Today.Month.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                String StrSend = "";
                StrSend = "0903" + Loja + CartaoN.PadLeft(16,'0');                                                              //  monta a string do pedido

                FileStream fsSend = new FileStream(@"\winguest\" + Loja + Caixa + ".TMP", FileMode.Create);			// cria arquivo TMP do pedido
                StreamWriter swSend = new StreamWriter(fsSend);
                swSend.Write(StrSend);
                swSend.Close();
                System.IO.File.Copy(@"\winguest\" + Loja + Caixa + ".TMP", @"\winguest\PED\" + Loja + Caixa + ".PED", true);	// renomeiar o arquivo do pedido
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");

                retorno = Aguarda_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET", 30);                              // aguarda resposta da Ampla Card
                if (retorno == 1)
                {
                    StreamReader Response = new StreamReader(@"\winguest\RET\" + Loja + Caixa + ".RET");             // le o arquivo resposta
                    String strResponse = "";
                    strResponse = Response.ReadLine();
                    if (strResponse.Length > 38)
                    {
                        if (strResponse.Substring(25, 2) == "01")
                        {
                            Single.TryParse(strResponse.Substring(27, 12), out vlSaldo);
                            vlSaldo = vlSaldo / 100;
                        }
                        else { retorno = 0; }
                    }
                    else{ retorno = 0;}

                    Response.Close();
                }
                else {retorno = 0;}
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");

            }
            catch
            {
            }
            return retorno;
        }
        
        /// <summary>
        /// Looks up items for CartaoN with the request "5301", followed by Operadora padded to
        /// three, Loja, the last two characters of Caixa and CartaoN padded on the right with
        /// spaces to 40. A first line whose characters 11 to 12 are not "00" counts as found: the
        /// remaining lines are listed in a dialog and 1 is returned. A status of "00" or a short
        /// first line returns 0.
        /// </summary>
        public int ConsultaConveniado()                                                                                 //----- Consulta Itens Conveniados --------------------
        {
            int retorno = 0;
            try
            {
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");                                                 // exclui arquivo temporario		
                Mata_Arquivo(@"\winguest\PED\" + Loja + Caixa + ".PED");                                             // exclui arquivo de solicitação
                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");                                             // exclui arquivo de resposta

                String aCodBarra = "";
                aCodBarra = CartaoN;

                String pedido = "0000000001";
                pedido = DateTime.Today.Day.ToString() + DateTime.Today.Month.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                String StrSend = "";
                StrSend = "5301" + Operadora.PadLeft(3,'0')  + Loja + Caixa.Substring(1,2) + aCodBarra.PadRight(40, ' ');                                                      //  monta a string do pedido

                FileStream fsSend = new FileStream(@"\winguest\" + Loja + Caixa + ".TMP", FileMode.Create);			// cria arquivo TMP do pedido
                StreamWriter swSend = new StreamWriter(fsSend);
                swSend.Write(StrSend);
                swSend.Close();
                System.IO.File.Copy(@"\winguest\" + Loja + Caixa + ".TMP", @"\winguest\PED\"+Loja+Caixa+".PED", true);	// renomeiar o arquivo do pedido
                Mata_Arquivo(@"\winguest\" + Loja + Caixa + ".TMP");

                retorno = Aguarda_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET", 30);                              // aguarda resposta da Ampla Card
                if (retorno == 1)
                {
                    StreamReader Response = new StreamReader(@"\winguest\RET\" + Loja + Caixa + ".RET");             // le o arquivo resposta
                    String strResponse = "";
                    strResponse = Response.ReadLine();
                    if (strResponse.Length > 10)
                    {
                        if (strResponse.Substring(11, 2) != "00")
                        {
                            Conferencia nCupom = new Conferencia();
                            String nLinha = "";
                            nCupom.Texto = "ITENS LOCALIZADOS" + Environment.NewLine +
                                            "".PadRight(48, '-') + Environment.NewLine;

                            while ((nLinha = Response.ReadLine()) != null)
                            {
                                // Each item line is read at fixed offsets up to position 100. A
                                // line too short to reach it is skipped.
                                if (nLinha.Length > 100)
                                {
                                    // Each item shows two 40-character texts starting at 4 and 44.
                                    // These are followed by the 16-character code at 84 with the
                                    // sale status character at 100, and then a separator line.
                                    nCupom.Texto = nCupom.Texto + nLinha.Substring(4, 40) + Environment.NewLine;
                                    nCupom.Texto = nCupom.Texto + nLinha.Substring(44,40) + Environment.NewLine;
                                    nCupom.Texto = nCupom.Texto + nLinha.Substring(84,16) + " - STATUS PARA VENDA " + nLinha.Substring(100, 1) + Environment.NewLine;
                                    nCupom.Texto = nCupom.Texto + "".PadRight(48, '-') + Environment.NewLine;
                                }
                            }
                            nCupom.ShowDialog();
                            nCupom.Dispose();
                        }
                        else
                        {
                            retorno = 0;
                        }
                    }
                    else
                    {
                        retorno = 0;
                    }
                    Response.Close();
                }
                else
                {
                    retorno = 0;
                }

                Mata_Arquivo(@"\winguest\RET\" + Loja + Caixa + ".RET");

            }
            catch
            {
            }
            return retorno;
        }

        /// <summary>
        /// Waits for the reply file. It sleeps 3 seconds first, then checks for the file up to
        /// segundo + 1 times, one second apart, and returns 1 as soon as the file exists. With 30
        /// that makes 31 checks, about 34 seconds in all, before 0 is returned.
        /// </summary>
        private int Aguarda_Arquivo(String path, int segundo)							                                //-------- Aguarda Resposta -------------------------
        {
            int Retorno=0;                                                                                              // 0 ERRO   1 OK
            try
            {
                Retorno = 0;
                int Contador = 0;	

                Thread.Sleep(3000);
                for (Contador = 0; Contador <= segundo; Contador++)
                {
                    if (File.Exists(path))
                    {
                        Retorno = 1;
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }
            catch
            {
            }
            return Retorno;
        }
        
        /// <summary>
        /// Deletes the file if it is present. A failed delete is swallowed, so the caller carries
        /// on as if the file were gone.
        /// </summary>
        private void Mata_Arquivo(string path)							                                                //-------- Deletar Arquivo --------------------------
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

            }
            catch
            {
            }
        }

    }

    /// <summary>
    /// Holds one sold item as the caller gives it. Vender reads all five fields to build each item
    /// line, sending both totals in cents and the description padded to 40.
    /// </summary>
    public class EspelhoItens                                                                                           //------ Classe de Espelho dos Itens vendidos ------------
    {
        public String Barra = "";
        public int Quantidade = 0;
        public float VlTotalCDesc = 0;
        public float VlTotalSDesc = 0;
        public String Descricao = "";

        public EspelhoItens(String Bar, int Qt, float VlTotDesc, float VlTotSDesc, String Desc)
        {
            try
            {
                Barra = Bar;
                Quantidade = Qt;
                VlTotalCDesc = VlTotDesc;
                VlTotalSDesc = VlTotSDesc;
                Descricao = Desc;
            }
            catch
            {

            }

        }
    }
}
