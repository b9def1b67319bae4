/*
 * Reads the current user's proxy setting once, in the constructor, from the ProxyEnable,
 * AutoConfigURL and ProxyServer values of the Internet Settings registry key, and exposes it
 * through read-only properties. If the key is missing, the defaults stay: a direct connection, an
 * empty address and port 0.
 */
using System;
using Microsoft.Win32;

namespace EmdeonECS2
{
	/// <summary>
	/// Reads the current user's Internet proxy setting from the Internet Settings registry key.
	/// </summary>
	public class InternetSettingsReader
	{
		const string INTERNET_SETTINGS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

		/// <summary>
		/// The connection flags, with WinINet's values.
		/// </summary>
		[Flags]
		public enum PerConnFlags
		{
			PROXY_TYPE_DIRECT = 0x00000001,
			PROXY_TYPE_PROXY = 0x00000002,
			PROXY_TYPE_AUTO_PROXY_URL = 0x00000004,
			PROXY_TYPE_AUTO_DETECT = 0x00000008
		}

		/// <summary>
		/// Starts as DIRECT and only gains bits, so an enabled proxy gives DIRECT | PROXY rather
		/// than PROXY alone.
		/// </summary>
		private PerConnFlags connectionType = PerConnFlags.PROXY_TYPE_DIRECT;
		private string sProxyAddr = "";
		private int iProxyPort = 0;

		public InternetSettingsReader()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS_KEY);
			if(key == null)
			{
				return;
			}

			// An absent value reads as 0, so only an explicit 1 turns the proxy bit on.
			if(Convert.ToInt32(key.GetValue("ProxyEnable", 0)) == 1)
			{
				connectionType |= PerConnFlags.PROXY_TYPE_PROXY;
			}
			if(Convert.ToString(key.GetValue("AutoConfigURL", "")).Length > 0)
			{
				connectionType |= PerConnFlags.PROXY_TYPE_AUTO_PROXY_URL;
			}

			// ProxyServer holds "host:port".
			string[] sServer = Convert.ToString(key.GetValue("ProxyServer", "")).Split(':');
			// With no colon, as for an empty value, the split gives one element, so the address is
			// the whole string and the port stays 0; "proxy:8080" gives "proxy" and 8080.
			sProxyAddr = sServer[0];
			if(sServer.Length > 1)
			{
				// A port that does not parse leaves iProxyPort at 0, since TryParse writes 0 on
				// failure.
				int.TryParse(sServer[1], out iProxyPort);
			}
			key.Close();
		}

		public PerConnFlags ConnectionType
		{
			get { return connectionType; }
		}

		public string ProxyAddr
		{
			get { return sProxyAddr; }
		}

		public int ProxyPort
		{
			get { return iProxyPort; }
		}
	}
}
