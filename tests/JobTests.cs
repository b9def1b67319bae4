/*
 * For each test, xUnit builds a fresh JobTests, which makes a data folder with the account
 * acme/secret, starts ItsStandIn on a free loopback port and points the registry proxy at it. Each
 * test then runs the program in a new folder and checks the files it wrote, along with what the
 * server stored or deleted. The constructor saves ProxyEnable and ProxyServer before changing
 * them, and Dispose stops the listener and writes them back. HelperTests calls two of the
 * program's static helpers directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using EmdeonECS2.StandIn;
using Microsoft.Win32;
using Xunit;

namespace EmdeonECS2.Tests
{
	// Each test runs EmdeonECS2.exe as its caller does (under mono, in a new working folder that
	// holds the c:/norrimex/ecs tree) against the ITS stand-in, which the current user's proxy
	// setting points at for the test. The setting is put back afterwards.
	public class JobTests : IDisposable
	{
		const string SETTINGS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

		/// <summary>
		/// The ItsStandIn data folder, a new temporary folder for each test instance.
		/// </summary>
		readonly string data = NewFolder();
		readonly TcpListener standIn;
		/// <summary>
		/// Null when the value was absent; SetProxy then deletes the value instead of writing it.
		/// </summary>
		readonly object oldEnable, oldServer;

		public JobTests()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "stubs", "certs", "its.pfx")))
			{
				// Walks up from the test binaries' folder; TrimEnd is needed because
				// GetDirectoryName of a path ending in '/' returns the same folder. If no ancestor
				// holds the file, the walk reaches the root, gets null and Path.Combine throws.
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			// Port 0 lets the system pick a free port, which Port reads back.
			standIn = ItsStandIn.Start(0, data, Path.Combine(root, "stubs", "certs", "its.pfx"));
			// CreateSubKey opens the key or creates it, so the reads also work when the key does
			// not exist yet.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS_KEY))
			{
				oldEnable = key.GetValue("ProxyEnable");
				oldServer = key.GetValue("ProxyServer");
			}
			// In the "host:port" form that InternetSettingsReader splits at the colon.
			SetProxy(1, "localhost:" + Port(standIn));
			Directory.CreateDirectory(Path.Combine(data, "acme"));
			// The server trims line ends before comparing, so the password is "secret", Run's
			// default.
			File.WriteAllText(Path.Combine(data, "acme", "password"), "secret\n");
		}

		public void Dispose()
		{
			// Stopping the listener makes its accept loop throw and end.
			standIn.Stop();
			SetProxy(oldEnable, oldServer);
		}

		[Fact]
		public void RunModeOneUsesCertificationHostAndMessageType()
		{
			// Run mode 1 is expected to use the certification URL and to store the upload under
			// the MCT message type, not MCD.
			string ecs = Run(claim: Zip("claim.txt", "ISA*00"), runMode: "1");
			Assert.Contains("Connecting with URL 'https://cert.its.emdeon.com/ITS/itsws.asmx'", Read(ecs, "WebEcsCapture.ccs"));
			Assert.Single(Directory.GetFiles(Path.Combine(data, "acme", "received", "MCT")));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			// The server checks the login before every call, so the program's Authenticate call
			// gets error 10 and nothing is stored, which leaves the received folder uncreated.
			string ecs = Run(claim: Zip("claim.txt", "ISA*00"), password: "wrong");
			Assert.Contains("Could Not Authenticate", Read(ecs, "WebEcsCapture.ccs"));
			Assert.Equal(new[] { "10: Login refused: unknown user ID or wrong password" }, Errors(ecs));
			Assert.Equal("Done", Read(ecs, "webecsdone.ccs"));
			Assert.False(Directory.Exists(Path.Combine(data, "acme", "received")));
		}

		[Fact]
		public void ClaimIsSentAndReportsAreReceived()
		{
			// A real zip, so PutFile accepts it and stores the exact bytes.
			byte[] claim = Zip("claim.txt", "ISA*00*claim");
			Directory.CreateDirectory(Path.Combine(data, "acme", "reports", "MCD"));
			File.WriteAllText(Path.Combine(data, "acme", "reports", "MCD", "r1.835"), "ISA*00*report");

			string ecs = Run(claim: claim);

			string capture = Read(ecs, "WebEcsCapture.ccs");
			Assert.Contains("Setting Proxy: localhost:" + Port(standIn), capture);
			Assert.Contains("Login/Password Accepted", capture);
			string received = Assert.Single(Directory.GetFiles(Path.Combine(data, "acme", "received", "MCD")));
			Assert.Equal(claim, File.ReadAllBytes(received));
			// The server's reply text to PutFile is what the program writes to Response.RPT.
			Assert.Equal("Received MCD file " + Path.GetFileName(received) + ", " + claim.Length + " bytes", Read(ecs, @"EmdeonECS2/Download/Response.RPT"));
			using (ZipArchive reports = ZipFile.OpenRead(Path.Combine(ecs, "EmdeonECS2", "Download", "ClaimsResponse.zip")))
			{
				// GetFile zips every waiting report under its file name, then deletes the
				// originals.
				Assert.Equal("r1.835", reports.Entries.Single().FullName);
				Assert.Equal("ISA*00*report", new StreamReader(reports.Entries[0].Open()).ReadToEnd());
			}
			// After an accepted upload the program deletes the claim file.
			Assert.False(File.Exists(Path.Combine(ecs, "EmdeonECS2", "Upload", "CLAIM.ZIP")));
			Assert.Empty(Directory.GetFiles(Path.Combine(data, "acme", "reports", "MCD")));
			Assert.Contains("Emdeon ECS Application Started", Read(ecs, "WebEcsActivity.ccs"));
			Assert.False(File.Exists(Path.Combine(ecs, "WebEcsError.ccs")));
			Assert.Equal("Done", Read(ecs, "webecsdone.ccs"));
		}

		[Fact] // an upload that is no zip, then no reports waiting
		public void RefusedUploadAndMissingReportsAreReported()
		{
			// These bytes are no zip, so PutFile answers 21; with no reports folder, GetFile
			// answers 30.
			string ecs = Run(claim: new byte[] { 1, 2, 3 });

			Assert.Contains("Request Failed", Read(ecs, "WebEcsCapture.ccs"));
			Assert.Equal(new[] { "21: The file is not a zip archive", "30: The file is not a zip archiveNo MCD reports waiting" }, Errors(ecs));
			Assert.True(File.Exists(Path.Combine(ecs, "EmdeonECS2", "Upload", "CLAIM.ZIP")));
			Assert.False(File.Exists(Path.Combine(ecs, "EmdeonECS2", "Download", "Response.RPT")));

			// Reports that come after a refused upload leave the claim file to be sent again.
			Directory.CreateDirectory(Path.Combine(data, "acme", "reports", "MCD"));
			File.WriteAllText(Path.Combine(data, "acme", "reports", "MCD", "r1.835"), "ISA*00*report");
			ecs = Run(claim: new byte[] { 1, 2, 3 });
			Assert.True(File.Exists(Path.Combine(ecs, "EmdeonECS2", "Download", "ClaimsResponse.zip")));
			Assert.True(File.Exists(Path.Combine(ecs, "EmdeonECS2", "Upload", "CLAIM.ZIP")));
		}

		[Fact]
		public void AbortFileStopsTheRunBeforeUpload()
		{
			// The abort file exists before the run starts, so the program stops after login and
			// never uploads.
			string ecs = Run(claim: Zip("claim.txt", "ISA*00"), abort: true);
			Assert.Equal(new[] { "0: User Selected Abort! During Login/Password Accepted, Exiting Process" }, Errors(ecs));
			Assert.False(Directory.Exists(Path.Combine(data, "acme", "received")));
			Assert.True(File.Exists(Path.Combine(ecs, "EmdeonECS2", "Upload", "CLAIM.ZIP")));
		}

		[Fact] // no proxy set, so the call does not reach the stand-in
		public void NoProxySetGoesDirect()
		{
			// Only the enable flag changes, so the server address alone must not make the program
			// use the proxy.
			SetProxy(0, "localhost:" + Port(standIn));
			string capture = Read(Run(), "WebEcsCapture.ccs");
			Assert.Contains("Connection Type: PROXY_TYPE_DIRECT<", capture);
			Assert.Contains("Do Not Use Proxy", capture);
			Assert.DoesNotContain("Login/Password Accepted", capture);
		}

		[Fact]
		public void UnreachableServiceGivesExceptionEntries()
		{
			// The proxy points at a port where nothing listens, so every call fails to connect.
			SetProxy(1, "localhost:" + ClosedPort());
			string ecs = Run();
			string[] errors = Errors(ecs);
			// Compares only the error types before the colon, in order.
			Assert.Equal(new[] { "1", "9" }, errors.Select(e => e.Substring(0, e.IndexOf(':'))));
			Assert.All(errors, e => Assert.Contains("Exception Error: Authentication Exception", e));
			Assert.Equal("Done", Read(ecs, "webecsdone.ccs"));

			// The service fails during the upload: it cannot store the claim file.
			SetProxy(1, "localhost:" + Port(standIn));
			// A plain file named "received" makes PutFile's CreateDirectory throw an IOException;
			// ItsStandIn then drops the connection without an answer.
			File.WriteAllText(Path.Combine(data, "acme", "received"), "");
			ecs = Run(claim: Zip("claim.txt", "ISA*00"));
			Assert.All(Errors(ecs), e => Assert.Contains("Exception Error: PutFile Exception", e));
			Assert.Equal("Done", Read(ecs, "webecsdone.ccs"));
			Assert.True(File.Exists(Path.Combine(ecs, "EmdeonECS2", "Upload", "CLAIM.ZIP")));

			// The service fails during the report request: a waiting report cannot be read.
			File.Delete(Path.Combine(data, "acme", "received"));
			Directory.CreateDirectory(Path.Combine(data, "acme", "reports", "MCD"));
			// A dangling symbolic link is listed by GetFiles, but reading it throws, so GetFile
			// fails before deleting anything.
			Process.Start("ln", "-s /nonexistent " + Path.Combine(data, "acme", "reports", "MCD", "r1.835")).WaitForExit();
			ecs = Run(claim: Zip("claim.txt", "ISA*00"));
			Assert.All(Errors(ecs), e => Assert.Contains("Exception Error: GetFile Exception", e));
			Assert.Equal("Done", Read(ecs, "webecsdone.ccs"));
		}

		// Runs the program in a new working folder and returns its c:/norrimex/ecs folder.
		static string Run(byte[] claim = null, string password = "secret", string runMode = "0", bool abort = false)
		{
			string work = NewFolder();
			// The tree sits under a folder literally named "c:" inside the working folder.
			string ecs = Path.Combine(work, "c:", "norrimex", "ecs");
			Directory.CreateDirectory(Path.Combine(ecs, "EmdeonECS2", "Download"));
			Directory.CreateDirectory(Path.Combine(ecs, "EmdeonECS2", "Upload"));
			// The program's login, password and run mode come from this file.
			File.WriteAllText(Path.Combine(ecs, "EcsInfo.ccs"),
				"<EcsInfo>\n<Login>acme</Login>\n<Password>" + password + "</Password>\n<RunMode>" + runMode + "</RunMode>\n</EcsInfo>\n");
			if (claim != null)
			{
				// Without a claim no upload file exists.
				File.WriteAllBytes(Path.Combine(ecs, "EmdeonECS2", "Upload", "CLAIM.ZIP"), claim);
			}
			if (abort)
			{
				File.WriteAllText(Path.Combine(ecs, "WebEcsAbort.ccs"), "");
			}

			// The quotes keep the executable path as one argument if it holds spaces.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmdeonECS2.exe") + "\"");
			start.WorkingDirectory = work;
			start.UseShellExecute = false;
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			// A call that bypasses the proxy setting ends at a closed port here, not on the network.
			start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + ClosedPort();
			using (Process program = Process.Start(start))
			{
				// As for its caller, the run is over when the done file says so: Mono may take up to a
				// minute more to end the process.
				for (int wait = 0; !program.WaitForExit(100) && !File.Exists(Path.Combine(ecs, "webecsdone.ccs")); wait++)
				{
					// Each pass waits up to 100 ms, so 1200 passes allow about two minutes for the
					// process to exit or for webecsdone.ccs to appear.
					Assert.True(wait < 1200, "The run did not end");
				}
				if (!program.WaitForExit(500))
				{
					// Ends a process that is still running 500 ms after the done file appeared, so
					// it cannot outlive the test.
					program.Kill();
				}
			}
			return ecs;
		}

		static void SetProxy(object enable, object server)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS_KEY))
			{
				// A null deletes the value, with no error if it is absent; otherwise SetValue
				// stores an int as a DWORD and a string as a string value.
				foreach (var value in new[] { Tuple.Create("ProxyEnable", enable), Tuple.Create("ProxyServer", server) })
				{
					if (value.Item2 == null)
					{
						key.DeleteValue(value.Item1, false);
					}
					else
					{
						key.SetValue(value.Item1, value.Item2);
					}
				}
				// Writes the change out before the next program run reads it.
				key.Flush();
			}
		}

		// The ErrorEntry elements of the error file, each as "type: message".
		static string[] Errors(string ecs)
		{
			// Wraps the file in a root element so that a run of ErrorEntry elements parses as one
			// document.
			return XElement.Parse("<Errors>" + Read(ecs, "WebEcsError.ccs") + "</Errors>").Elements("ErrorEntry")
				.Select(e => e.Element("ErrorType").Value + ": " + e.Element("ErrorMessage").Value.Trim()).ToArray();
		}

		static string Read(string ecs, string name)
		{
			return File.ReadAllText(Path.Combine(ecs, name));
		}

		static byte[] Zip(string name, string text)
		{
			MemoryStream zip = new MemoryStream();
			// The archive is disposed before ToArray, which completes the zip in the stream.
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
			using (StreamWriter entry = new StreamWriter(archive.CreateEntry(name).Open()))
			{
				entry.Write(text);
			}
			return zip.ToArray();
		}

		static int Port(TcpListener listener)
		{
			// Gives the bound port, which is needed after binding port 0.
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		static int ClosedPort()
		{
			// Binds a free port and releases it at once, so connecting to it is refused.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			listener.Stop();
			return Port(listener);
		}

		internal static string NewFolder()
		{
			// The GUID makes each folder name unique, even for folders made within one test.
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ecs-test-" + Guid.NewGuid().ToString("N"))).FullName;
		}
	}

	public class HelperTests
	{
		[Fact]
		public void ReadFullyGivesTheFileExactly()
		{
			byte[] bytes = new byte[40000];
			// The fixed seed makes the 40000 bytes the same on every run.
			new Random(7).NextBytes(bytes);
			string file = Path.Combine(JobTests.NewFolder(), "claim.zip");
			File.WriteAllBytes(file, bytes);
			using (FileStream stream = File.OpenRead(file))
			{
				Assert.Equal(bytes, EmdeonECS.ReadFully(stream, stream.Length));
			}
			// With no length given it starts smaller than the file, then grows and trims.
			using (FileStream stream = File.OpenRead(file))
			{
				Assert.Equal(bytes, EmdeonECS.ReadFully(stream, 0));
			}
		}

		[Fact]
		public void TextSurvivesStringToByteArrayThenByteArrayToString()
		{
			// The non-ASCII characters check that the Unicode round trip keeps them.
			string text = "Claim Ω für 835";
			Assert.Equal(text, EmdeonECS.ByteArrayToString(EmdeonECS.StringToByteArray(text, EmdeonECS.EncodingType.Unicode)));
		}
	}
}
