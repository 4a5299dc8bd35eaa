using G.DeskCommon.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace G.DeskCommon
{
    /// <summary>
    /// Devices on serial ports. A port stays open once opened, one for each address, until
    /// CommSafeClose.
    /// </summary>
    public class CommOperation
    {
        private static Dictionary<string, SerialPort> _ports = new Dictionary<string, SerialPort>();

        public static void FindDevices(out string[] addresses)
        {
            addresses = SerialPort.GetPortNames();
        }

        /// <summary>Writes the bytes of hex to the port.</summary>
        public static int Print(string address, int boudRate, string hex)
        {
            var bytes = CommonClass.HexToBytes(hex);
            return Use(address, boudRate, port => port.Write(bytes, 0, bytes.Length));
        }

        public static int Check(string address, int boudRate)
        {
            return Use(address, boudRate, port => { });
        }

        public static void CommSafeClose()
        {
            lock (_ports)
            {
                foreach (var port in _ports.Values)
                {
                    port.Close();
                }
                _ports.Clear();
            }
        }

        /// <summary>
        /// Runs action on the port, opened first if it is not yet; ConnectFaild when it can't be
        /// opened, ReadOrWriteFaild when the action fails.
        /// </summary>
        protected static int Use(string address, int boudRate, Action<SerialPort> action)
        {
            SerialPort port;
            lock (_ports)
            {
                if (!_ports.TryGetValue(address, out port))
                {
                    port = new SerialPort(address, boudRate) { ReadTimeout = 3000, WriteTimeout = 3000 };
                    try
                    {
                        port.Open();
                    }
                    catch (Exception ex)
                    {
                        Logger.Current.Error(address + ": " + ex.Message);
                        return PrinterStatusCode.ConnectFaild;
                    }
                    _ports.Add(address, port);
                }
            }
            try
            {
                action(port);
                return PrinterStatusCode.Success;
            }
            catch (Exception ex)
            {
                Logger.Current.Error(address + ": " + ex.Message);
                return PrinterStatusCode.ReadOrWriteFaild;
            }
        }
    }
}
