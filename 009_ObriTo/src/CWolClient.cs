/*
 * Sends wake-on-LAN magic packets over UDP. BroadcastMagicPacket checks the MAC string, then has
 * prepareMagicPacket fill the shared 102-byte buffer. It then sends that buffer to each target
 * from a CBroadCastData, on that object's port. A failure at one target is logged and the loop
 * moves on to the next.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ObriTo
{
	class CWolClient
	{
		/// <summary>
		/// 6 bytes of 0xFF plus 16 copies of the 6-byte MAC: 6 + 16 * 6 = 102.
		/// </summary>
		private const int MAGIC_PACKET_LENGTH = 102;
		private byte[] m_magicP;
		private string m_sMacAddr;
		
		public CWolClient(string sMacAddr)
		{
			m_sMacAddr = sMacAddr;
			m_magicP = new byte[MAGIC_PACKET_LENGTH];
		}

		/// <summary>
		/// Returns 0 when the MAC string is not 12 characters long, otherwise 1 whatever the sends
		/// did. Each target gets 4 sends with a 4-second pause after each, so the calling thread
		/// blocks for about 16 seconds per target.
		/// </summary>
		public int BroadcastMagicPacket(ref CBroadCastData bcData)
		{
			int r = 1;

			RPCSuiteLog.WriteLogFile("rpc::WOL : mac address : " + m_sMacAddr);
			if (m_sMacAddr.Length != 12)
			{
				RPCSuiteLog.WriteLogFile("rpc::WOL : Error: Invalid mac address");
				return 0;
			}

			prepareMagicPacket();

			Socket uSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			uSocket.EnableBroadcast = true;
			foreach (string sBCast in bcData.GetList())
			{
				try
				{
					// An address is taken as it is; a public domain name is looked up (IPv4, as
					// the socket is).
					IPEndPoint localBCast = new IPEndPoint(Array.Find(Dns.GetHostAddresses(sBCast), a => a.AddressFamily == AddressFamily.InterNetwork), bcData.GetPort());

					for (int i = 0; i < 4; i++)
					{
						uSocket.SendTo(m_magicP, localBCast);
						System.Threading.Thread.Sleep(4000);
					}
					Console.WriteLine("rpc::WOL : magicP send to {0}", sBCast);
				}
				catch (System.Net.Sockets.SocketException exp)
				{
					RPCSuiteLog.WriteLogFile("rpc::WOL : Error: while broadcast to " + sBCast);
					RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught while broadcasting.");
					RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + exp.Source);
					RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + exp.Message);
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("rpc::WOL : Error: while broadcast to " + sBCast);
					RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught while broadcasting.");
					RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + ex.Source);
					RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
				}
			}
			uSocket.Close();

			RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast completed.");
			
			return r;
		}

		public int prepareMagicPacket()
		{
			int r = 1;
			int nMacVal;
			byte[] macAddr;
			
			// header
			for (int i = 0; i < 6; i++)
			{
				m_magicP[i] = 0xff;
			}

			macAddr = new byte[6];
		
			// mac address
			for (int i = 0; i < 6; i++)
			{
				// Reads the MAC as 12 hex digits without separators, so "001A2B3C4D5E" gives 0x00,
				// 0x1A, 0x2B, 0x3C, 0x4D, 0x5E.
				nMacVal = Convert.ToInt32(m_sMacAddr.Substring(i * 2, 2), 16);
				m_magicP[i + 6] = macAddr[i] = (byte)nMacVal;
			}

			//data
			for (int i = 0; i < 15; i++)
			{
				// With the copy already written at offset 6, these 15 copies at offsets 12 through
				// 96 make up the 16 copies the packet needs.
				for (int j = 0; j < 6; j++)
				{
					m_magicP[(i + 2) * 6 + j] = macAddr[j];
				}
			}

			return r;
		}
	}
}
