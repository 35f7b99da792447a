/*
 * Builds a dialog that lists the promotions whose condition and benefit quantities are met by the
 * non-cancelled items of the parent form's current receipt. The operator ticks some of them, and
 * on confirmation per-item discounts are written back to those sale items. The constructor fills
 * the grid through AlimentaDataGridView, which also records the matching sale items as
 * ProdutoPromocao entries in produtosPromocao. Ticking or unticking a row keeps promoSelecionadas
 * in step and hides rows whose payment text fits none of the ticked ones. BtnConfirmar_Click
 * zeroes earlier discounts and sends each ticked row, by its type text, through AplicaPromocao to
 * one Promocao* calculator; each calculator ends in SalvarDescontos, which splits the amount over
 * the items and updates their rows. The handler then narrows the parent's payment combo box to the
 * payments the ticked promotions share, and closing reports OK only after a confirm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AcessoDados;

namespace PAF_ECF.Scanntech
{
    public class SelectPromocao : Form
    {
        /// <summary>
        /// Parent form; it supplies the receipt number, the earlier selection, the payment combo
        /// box and the receipt printing used here.
        /// </summary>
        private readonly PAF formPai;
        /// <summary>
        /// Single connection used for every query and update in the dialog.
        /// </summary>
        private readonly ConexaoDB Dados = new ConexaoDB(TipoDB.Firebird);

        /// <summary>
        /// Ticked grid rows; a row is matched to a promotion by its code in cell 1, never by row
        /// identity. The list is replaced by the parent's list when the grid loads and handed back
        /// on confirm.
        /// </summary>
        List<DataGridViewRow> promoSelecionadas = new List<DataGridViewRow>();
        /// <summary>
        /// Filled by SomarSQL while the grid loads, with one entry per sale item and promotion
        /// pair, and never cleared. The calculators read it, and their discount and quantity
        /// changes are made on these same objects.
        /// </summary>
        private readonly List<ProdutoPromocao> produtosPromocao = new List<ProdutoPromocao>();
        /// <summary>
        /// Set only by a confirm; Form_FormClosing turns it into the dialog result.
        /// </summary>
        bool confirmado = false;
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first because AlimentaDataGridView adds rows to the grid.
        /// formPai must be set before that call because the loading queries read its receipt
        /// number.
        /// </summary>
        public SelectPromocao(PAF formPai)
        {
            InitializeComponent();
            this.formPai = formPai;
            AlimentaDataGridView();
        }

        private string GetValorTotal()
        {
            double vlTotal = 0;
            foreach (DataRow row in Dados.Get_DS("SELECT VLTOTALITEM, VLDESCONTO FROM ECF_VENDEITEM " +
                $"WHERE NUMEROCUPOM = {Literal(formPai.GetNumeroCupom())} AND CANCELADO = false;").Tables[0].Rows)
            {
                vlTotal += double.Parse(row[0].ToString());
                vlTotal -= double.Parse(row[1].ToString());
            }
            return $"{vlTotal:0.00}";
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles any quote inside it, so A'B becomes 'A''B'. A
        /// null value gives '' because Convert.ToString returns an empty string for null.
        /// </summary>
        private static string Literal(object valor)
        {
            return "'" + Convert.ToString(valor).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Runs three reads up front: all promotions, their items joined with their payments, and
        /// the receipt's live sale items. For each promotion it gathers the promotion's distinct
        /// item barcodes and payment text. It adds a grid row only when the sale meets both minimum
        /// quantities, ticked if the earlier selection holds the same code.
        /// </summary>
        private void AlimentaDataGridView()
        {
            DataRowCollection promocoes = Dados.Get_DS("SELECT Codigo, TipoProm, Descricao, QuantidadeCondicao, QuantidadeBeneficio FROM SCANNTECH_PROMOCOES").Tables[0].Rows;
            // The right join keeps promotions that have no items, with null item columns, so such
            // rows match no promotion code below. The left join repeats each item row once per
            // payment of its promotion, which is why both payments and barcodes are de-duplicated
            // in the loop.
            DataRowCollection produtosPromo = Dados.Get_DS("SELECT SCANNTECH_PROMOCOES_ITENS.CodigoBarras, " +
                "SCANNTECH_PROMOCOES_ITENS.Tipo, SCANNTECH_PROMOCOES_PAGAMENTO.CodigoTipoPagamento, " +
                "SCANNTECH_PROMOCOES_PAGAMENTO.DescricaoPagamento, SCANNTECH_PROMOCOES_ITENS.CodigoPromocao " +
                "FROM (SCANNTECH_PROMOCOES_ITENS RIGHT JOIN SCANNTECH_PROMOCOES ON " +
                "SCANNTECH_PROMOCOES_ITENS.CodigoPromocao = SCANNTECH_PROMOCOES.Codigo) LEFT JOIN SCANNTECH_PROMOCOES_PAGAMENTO " +
                "ON SCANNTECH_PROMOCOES_ITENS.CodigoPromocao = SCANNTECH_PROMOCOES_PAGAMENTO.CodigoPromocao").Tables[0].Rows;
            // Reused across promotions and cleared at the top of each pass.
            List<DataRow> itensPromoAtual = new List<DataRow>();
            // Column order used by SomarSQL: 0 code, 1 quantity, 2 line total, 3 item order.
            DataRowCollection itensVenda = Dados.Get_DS($"SELECT CODIGOITEM, QUANTIDADEITEM, VLTOTALITEM, ITEMORDEM FROM ECF_VENDEITEM WHERE " +
                $"NUMEROCUPOM = {Literal(formPai.GetNumeroCupom())} AND CANCELADO = false").Tables[0].Rows;


            // The earlier selection decides which listed promotions start ticked.
            promoSelecionadas = formPai.GetPromoSelecionadas();

            foreach (DataRow promocao in promocoes)
            {
                itensPromoAtual.Clear();
                string pagamentos = "";
                foreach (DataRow row in produtosPromo)
                {
                    // Column 4 is the item's promotion code; it is compared as text with the
                    // promotion's Codigo.
                    if (row[4].ToString().Equals(promocao[0].ToString()))
                    {
                        // Payments are built as "code: description" joined by ", ". The same pair
                        // repeats for each item of the promotion, so a pair already present is
                        // skipped. A promotion with no payment rows keeps an empty text.
                        if (!(row[2] is DBNull) && !pagamentos.Contains($"{row[2]}: {row[3]}"))
                        {
                            // A separator goes in only between pairs, so the text has no leading
                            // comma.
                            if (!string.IsNullOrEmpty(pagamentos) && !pagamentos.EndsWith(", "))
                                pagamentos += ", ";
                            pagamentos += $"{row[2]}: {row[3]}";
                        }
                        // Keeps the first row seen for each barcode. That row's Tipo (column 1)
                        // decides whether the barcode counts as a condition or a benefit item.
                        if (itensPromoAtual.FindAll(x => x[0].ToString().Equals(row[0].ToString())).Count == 0)
                            itensPromoAtual.Add(row);
                    }
                }
                // Besides returning the quantities, both calls add the matched items to
                // produtosPromocao, including items of promotions that end up not listed.
                var qntCondicao = SomarSQL("Condicao", itensVenda, itensPromoAtual, promocao);
                var qntBeneficio = SomarSQL("Beneficio", itensVenda, itensPromoAtual, promocao);

                // Example: with QuantidadeCondicao 3 and QuantidadeBeneficio 0, three units of
                // condition items are enough to list the promotion.
                if (qntCondicao >= (int)promocao[3] && qntBeneficio >= (int)promocao[4])
                {
                    if (promoSelecionadas.Count > 0)
                    {
                        bool adicionado = false;
                        foreach (DataGridViewRow row in promoSelecionadas)
                        {
                            if (promocao[0].ToString() == row.Cells[1].Value.ToString())
                            {
                                // Cell order used everywhere: 0 tick, 1 code, 2 type, 3
                                // description, 4 payment text.
                                dataGridView.Rows.Add(true, promocao[0].ToString(), promocao[1].ToString(), promocao[2].ToString(), pagamentos.ToString());
                                adicionado = true;
                                break;
                            }
                        }
                        if (!adicionado) //se não achou a promo pelo cógigo, adiciona desmarcada
                        {
                            dataGridView.Rows.Add(false, promocao[0].ToString(), promocao[1].ToString(), promocao[2].ToString(), pagamentos.ToString());
                        }
                    }
                    else //se a lista de promoções selecionadas estiver vazia, adiciona desmarcada
                    {
                        dataGridView.Rows.Add(false, promocao[0].ToString(), promocao[1].ToString(), promocao[2].ToString(), pagamentos.ToString());
                    }
                }
            }
            // An earlier selection that the sale no longer meets is not listed, so it is dropped.
            promoSelecionadas.RemoveAll(p => !dataGridView.Rows.Cast<DataGridViewRow>().Any(r => r.Cells[1].Value.ToString() == p.Cells[1].Value.ToString()));
            // Reapplies the payment filter of every kept selection, so the grid opens filtered as
            // if those rows had just been ticked.
            foreach (DataGridViewRow row in promoSelecionadas)
            {
                HideRows(row.Cells[4].Value.ToString());
            }
        }

        /// <summary>
        /// For each sale line whose code equals a promotion barcode of the requested type, records
        /// a ProdutoPromocao and adds the line's quantity. The recorded quantity is truncated to an
        /// int, while the returned sum keeps the fraction: 1.5 is recorded as 1 and summed as 1.5.
        /// Constructor arguments are parsed before Add, so a line whose values fail to parse is
        /// left out of both the list and the sum.
        /// </summary>
        private double SomarSQL(string tipo, DataRowCollection itensVenda, List<DataRow> itensPromoAtual, DataRow promocao)
        {
            double qnt = 0;
            foreach (DataRow itemPromo in itensVenda)
            {
                foreach (DataRow row in itensPromoAtual)
                {
                    if (itemPromo[0].ToString().Equals(row[0].ToString()) && row[1].ToString().Equals(tipo))
                    {
                        try
                        {
                            produtosPromocao.Add(new ProdutoPromocao(promocao[0].ToString(), itemPromo[0].ToString(), tipo,
                                (int)decimal.Parse(itemPromo[1].ToString()), double.Parse(itemPromo[2].ToString()), int.Parse(itemPromo[3].ToString())));
                            qnt += double.Parse(itemPromo[1].ToString());
                        }
                        catch { }
                    }
                }
            }
            return qnt;
        }

        /// <summary>
        /// Writing the cell value raises CellValueChanged, so a double click updates
        /// promoSelecionadas and row visibility the same way as a checkbox click.
        /// </summary>
        private void DataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // The checkbox column's TrueValue and FalseValue are the strings "true" and "false",
            // but rows added ticked and Mono's clicks hold bool, so the tick is read as a bool.
            if (Convert.ToBoolean(dataGridView.Rows[e.RowIndex].Cells[0].Value))
            {
                // The strings "false" and "true" match the column's FalseValue and TrueValue, and
                // Convert.ToBoolean reads them back.
                dataGridView.Rows[e.RowIndex].Cells[0].Value = "false";
            }
            else
            {
                dataGridView.Rows[e.RowIndex].Cells[0].Value = "true";
            }
        }

        private void DataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Without the commit, a clicked checkbox stays in edit state, and CellValueChanged,
            // which maintains the selection, would not run until the cell is left.
            dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit); //Confirma imediatamente a mudança de valor na célula
        }

        /// <summary>
        /// Hides visible rows only; it never shows a row again, which is why unticking first makes
        /// every row visible. A row stays visible when its payment text contains any trimmed part
        /// of the given text, when its own text is empty, or when it is ticked. Example: given "9:
        /// x, 10: y", a row with "10: y" stays and a row with only "11: z" is hidden. An empty
        /// argument splits into one empty part, which every text contains, so nothing is hidden.
        /// </summary>
        private void HideRows(string pagamentos)
        {
            //esconde as linhas que não condizem com os itens marcados

            string[] listaPagamentos = pagamentos.Split(',');
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                // Rows already hidden by an earlier selection are left as they are.
                if (row.Visible)
                {
                    bool temPagamento = false;
                    foreach(string pagamento in listaPagamentos)
                    {
                        if ((row.Cells[4].Value.ToString().Contains(pagamento.Trim()) || string.IsNullOrEmpty(row.Cells[4].Value.ToString())) 
                            || Convert.ToBoolean(row.Cells[0].Value)) //Se ela já tiver sido marcada, deve ficar visivel tbm
                        {
                            temPagamento = true;
                            break;
                        }
                    }

                    if (!temPagamento) 
                        row.Visible = false;
                }
            }
        }

        /// <summary>
        /// Reacts only to the tick column, and only for rows whose payment cell holds a value.
        /// </summary>
        private void DataGridView_OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 && dataGridView.Rows[e.RowIndex].Cells[4].Value != null) //A coluna do CheckBox (índice 0) foi alterada?
            {
                if (Convert.ToBoolean(dataGridView.Rows[e.RowIndex].Cells[0].Value)) //Essa linha foi marcada para ser selecionada?
                {
                    // Ticking narrows the grid further by the new row's payments, on top of any
                    // filters already applied.
                    promoSelecionadas.Add(dataGridView.Rows[e.RowIndex]);
                    HideRows(dataGridView.Rows[e.RowIndex].Cells[4].Value.ToString());
                }
                else //Se esta linha já estiver selecionada foi, com certeza, desmarcada
                {
                    // Unticking removes by promotion code, then rebuilds visibility from scratch,
                    // because HideRows cannot undo its own hiding.
                    promoSelecionadas.RemoveAll(x => x.Cells[1].Value.ToString().Equals(dataGridView.Rows[e.RowIndex].Cells[1].Value.ToString()));
                    foreach (DataGridViewRow row in dataGridView.Rows)
                        row.Visible = true;
                    foreach (DataGridViewRow row in promoSelecionadas)
                    {
                        HideRows(row.Cells[4].Value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes the discount of every sale line whose code appears in produtosPromocao, so
        /// confirming starts from no discount. It then applies the ticked promotions, prints the
        /// new total, restricts the payment choices, and closes.
        /// </summary>
        private void BtnConfirmar_Click(object sender, EventArgs e)
        {
            //Limpa descontos feitos anteriormente
            foreach (ProdutoPromocao produto in produtosPromocao)
            {
                // Matches on code and receipt only, so every line of that product on the receipt
                // is reset, whatever its item order.
                Dados.Exec_SQL($"UPDATE ECF_VENDEITEM SET VLDESCONTO = {0.00} " +
                               $"WHERE CODIGOITEM = {Literal(produto.Codigo)} AND NUMEROCUPOM = {Literal(formPai.GetNumeroCupom())};");
            }

            // With nothing ticked, no discount is applied and no receipt text is printed, but the
            // reset above still takes effect.
            if (promoSelecionadas.Count > 0) //a aplicação das promoes será feita somente se alguma tiver sido selecionada
            {
                // Saved back to the parent so that reopening the dialog restores these ticks.
                formPai.SetPromoSelecionadas(promoSelecionadas); //Salva as linhas selecionadas

                foreach (DataGridViewRow row in promoSelecionadas) //Loop de aplicação de promoções
                {
                    // Cell 2 holds the promotion's TipoProm text; a type not listed here gets no
                    // discount.
                    switch (row.Cells[2].Value.ToString())
                    {
                        case "LLEVA_PAGA":
                            AplicaPromocao(row.Cells[1].Value.ToString(), PromocaoLlevaPaga);
                            break;
                        case "DESCUENTO_VARIABLE":
                            AplicaPromocao(row.Cells[1].Value.ToString(), PromocaoDescuentoVariable);
                            break;
                        case "PRECIO_FIJO":
                            AplicaPromocao(row.Cells[1].Value.ToString(), PromocaoPrecioFijo);
                            break;
                        case "DESCUENTO_FIJO":
                            AplicaPromocao(row.Cells[1].Value.ToString(), PromocaoDescuentoFijo);
                            break;
                        case "ADICIONAL_REGALO":
                            AplicaPromocao(row.Cells[1].Value.ToString(), PromocaoAdicionalRegalo);
                            break;
                        case "ADICIONAL_DESCUENTO":
                            AplicaPromocao(row.Cells[1].Value.ToString(), PromocaoAdicionalDescuento);
                            break;
                    }
                }
                // The total is read only after every calculator has written its discounts.
                formPai.EscreveCupom($"{"".PadLeft(48, '-')}" + Environment.NewLine +
                                     $"PROMOÇÕES SCANNTECH APLICADAS!" + Environment.NewLine +
                                     $"NOVO TOTAL:  R${GetValorTotal()}" + Environment.NewLine +
                                     $"{"".PadLeft(48, '-')}" + Environment.NewLine);
            }
            
            // Set even when nothing is ticked, so the dialog still returns OK.
            confirmado = true;


            // Intersects the payment lists of the ticked rows. Example: "9: x, 10: y" and "10: y"
            // leave only "10: y". When the running list is empty, the next row starts it again
            // from its own list. A first row with empty payment text contributes a single empty
            // entry.
            List<string> pagamnetos = new List<string>();
            foreach (DataGridViewRow row in promoSelecionadas)
            {
                if (pagamnetos.Count == 0)
                {
                    foreach (string s in row.Cells[4].Value.ToString().Replace(", ", ",").Split(','))
                    {
                        pagamnetos.Add(s);
                    }
                }
                else
                {
                    pagamnetos = pagamnetos.Intersect(row.Cells[4].Value.ToString().Replace(", ", ",").Split(',')).ToList();
                }
            }

            // Walks backwards so RemoveAt does not skip the entry that follows a removed one. The
            // code is the first two characters without the colon, so "9: x" gives "9" and "10: y"
            // gives "10". Codes outside the switch, and the empty entry, are removed.
            for (int i = pagamnetos.Count - 1;  i >= 0;  i--)
            {
                switch ((pagamnetos[i].Length < 2 ? pagamnetos[i] : pagamnetos[i].Substring(0, 2)).Replace(":", "").Trim())
                {
                    case "9":
                        pagamnetos[i] = "Dinheiro";
                        break;
                    case "10":
                        pagamnetos[i] = "Cartão de Crédito";
                        break;
                    case "11":
                        pagamnetos[i] = "Cheque";
                        break;
                    case "12":
                        pagamnetos[i] = "Outros";
                        break;
                    case "13":
                        pagamnetos[i] = "Cartão de Débito";
                        break;
                    default:
                        pagamnetos.RemoveAt(i);
                        break;
                }
            }


            // With no shared payment left, the combo box is rebound to every payment method
            // ordered by INDICE. DataSource is set to null first because WinForms does not allow
            // Items to be cleared while a data source is bound.
            if (pagamnetos.Count == 0)
            {
                ComboBox box = formPai.GetComboBoxPagamentos();
                box.DataSource = null;
                box.Items.Clear();
                box.DisplayMember = "DESCRICAO";
                box.ValueMember = "DESCRICAO";
                box.DataSource = Dados.Get_DS("Select DESCRICAO from FORMAPAGAMENTO order by INDICE").Tables[0];
            }
            else
            {  
                // The mapped names are bound as they are, so only those payment methods can be
                // chosen.
                formPai.GetComboBoxPagamentos().DataSource = pagamnetos;
            }
            Close();
        }

        /// <summary>
        /// Closing by any route other than a confirm yields Cancel.
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (confirmado)
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }


        /// <summary>
        /// Aplica a função do desconto escolhido
        /// </summary>
        private void AplicaPromocao(string codigoPromocao, Action<List<ProdutoPromocao>> funcaoEscolhida)
        {
            // Picks the recorded items of this promotion code. The objects are shared with
            // produtosPromocao, so the calculators change them in place.
            List<ProdutoPromocao> produtos = new List<ProdutoPromocao>();

            foreach (ProdutoPromocao produto in produtosPromocao)
            {
                if (produto.CodigoPromo == codigoPromocao)
                { 
                    produtos.Add(produto);
                }
            }

            // Each calculator reads produtos[0], so it is called only with at least one item.
            if (produtos.Count > 0)
                funcaoEscolhida(produtos);
        }

        /// <summary>
        /// Take-N-pay-M: the free units of each full group are valued at the first item's unit
        /// price and spread per unit. Example: 3 for 2, no limit, one item of 7 units worth 70.00:
        /// 2 applications, 2 free units worth 20.00, spread over 7/3*3 = 6 units at 3.333 each.
        /// </summary>
        private void PromocaoLlevaPaga(List<ProdutoPromocao> produtos)
        {
            DataRow dadosPromocao = Dados.Get_DS($"SELECT QuantidadeCondicao, QuantidadeProdutoPago, LimitePorTicket, Descricao " +
                                                 $"FROM SCANNTECH_PROMOCOES WHERE Codigo = {Literal(produtos[0].CodigoPromo)}").Tables[0].Rows[0];

            int limiteAplicacoes = int.Parse(dadosPromocao[2].ToString());
            int qntItens = 0;
            produtos.ForEach(produto => qntItens += produto.Quantidade);

            int qntPromocao = int.Parse(dadosPromocao[0].ToString());
            int numAplicacoes = 0;
            // A limit of 0 means no limit; otherwise the number of applications is capped at it.
            if (qntItens / qntPromocao >= limiteAplicacoes && limiteAplicacoes != 0)
                numAplicacoes = limiteAplicacoes;
            else
                numAplicacoes = qntItens / qntPromocao;

            int qntSugerida = (qntPromocao - int.Parse(dadosPromocao[1].ToString())) * numAplicacoes;

            double vlSugerido = produtos[0].ValorTotal / produtos[0].Quantidade * qntSugerida;

            // Uses every full group, not the capped count. With a limit of 1 in the example above,
            // 10.00 is spread over 6 units.
            int qntSemRestos = qntItens / qntPromocao * qntPromocao;

            double vlDesconto = vlSugerido / qntSemRestos;

            SalvarDescontos(produtos, vlDesconto, dadosPromocao[3].ToString(), qntSemRestos);
        }

        /// <summary>
        /// Percentage off, computed as the promoted unit count times the average unit price of all
        /// items times the percentage. It is split over the items by value.
        /// </summary>
        private void PromocaoDescuentoVariable(List<ProdutoPromocao> produtos)
        {
            DataRow dadosPromocao = Dados.Get_DS($"SELECT QuantidadeCondicao, PercentualDescontoPromocao, LimitePorTicket, Descricao " +
                                                 $"FROM SCANNTECH_PROMOCOES WHERE Codigo = {Literal(produtos[0].CodigoPromo)}").Tables[0].Rows[0];

            int quatidadeCondicao = int.Parse(dadosPromocao[0].ToString());
            double percentualDesconto = double.Parse(dadosPromocao[1].ToString()) / 100;
            int limiteAplicacoes = int.Parse(dadosPromocao[2].ToString());
            double vlDesconto = 0;


            int qntItens = 0;
            double vlTotal = 0;
            produtos.ForEach(produto => { qntItens += produto.Quantidade; vlTotal += produto.ValorTotal; });

            int qntAplicacoes = 0;
            if (qntItens / quatidadeCondicao >= limiteAplicacoes && limiteAplicacoes != 0)
                qntAplicacoes = limiteAplicacoes;
            else
                qntAplicacoes = qntItens / quatidadeCondicao;

            // Example: condition 2, 50%, limit 1, item A with 3 units worth 30.00 and item B with
            // 2 units worth 10.00. That gives 2 applications capped to 1, so 2 promoted units.
            int qntPromocao = qntAplicacoes * quatidadeCondicao;

            //Limita o percentual de desconto para que corresponda à quantidade promocional
            List<ProdutoPromocao> listaProdutos = null;
            // When there are more units than promoted, items are taken in order until the promoted
            // count is reached, and the last one taken is cut down. In the example, A alone
            // reaches it and its quantity becomes 2; its ValorTotal stays 30.00.
            if (qntItens > qntPromocao)
            {
                int qntLocal = 0;
                int indiceFim = 0;
                foreach (ProdutoPromocao row in produtos)
                {
                    int qntTotal = qntLocal + row.Quantidade;
                    if (qntTotal > qntPromocao) //Se a quantidade local mais a quantidade atual passar da quantidade de itens em promoção
                    {
                        // Equivalent to setting the quantity to the units still needed,
                        // qntPromocao - qntLocal.
                        row.Quantidade -= row.Quantidade - (qntPromocao - qntLocal);
                        qntLocal = qntPromocao;
                        indiceFim = produtos.IndexOf(row);
                        break;
                    }
                    else if (qntTotal < qntPromocao) //Atualiza a quantidade de itens que serão calculadas
                    {
                        qntLocal += row.Quantidade;
                    }
                    else //Finaliza a soma da promoção e retorna os produtos até aqui
                    {
                        indiceFim = produtos.IndexOf(row);
                        break;
                    }
                }
                listaProdutos = new List<ProdutoPromocao>();
                for (int i = 0; i <= indiceFim; i++)
                {
                    listaProdutos.Add(produtos[i]);
                }
            }
            else
            {
                listaProdutos = produtos;
            }

            // The average uses all items and units, before any cut. In the example it is 40.00/5 =
            // 8.00, so the discount is 2 * 8.00 * 0.5 = 8.00, all of it on A.
            double vlMedio = vlTotal / qntItens;
            vlDesconto = qntPromocao * vlMedio * percentualDesconto;

            SalvarDescontos(listaProdutos, vlDesconto, dadosPromocao[3].ToString());
        }

        /// <summary>
        /// Fixed price per group of units. The price is read for the first item's barcode only, and
        /// leftover units are valued at the first item's unit price. Example: groups of 2, limit 1,
        /// price 15.00, one item of 5 units worth 50.00: 1 group, 3 units left worth 30.00, so a
        /// discount of 50.00 - 45.00 = 5.00 spread over 2 units at 2.50.
        /// </summary>
        private void PromocaoPrecioFijo(List<ProdutoPromocao> produtos)
        {
            int qntItens = 0;
            DataRow row = Dados.Get_DS($"SELECT QuantidadeCondicao, LimitePorTicket, Descricao FROM SCANNTECH_PROMOCOES WHERE Codigo = {Literal(produtos[0].CodigoPromo)}").Tables[0].Rows[0];

            float precoFixo = Dados.Exec_MAX_Float($"SELECT PrecoFixo FROM SCANNTECH_PROMOCOES_ITENS " +
                                           $"WHERE CodigoPromocao = {Literal(produtos[0].CodigoPromo)} AND CodigoBarras = {Literal(produtos[0].Codigo)};");
            int qntPromocao = int.Parse(row[1].ToString()); //limite por ticket
            double vlUnitProdutos = 0, vlTotalProdutos = 0;

            produtos.ForEach(produto => { qntItens += produto.Quantidade; vlUnitProdutos += produto.ValorTotal / produto.Quantidade; vlTotalProdutos += produto.ValorTotal; });

            int qntAplicacao = int.Parse(row[0].ToString()); //Número de itens por aplicação
            int num = qntItens / qntAplicacao; //Número de aplicações 
            int resto = qntItens % qntAplicacao; //Número de itens sobrando


            //Verifica se atingiu ou não
            if (num > qntPromocao && qntPromocao != 0)
            {
                resto += (num - qntPromocao) * qntAplicacao;
                num = qntPromocao;
            }

            //Cálculo da divisão do valor total
            float vlLoja = num * precoFixo; //Valor dos itens em promoção
            double vlRestante = resto * produtos[0].ValorTotal / produtos[0].Quantidade; //Valor dos itens fora da promoção
            double total = vlRestante + vlLoja;
            double desconto = vlTotalProdutos - total;
            int qntSomada = num * qntAplicacao;

            SalvarDescontos(produtos, desconto / qntSomada, row[2].ToString(), qntSomada);
        }

        /// <summary>
        /// Fixed amount per application, passed as a per-unit discount with the number of
        /// applications as the unit count. Example: condition 3, 4.00 off, no limit, 7 units: 2
        /// applications, so 4.00 is applied to each of 2 units, 8.00 in all.
        /// </summary>
        private void PromocaoDescuentoFijo(List<ProdutoPromocao> produtos)
        {
            int qntItens = 0;
            DataRow row;
            int qntPromocao;
            int numAplicacoes = 0;

            row = Dados.Get_DS("SELECT QuantidadeCondicao, ValorDescontoPromocao, LimitePorTicket, Descricao FROM SCANNTECH_PROMOCOES " +
                                            $"WHERE Codigo = {Literal(produtos[0].CodigoPromo)}").Tables[0].Rows[0];
            qntPromocao = int.Parse(row[2].ToString());
            int qntCondicao = int.Parse(row[0].ToString());

            produtos.ForEach(produto => qntItens += produto.Quantidade);
            numAplicacoes = (qntItens / int.Parse(row[0].ToString())) >= qntPromocao && qntPromocao != 0 ? qntPromocao : qntItens / int.Parse(row[0].ToString());

            SalvarDescontos(produtos, double.Parse(row[1].ToString()), row[3].ToString(), numAplicacoes);
        }

        /// <summary>
        /// Gift promotion: each application discounts one benefit unit at the average benefit unit
        /// price, and the total is split by value over the benefit items only. Example: condition
        /// 2, no limit, 4 condition units and 3 benefit units worth 9.00: 2 applications of 3.00,
        /// so 6.00.
        /// </summary>
        private void PromocaoAdicionalRegalo(List<ProdutoPromocao> produtos)
        {
            int qntItens = 0;
            DataRow infPromocao;
            int limiteAplicacao;
            int qntAplicacao = 0; 

            double vlBeneficios = 0;
            int qntBeneficios = 0;

            List<ProdutoPromocao> produtosBeneficiados = produtos.FindAll(produto => produto.Tipo == "Beneficio");

            produtos.ForEach(produto =>
            {
                if (produto.Tipo == "Condicao")
                {
                    qntItens += produto.Quantidade;
                }
                else
                {
                    qntBeneficios += produto.Quantidade;
                    vlBeneficios += produto.ValorTotal;
                }
            });

            infPromocao = Dados.Get_DS("SELECT QuantidadeCondicao, LimitePorTicket, Descricao FROM SCANNTECH_PROMOCOES " +
                                       $"WHERE Codigo = {Literal(produtos[0].CodigoPromo)}").Tables[0].Rows[0];

            limiteAplicacao = int.Parse(infPromocao[1].ToString());

            int qntCondicao = int.Parse(infPromocao[0].ToString());

            // Only condition units count toward the number of applications here.
            qntAplicacao = (qntItens / qntCondicao >= limiteAplicacao) && limiteAplicacao != 0 ? limiteAplicacao : qntItens / qntCondicao;

            //Calcula o desconto a partir do valor unitário dos itens e do numero de regalos a serem dados
            double vlStdItem = vlBeneficios / qntBeneficios;
            vlBeneficios = (qntAplicacao * vlStdItem);

            SalvarDescontos(produtosBeneficiados, vlBeneficios, infPromocao[2].ToString());
        }

        /// <summary>
        /// Percent off benefit units, with the percentage read per benefit barcode. The application
        /// count uses the units of all items, condition and benefit, and that many benefit units
        /// are discounted in list order.
        /// </summary>
        private void PromocaoAdicionalDescuento(List<ProdutoPromocao> produtos)
        {
            int qntItens = 0;
            DataRow infPromocao;
            int qntMinima; //de condição
            int limiteAplicacao;
            int qntAplicacao = 0; //Número de beneficiados total
            int qntAplicacaoFinal; //Número de beneficiados somado com a condição
            double desconto = 0;
            double percentual = 0;

            infPromocao = Dados.Get_DS("SELECT QuantidadeCondicao, LimitePorTicket, Descricao, QuantidadeBeneficio FROM SCANNTECH_PROMOCOES " +
                                               $"WHERE Codigo = {Literal(produtos[0].CodigoPromo)}").Tables[0].Rows[0];

            qntMinima = int.Parse(infPromocao[0].ToString());

            List<ProdutoPromocao> produtosDesconto = produtos.FindAll(produto => produto.Tipo == "Beneficio");

            limiteAplicacao = int.Parse(infPromocao[1].ToString());

            produtos.ForEach(produto =>
            {
                qntItens += produto.Quantidade;
            });

            qntAplicacao = (qntItens / qntMinima >= limiteAplicacao) && limiteAplicacao != 0 ? limiteAplicacao : qntItens / qntMinima;
            qntAplicacaoFinal = qntAplicacao * qntMinima;

            // Copy kept because the loop below uses up qntAplicacao.
            int absQntAplicacao = qntAplicacao;
            foreach (ProdutoPromocao produto in produtosDesconto)
            {
                // Example: condition 2, limit 1, 2 condition units plus benefit B with 3 units
                // worth 30.00 at 20%: 1 application, so one B unit gets 10.00 * 0.2 = 2.00.
                if (qntAplicacao > 0)
                {
                    percentual = Dados.Exec_MAX_Double($"SELECT PercDescontoItem FROM SCANNTECH_PROMOCOES_ITENS " +
                                               $"WHERE CodigoPromocao = {Literal(produto.CodigoPromo)} AND CodigoBarras = {Literal(produto.Codigo)};") / 100;
                    if (qntAplicacao > produto.Quantidade)
                    {
                        desconto += produto.ValorTotal * percentual;
                        qntAplicacao -= produto.Quantidade;
                    }
                    else if (qntAplicacao == produto.Quantidade)
                    {
                        desconto += produto.ValorTotal * percentual;
                        qntAplicacao = 0;
                    }
                    else if (qntAplicacao < produto.Quantidade)
                    {
                        desconto += produto.ValorTotal / produto.Quantidade * qntAplicacao * percentual;
                        qntAplicacao = 0;
                    }
                }
            }

            // Passes the average discount per benefit unit and the unit count, so the per-unit
            // split can rebuild the total.
            SalvarDescontos(produtosDesconto, desconto / absQntAplicacao, infPromocao[2].ToString(), absQntAplicacao);
        }

        /// <summary>
        /// Rounds the amount to cents. A unit count of 0 selects a split of the whole amount in
        /// proportion to value; any other count treats the amount as per unit. Every product in the
        /// returned list is then written to its own sale line, including any left with a zero
        /// discount, together with the promotion's description.
        /// </summary>
        private void SalvarDescontos(List<ProdutoPromocao> produtos, double vlDesconto, string promocao, int qntUnidades = 0)
        {
            double desconto = Math.Round(vlDesconto, 2, MidpointRounding.AwayFromZero);

            List<ProdutoPromocao> produtosComDescontos;

            if (qntUnidades == 0)
            {
                produtosComDescontos = AplicaRateioPercentual(produtos, desconto);
            }
            else
            {
                // Both the raw and the rounded amount are passed, so the per-unit split can
                // recover the cents lost to rounding.
                produtosComDescontos = AplicaRateioUnidade(produtos, vlDesconto, desconto, qntUnidades);
            }

            if (produtosComDescontos != null)
            {
                foreach (ProdutoPromocao produtoPromocao in produtosComDescontos)
                {
                    // The decimal comma is turned into a dot so the number reads as a SQL literal.
                    // ITEMORDEM picks the exact line, so repeated lines of one product get their
                    // own discounts.
                    Dados.Exec_SQL($"UPDATE ECF_VENDEITEM SET VLDESCONTO = {produtoPromocao.Desconto.ToString().Replace(",", ".")}, " +
                                    $"PromocaoScanntech = '{promocao.Replace("'", "''")}' " +
                                    $"WHERE CODIGOITEM = {Literal(produtoPromocao.Codigo)} AND NUMEROCUPOM = {Literal(formPai.GetNumeroCupom())} AND ITEMORDEM = {produtoPromocao.Ordem};");
                }
            }
        }

        /// <summary>
        /// Gives each product the share of the total discount that its value has of the summed
        /// value, rounded to cents, then puts any rounding difference on the product with the
        /// smallest discount. Example: 1.00 over three items of 1.00 gives 0.33 each, 0.99 in all,
        /// and the 0.01 difference makes the last of them 0.34.
        /// </summary>
        private List<ProdutoPromocao> AplicaRateioPercentual(List<ProdutoPromocao> produtos, double descontoTotal)
        {
            double valorTotalVenda = 0;
            produtos.ForEach(produto => valorTotalVenda += produto.ValorTotal);
            valorTotalVenda = Math.Round(valorTotalVenda, 2, MidpointRounding.AwayFromZero);
            for (int i = 0; i < produtos.Count; i++)
            {
                double PorcentagemRelativa = produtos[i].ValorTotal * 100 / valorTotalVenda;
                double DescontoIndividual = Math.Round(descontoTotal * (PorcentagemRelativa / 100), 2, MidpointRounding.AwayFromZero);

                // A one-cent share takes a cent from the first product that already has at least
                // 0.03, so it ends with 0.02 and the donor with one cent less.
                if (DescontoIndividual == 0.01)
                {
                    int indiceDoador = produtos.FindIndex(produto => produto.Desconto >= 0.03);
                    if (indiceDoador >= 0)
                    {
                        produtos[indiceDoador].Desconto -= 0.01; //Retira um centavo de um dos produtos com desconto de no mínimo 3 centavos
                        produtos[i].Desconto = DescontoIndividual + 0.01; //E o produto atual fica com um centavo a mais no desconto
                    }
                    else
                        produtos[i].Desconto = DescontoIndividual;
                }
                else if (DescontoIndividual == produtos[i].ValorTotal)
                {
                    produtos[i].Desconto = DescontoIndividual;
                }
                else
                    produtos[i].Desconto = DescontoIndividual;
            }

            double descontoSomado = 0; //Verifica a soma dos descontos relativos
            produtos.ForEach(produto => descontoSomado += produto.Desconto);
            descontoSomado = Math.Round(descontoSomado, 2, MidpointRounding.AwayFromZero);
            double ajuste = Math.Round(descontoTotal - descontoSomado, 2, MidpointRounding.AwayFromZero);
            if (ajuste != 0) //Se ouver uma diferença entre a soma dos descontos e o desconto total
            {
                // Last after a descending sort is the smallest discount. Among equal discounts it
                // is the last in list order, because the sort keeps the order of equal keys.
                produtos.OrderByDescending(produto => produto.Desconto).Last().Desconto += ajuste; //Adiciona a diferença no produto com o menor desconto
            }

            return produtos;
        }

        /// <summary>
        /// Gives each product the rounded per-unit discount for as many units as it can take, until
        /// the requested units run out. The rounding loss times the unit count is added once to the
        /// first product in the list. Example: 3.3333 and 3.33 over 6 units give a loss of 0.02;
        /// one item of 7 units worth 70.00 gets 19.98 + 0.02 = 20.00.
        /// </summary>
        private List<ProdutoPromocao> AplicaRateioUnidade(List<ProdutoPromocao> produtos, double descontoReal, double descontoArredondado, int quantidade)
        {
            double ajusteDesconto = descontoReal * quantidade - descontoArredondado * quantidade;

            while (quantidade != 0)
            {
                int devidas = quantidade;
                foreach (ProdutoPromocao produto in produtos)
                {
                    if (quantidade == 0)
                    {
                        break;
                    }

                    // A product takes units only while its current discount plus the new amount
                    // stays below its line total. A product with more units than remain takes just
                    // the remaining units.
                    if (produto.Quantidade <= quantidade && produto.Desconto + descontoArredondado * produto.Quantidade < produto.ValorTotal)
                    {
                        if (ajusteDesconto != 0 && produtos.IndexOf(produto) == 0)
                        {
                            produto.Desconto = descontoArredondado * produto.Quantidade + ajusteDesconto;
                            ajusteDesconto = 0;
                        }
                        else
                        {
                            produto.Desconto = descontoArredondado * produto.Quantidade;
                        }
                        quantidade -= produto.Quantidade;
                    }
                    else if (produto.Quantidade > quantidade && produto.Desconto + descontoArredondado * quantidade < produto.ValorTotal)
                    {
                        if (ajusteDesconto != 0 && produtos.IndexOf(produto) == 0)
                        {
                            produto.Desconto = Math.Round(descontoArredondado * quantidade + ajusteDesconto, 2, MidpointRounding.AwayFromZero);
                            ajusteDesconto = 0;
                        }
                        else
                        {
                            produto.Desconto = descontoArredondado * quantidade;
                        }
                        quantidade = 0;
                    }

                    // Writes each product's discount to the console on every pass.
                    Console.WriteLine($"Desconto produto {produto.Ordem}: {produto.Desconto}");
                }
                // A pass in which no product can take more units ends the split.
                if (quantidade == devidas)
                    break;
            }

            return produtos;
        }

        #region [DESIGNER]

        /// <summary>
        /// Releases the designer component container when the form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid with the five columns in the order the cell indices rely on: 0 tick, 1
        /// code, 2 type, 3 description, 4 payment. It also wires the click, double-click,
        /// value-change and closing handlers. The tick and payment columns are not marked
        /// read-only.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnConfirmar = new System.Windows.Forms.Button();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.CheckBox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Codigo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Tipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Promocao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Pagamento = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // btnConfirmar
            // 
            this.btnConfirmar.Location = new System.Drawing.Point(598, 318);
            this.btnConfirmar.Name = "btnConfirmar";
            this.btnConfirmar.Size = new System.Drawing.Size(132, 31);
            this.btnConfirmar.TabIndex = 0;
            this.btnConfirmar.Text = "CONFIRMAR";
            this.btnConfirmar.UseVisualStyleBackColor = true;
            this.btnConfirmar.Click += new System.EventHandler(this.BtnConfirmar_Click);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.CheckBox,
            this.Codigo,
            this.Tipo,
            this.Promocao,
            this.Pagamento});
            this.dataGridView.EnableHeadersVisualStyles = false;
            this.dataGridView.Location = new System.Drawing.Point(12, 12);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.ShowCellErrors = false;
            this.dataGridView.ShowCellToolTips = false;
            this.dataGridView.ShowEditingIcon = false;
            this.dataGridView.ShowRowErrors = false;
            this.dataGridView.Size = new System.Drawing.Size(718, 299);
            this.dataGridView.TabIndex = 1;
            this.dataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_CellContentClick);
            this.dataGridView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_CellDoubleClick);
            this.dataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_OnCellValueChanged);
            // 
            // CheckBox
            // 
            this.CheckBox.FalseValue = "false";
            this.CheckBox.HeaderText = "";
            this.CheckBox.Name = "CheckBox";
            this.CheckBox.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.CheckBox.TrueValue = "true";
            this.CheckBox.Width = 50;
            // 
            // Codigo
            // 
            this.Codigo.HeaderText = "ID";
            this.Codigo.Name = "Codigo";
            this.Codigo.ReadOnly = true;
            this.Codigo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Codigo.Width = 60;
            // 
            // Tipo
            // 
            this.Tipo.HeaderText = "TIPO";
            this.Tipo.Name = "Tipo";
            this.Tipo.ReadOnly = true;
            this.Tipo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Tipo.Width = 120;
            // 
            // Promocao
            // 
            this.Promocao.HeaderText = "PROMOÇÃO";
            this.Promocao.Name = "Promocao";
            this.Promocao.ReadOnly = true;
            this.Promocao.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Promocao.Width = 355;
            // 
            // Pagamento
            // 
            this.Pagamento.HeaderText = "PAGAMENTO";
            this.Pagamento.Name = "Pagamento";
            this.Pagamento.Width = 130;
            // 
            // SelectPromocao
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(742, 355);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.btnConfirmar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectPromocao";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Promoções Scanntech";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        private Button btnConfirmar;
        private DataGridView dataGridView;
        private DataGridViewCheckBoxColumn CheckBox;
        private DataGridViewTextBoxColumn Codigo;
        private DataGridViewTextBoxColumn Tipo;
        private DataGridViewTextBoxColumn Promocao;
        private DataGridViewTextBoxColumn Pagamento;
        #endregion

        /// <summary>
        /// One sale line matched to one promotion. Codigo and Ordem locate the line for the update,
        /// Tipo tells condition from benefit items, and Desconto holds the amount the split
        /// assigns.
        /// </summary>
        private class ProdutoPromocao
        {
            public string CodigoPromo { get; set; }
            public string Codigo { get; set; }
            public string Tipo { get; set; }
            public int Quantidade { get; set; }
            public double ValorTotal { get; set; }
            public int Ordem { get; set; }
            public double Desconto { get; set; }

            /// <summary>
            /// Desconto is not set here, so it starts at 0 until a split assigns it.
            /// </summary>
            public ProdutoPromocao(string codigoPromo, string codigoProduto, string tipo, int quantidade, double valorTotal, int ordem)
            {
                CodigoPromo = codigoPromo;
                Codigo = codigoProduto;
                Tipo = tipo;
                Quantidade = quantidade;
                ValorTotal = valorTotal;
                Ordem = ordem;
            }
        }
    }
}
