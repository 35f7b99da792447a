/*
 * Shows a dialog listing rows of POSTO_COMPANYTEC whose CUPOMFISCAL is null, newest CODIGO first,
 * optionally filtered by the BICO number typed in textBox1. After the form closes, the caller
 * reads valores: null means cancelled, otherwise it holds the chosen CODIGO values. When
 * liberaAbastecimento is set, a checkbox column lets several rows be chosen. Otherwise one row is
 * taken. F9 on a row asks for manager authorization and then marks that row so it drops out of the
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace PAF_ECF
{
	public class ImportaPosto : Form
	{
		/// <summary>
		/// Created anew on each listar call, so the F9 handler depends on listar having run first.
		/// </summary>
		private AcessoDados.ConexaoDB db;

		public int[] Abastecida;

		/// <summary>
		/// Result for the caller, set to a fresh list on load and to null whenever the dialog is
		/// abandoned.
		/// </summary>
		public List<int> valores;

		public bool liberaAbastecimento;

		public long lngTurno = 0L;

		/// <summary>
		/// Only the value 1 triggers the bico prompt before listing.
		/// </summary>
		public long config88 = 0L;

		private IContainer components = null;

		private DataGridView gridLista;

		private Button btOK;

		private Button btCancel;

		private TextBox textBox1;

		private Label label1;

		public ImportaPosto()
		{
			this.InitializeComponent();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			valores = null;
			Close();
		}

		private void ImportaPosto_Load(object sender, EventArgs e)
		{
			valores = new List<int>();
			int num = 0;
			// If the prompt returns 0, no bico was chosen, and the form closes as a cancel before
			// any query runs.
			if (config88 == 1L)
			{
				using (ImportaPostoFiltra importaPostoFiltra = new ImportaPostoFiltra())
				{
					importaPostoFiltra.ShowDialog();
					num = importaPostoFiltra.BicoSelecionado;
					importaPostoFiltra.Dispose();
				}
				if (num == 0)
				{
					valores = null;
					Close();
					return;
				}
			}
			textBox1.Text = num.ToString();
			if (liberaAbastecimento)
			{
				// The column is added before listar binds data, so it sits at index 0 and CODIGO
				// shifts to index 1, which is why the OK handler reads Cells[1] in this mode.
				DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
				dataGridViewCheckBoxColumn.HeaderText = "Selecionar";
				dataGridViewCheckBoxColumn.FalseValue = false;
				dataGridViewCheckBoxColumn.TrueValue = true;
				gridLista.Columns.Add(dataGridViewCheckBoxColumn);
				gridLista.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
			}
			listar();
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			int num = 0;
			try
			{
				if (!liberaAbastecimento)
				{
					// Without the checkbox column, Cells[0] is CODIGO.
					valores.Add(Convert.ToInt32(gridLista.Rows[gridLista.CurrentRow.Index].Cells[0].Value));
				}
				else
				{
					for (int i = 0; i < gridLista.Rows.Count; i++)
					{
						if (gridLista.Rows[i].Cells[0].Value != null && (bool)gridLista.Rows[i].Cells[0].Value)
						{
							valores.Add(Convert.ToInt32(gridLista.Rows[i].Cells[1].Value.ToString()));
							num++;
						}
					}
					// If nothing is ticked, the current row is used instead, so OK always yields
					// at least one code unless an exception is swallowed and the form stays open.
					if (num == 0)
					{
						valores.Add(Convert.ToInt32(gridLista.CurrentRow.Cells[1].Value.ToString()));
						num++;
					}
				}
				if (liberaAbastecimento && valores.Count == 0)
				{
					return;
				}
				Close();
			}
			catch
			{
			}
		}

		private void gridLista_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				btOK.PerformClick();
			}
			if (e.KeyCode != Keys.F9)
			{
				return;
			}
			try
			{
				long num = 0L;
				// F9 only proceeds when the CODIGO cell parses to a positive code.
				long.TryParse(gridLista.CurrentRow.Cells["CODIGO"].Value.ToString(), out num);
				if (num > 0L)
				{
					using (Funcoes.GerenteLibera gerenteLibera = new Funcoes.GerenteLibera())
					{
						gerenteLibera.Mensagem = "Autorização para cancelamento de um abastecimento não faturado!";
						gerenteLibera.Turno = lngTurno;
						gerenteLibera.ShowDialog();
						if (gerenteLibera.Liberado)
						{
							// Giving CUPOMFISCAL a value makes listar's "Is Null" filter exclude
							// this row from then on.
							db.Exec_SQL("UPDATE POSTO_COMPANYTEC SET POSTO_COMPANYTEC.SERIE = 'CANCELADO USUARIO', POSTO_COMPANYTEC.TURNO = " + lngTurno + ", POSTO_COMPANYTEC.USUARIO = 9, POSTO_COMPANYTEC.CUPOMFISCAL = '999999' WHERE (((POSTO_COMPANYTEC.CODIGO)=" + num + "))");
							listar();
						}
						gerenteLibera.Dispose();
					}
				}
			}
			catch
			{
			}
		}

		private void listar()
		{
			gridLista.DataSource = null;
			gridLista.Rows.Clear();
			gridLista.Refresh();
			gridLista.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
			gridLista.AllowUserToAddRows = false;
			gridLista.AllowUserToDeleteRows = false;
			db = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.SQlServerPreferencial);
			gridLista.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
			gridLista.AllowUserToAddRows = false;
			gridLista.AllowUserToDeleteRows = false;
			string text = "";
			int result = 0;
			// The text box allows two characters, so the bico filter is between 1 and 99. Empty or
			// non-numeric text gives 0 and lists every bico; for example, "7" adds " and
			// ((BICO)=7)".
			int.TryParse(textBox1.Text, out result);
			if (result > 0)
			{
				text = " and ((BICO)=" + result + ")";
			}
			gridLista.DataSource = db.Get_DS("SELECT CODIGO, DATAHORA, BICO, LITRAGEM, VALORPAGAR, VENDEDORNome, ENCERRANTE FROM POSTO_COMPANYTEC WHERE (((CUPOMFISCAL) Is Null) " + text + ") ORDER BY CODIGO DESC").Tables[0];
			if (gridLista.RowCount > 0)
			{
				gridLista.Columns["CODIGO"].ReadOnly = true;
				gridLista.Columns["DATAHORA"].ReadOnly = true;
				gridLista.Columns["BICO"].ReadOnly = true;
				gridLista.Columns["LITRAGEM"].ReadOnly = true;
				gridLista.Columns["VALORPAGAR"].ReadOnly = true;
				gridLista.Columns["VENDEDORNome"].ReadOnly = true;
				gridLista.Columns["ENCERRANTE"].ReadOnly = true;
			}
		}

		private void textBox1_TextChanged(object sender, EventArgs e)
		{
		}

		private void ImportaPosto_KeyDown(object sender, KeyEventArgs e)
		{
			// With KeyPreview on, the form sees these keys before the focused control does. Escape
			// returns to the bico box, and Enter there relists.
			if (e.KeyCode == Keys.Escape)
			{
				textBox1.SelectAll();
				textBox1.Focus();
			}
			if (e.KeyCode == Keys.F2)
			{
				btCancel.PerformClick();
			}
		}

		private void ImportaPosto_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
		}

		private void textBox1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				listar();
				gridLista.Focus();
			}
		}

		private void gridLista_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			gridLista = new System.Windows.Forms.DataGridView();
			btOK = new System.Windows.Forms.Button();
			btCancel = new System.Windows.Forms.Button();
			textBox1 = new System.Windows.Forms.TextBox();
			label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)gridLista).BeginInit();
			SuspendLayout();
			gridLista.AllowUserToDeleteRows = false;
			gridLista.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			gridLista.Location = new System.Drawing.Point(12, 38);
			gridLista.MinimumSize = new System.Drawing.Size(0, 50);
			gridLista.MultiSelect = false;
			gridLista.Name = "gridLista";
			gridLista.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			gridLista.Size = new System.Drawing.Size(646, 315);
			gridLista.TabIndex = 0;
			gridLista.KeyDown += new System.Windows.Forms.KeyEventHandler(gridLista_KeyDown);
			btOK.Location = new System.Drawing.Point(469, 359);
			btOK.Name = "btOK";
			btOK.Size = new System.Drawing.Size(189, 32);
			btOK.TabIndex = 1;
			btOK.Text = "Faturar";
			btOK.UseVisualStyleBackColor = true;
			btOK.Click += new System.EventHandler(btOK_Click);
			btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btCancel.Location = new System.Drawing.Point(12, 359);
			btCancel.Name = "btCancel";
			btCancel.Size = new System.Drawing.Size(131, 32);
			btCancel.TabIndex = 2;
			btCancel.Text = "Cancelar (F2)";
			btCancel.UseVisualStyleBackColor = true;
			btCancel.Click += new System.EventHandler(btCancel_Click);
			textBox1.Location = new System.Drawing.Point(49, 12);
			textBox1.MaxLength = 2;
			textBox1.Name = "textBox1";
			textBox1.Size = new System.Drawing.Size(35, 20);
			textBox1.TabIndex = 3;
			textBox1.TextChanged += new System.EventHandler(textBox1_TextChanged);
			textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(textBox1_KeyDown);
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(12, 15);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(31, 13);
			label1.TabIndex = 4;
			label1.Text = "Bico:";
			AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(670, 401);
			base.ControlBox = false;
			base.Controls.Add(label1);
			base.Controls.Add(textBox1);
			base.Controls.Add(btCancel);
			base.Controls.Add(btOK);
			base.Controls.Add(gridLista);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.KeyPreview = true;
			base.Name = "ImportaPosto";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "Abastecimentos em aberto";
			base.Load += new System.EventHandler(ImportaPosto_Load);
			KeyDown += new System.Windows.Forms.KeyEventHandler(ImportaPosto_KeyDown);
			PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(ImportaPosto_PreviewKeyDown);
			((System.ComponentModel.ISupportInitialize)gridLista).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
