/*
 * Opens a serial port to a scale and, as text arrives, splits it into readings and keeps a reading
 * once it repeats enough times in a row. Pesar configures and opens the shared static port and
 * subscribes the handler. The handler compares each reading with the previous one, stores a stable
 * value in peso and closes the port. peso stays empty until then.
 */
using System;
using System.IO.Ports;


namespace Funcoes
{
    public class BalancaContinuo
    {
        private static bool _continue;
        /// <summary>
        /// Static, so it is shared by every instance, and each Pesar call closes whatever port was
        /// left open.
        /// </summary>
        private static SerialPort _serialPort;

        public string peso = "";
        private string leituraAnterior = "";
        private int contLeituraIgual = 0;
        public void Pesar(string PortName, int BaudRate, long parity, int databits)
        {
            StringComparer stringComparer = StringComparer.OrdinalIgnoreCase;
            try
            {
                // Errors while closing the old port are ignored so a new port can still be
                // created.
                if (_serialPort != null && _serialPort.IsOpen) _serialPort.Close();
            }
            catch { }
            _serialPort = new SerialPort();
            _serialPort.PortName = PortName;

            // Codes 0, 1 and 2 pick 2400, 4800 and 9600 baud; any other code leaves the port's
            // default rate.
            switch (BaudRate)
            {
                case 0:
                    _serialPort.BaudRate = 2400;
                    break;
                case 1:
                    _serialPort.BaudRate = 4800;
                    break;
                case 2:
                    _serialPort.BaudRate = 9600;
                    break;
            }
            _serialPort.Parity = (Parity)parity;
            switch (databits)
            {
                case 0:
                    _serialPort.DataBits = 7;
                    break;
                case 1:
                    _serialPort.DataBits = 8;
                    break;
            }
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;
            _serialPort.Open();
            _continue = true;

            _serialPort.DataReceived += Balanca_Direto_DataReceived;
        }

        private void Balanca_Direto_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string pesoLeitura = "";
            pesoLeitura = _serialPort.ReadExisting();
            /*"<STX>0239830<mcu>20.730kg<mdp>00<mgs>0<mst>00<mnp>0<mte>5471<ETX>"*/
            pesoLeitura = pesoLeitura.Replace((char)2, '0');
            // STX becomes '0' and ETX becomes a carriage return, so both CR and ETX end a reading.
            pesoLeitura = pesoLeitura.Replace((char)3, (char)13);
            string[] readings = pesoLeitura.Split((char)13);

            foreach (String leitura in readings)
            {
                if (leituraAnterior == "")
                {
                    leituraAnterior = leitura;
                    contLeituraIgual = 0;
                }
                else
                {
                    if (leitura == leituraAnterior)
                    {
                        contLeituraIgual = contLeituraIgual + 1;
                        // Twelve identical readings in a row bring the count to 11, which is
                        // enough.
                        if (contLeituraIgual > 10)
                        {
                            peso = leituraAnterior;
                            _continue = false;
                            _serialPort.Close();
                        // Leaves the loop, so later readings in the same chunk are skipped.
                        break;
                    }
                }
                else
                {
                    leituraAnterior = leitura;
                    contLeituraIgual = 0;
                }
            }
        }
        }
        }
}
