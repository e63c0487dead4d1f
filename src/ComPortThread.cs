using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace elrodor
{
    /// <summary>
    /// Reads what the gauge sends over the chosen COM port on a background thread, keeps it in a buffer and
    /// shows it in the window as it arrives.
    /// </summary>
    public class ComPortThread
    {
        private static ComPortThread instance;

        private MainWindow mainWindow;

        // Text read since the last ClearData; shared by the reading thread and the window.
        private StringBuilder buffer = new StringBuilder();

        private SerialPort serialPort;

        private ComPortThread(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        /// <summary>
        /// Returns the one instance of the program.
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <returns></returns>
        public static ComPortThread GetInstance(MainWindow mainWindow)
        {
            if (instance == null)
            {
                instance = new ComPortThread(mainWindow);
            }
            return instance;
        }

        /// <summary>
        /// Closes the open port, if any, and starts reading the given one. A null or empty name, or a port that
        /// can't be opened, leaves it closed.
        /// </summary>
        /// <param name="portName"></param>
        public void OpenPort(string portName)
        {
            if (serialPort != null)
            {
                // Closing makes the pending Read of the reading thread throw, which ends it.
                serialPort.Close();
                serialPort = null;
            }

            if (String.IsNullOrEmpty(portName))
            {
                return;
            }

            SerialPort port = new SerialPort(portName);
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                // Absent, busy or no access: the port stays closed.
                return;
            }
            serialPort = port;

            Thread thread = new Thread(() => ReadPort(port));
            thread.IsBackground = true;
            thread.Start();
        }

        private void ReadPort(SerialPort port)
        {
            char[] received = new char[1024];
            try
            {
                while (true)
                {
                    int count = port.Read(received, 0, received.Length);
                    string data;
                    lock (buffer)
                    {
                        buffer.Append(received, 0, count);
                        data = buffer.ToString();
                    }
                    // Called outside the lock: it waits for the UI thread.
                    mainWindow.UpdateDisplayedData(data);
                }
            }
            catch (Exception)
            {
                // The port was closed or lost, or the window is gone: reading ends.
            }
        }

        /// <summary>
        /// Returns all the text read since the last ClearData.
        /// </summary>
        /// <returns></returns>
        public string GetData()
        {
            lock (buffer)
            {
                return buffer.ToString();
            }
        }

        /// <summary>
        /// Empties the buffer.
        /// </summary>
        public void ClearData()
        {
            lock (buffer)
            {
                buffer.Clear();
            }
        }
    }
}
