/*
 * Modal yes/no dialog: the caller shows it, then reads opcao after it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ECF_Padrao
{
    /// <summary>
    /// Pergunta de sim ou não ao operador; opcao fica true quando ele responde Sim.
    /// </summary>
    public class Confirmacoes : Form
    {
        /// <summary>
        /// Starts false, so closing with Esc, which fires Não as the CancelButton, or with the
        /// close box still reads as No.
        /// </summary>
        public bool opcao = false;

        private Label lblPergunta;
        private Button btnSim;
        private Button btnNao;

        public Confirmacoes(string pergunta)
        {
            InitializeComponent();
            this.lblPergunta.Text = pergunta;
        }

        private void btnSim_Click(object sender, EventArgs e)
        {
            this.opcao = true;
            this.Close();
        }

        private void btnNao_Click(object sender, EventArgs e)
        {
            this.opcao = false;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblPergunta = new Label();
            this.btnSim = new Button();
            this.btnNao = new Button();
            this.SuspendLayout();
            // 
            // lblPergunta
            // 
            this.lblPergunta.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.lblPergunta.Location = new Point(12, 12);
            this.lblPergunta.Name = "lblPergunta";
            this.lblPergunta.Size = new Size(420, 70);
            this.lblPergunta.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnSim
            // 
            this.btnSim.Font = new Font("Microsoft Sans Serif", 12F);
            this.btnSim.Location = new Point(60, 95);
            this.btnSim.Name = "btnSim";
            this.btnSim.Size = new Size(140, 45);
            this.btnSim.TabIndex = 0;
            this.btnSim.Text = "Sim";
            this.btnSim.Click += new EventHandler(this.btnSim_Click);
            // 
            // btnNao
            // 
            this.btnNao.Font = new Font("Microsoft Sans Serif", 12F);
            this.btnNao.Location = new Point(244, 95);
            this.btnNao.Name = "btnNao";
            this.btnNao.Size = new Size(140, 45);
            this.btnNao.TabIndex = 1;
            this.btnNao.Text = "Não";
            this.btnNao.Click += new EventHandler(this.btnNao_Click);
            // 
            // Confirmacoes
            // 
            this.AcceptButton = this.btnSim;
            this.CancelButton = this.btnNao;
            this.ClientSize = new Size(444, 155);
            this.Controls.Add(this.lblPergunta);
            this.Controls.Add(this.btnSim);
            this.Controls.Add(this.btnNao);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "Confirmacoes";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Confirmação";
            this.ResumeLayout(false);
        }
    }
}
