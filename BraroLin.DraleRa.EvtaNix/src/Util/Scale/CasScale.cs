using System;
using System.IO.Ports;

namespace BraroLin.DraleRa.EvtaNix.Util.Scale
{
    /// <summary>
    /// Весы CAS.
    /// </summary>
    public class CasScale
    {
        /// <summary>
        /// COM-порт устройства.
        /// </summary>
        SerialPort _port;
        /// <summary>
        /// Флаг отображающий о получении новой массы.
        /// </summary>
        public bool _isNewValue = false;
        /// <summary>
        /// Полученные данные из весов.
        /// </summary>
        public double _value = .0d;
        /// <summary>
        /// Полученные данные из сканера в строковом формате.
        /// </summary>
        public string _stringValue;

        delegate void LineReceivedEvent(string line);

        /// <summary>
        /// Весы типа CAS.
        /// </summary>
        /// <param name="portNumber">Номер порта с которого считываем данные.</param>
        /// <param name="mode">Режим работы устройства.</param>
        public CasScale(string portNumber, int mode)
        {
            _port = new SerialPort();
            OpenPort(portNumber, mode);
            // Mode selects the handler: 1 CAS scale, 2 line scanner, 3 Massa-K scale at 4800 baud,
            // 4 applicator, 5 streaming scanner. Any other mode opens the port with no handler
            // attached.
            if (mode == 1)
            {
                _port.DataReceived += new SerialDataReceivedEventHandler(ScaleDataReceivedHandler);
            }
            if (mode == 2)
            {
                _port.DataReceived += new SerialDataReceivedEventHandler(ScanerDataReceivedHandler);
            }
            if (mode == 3)
            {
                _port.DataReceived += new SerialDataReceivedEventHandler(ScaleMkDataReceivedHandler);
            }
            if (mode == 4)
            {
                _port.DataReceived += new SerialDataReceivedEventHandler(ApplicatorDataReceivedHandler);
            }
            if (mode == 5)
            {
                _port.DataReceived += new SerialDataReceivedEventHandler(StreamScanerDataReceivedHandler);
            }
        }

        /// <summary>
        /// Обработка события - получение данных порта с весов CAS.
        /// </summary>
        /// <param name="sender">Порт весов.</param>
        /// <param name="e">Аргумет события.</param>
        private void ScaleDataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string line;

                // DataReceived fires on a pool thread, and the public fields are written without
                // locking. ReadLine may time out after 1000 ms if no newline arrives.
                line = ((SerialPort)sender).ReadLine();
                line = line.TrimEnd(new char[] { '\r', '\n' });
                Console.WriteLine("Data Received:" + line);
                line = line.Replace("kg", "");
                Console.WriteLine("Data Received2:" + line);
                line = line.Replace(" ", "");
                // The point is swapped for the current culture's decimal separator. A line that
                // does not parse leaves the last weight and its flag unchanged.
                line = line.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                Console.WriteLine("Data Received3:" + line);
                if (line != "" && double.TryParse(line, out double value))
                {
                    _value = value;
                    _isNewValue = true;
                    Console.WriteLine("Weight:" + _value.ToString());
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
                Console.WriteLine("Ошибка считывания веса");
            }
        }

        /// <summary>
        /// Обработка события - получение данных порта с весов Масса-К.
        /// </summary>
        /// <param name="sender">Порт весов.</param>
        /// <param name="e">Аргумет события.</param>
        private void ScaleMkDataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                int n = sp.BytesToRead; // количество принятых байт
                // Reads once at least 10 bytes are pending, takes the first frame and discards the
                // rest; fewer are left for a later event.
                if (n >= 10)
                {
                    byte[] buf = new byte[n];
                    sp.Read(buf, 0, n);
                    // Bytes 2 and 3 form a little-endian gram count, e.g. 0x88 0x13 gives 5000 g,
                    // which is 5.0. Zero readings are not flagged as new.
                    _value = ((double)buf[2] + 256 * buf[3]) / 1000;
                    if (_value != 0)
                    {
                        _isNewValue = true;
                        Console.WriteLine("Weight:" + _value.ToString());
                    }
                    _port.DiscardInBuffer();
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
                Console.WriteLine("Ошибка считывания веса");
            }
        }

        /// <summary>
        /// Обработка события - получение данных порта с последовательным сканером.
        /// </summary>
        /// <param name="sender">Порт сканера.</param>
        /// <param name="e">Аргумет события.</param>
        private void ScanerDataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string barcode;
                barcode = ((SerialPort)sender).ReadLine();
                if (barcode != "")
                {
                    barcode = barcode.TrimEnd(new char[] { '\r', '\n' });
                    _stringValue = barcode;
                    _isNewValue = true;
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
                Console.WriteLine("Ошибка считывания кода");
            }
        }

        private void StreamScanerDataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string barcode;
                barcode = ((SerialPort)sender).ReadLine();
                if (barcode != "")
                {
                    barcode = barcode.TrimEnd(new char[] { '\r', '\n' });
                    _stringValue = barcode;
                    _isNewValue = true;
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
                Console.WriteLine("Ошибка считывания кода");
            }
        }

        /// <summary>
        /// Обработка события - получение данных порта с аппликатора.
        /// </summary>
        /// <param name="sender">Порт аппликатора.</param>
        /// <param name="e">Аргумет события.</param>
        private void ApplicatorDataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string line;

                line = ((SerialPort)sender).ReadLine();
                if (line != "")
                {
                    line = line.TrimEnd(new char[] { '\r', '\n' });
                    _stringValue = line;
                    // Only the exact line " PRINT 1", with its leading space, triggers an event;
                    // the fixed 0.1 stands in as a nonzero value.
                    if (line == " PRINT 1")
                    {
                        _isNewValue = true;
                        _value = 0.1;
                    }
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
                Console.WriteLine("Ошибка считывания кода");
            }
        }

        /// <summary>
        /// Открыть порт.
        /// </summary>
        /// <param name="portNumber">Номер порта, который нужно открыть.</param>
        /// <param name="mode">Режим работы устройства.</param>
        public void OpenPort(string portNumber, int mode)
        {
            try
            {
                _port.PortName = portNumber;
                _port.BaudRate = 9600;
                _port.Parity = Parity.None;
                _port.DataBits = 8;
                _port.StopBits = StopBits.One;
                _port.ReadTimeout = 1000;
                _port.WriteTimeout = 1000;
                if (mode == 3)
                {
                    _port.BaudRate = 4800;
                }
                // Open failures are only written to the console, so the object can exist with a
                // closed port.
                if (!_port.IsOpen)
                {
                    _port.Open();
                    _port.DiscardInBuffer();
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine("ERROR: невозможно открыть порт:" + exp.ToString());
            }
        }

        /// <summary>
        /// Закрыть порт.
        /// </summary>
        public void ClosePort()
        {
            string[] available_ports = SerialPort.GetPortNames();

            try
            {
                _port.Close();
            }
            catch (Exception exp)
            {
                Console.WriteLine("ERROR: невозможно закрыть порт:" + exp.ToString());
            }
        }

        /// <summary>
        /// Читает строки данных из порта.
        /// </summary>
        /// <returns>Строка прочитанная из порта.</returns>
        public string ReadPortData()
        {
            try
            {
                // Any failure, including a timeout, returns "", the same as an empty line.
                return _port.ReadLine();
            }
            catch
            {
                return "";
            }
        }
    }
}
