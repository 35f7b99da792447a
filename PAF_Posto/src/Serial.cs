/*
 * Wraps one serial port at a time for short exchanges: Conectar clears Conteudo and opens a new
 * port, EscreveNaPorta writes a text frame, reply bytes are appended to Conteudo as they arrive,
 * and Desconectar closes the port. Callers poll Conteudo until it fills or they give up.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace PAF_Posto
{
    public class Serial
    {
        private SerialPort _Serial;

        /// <summary>
        /// Reply received since the last Conectar; it is written from the port's receive event and
        /// read on the caller's thread.
        /// </summary>
        public string Conteudo = "";

        public void Conectar(string Porta)
        {
            Conteudo = "";

            // A new SerialPort each time, at 9600 baud, 8 data bits, no parity, one stop bit and
            // DTR on; Open throws if the port cannot be opened.
            _Serial = new SerialPort();
            _Serial.DataReceived += _Serial_DataReceived;
            _Serial.Encoding = System.Text.Encoding.GetEncoding(28591);
            _Serial.PortName = Porta;
            _Serial.BaudRate = 9600;
            _Serial.Parity = Parity.None;
            _Serial.StopBits = StopBits.One;
            _Serial.DataBits = 8;
            _Serial.DtrEnable = true;
            _Serial.RtsEnable = false;
            _Serial.Open();
        }

        /// <summary>
        /// Called before any Conectar, _Serial is null and the exception goes to a message box
        /// instead of the caller.
        /// </summary>
        public void Desconectar()
        {
            try
            {
                if (_Serial.IsOpen)
                {
                    _Serial.Close();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString(), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        public void EscreveNaPorta(string Texto)
        {
            try
            {
                _Serial.Write(Texto);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString(), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void _Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort _SerialPort = (SerialPort)sender;
                byte[] readByte = new byte[_SerialPort.BytesToRead];
                _SerialPort.Read(readByte, 0, readByte.Length);
                for (int a = 0; a < readByte.Length; a++)
                {
                    // Each byte becomes the char with the same code, so values above 127 are kept
                    // as they are rather than decoded.
                    Conteudo += Convert.ToChar(readByte[a]).ToString();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString(), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
    }
}
