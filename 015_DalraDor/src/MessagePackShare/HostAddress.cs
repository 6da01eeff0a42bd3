/*
 * Holds a host address and port as a MessagePack object, with Address at key 0, Port at key 1 and
 * Name at key 2. The port-only constructor fills Address with this machine's first IPv4 address.
 * Clone gives a separate copy, so later edits to the original do not reach a holder of the copy.
 */
using MessagePack;
using System;
using System.Net;
using System.Net.Sockets;

namespace DalraDor.MessagePackShare
{
	// Message Channel Set
	[MessagePackObject]
	public class HostAddress
	{
		[Key(2)] public string Name { get; set; }
		[Key(0)] public string Address { get; set; } = "127.0.0.1";
		[Key(1)] public int Port { get; set; } = 38222;

		[SerializationConstructor]
		public HostAddress()
		{
		}

		public HostAddress( string address, int port )
		{
			Address = address;
			Port = port;
		}

		public HostAddress( int port )
		{
			Port = port;

			GetIPAddress();
		}

		public HostAddress Clone()
		{
			return new HostAddress()
			{
				Address = this.Address,
				Port = this.Port,
				Name = this.Name
			};
		}

		public override string ToString()
		{
			return $"{this.Address}:{this.Port}";
		}

		private void GetIPAddress()
		{
			try
			{
				var hostName = Dns.GetHostName();
				var ipAddress = Dns.GetHostAddresses( hostName );
				for ( int i = 0; i < ipAddress.Length; i++ )
				{
					if ( ipAddress[i].AddressFamily.Equals( AddressFamily.InterNetwork ) )
					{
						Address = ipAddress[i].ToString();
						return;
					}
				}
			}
			catch ( Exception )
			{
				// 接続されていない、利用できない場合
			}

			// This line is reached only when the lookup throws or finds no IPv4 entry, and it
			// falls back to loopback.
			Address = "127.0.0.1";
		}
	}
}
