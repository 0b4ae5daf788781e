/*
 * Appends timestamped lines to log.txt in the application base directory. The EnableLogging
 * registry flag is read once into the public enableLogging field. Info, Error and ErrorException
 * check that field on every call, while Trace and FatalException always write. Failures to read
 * the key or to append to the file are swallowed.
 */
using System;
using System.IO;
using Microsoft.Win32;
namespace AlphaControlAgent
{
	public class LogHelper
	{
		private static string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");

		private static bool ReadEnableLoggingFromRegistry()
		{
			try
			{
				using (RegistryKey regk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent"))
				{
					string res = (string)regk.GetValue("EnableLogging", "0");
					return res == "1";
				}
			}
			catch
			{
				return false;
			}
		}

		private static void WriteToLog(string type, string text)
		{
			try
			{
				// Each entry is the local time, the type and the text, ended with CRLF; for
				// ErrorException the text runs on over extra lines with the exception.
				string fullMessage = string.Format("{0} {1} {2}\r\n", DateTime.Now.ToString(), type, text);

				File.AppendAllText(logPath, fullMessage);
			}
			catch
			{

			}
		}

		public static bool enableLogging = ReadEnableLoggingFromRegistry();

		public void Info(string message)
		{
			if (!enableLogging) return;
			WriteToLog("Info", message);
		}

		public void ErrorException(string message, Exception exception)
		{
			if (!enableLogging) return;
			WriteToLog("ErrorException", message + "\r\n" + exception.ToString());
		}
		public void Error(string message)
		{
			if (!enableLogging) return;
			WriteToLog("Error", message);
		}

		public void Trace(string message)
		{
			WriteToLog("Trace", message);
		}

		public void FatalException(string message, Exception exception)
		{
			WriteToLog("FatalException", message + "\r\n" + exception.ToString());
		}
	}
}
