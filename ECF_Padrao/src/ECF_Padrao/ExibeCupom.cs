/*
 * Shows a receipt's text full screen in a read-only, centred monospace box, and after the modal
 * call returns the caller can read whether the user asked to print it. Mostra fills the box,
 * clears ImprimirCupom, restarts the ten-second Tempo timer and blocks in ShowDialog. The timer
 * tick, Imprimir or Fechar end that call, and only Imprimir leaves ImprimirCupom true. Fechar,
 * clicked or raised by Fecha, also disposes the form, so it cannot be shown again afterwards.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ECF_Epson;

namespace ECF_Padrao
{
    public class ExibeCupom : Form
    {
        /// <summary>
        /// The caller reads this once Mostra returns; only the Imprimir button sets it, and each
        /// Mostra resets it.
        /// </summary>
        public bool ImprimirCupom = false;

        private Timer Tempo;
        private Panel pnlFundo;
        private Panel pnlCupom;
        private Panel panel9;
        private TextBox txtCupom;

        public void Fecha()
        {            
            // Blocks the calling thread for 2000 ms before closing, so nothing else on that thread
            // runs in the meantime.
            System.Threading.Thread.Sleep(2000);
            this.btnFechar.PerformClick();
        }
        
        private string cupomImprimir = "";
        private Panel panel24;
        private Panel panel25;
        private int Segundos = 0;

        private static ImpressoraECF MinhaECF;
       
        private Button btnFechar;
        private Button btnImprimir;

        private System.ComponentModel.IContainer components = null;
       
        public ExibeCupom()
        {
            InitializeComponent();
        }

        public void Mostra(string cupom)
        {
            this.Refresh();
            this.ImprimirCupom = false;
            this.txtCupom.Text = cupom;
            cupomImprimir = cupom;
            this.Refresh();
            pnlFundo.BackColor = Color.FromArgb(0, 51, 94);
            // Stop then Start restarts the full 10000 ms count, because the timer is already
            // enabled from construction.
            this.Tempo.Stop();
            this.Tempo.Start();
            this.ShowDialog();
        }

        private void ativaTempo()
        {
            this.Close();
        }

        private void Tempo_Tick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ExibeCupom_Load(object sender, EventArgs e)
        {
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = false;
            this.TopMost = false;
            this.Hide();
            this.Update();
            this.Refresh();
            this.Close();
            this.Dispose();
        }

        private void btnImprimir_Click(object sender, EventArgs e)
        {
            this.ImprimirCupom = true;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Tempo = new Timer(this.components);
            this.pnlFundo = new Panel();
            this.pnlCupom = new Panel();
            this.panel9 = new Panel();
            this.txtCupom = new TextBox();
            this.panel24 = new Panel();
            this.panel25 = new Panel();
            this.btnFechar = new Button();
            this.btnImprimir = new Button();
            this.pnlFundo.SuspendLayout();
            this.pnlCupom.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel25.SuspendLayout();
            this.SuspendLayout();
            // 
            // Tempo
            // 
            this.Tempo.Enabled = true;
            this.Tempo.Interval = 10000;
            this.Tempo.Tick += new EventHandler(this.Tempo_Tick);
            // 
            // pnlFundo
            // 
            this.pnlFundo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlFundo.BackColor = Color.Transparent;
            this.pnlFundo.Controls.Add(this.pnlCupom);
            this.pnlFundo.Location = new Point(-5, -1);
            this.pnlFundo.Name = "pnlFundo";
            this.pnlFundo.Size = new Size(1035, 666);
            this.pnlFundo.TabIndex = 0;
            // 
            // pnlCupom
            // 
            this.pnlCupom.Anchor = AnchorStyles.None;
            this.pnlCupom.BackColor = Color.Transparent;
            this.pnlCupom.Controls.Add(this.panel9);
            this.pnlCupom.Controls.Add(this.panel24);
            this.pnlCupom.Controls.Add(this.panel25);
            this.pnlCupom.Location = new Point(165, 15);
            this.pnlCupom.Name = "pnlCupom";
            this.pnlCupom.Padding = new Padding(30, 0, 40, 0);
            this.pnlCupom.Size = new Size(705, 636);
            this.pnlCupom.TabIndex = 18;
            // 
            // panel9
            // 
            this.panel9.BackColor = Color.FromArgb(255, 255, 192);
            this.panel9.Controls.Add(this.txtCupom);
            this.panel9.Dock = DockStyle.Fill;
            this.panel9.Location = new Point(30, 0);
            this.panel9.Name = "panel9";
            this.panel9.Size = new Size(635, 528);
            this.panel9.TabIndex = 8;
            // 
            // txtCupom
            // 
            this.txtCupom.AcceptsReturn = true;
            this.txtCupom.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtCupom.BackColor = Color.FromArgb(255, 255, 220);
            this.txtCupom.Font = new Font("Courier New", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtCupom.Location = new Point(-40, 0);
            this.txtCupom.Multiline = true;
            this.txtCupom.Name = "txtCupom";
            this.txtCupom.ReadOnly = true;
            this.txtCupom.ScrollBars = ScrollBars.Vertical;
            this.txtCupom.Size = new Size(675, 528);
            this.txtCupom.TabIndex = 1;
            this.txtCupom.TabStop = false;
            this.txtCupom.TextAlign = HorizontalAlignment.Center;
            // 
            // panel24
            // 
            this.panel24.BackColor = Color.Transparent;
            this.panel24.Dock = DockStyle.Bottom;
            this.panel24.Location = new Point(30, 528);
            this.panel24.Name = "panel24";
            this.panel24.Size = new Size(635, 16);
            this.panel24.TabIndex = 7;
            // 
            // panel25
            // 
            this.panel25.BackColor = Color.Transparent;
            this.panel25.Controls.Add(this.btnFechar);
            this.panel25.Controls.Add(this.btnImprimir);
            this.panel25.Dock = DockStyle.Bottom;
            this.panel25.ForeColor = Color.MidnightBlue;
            this.panel25.Location = new Point(30, 544);
            this.panel25.Name = "panel25";
            this.panel25.Padding = new Padding(5);
            this.panel25.Size = new Size(635, 92);
            this.panel25.TabIndex = 6;
            // 
            // btnFechar
            // 
            this.btnFechar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnFechar.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnFechar.Location = new Point(8, 22);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new Size(182, 62);
            this.btnFechar.TabIndex = 3;
            this.btnFechar.Text = "Fechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            this.btnFechar.Click += new EventHandler(this.btnFechar_Click);
            // 
            // btnImprimir
            // 
            this.btnImprimir.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnImprimir.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnImprimir.Location = new Point(450, 22);
            this.btnImprimir.Name = "btnImprimir";
            this.btnImprimir.Size = new Size(182, 62);
            this.btnImprimir.TabIndex = 2;
            this.btnImprimir.Text = "Imprimir";
            this.btnImprimir.UseVisualStyleBackColor = true;
            this.btnImprimir.Click += new EventHandler(this.btnImprimir_Click);
            // 
            // ExibeCupom
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(0, 51, 94);
            this.ClientSize = new Size(1024, 660);
            this.Controls.Add(this.pnlFundo);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ExibeCupom";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ExibeCupom";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.ExibeCupom_Load);
            this.pnlFundo.ResumeLayout(false);
            this.pnlCupom.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.panel9.PerformLayout();
            this.panel25.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
