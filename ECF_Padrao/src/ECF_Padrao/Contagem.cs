/*
 * Polls the local database every 500 ms while shown modally and closes itself once the cupom
 * number appears among the latest rows. Mostra must be the entry point, because it sets Cancel and
 * starts the timer.
 */
using AcessoDados;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ECF_Padrao
{
    /// <summary>
    /// Espera, mostrando o tempo, que o gerenciador SAT responda pelo cupom: a linha em
    /// SAT_CUPOMAUTORIZADO (ou em SAT_CUPOMCANCELADO quando tipoReg é "1"). Cancel fica true
    /// quando o operador fecha a janela antes da resposta.
    /// </summary>
    public class Contagem : Form
    {
        public long nCaixa = 0;
        public string tipoReg = "";
        public bool Cancel = false;

        private Configuracoes configDefine;
        private ConexaoDB Dados = new ConexaoDB(TipoDB.Local);
        private string nrCupom = "";
        private DateTime inicio;

        private Label lblTempo;
        private Button btnCancelar;
        private Timer Tempo;

        public Contagem(Configuracoes config)
        {
            configDefine = config;
            InitializeComponent();
        }

        public void Mostra(string cupom)
        {
            nrCupom = cupom;
            // Set before the dialog opens, so any close other than a found row, such as Cancelar
            // or Esc, leaves Cancel true.
            Cancel = true;
            inicio = DateTime.Now;
            Tempo.Start();
            this.ShowDialog();
            Tempo.Stop();
        }

        private void Tempo_Tick(object sender, EventArgs e)
        {
            // The elapsed time is cast to int, which truncates it, so 1.9 s shows as 1 s; the
            // label stays empty until the first tick, 500 ms after the dialog opens.
            lblTempo.Text = "Caixa " + nCaixa + " - Cupom " + nrCupom + Environment.NewLine + (tipoReg == "1" ? "Cancelando" : "Enviando") + " no SAT: " + (int)DateTime.Now.Subtract(inicio).TotalSeconds + " s";
            string tabela = tipoReg == "1" ? "SAT_CUPOMCANCELADO" : "SAT_CUPOMAUTORIZADO";
            // Only the 20 rows with the highest ID are checked, so a cupom pushed further down by
            // newer rows is not found.
            DataSet ds = Dados.Get_DS("SELECT TOP 20 NUMEROCUPOM FROM " + tabela + " ORDER BY ID DESC");
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Cast<DataRow>().Any(r => r["NUMEROCUPOM"].ToString() == nrCupom))
            {
                Tempo.Stop();
                Cancel = false;
                this.Close();
            }
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblTempo = new Label();
            this.btnCancelar = new Button();
            this.Tempo = new Timer();
            this.SuspendLayout();
            // 
            // lblTempo
            // 
            this.lblTempo.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.lblTempo.Location = new Point(12, 12);
            this.lblTempo.Name = "lblTempo";
            this.lblTempo.Size = new Size(420, 70);
            this.lblTempo.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnCancelar
            // 
            this.btnCancelar.Font = new Font("Microsoft Sans Serif", 12F);
            this.btnCancelar.Location = new Point(152, 95);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(140, 45);
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // Tempo
            // 
            this.Tempo.Interval = 500;
            this.Tempo.Tick += new EventHandler(this.Tempo_Tick);
            // 
            // Contagem
            // 
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(444, 155);
            this.ControlBox = false;
            this.Controls.Add(this.lblTempo);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "Contagem";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SAT";
            this.ResumeLayout(false);
        }
    }
}
