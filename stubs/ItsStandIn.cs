// Stand-in for the clearing house's ITS web service (Authenticate, PutFile, GetFile), which can't
// be reached here. It is not the real service. The program reaches it through its proxy setting:
// the stand-in takes the proxy's CONNECT for the service's host, speaks TLS as that host with the
// certificate that stubs/setup made, and answers the SOAP calls with real work on a data folder:
//   <folder>/<user>/password                  the account's password
//   <folder>/<user>/received/<messageType>/   claim files uploaded by PutFile
//   <folder>/<user>/reports/<messageType>/    files waiting for GetFile
// Usage: mono ItsStandIn.exe <port> <data folder> <pfx file>
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using EmdeonECS2.ITSWebService;

namespace EmdeonECS2.StandIn
{
	public static class ItsStandIn
	{
		// The password that stubs/setup gives the PFX file.
		const string PFX_PASSWORD = "standin";
		const string SOAP_ENVELOPE = "http://schemas.xmlsoap.org/soap/envelope/";

		const int ERROR_LOGIN = 10;
		const int ERROR_BASE64 = 20;
		const int ERROR_NOT_ZIP = 21;
		const int ERROR_NO_REPORTS = 30;
		const int ERROR_UNKNOWN_CALL = 90;

		static void Main(string[] args)
		{
			TcpListener listener = Start(int.Parse(args[0]), args[1], args[2]);
			Console.WriteLine("ITS stand-in listening on " + listener.LocalEndpoint + ", data in " + args[1]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Listens on 127.0.0.1 at the port (0 for a free one) until the listener is stopped.
		/// </summary>
		public static TcpListener Start(int port, string dataFolder, string pfxPath)
		{
			X509Certificate2 certificate = new X509Certificate2(pfxPath, PFX_PASSWORD);
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread accept = new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient client = listener.AcceptTcpClient();
						new Thread(() => Serve(client, dataFolder, certificate)) { IsBackground = true }.Start();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			});
			accept.IsBackground = true;
			accept.Start();
			return listener;
		}

		static void Serve(TcpClient client, string dataFolder, X509Certificate2 certificate)
		{
			try
			{
				using (client)
				{
					Stream stream = client.GetStream();
					string head = ReadHead(stream);
					if (head == null || !head.StartsWith("CONNECT "))
					{
						WriteText(stream, "HTTP/1.1 405 Only CONNECT is served\r\nContent-Length: 0\r\n\r\n");
						return;
					}
					WriteText(stream, "HTTP/1.1 200 Connection established\r\n\r\n");

					SslStream tls = new SslStream(stream);
					tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
					// The client keeps the connection alive for its next calls.
					while ((head = ReadHead(tls)) != null)
					{
						if (Regex.IsMatch(head, @"^Expect:\s*100-continue", RegexOptions.IgnoreCase | RegexOptions.Multiline))
						{
							WriteText(tls, "HTTP/1.1 100 Continue\r\n\r\n");
						}
						Match length = Regex.Match(head, @"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
						byte[] request = ReadBytes(tls, length.Success ? int.Parse(length.Groups[1].Value) : 0);
						byte[] answer = Encoding.UTF8.GetBytes(Answer(request, dataFolder));
						WriteText(tls, "HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + answer.Length + "\r\n\r\n");
						tls.Write(answer, 0, answer.Length);
						tls.Flush();
					}
				}
			}
			catch (IOException) { }
			catch (AuthenticationException) { }
		}

		/// <summary>
		/// The SOAP answer to one call: its result is an ITSReturn.
		/// </summary>
		static string Answer(byte[] request, string dataFolder)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(Encoding.UTF8.GetString(request));
			XmlElement call = (XmlElement)document.GetElementsByTagName("Body", SOAP_ENVELOPE)[0].FirstChild;
			Func<string, string> argument = name =>
			{
				XmlElement element = call[name, ITSWS.SoapNamespace];
				return element == null ? "" : element.InnerText;
			};

			string method = call.LocalName;
			int errorCode;
			string response = Call(method, argument, dataFolder, out errorCode);
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
				+ "<soap:Envelope xmlns:soap=\"" + SOAP_ENVELOPE + "\"><soap:Body>"
				+ "<" + method + "Response xmlns=\"" + ITSWS.SoapNamespace + "\"><" + method + "Result>"
				+ "<ErrorCode>" + errorCode + "</ErrorCode><Response>" + SecurityElement.Escape(response) + "</Response>"
				+ "</" + method + "Result></" + method + "Response></soap:Body></soap:Envelope>";
		}

		static string Call(string method, Func<string, string> argument, string dataFolder, out int errorCode)
		{
			string account = Path.Combine(dataFolder, argument("userID"));
			string passwordFile = Path.Combine(account, "password");
			if (!File.Exists(passwordFile) || File.ReadAllText(passwordFile).TrimEnd('\r', '\n') != argument("password"))
			{
				errorCode = ERROR_LOGIN;
				return "Login refused: unknown user ID or wrong password";
			}

			errorCode = 0;
			string messageType = argument("messageType");
			if (method == "Authenticate")
			{
				return "Login accepted";
			}
			if (method == "PutFile")
			{
				byte[] file;
				try
				{
					file = Convert.FromBase64String(argument("file"));
					new ZipArchive(new MemoryStream(file)).Dispose();
				}
				catch (FormatException)
				{
					errorCode = ERROR_BASE64;
					return "The file is not valid Base64";
				}
				catch (InvalidDataException)
				{
					errorCode = ERROR_NOT_ZIP;
					return "The file is not a zip archive";
				}
				string folder = Directory.CreateDirectory(Path.Combine(account, "received", messageType)).FullName;
				string name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".zip";
				File.WriteAllBytes(Path.Combine(folder, name), file);
				return "Received " + messageType + " file " + name + ", " + file.Length + " bytes";
			}
			if (method == "GetFile")
			{
				string folder = Path.Combine(account, "reports", messageType);
				string[] reports = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
				if (reports.Length == 0)
				{
					errorCode = ERROR_NO_REPORTS;
					return "No " + messageType + " reports waiting";
				}
				MemoryStream zip = new MemoryStream();
				using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
				{
					foreach (string report in reports)
					{
						byte[] bytes = File.ReadAllBytes(report);
						using (Stream entry = archive.CreateEntry(Path.GetFileName(report)).Open())
						{
							entry.Write(bytes, 0, bytes.Length);
						}
					}
				}
				foreach (string report in reports)
				{
					File.Delete(report);
				}
				return Convert.ToBase64String(zip.ToArray());
			}
			errorCode = ERROR_UNKNOWN_CALL;
			return "Unknown call " + method;
		}

		/// <summary>
		/// Reads a request line and its headers up to the empty line; null at the end of the stream.
		/// </summary>
		static string ReadHead(Stream stream)
		{
			StringBuilder head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					return null;
				}
				head.Append((char)b);
			}
			return head.ToString();
		}

		static byte[] ReadBytes(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			for (int read = 0, chunk; read < count; read += chunk)
			{
				if ((chunk = stream.Read(bytes, read, count - read)) == 0)
				{
					throw new IOException("The request ended early");
				}
			}
			return bytes;
		}

		static void WriteText(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
