// Stand-in for a Bluetooth stack: .NET Framework has no Bluetooth API and no Bluetooth package is
// served. The devices in range are the files of the folder bluetooth in $POS_DEVICES: a file's name
// is the device's address, its content "pin port name": the pin that it pairs with, the loopback
// TCP port that carries its serial stream, and its name. Pairings last as long as the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace Bluetooth
{
    public class BluetoothDevice
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public bool Authenticated { get; set; }
    }

    public static class BluetoothRadio
    {
        private static HashSet<string> _paired = new HashSet<string>();

        private static string Folder
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("POS_DEVICES"), "bluetooth"); }
        }

        private static string[] Read(string address)
        {
            return File.ReadAllText(Path.Combine(Folder, address)).Trim().Split(new[] { ' ' }, 3);
        }

        public static BluetoothDevice[] Discover()
        {
            return Directory.GetFiles(Folder).Select(Path.GetFileName).Select(address => new BluetoothDevice
            {
                Address = address,
                Name = Read(address)[2],
                Authenticated = _paired.Contains(address)
            }).ToArray();
        }

        public static bool Pair(string address, string pin)
        {
            if (!File.Exists(Path.Combine(Folder, address)) || Read(address)[0] != pin)
            {
                return false;
            }
            lock (_paired)
            {
                _paired.Add(address);
            }
            return true;
        }

        /// <summary>The device's serial stream; IOException when the device is not paired.</summary>
        public static Stream Connect(string address)
        {
            if (!_paired.Contains(address))
            {
                throw new IOException(address + " is not paired");
            }
            return new TcpClient("localhost", int.Parse(Read(address)[1])).GetStream();
        }
    }
}
