/*
 * Reads a weight from a scale in two ways while a Mensagem window is shown. Pesa calls the native
 * library directly: it opens the serial port with the public settings fields and polls the
 * reading. It then closes the port and converts the text reading, dividing it by 1000. PesaDireto
 * leaves opening, reading and closing the port to the Mensagem window and polls until it gets a
 * non-zero value or runs out of tries.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using System.Windows.Forms;
using System.Drawing.Printing;
using Funcoes;

namespace Funcoes
{
    public class CapturaPeso
    {
        public int Porta = 0;
        public int Baude = 0;
        public int DataBit = 0;
        public int Paridad = 0;

        [DllImport("P05.DLL")]
        private static extern int PegaPeso(int OpcaoEscrita, StringBuilder Peso, string Local);

        [DllImport("P05.DLL")]
        private static extern int AbrePorta(int Porta, int BaudRate, int DataBits, int Paridade);

        [DllImport("P05.DLL")]
        private static extern int FechaPorta();

        public float Pesa()
        {
            float Peso = 0;
            int AbrePorta = 0;
            int Const_Loop = 0;
            // Port 0 means no scale is set; the method returns 0 without showing the window.
            if (this.Porta == 0)
            { return 0; }
            Mensagem TelaMsg = new Mensagem("Aguardando pesagem do produto na balança!", 0, "");
            try
            {
                TelaMsg.Show();
            }
            catch
            { }
            // A result of 1 means the port opened. A failed native call leaves AbrePorta at 0, so
            // no reading is tried.
            try { AbrePorta = CapturaPeso.AbrePorta(this.Porta, this.Baude, this.DataBit, this.Paridad); }
            catch { }
            if (AbrePorta == 1)
            {
                // The buffer starts as "00000" so the loop runs at least once; PegaPeso writes the
                // reading into it.
                StringBuilder Peso_Lido = new StringBuilder("00000");
                while (Peso_Lido.ToString().Substring(0, 4) == "0000")
                {
                    Const_Loop++;
                    try { CapturaPeso.PegaPeso(1, Peso_Lido, ""); }
                    catch { }
                    // The first two reads have no pause and later reads wait one second. The break
                    // comes at count 11, so there are at most 11 reads and 9 seconds of waiting.
                    if (Const_Loop > 2) System.Threading.Thread.Sleep((1) * 1000);
                    if (Const_Loop > 10)
                    {
                        break;
                    }
                }
                try { CapturaPeso.FechaPorta(); }
                catch { }
                if (Peso_Lido.Length > 0) { Single.TryParse(Peso_Lido.ToString(), out Peso); }
                // For example, a reading of "01250" parses to 1250 and is returned as 1.25; text
                // that fails to parse gives 0.
                if (Peso > 0) { Peso = Peso / 1000; }
            }
            try
            {
                TelaMsg.Close();
            }
            catch
            { }

            return Peso;
        }
        public float PesaDireto(string MSG, int tempo, bool conferencia)
        {
            float Peso = 0;
            int Tentativa = 0;

            // The do-while runs while Tentativa <= Const_Loop, so there are up to 1001 reads
            // normally and 101 in conferencia mode.
            int Const_Loop = 1000;
            if (conferencia) Const_Loop = 100;

            Mensagem TelaMsg = new Mensagem(MSG, tempo, "");
            try
            {
                TelaMsg.Show();
                TelaMsg.abrePortaDireto(this.Porta);
                do
                {
                    Peso = TelaMsg.pegaPesoDireto();
                    TelaMsg.Refresh();
                    Tentativa++;
                }
                while (Peso == 0 && Tentativa <= Const_Loop);
                TelaMsg.fechaPortaDireto();

                TelaMsg.Close();
                TelaMsg.Dispose();
            }
            catch (Exception ex)
            {
                // On any failure the exception text is shown, and the last value read is returned,
                // or 0 if none.
                MessageBox.Show("Não foi possível capturar peso da balança" + ex);
            }
            return Peso;
        }
    }
}
