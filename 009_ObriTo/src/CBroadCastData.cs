/*
 * Builds the list of target addresses that the wake-on-LAN sender walks, and keeps the UDP port to
 * send to. The constructor does one of two things. It either stores one caller-given public domain
 * name, or, for the local network, derives two broadcast-style addresses from each IPv4 address of
 * this host. AddIPAddress can append more targets afterwards. CWolClient.BroadcastMagicPacket
 * reads the targets through GetList and the port through GetPort.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace ObriTo
{
	class CBroadCastData
	{
		/// <summary>
		/// Targets in insertion order. Entries may be dotted IPv4 strings or host names, and
		/// duplicates are kept, for example when two local addresses share the same first three
		/// parts.
		/// </summary>
		private List<string> m_sBCastLst;
		private bool m_bPublicDmn;
		private int m_nPort;

		/// <summary>
		/// Returns 1 on every path. Each lookup step catches and logs its own exceptions, so a
		/// failure keeps whatever addresses were added before it and never reaches the constructor.
		/// </summary>
		private int load_local_broadcast_address_list()
		{
			int r = 1;
			string hostName = string.Empty;

			try
			{
				hostName = Dns.GetHostName();
				RPCSuiteLog.WriteLogFile("rpc::WOL : Computer name : " + hostName);
			}
			catch (System.Net.Sockets.SocketException exp)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught!!!");
				RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + exp.Source);
				RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + exp.Message);
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught!!!");
				RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + ex.Source);
				RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
			}
			try
			{
				IPAddress[] addrList = Dns.GetHostEntry(hostName).AddressList;
				string myIP = string.Empty; 
				foreach (IPAddress addr in addrList )
				{
					if (addr.AddressFamily.ToString() == "InterNetwork")
					{
						myIP = string.Empty;
						myIP = addr.ToString();
						RPCSuiteLog.WriteLogFile("rpc::WOL : IP Address : " + myIP);
						if (myIP.Length > 0)
						{
							string tempStr = myIP.Substring(0, myIP.LastIndexOf('.'));

							m_sBCastLst.Add(tempStr + ".255");
							m_sBCastLst.Add(tempStr + ".127");

							RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast Address : " + tempStr + ".255");
							RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast Address : " + tempStr + ".127");
						}
					}
				}
			}
			catch (System.ArgumentNullException exp)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
				RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + exp.Source);
				RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + exp.Message);
			}
			catch (System.ArgumentOutOfRangeException exp)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentOutOfRangeException caught!!!");
				RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + exp.Source);
				RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + exp.Message);
			}
			catch (System.Net.Sockets.SocketException exp)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught!!!");
				RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + exp.Source);
				RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + exp.Message);
			}
			catch (System.ArgumentException exp)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
				RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + exp.Source);
				RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + exp.Message);
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught!!!");
				RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
				RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
			}
			return r;
		}
		
		
		/// <summary>
		/// With the defaults, the local list is loaded. When bPbDmn is true, the name is added only
		/// if it is not "0". So bPbDmn true with the default name leaves the list empty until
		/// AddIPAddress is called.
		/// </summary>
		public CBroadCastData(int nPort = 9, bool bPbDmn = false, string sDmnName = "0")
		{
			m_nPort = nPort;
			m_bPublicDmn = bPbDmn;
			m_sBCastLst = new List<string>();

			if (bPbDmn && sDmnName != "0")
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast to public domain");
				m_sBCastLst.Add(sDmnName);	// Publicly visible domain name
			}

			if (!m_bPublicDmn)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast to local network");
				load_local_broadcast_address_list();
			}
		}

		/// <summary>
		/// No check is made here. The sender looks up a value that is not an IP address as a host
		/// name; one that does not resolve fails there.
		/// </summary>
		public void AddIPAddress(string sIPAddr)
		{
			m_sBCastLst.Add(sIPAddr);
		}

		/// <summary>
		/// Returns a copy, so a caller can change the result without changing the stored targets.
		/// </summary>
		public List<string> GetList()
		{
			List<string> sList = new List<string>();
			foreach (string b in m_sBCastLst)
			{
				sList.Add(b);
			}
			return sList;
		}

		public int GetPort()
		{
			return m_nPort;
		}

		public void SetPort(int nPort)
		{
			m_nPort = nPort;
		}
	}
}
