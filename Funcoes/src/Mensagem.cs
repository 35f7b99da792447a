using System;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace Funcoes
{
    /// <summary>
    /// Mensagem ao operador. Com Tempo maior que zero a janela se fecha sozinha após Tempo segundos;
    /// com zero o operador a fecha no OK. Também lê diretamente uma balança serial de saída contínua
    /// (porta COMn a 9600 8N1), cujos quadros são STX + "&lt;mcu&gt;" + peso em kg + "kg" ... + ETX.
    /// </summary>
    public class Mensagem : Form
    {
        private SerialPort PortaBalanca;
        private string Leitura = "";

        public Mensagem(string Texto, int Tempo, string x)
        {
            Text = "Mensagem";
            ClientSize = new Size(420, 160);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Label lblTexto = new Label { Text = Texto, Font = new Font(Font.FontFamily, 11), TextAlign = ContentAlignment.MiddleCenter };
            lblTexto.SetBounds(10, 10, 400, 105);
            Controls.Add(lblTexto);
            if (Tempo > 0)
            {
                System.Windows.Forms.Timer Relogio = new System.Windows.Forms.Timer { Interval = Tempo * 1000 };
                Relogio.Tick += (s, e) => { Relogio.Stop(); Close(); };
                Load += (s, e) => Relogio.Start();
                FormClosed += (s, e) => Relogio.Dispose();
            }
            else
            {
                Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
                btnOK.SetBounds(170, 125, 80, 25);
                Controls.Add(btnOK);
                AcceptButton = btnOK;
            }
        }

        public void abrePortaDireto(int porta)
        {
            PortaBalanca = new SerialPort();
            PortaBalanca.PortName = "COM" + porta;
            PortaBalanca.BaudRate = 9600;
            PortaBalanca.Open();
            Leitura = "";
        }

        /// <summary>Peso em kg do último quadro completo recebido em até 100 ms; 0 se nenhum chegou.</summary>
        public float pegaPesoDireto()
        {
            for (int i = 0; i < 10; i++)
            {
                Leitura += PortaBalanca.ReadExisting();
                int fim = Leitura.LastIndexOf((char)3);
                int ini = fim > 0 ? Leitura.LastIndexOf((char)2, fim) : -1;
                if (ini >= 0)
                {
                    string quadro = Leitura.Substring(ini + 1, fim - ini - 1);
                    Leitura = Leitura.Substring(fim + 1);
                    int p = quadro.IndexOf("<mcu>"), k = quadro.IndexOf("kg");
                    float peso = 0;
                    if (p >= 0 && k > p) float.TryParse(quadro.Substring(p + 5, k - p - 5), NumberStyles.Float, CultureInfo.InvariantCulture, out peso);
                    return peso;
                }
                Thread.Sleep(10);
            }
            return 0;
        }

        public void fechaPortaDireto()
        {
            if (PortaBalanca != null && PortaBalanca.IsOpen) PortaBalanca.Close();
        }
    }
}
