/*
 * Runs one unattended exchange with a SOAP claims service. The constructor does all the work, and
 * Main only marks completion afterwards. The constructor clears the download folder, reads
 * credentials and a run mode from an XML login file, and applies a system proxy if one is
 * reported. It then authenticates, uploads the first CLAIM.ZIP from the upload folder as base64
 * and fetches a base64 report archive. Progress goes to three XML files shared by the methods: a
 * capture log held open in XmlCaptureWriter for the whole run, a one-shot activity file and an
 * append-style error file. The capture writer must be closed last with mode 2, and an abort file
 * present after login stops the run before any transfer.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Net.Mail;
using System.Diagnostics;
using System.Text;
using System.Configuration;
using EmdeonECS2.ITSWebService;

namespace EmdeonECS2
{
	public class EmdeonECS
	{
		private string sUserID = "";
		private string sPassword = "";
		private string sNewPassword = "";
		private string sUploadFilename = "";
		private string sURL = "";
		private string sProduction = "";
		private string sBatchRealtime = "";
		private string sMessageType = "";

		/// <summary>
		/// Last message passed to WriteCaptureFile; a repeated identical message is skipped rather
		/// than logged twice.
		/// </summary>
		private string sLastCaptureMessage;
		private string sUploadFile;
		/// <summary>
		/// Starts null and collects the Response text of each failed request, so a failed GetFile
		/// after a failed PutFile logs both responses together.
		/// </summary>
		private string sResponse;
		/// <summary>
		/// Index into fiFiles of the claim file being processed; it stays 0 until the run ends, so
		/// only the first match is uploaded.
		/// </summary>
		private int iFileCounter;
		private int iDeleteCounter;

		const string WEB_ECS_ACTIVITY_FILE = @"c:\norrimex\ecs\WebEcsActivity.ccs";
		const string WEB_ECS_ACTIVITY_MESSAGE = "ActMessage";


		/// <summary>
		/// Created with the instance, before the constructor body runs, so the capture file is
		/// recreated empty on every run and stays open until WriteCaptureFile is called with mode
		/// 2.
		/// </summary>
		public XmlTextWriter XmlCaptureWriter = new XmlTextWriter(@"c:\norrimex\ecs\WebEcsCapture.ccs", null);

		const string ECS_LOGIN_SCRIPT = @"c:\norrimex\ecs\EcsInfo.ccs";
		const string EMDEON_LOGIN_ID_XML_TAG = "Login";
		const string EMDEON_LOGIN_PASSWORD_XML_TAG = "Password";
		const string EMDEON_MESSAGE_TYPE_XML_TAG = "InterfaceMode";
		const string EMDEON_PRODUCTION_XML_TAG = "RunMode";
		const string EMDEON_UPLOAD_FILENAME_XML_TAG = "FileName";
		const string EMDEON_NEW_PASSWORD_XML_TAG = "NewPassword";
		const string EMDEON_BATCH_REALTIME_XML_TAG = "TransmitMode";

		const string EMDEON_ERROR_FILE = @"c:\norrimex\ecs\WebEcsError.ccs";
		const string EMDEON_ERROR_ENTRY = "ErrorEntry";
		const string EMDEON_ERROR_TYPE = "ErrorType";
		const string EMDEON_ERROR_MESSAGE = "ErrorMessage";

		const string ECS_DONE_FILE = @"c:\norrimex\ecs\webecsdone.ccs";

		const string EMDEON_RESPONSE_FILE = @"c:\norrimex\ecs\EmdeonECS2\Download\emdeonunencodedresponse.ccs";
		const string EMDEON_ZIPPED_RESPONSE_FILE = @"c:\norrimex\ecs\EmdeonECS2\Download\emdeonresponse.zip";
		const string EMDEON_WORKING_DIRECTORY = @"c:\norrimex\ecs\EmdeonECS2";
		const string EMDEON_UPLOAD_DIRECTORY = @"c:\norrimex\ecs\EmdeonECS2\Upload";
		const string EMDEON_DOWNLOAD_DIRECTORY = @"c:\norrimex\ecs\EmdeonECS2\Download";

		private DirectoryInfo di;
		private DirectoryInfo diDelete;
		private FileInfo[] fiFiles;
		private FileInfo[] fiDeleteFiles;

		/// <summary>
		/// Filled by QueryProxy as "address" or "address:port"; stays null when the proxy test in
		/// QueryProxy fails.
		/// </summary>
		public string sProxy;

		const string WEB_ECS_ABORT_FILE = @"c:\norrimex\ecs\WebEcsAbort.ccs";
		/// <summary>
		/// Holds the latest activity message so an abort can say which step it interrupted.
		/// </summary>
		private string sLastActivityMessage;

		#region Constructor
		public EmdeonECS()
		{
			ITSWS itsws = new ITSWS();
			ITSReturn itsreturn = new ITSReturn();
			BinaryWriter bw;
			
            // this message is very critical as it allows us to determine whether the user has updated the WebServices
			WriteCaptureFile("Emdeon ECS Application Started (New ITS)",1);
			WriteActivityFile("Emdeon ECS Application Started (New ITS)");
			
			di = new DirectoryInfo(EMDEON_UPLOAD_DIRECTORY);
			// Only the first match is used below; this list must exist before GetLoginInfo runs,
			// because that method logs its name.
			fiFiles = di.GetFiles("CLAIM.ZIP");

			diDelete = new DirectoryInfo(EMDEON_DOWNLOAD_DIRECTORY);
			// Every file left in the download folder is deleted, so any Response.RPT or
			// ClaimsResponse.zip found there afterwards comes from this run.
			fiDeleteFiles = diDelete.GetFiles("*.*");
			
            if (fiDeleteFiles != null)
            {
                for (iDeleteCounter = 0; iDeleteCounter < fiDeleteFiles.Length; iDeleteCounter++)
                {
                    fiDeleteFiles[iDeleteCounter].Delete();
                }
            }

            GetLoginInfo();
			
            // The URL chosen from RunMode in GetLoginInfo replaces the default set by the ITSWS
            // constructor.
            itsws.Url = sURL; 

			iFileCounter = 0;

			QueryProxy(ref sProxy);

			if(sProxy != null)
			{
				if(sProxy.Length > 0)
				{
                    try
                    {
                        // The true argument bypasses the proxy for local addresses, and the
                        // process's default credentials are offered to the proxy.
                        IWebProxy proxyObject = new
                            WebProxy(sProxy,true);
                        proxyObject.Credentials =
                            System.Net.CredentialCache.DefaultCredentials;
                        itsws.Proxy = proxyObject;
                    }
                    catch (Exception exception)
					{
						WriteExceptionError("Proxy Object Exception: ",exception);
						return;
					}
				}
			}
			
			try
			{
                // finally Authentication takes place
                itsreturn = itsws.Authenticate(sUserID, sPassword);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Authentication Exception: ",exception);
				return;
			}

            // ... authentication was successfull so proceed
			if (itsreturn.ErrorCode == 0)
			{
				WriteCaptureFile(" Login/Password Accepted",0);
				WriteActivityFile("Login/Password Accepted");

				// Checked once, after login and before any transfer; the error text names the last
				// activity, which at this point is "Login/Password Accepted" unless that activity
				// write failed.
				if(FileExists(WEB_ECS_ABORT_FILE))
				{
					WriteCaptureFile(" User Selected Abort!  Exiting Process",0);
					WriteErrorFile(" User Selected Abort! During " + sLastActivityMessage + ", Exiting Process" ,0);
					return;
				}

				// Reset so the path comes only from fiFiles, whatever FileName the login file
				// gave; with no CLAIM.ZIP the upload is skipped and only reports are requested.
				sUploadFilename = null;
				int iErrorCode = 0;
				if(fiFiles.Length != 0)
				{
					sUploadFilename = fiFiles[iFileCounter].FullName;
				}			

				if(sUploadFilename != null)
				{
					FileStream fs = File.OpenRead(sUploadFilename);
					// The whole archive is read into memory and sent as one base64 string in a
					// single PutFile call.
					byte[] fullbyte = ReadFully(fs,fs.Length);
					string sUploadFileContents = Convert.ToBase64String(fullbyte);
					fs.Close();

					WriteCaptureFile("Sending ECS Claims ",0);
					WriteActivityFile("Sending ECS Claims ");

					try
					{
						itsreturn = itsws.PutFile(
							sUserID,
							sPassword,
							sMessageType,
							sUploadFileContents);
					}
					catch (Exception exception)
					{
						WriteExceptionError("PutFile Exception: ",exception);
						return;
					}
					// Kept beyond this block because the claim file is removed later only when
					// this code was 0.
					iErrorCode = itsreturn.ErrorCode;
					if(iErrorCode == 0)
					{
						WriteCaptureFile("Response Received, Putting out Response File",0);
						WriteActivityFile("Response Received, Putting out Response File");
						
						// The response text of a successful upload is written as plain text; a
						// failed upload writes no report file.
						StreamWriter swResponse =
							new StreamWriter(
							@"c:\norrimex\ecs\EmdeonECS2\Download\Response.RPT");

						swResponse.Write(itsreturn.Response);
						swResponse.Close();

						WriteCaptureFile
							("Claim file upload process completed, 1 file has been uploaded"
							,0);
						WriteCaptureFile
							("Emdeon ECS WebEcs Send Finished Successfully",0);
						WriteActivityFile("Emdeon ECS WebEcs Send Finished Successfully");
					}
					else
					{
						WriteCaptureFile("Request Failed",0);
                        WriteActivityFile("Request Failed");

						sResponse += itsreturn.Response;
						WriteCaptureFile(sResponse,0);
                        WriteErrorFile(sResponse,iErrorCode);
					}
				}

				// confirmation bellow/response download
				WriteCaptureFile("Requesting Reports", 0);
				WriteActivityFile("Requesting Reports");

				try
				{
					// Requested even when nothing was uploaded or the upload failed, so pending
					// reports are still collected.
					itsreturn = itsws.GetFile(sUserID,sPassword,sMessageType);
				}
				catch (Exception exception)
				{
					WriteExceptionError("GetFile Exception: ",exception);
					return;
				}

				if (itsreturn.ErrorCode == 0)
				{
					WriteCaptureFile("Response Received, Putting out Response File",0);
					WriteActivityFile("Response Received, Putting out Response File");

					string sFileName = @"c:\norrimex\ecs\EmdeonECS2\Download\ClaimsResponse.zip";
					// The decoded bytes are written unchanged as a zip archive; FileMode.Create
					// replaces any file of that name.
					byte[] finalbyte = Convert.FromBase64String(itsreturn.Response);
					bw = new BinaryWriter(File.Open(sFileName,FileMode.Create));
					bw.Write(finalbyte, 0, finalbyte.Length);
					bw.Close();
						
					WriteCaptureFile(
						"Report file receive process completed, file has been downloaded"
						,0);
					WriteCaptureFile(
						"Emdeon ECS WebEcs Receive Finished Successfully",0);
					WriteActivityFile("Emdeon ECS WebEcs Receive Finished Successfully");
					
					// The claim file is deleted only when both the upload and the report request
					// succeed, so a refused claim file is sent again on the next run.
					if(iErrorCode == 0 && iFileCounter < fiFiles.Length)
					{
						fiFiles[iFileCounter].Delete();
					}
					
				}
				else
				{
					WriteCaptureFile("Request Failed",0);
					WriteActivityFile("Request Failed");

					sResponse += itsreturn.Response;
					WriteCaptureFile(sResponse,0);
                    WriteErrorFile(sResponse,itsreturn.ErrorCode);
				}
				iFileCounter++;
			}
			else
			{
				WriteCaptureFile(" Could Not Authenticate, Username or Password Invalid",0);
				WriteCaptureFile(" Error Code: " + itsreturn.ErrorCode,0);
				WriteCaptureFile(" " + itsreturn.Response,0);
                WriteErrorFile(" " + itsreturn.Response, itsreturn.ErrorCode);
			}
			// Mode 2 closes the capture writer, so this must be the last capture write of the run.
			WriteCaptureFile("",2);
		}
		#endregion Constructor

		#region Method WriteCaptureFile
		/// <summary>
		/// Writes one timestamped LogMessage element per call to the shared capture writer and
		/// flushes it, so the log is readable during the run. Mode 1 adds a fixed header line
		/// before the message. Mode 3 writes an untimed exception line and also appends an error
		/// entry of type 1. Mode 2 writes the message and then closes the writer. A message equal
		/// to the previous one is dropped, e.g. two "Request Failed" calls in a row log once; the
		/// check compares the raw text, not the timestamped line.
		/// </summary>
		public void WriteCaptureFile(
			string sLogMessage,
			int iMode)
		{
			/* iMode
			0 - write capture line
			1 - write capture header, wipe out any old captures
			2 - close capture
			3 - exception
			*/
			if(iMode == 1)
			{
				XmlCaptureWriter.Formatting = Formatting.Indented;
                XmlCaptureWriter.WriteElementString("LogMessage", "Using New Web ECS Interface");
			}
			if(iMode == 3)
			{
				XmlCaptureWriter.WriteElementString("LogMessage","Exception Error: " + sLogMessage + "!");
				WriteErrorFile("Exception Error: " + sLogMessage + "!",1);
			}
			else
			{
				string sTime = "[" + DateTime.Now.ToLongTimeString() + "] ";
                if (!sLogMessage.Equals(sLastCaptureMessage))
                {
                    XmlCaptureWriter.WriteElementString("LogMessage", sTime + sLogMessage);
                }
			}
			
			if(iMode == 2)
			{
				XmlCaptureWriter.Close();
			}
			else
			{
				XmlCaptureWriter.Flush();
			}
			sLastCaptureMessage = sLogMessage;
		}
		#endregion Method WriteCaptureFile

		#region Method WriteExceptionError
		/// <summary>
		/// Logs the exception message to both the capture file and the error file; because mode 3
		/// also writes an error entry, each exception yields two entries, of types 1 and 9.
		/// </summary>
		public void WriteExceptionError(
			string sLogMessage,
			Exception exception)
		{
			WriteCaptureFile("Exception Error: " + sLogMessage + "! " + exception.Message,3);
			WriteErrorFile("Exception Error: " + sLogMessage + "! " + exception.Message,9);
		}
		#endregion Method WriteExceptionError

		#region Method WriteErrorFile
		/// <summary>
		/// Appends an ErrorEntry holding the type number and the message. The existing file text is
		/// read whole and written back raw before the new entry, so each call rewrites the file,
		/// keeping earlier entries verbatim and adding one.
		/// </summary>
		public void WriteErrorFile(
			string sMessage,
			int iType)
		{
			string sErrorType = ""+ iType;
			
			string sLine = null;

			if (FileExists(EMDEON_ERROR_FILE))
			{
				StreamReader srError = new StreamReader(EMDEON_ERROR_FILE);
				sLine = srError.ReadToEnd();
				srError.Close();
			}
			
			XmlTextWriter wrErrorFile = new XmlTextWriter(EMDEON_ERROR_FILE, null);
			wrErrorFile.Formatting = Formatting.Indented;
			wrErrorFile.WriteRaw(sLine);
			wrErrorFile.WriteStartElement(EMDEON_ERROR_ENTRY);
			wrErrorFile.WriteElementString(EMDEON_ERROR_TYPE, sErrorType);
			wrErrorFile.WriteElementString(EMDEON_ERROR_MESSAGE, sMessage);
			wrErrorFile.Close();
		}
		#endregion Method WriteErrorFile

		#region Method WriteActivityFile
		public void WriteActivityFile(string sMessage)
		{
            // writes the activity message sent as parameter to
            // WebEcsActivity.ccs when that file does not exist yet

			try
			{
				// Only the first message is written while the file exists; later calls just record
				// the message in sLastActivityMessage.
				if(!FileExists(WEB_ECS_ACTIVITY_FILE))
				{
					XmlTextWriter wrActivityFile =
						new XmlTextWriter(WEB_ECS_ACTIVITY_FILE, null);
					wrActivityFile.Formatting = Formatting.Indented;
					wrActivityFile.WriteElementString(WEB_ECS_ACTIVITY_MESSAGE, sMessage);
					wrActivityFile.Close();
				}
				sLastActivityMessage = sMessage;
			}
			catch
			{
				// On failure the message is dropped after a one-second pause, and
				// sLastActivityMessage keeps its previous value.
				System.Threading.Thread.Sleep(1000);
			}
		}
		#endregion Method WriteActivityFile

		#region Method FileExists
		// Under Mono, MONO_IOMAP maps the backslashes of these paths when a file is opened but
		// not when File.Exists looks for it, so the check is made with the local separator.
		private static bool FileExists(string sPath)
		{
			return File.Exists(sPath.Replace('\\', Path.DirectorySeparatorChar));
		}
		#endregion Method FileExists

		#region Method WriteDoneFile
		private static void WriteDoneFile()
		{
			StreamWriter wrDone =
				new StreamWriter(ECS_DONE_FILE);
			wrDone.Write("Done");
			wrDone.Close();
		}
		#endregion Method WriteDoneFile

		#region Method GetLoginInfo
		public void GetLoginInfo()
		{
            XmlTextReader rd = new XmlTextReader(ECS_LOGIN_SCRIPT);
            
            if (fiFiles != null && fiFiles.Length > 0)
			{
				sUploadFile = fiFiles[0].FullName;
				sUploadFilename = sUploadFile;
				WriteCaptureFile(" File Name: " + sUploadFilename,0);
			}

			// Defaults that stand when RunMode is missing or not one of the listed values; e.g.
			// "3" keeps this URL and MCD.
			sURL = "https://its.emdeon.com/ITS/itsws.asmx";
			sMessageType = "MCD";
			
			// The first Read moves to the first node; the loop then visits every later node and
			// acts on start elements with known names.
			rd.Read();
			while (rd.Read())
			{
				if (rd.IsStartElement())
				{
					if (rd.Name == EMDEON_LOGIN_ID_XML_TAG)
					{
						// Steps into the element's content so ReadString returns its text; the
						// reader then rests on the end tag, whose name matches none of the
						// following checks.
						rd.Read();
						sUserID = rd.ReadString();
					}
					if (rd.Name == EMDEON_LOGIN_PASSWORD_XML_TAG)
					{
						rd.Read();
						sPassword = rd.ReadString();
					}
					if (rd.Name == EMDEON_PRODUCTION_XML_TAG)
					{
						rd.Read();
						sProduction = rd.ReadString();
						// Each RunMode value picks both the endpoint and the message type sent to
						// PutFile and GetFile; e.g. "1" gives the cert host with MCT, and "5"
						// gives the main host with HCD.
						if(sProduction == "0")
						{
							sURL = "https://its.emdeon.com/ITS/itsws.asmx";
                            sMessageType = "MCD";
						}
						else if (sProduction == "1")
						{
							sURL = "https://cert.its.emdeon.com/ITS/itsws.asmx";
							sMessageType = "MCT";
						}
						else if(sProduction == "2")
						{
							sURL = "https://its.emdeon.com/ITS/itsws.asmx";
							sMessageType = "ERA";
						}
						else if(sProduction == "4")
						{
							sURL = "https://cert.its.emdeon.com/ITS/itsws.asmx";
							sMessageType = "ERA";
						}
						else if(sProduction == "5")
						{
							sURL = "https://its.emdeon.com/ITS/itsws.asmx";
							sMessageType = "HCD";
						}
						else if(sProduction == "6")
						{
							sURL = "https://cert.its.emdeon.com/ITS/itsws.asmx";
							sMessageType = "HCT";
						}
					}
					if (rd.Name == EMDEON_UPLOAD_FILENAME_XML_TAG)
					{
						rd.Read();
						sUploadFilename = rd.ReadString();
						sUploadFile = sUploadFilename;
					}
					if (rd.Name == EMDEON_NEW_PASSWORD_XML_TAG)
					{
						rd.Read();
						sNewPassword = rd.ReadString();
					}
					// Any value other than "0", including an empty one, becomes "R".
					if (rd.Name == EMDEON_BATCH_REALTIME_XML_TAG)
					{
						rd.Read();
						sBatchRealtime = rd.ReadString();
						if(sBatchRealtime == "0")
						{
							sBatchRealtime = "B";
						}
						else
						{
							sBatchRealtime = "R";
						}
					}
				}
			}
			rd.Close();

            // Logged after the loop so the message shows the URL finally chosen.
            WriteCaptureFile ("Connecting with URL '" + sURL + "'", 0);
		}
		#endregion Method GetLoginInfo

		#region Main
		[STAThread]
		static void Main() 
		{
			EmdeonECS emdeonECS = new EmdeonECS();
			// Written whenever the constructor returns, including its early returns after logged
			// exceptions.
			WriteDoneFile();
		}
		#endregion Main

		/// <summary>
		/// Reads a stream to its end into a byte array sized from lInitialLength, growing it when
		/// needed. A length under 1 starts the buffer at 32768 bytes. When the buffer fills, it
		/// probes one more byte: at end of stream the full buffer is returned without copying;
		/// otherwise the buffer doubles and the probed byte is stored. E.g. initial 10 on a 12-byte
		/// stream: 10 bytes are read, the probe finds byte 11, the buffer becomes 20 with read at
		/// 11, the next Read adds 1, and a 12-byte copy is returned.
		/// </summary>
		public static byte[] ReadFully(FileStream fsDataStream, long lInitialLength) 
		{
			if (lInitialLength < 1) 
			{
				lInitialLength = 32768;
			}

			byte[] buffer = new byte[lInitialLength];
			int read = 0;

			int chunk;
			while ((chunk = fsDataStream.Read(buffer, read, buffer.Length - read)) > 0) 
			{
				read += chunk;

			// If we've reached the end of our buffer, check to see if there's
			// any more information
				if (read == buffer.Length) 
				{
					int nextByte = fsDataStream.ReadByte();

					// End of stream? If so, we're done
					if (nextByte == -1) 
					{
						return buffer;
					}

					// Nope. Resize the buffer, put in the byte we've just
					// read, and continue
					byte[] newBuffer = new byte[buffer.Length * 2];
					Array.Copy(buffer, newBuffer, buffer.Length);
					newBuffer[read] = (byte)nextByte;
					buffer = newBuffer;
					read++;
				}
			}

			byte[] ret = new byte[read];
			Array.Copy(buffer, ret, read);
		
			return ret;
		}


		/// <summary>
		/// Encodes the string with the encoding named by encodingType, creating a new encoder on
		/// each call.
		/// </summary>
		public static byte[] StringToByteArray(
			string sString, 
			EncodingType encodingType) 
		{
			System.Text.Encoding encodingScheme = null;
			switch(encodingType) 
			{
				case EncodingType.ASCII:
					encodingScheme = new System.Text.ASCIIEncoding();
					break;
				case EncodingType.Unicode:
					encodingScheme = new System.Text.UnicodeEncoding();
					break;
				case EncodingType.UTF7:
					encodingScheme = new System.Text.UTF7Encoding();
					break;
				case EncodingType.UTF8:
					encodingScheme = new System.Text.UTF8Encoding();
					break;
			}
			return encodingScheme.GetBytes(sString);
		}

		/// <summary>
		/// Defaults to UTF-16 little-endian through UnicodeEncoding.
		/// </summary>
		public static string ByteArrayToString(byte[] bytes)
		{
			return ByteArrayToString(bytes, EncodingType.Unicode);
		}


		public static string ByteArrayToString(
			byte[] bytes,
			EncodingType encodingType) 
		{
			System.Text.Encoding encodingScheme = null;
			switch(encodingType) 
			{
				case EncodingType.ASCII:
					encodingScheme = new System.Text.ASCIIEncoding();
					break;
				case EncodingType.Unicode:
					encodingScheme = new System.Text.UnicodeEncoding();
					break;
				case EncodingType.UTF7:
					encodingScheme = new System.Text.UTF7Encoding();
					break;
				case EncodingType.UTF8:
					encodingScheme = new System.Text.UTF8Encoding();
					break;
			}
			return encodingScheme.GetString(bytes);
		}

		/// <summary>
		/// Selects the System.Text encoding used by the two conversion helpers.
		/// </summary>
		public enum EncodingType
		{
			ASCII,
			Unicode,
			UTF7,
			UTF8
		}
		
		/// <summary>
		/// Reads the system's internet settings. When the connection type names the proxy flag, it
		/// builds the address and port into sProxy; otherwise it only logs and leaves sProxy
		/// unchanged.
		/// </summary>
		public void QueryProxy(ref string sProxy)
		{
			InternetSettingsReader settingsReader = new InternetSettingsReader();
			InternetSettingsReader.PerConnFlags connectionType = settingsReader.ConnectionType;

			WriteCaptureFile("Connection Type: " +connectionType,0);

			// The test compares by name: it passes when the text of connectionType contains the
			// name of PROXY_TYPE_PROXY.
			if(connectionType.ToString().IndexOf(InternetSettingsReader.PerConnFlags.PROXY_TYPE_PROXY.ToString())>= 0)
			{
				if(settingsReader.ProxyAddr.Length > 0)
				{
					sProxy = settingsReader.ProxyAddr;
				}

				// With an empty address but a port, the port is appended to the prior value of
				// sProxy, e.g. ":8080" when that value was null.
				if(settingsReader.ProxyPort > 0)
				{
					sProxy += ":" + settingsReader.ProxyPort;
				}
				WriteCaptureFile("Setting Proxy: " +sProxy,0);
			}
			else
			{
				WriteCaptureFile("Do Not Use Proxy",0);
			}
		}
	}
}
