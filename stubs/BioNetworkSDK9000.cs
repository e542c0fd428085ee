// Stand-in for the BIO9000 network SDK (namespace Brarenix.Bio.NetworkSDK9000): reads and writes
// the network settings of a BIO9000 terminal found by its MAC address. There are no terminals
// here: the device side (the method marked so below) puts a terminal on the network, the program's
// writes are recorded on it (Commands) and its reads return what the terminal holds.
using System;
using System.Collections.Generic;
using Brarenix.Bio.Data;

namespace Brarenix.Bio.NetworkSDK9000
{
    public class Network_Bio9000_SDK
    {
        private static readonly Network_Bio9000_SDK instance = new Network_Bio9000_SDK();
        private readonly Dictionary<string, BioNetworkInfo> terminals = new Dictionary<string, BioNetworkInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> commands = new List<string>();

        public static Network_Bio9000_SDK Instance
        {
            get { return instance; }
        }

        /// <summary>The settings of the terminal of this MAC address, or null when none answers.</summary>
        public BioNetworkInfo GeTerminalNetworkInfo(string mac)
        {
            lock (terminals)
            {
                BioNetworkInfo info;
                if (!terminals.TryGetValue(mac, out info))
                    return null;
                return new BioNetworkInfo { Mac = info.Mac, TerminalIP = info.TerminalIP, Subnet = info.Subnet, Gateway = info.Gateway, ServerIP = info.ServerIP, Port = info.Port };
            }
        }

        /// <summary>Writes the settings to the terminal of this MAC address; false when none answers.</summary>
        public bool SetTerminalNetworkInfo(string mac, string strTerminalIP, string strSubnet, string strGateway, string strServerIP, int port)
        {
            lock (terminals)
            {
                commands.Add(string.Format("SetTerminalNetworkInfo {0} {1} {2} {3} {4} {5}", mac, strTerminalIP, strSubnet, strGateway, strServerIP, port));
                if (!terminals.ContainsKey(mac))
                    return false;
                terminals[mac] = new BioNetworkInfo { Mac = mac, TerminalIP = strTerminalIP, Subnet = strSubnet, Gateway = strGateway, ServerIP = strServerIP, Port = port };
                return true;
            }
        }

        /// <summary>The commands the program sent, oldest first.</summary>
        public string[] Commands
        {
            get { lock (terminals) return commands.ToArray(); }
        }

        // ---- Device side: the terminals on the network, called by a test or a simulator ----

        /// <summary>Device side: a terminal of this MAC address with these settings answers on the network.</summary>
        public void AddTerminal(BioNetworkInfo settings)
        {
            lock (terminals) terminals[settings.Mac] = settings;
        }
    }
}
