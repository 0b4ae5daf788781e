/*
 * Collects machine identity and configuration for the agent: a machine id built from the first
 * CPU's id and the system volume serial through WMI, an agent id kept encrypted in the registry,
 * an account id, the OS name and registry flags. Static initializers run in declaration order, so
 * registryMachineId is read first and may rewrite an "Unknown" value in the registry before
 * OldMachineId's own initializer runs. The agent and account ids are computed once through Lazy
 * wrappers that call locked initializers. Every Encrypt and Decrypt call uses the same GetP1 and
 * GetP2 key pair.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Management;
namespace AlphaControlAgent
{
	public static class GetInfo
	{
		/// <summary>
		/// When the stored value starts with Unknown, this call sets OldMachineId itself, and the
		/// initializer at OldMachineId's declaration later computes it again.
		/// </summary>
		private static string registryMachineId = GetRegistryMachineId();
		/// <summary>
		/// Holds the AgentId value as stored, still encrypted; it stays empty until
		/// GetEncryptedAgentIDFromRegistry reads it.
		/// </summary>
		private static string encryptedAgentId = "";
		private static string GetVolumeSerial(string strDriveLetter)
		{
			if (string.IsNullOrEmpty(strDriveLetter)) { strDriveLetter = "C"; };
            // The WMI path selects the logical disk by a device id such as C:, so the caller
            // passes only the letter; a failed lookup is left to GetOldMachineID's catch.
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + strDriveLetter + @":""");
            disk.Get();
            return disk["VolumeSerialNumber"].ToString();
		}

		/// <summary>
		/// Takes the MAC of the first adapter whose IPEnabled is true and strips the colons, so
		/// 00:1A:2B:3C:4D:5E becomes 001A2B3C4D5E; the result is empty when no adapter is enabled.
		/// </summary>
		private static string GetMACAddress()
		{
			ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
			ManagementObjectCollection moc = mc.GetInstances();
			string MACAddress = string.Empty;
			foreach (ManagementObject mo in moc)
			{
				if ((bool)mo["IPEnabled"])
				{
					MACAddress = mo["MacAddress"].ToString();
					mo.Dispose();
					break;
				}
				mo.Dispose();
			}
			MACAddress = MACAddress.Replace(":", "");
			return MACAddress;
		}
		/// <summary>
		/// Only the first processor instance contributes; without a ProcessorId the result is
		/// Revision followed by MaxClockSpeed, or empty if both are missing.
		/// </summary>
		private static string GetCPUId()
		{
			string cpuInfo = string.Empty;
			ManagementClass mc = new ManagementClass("Win32_Processor");
			ManagementObjectCollection moc = mc.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				if (cpuInfo == string.Empty)
				{
					// only return cpuInfo from first CPU
					PropertyData pd = mo.Properties["ProcessorId"];
					if (pd != null && pd.Value != null)
					{
						cpuInfo = pd.Value.ToString();
					}
					else
					{
						PropertyData revision = mo.Properties["Revision"];
						PropertyData clockSpeed = mo.Properties["MaxClockSpeed"];

						if (revision != null && revision.Value != null) cpuInfo += revision.Value.ToString();
						if (clockSpeed != null && clockSpeed.Value != null) cpuInfo += clockSpeed.Value.ToString();
					}
				}
			}
			return cpuInfo;
		}
		/// <summary>
		/// Replaces every "Unknown" in the stored value with the hardware id, so "Unknown" alone
		/// becomes that id, and refreshes the public OldMachineId on the way. The registry is
		/// written only when the text changed, which it does not when GetOldMachineID itself
		/// returned Unknown. Write failures are swallowed and the computed value is still returned.
		/// </summary>
		private static string WriteMachineIdToRegistry(string currentRegistryValue, RegistryKey regk)
		{
			string result = "";
			OldMachineId = GetOldMachineID();
			if (currentRegistryValue == "Unknown")
			{
				result = OldMachineId;
			}
			else
			{
				result = currentRegistryValue.Replace("Unknown", OldMachineId);
			}
			try
			{
				if (regk == null)
				{
					regk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent", true);
				}

				if (result != currentRegistryValue) regk.SetValue("MachineId", result);
			}
			catch
			{

			}
			return result;
		}
		/// <summary>
		/// A missing value gives an empty string; a missing key makes OpenSubKey return null and
		/// the dereference throw, so the result is null.
		/// </summary>
		private static string GetRegistryMachineId()
		{
			try
			{
				using (RegistryKey regk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent", true))
				{
					string result = (string)regk.GetValue("MachineId", "");
					if (result.StartsWith("Unknown"))
					{
						result = WriteMachineIdToRegistry(result, regk);
					}

					return result;
				}
			}
			catch
			{
				return null;
			}
		}
		public static string GetEncryptedAgentIDFromRegistry()
		{
			// Caches the encrypted text after the first successful read; a failed or empty read
			// leaves the cache empty, so the next call tries again.
			lock (encryptedAgentId)
			{
				if (string.IsNullOrEmpty(encryptedAgentId))
				{
					try
					{
						using (RegistryKey regk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent", true))
							encryptedAgentId = (string)regk.GetValue("AgentId", "");
					}
					catch
					{

					}
				}
			}

			return encryptedAgentId;
		}
		private static readonly LogHelper _logger = new LogHelper();
		private static string agentId = null;
		private static string accountId = null;

		private static readonly object agentIdLock = new object();
		private static readonly object accountIdLock = new object();

		/// <summary>
		/// Lazy defers the registry work until the first GetDecryptedAgentId call; in its default
		/// thread-safe mode the returned value, null included, is kept for the life of the process.
		/// </summary>
		private static readonly Lazy<string> lazyAgentId = new Lazy<string>(GetAgentId);
		private static readonly Lazy<string> lazyAccountId = new Lazy<string>(GetRegistryAccountId);

		private static string GetAgentId()
		{
			lock (agentIdLock)
			{
				if (agentId == null)
				{
					agentId = InitializeAgentId();
				}
				return agentId;
			}
		}

		/// <summary>
		/// The local encryptedAgentId and the out variable agentId hide the static fields of the
		/// same names, so the decoded Guid is stored through GetInfo.agentId, and the agentId after
		/// the using block is the static field. A missing value, or one that does not decrypt to a
		/// Guid, is replaced by a freshly generated id; an exception ends in the catch with a null
		/// result.
		/// </summary>
		private static string InitializeAgentId()
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent", true))
				{
					string encryptedAgentId = key.GetValue("AgentId", string.Empty) as string;

					if (string.IsNullOrEmpty(encryptedAgentId) || !Guid.TryParse(Crypto.Decrypt(encryptedAgentId, GetP1(), GetP2()), out Guid agentId))
					{
						return GenerateNewAgentId(key);
					}

					GetInfo.agentId = agentId.ToString();
				}
			}
			catch (Exception e)
			{
				_logger.ErrorException("InitializeAgentId", e);
				agentId = null;
			}
			_logger.Info("InitializeAgentId " + agentId);
			return agentId;
		}

		/// <summary>
		/// Stores only the encrypted form under AgentId and hands back the plain Guid text, which
		/// GetAgentId then caches.
		/// </summary>
		private static string GenerateNewAgentId(RegistryKey key)
		{
			string newAgentIdPlain = Guid.NewGuid().ToString();
			string newAgentIdEnc = Crypto.Encrypt(newAgentIdPlain, GetP1(), GetP2());
			key.SetValue("AgentId", newAgentIdEnc, RegistryValueKind.String);
			return newAgentIdPlain;
		}

		private static string GetRegistryAccountId()
		{
			lock (accountIdLock)
			{
				if (accountId == null)
				{
					accountId = InitializeAccountId();
				}
				return accountId;
			}
		}

		/// <summary>
		/// Opens the key read-only; a missing key ends in the catch with a null result, while a
		/// missing value gives an empty string.
		/// </summary>
		private static string InitializeAccountId()
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent", false))
				{
					accountId = key.GetValue("AccountId", string.Empty) as string;
				}
			}
			catch (Exception e)
			{
				_logger.ErrorException("InitializeAccountId", e);
				accountId = null;
			}
			_logger.Info("InitializeAccountId " + accountId);
			return accountId;
		}

		/// <summary>
		/// Derives a key string as long as the seed. Each character code is raised to the power of
		/// the mirrored character's code modulo 19, and the result is taken modulo 255 in double
		/// arithmetic. A mirrored code that is a multiple of 19 gives exponent 0, so Math.Pow
		/// returns 1 and the output character has code 1. Stored AgentId values decrypt only while
		/// this output stays the same.
		/// </summary>
		internal static string GetP1()
		{
			string _a = long.MaxValue.ToString() + "P1_SEED_PLACEHOLDER" + int.MaxValue.ToString();
			string _a1 = "";
			for (int i = 0; i < _a.Length; i++)
			{
				int num = _a[i];
				int num2 = _a[_a.Length - 1 - i] % 19;
				double num3 = Math.Pow(num, num2);
				char c = (char)((ushort)(num3 % 255.0));

				_a1 = _a1 + c.ToString();
			}
			return _a1;

		}

		/// <summary>
		/// Uses the same scheme as GetP1, with the seed parts in the other order and modulo 17 for
		/// the exponent; changing either would stop existing AgentId values from decrypting.
		/// </summary>
		internal static string GetP2()
		{
			string _a = int.MaxValue.ToString() + "P2_SEED_PLACEHOLDER" + long.MaxValue.ToString();
			string _a1 = "";
			for (int i = 0; i < _a.Length; i++)
			{
				int num = _a[i];
				int num2 = _a[_a.Length - 1 - i] % 17;
				double num3 = Math.Pow(num, num2);
				char c = (char)((ushort)(num3 % 255.0));

				_a1 = _a1 + c.ToString();

			}
			return _a1;

		}

		/// <summary>
		/// Returns null on failure, so callers must handle a missing agent id.
		/// </summary>
		public static string GetDecryptedAgentId()
		{
			try
			{
				return lazyAgentId.Value;
			}
			catch (Exception e)
			{
				_logger.ErrorException("GetDecryptedAgentId", e);
				return null;
			}
		}

		internal static string GetAccountId()
		{
			try
			{
				return lazyAccountId.Value;
			}
			catch (Exception e)
			{
				_logger.ErrorException("GetAccountId", e);
				return null;
			}
		}

		/// <summary>
		/// Any exception becomes an empty string, so callers cannot tell a failure from an empty
		/// result; Decrypt below behaves the same way.
		/// </summary>
		public static string Encrypt(string value)
		{
			try
			{
				return Crypto.Encrypt(value, GetP1(), GetP2());
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		public static string Decrypt(string value)
		{
			try
			{
				return Crypto.Decrypt(value, GetP1(), GetP2());
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Any exception from the Guid constructor, null input included, yields false.
		/// </summary>
		private static bool isGuid(string s)
		{
			try
			{
				new Guid(s);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Retries the registry while the cached value is empty or still starts with Unknown, then
		/// falls back to the hardware id when the registry gives nothing.
		/// </summary>
		public static string MachineID
		{
			get
			{
				if (string.IsNullOrEmpty(registryMachineId) || registryMachineId.StartsWith("Unknown")) registryMachineId = GetRegistryMachineId();

				if (string.IsNullOrEmpty(registryMachineId))
				{
					return OldMachineId;
				}
				else
					return registryMachineId;

			}
		}


		/// <summary>
		/// Joins the first CPU id and the serial of the volume holding the system directory, so CPU
		/// id P and serial S give "P-S"; any failure gives Unknown.
		/// </summary>
		public static string GetOldMachineID()
		{
			try
			{
				return GetCPUId() + "-" +
					   GetVolumeSerial(Environment.SystemDirectory.Substring(0, 1));
			}
			catch
			{
				return "Unknown";
			}
		}

		/// <summary>
		/// Declared after registryMachineId, so this runs later and overwrites any value that
		/// WriteMachineIdToRegistry set during that earlier initializer.
		/// </summary>
		public static string OldMachineId = GetOldMachineID();

		/// <summary>
		/// Returns Name from the first instance, or null when there is none or WMI fails; OS below
		/// stores the result once at type initialization.
		/// </summary>
		private static string GetOS()
		{
			try
			{
				ManagementClass os = new ManagementClass("Win32_OperatingSystem");
				ManagementObjectCollection mbsList = os.GetInstances();


				foreach (ManagementObject mo in mbsList)
				{
					return mo["Name"].ToString();
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		public static readonly string OS = GetOS();

		/// <summary>
		/// The finally writes the end element even when act throws, which keeps the element nesting
		/// of the caller's writer balanced.
		/// </summary>
		public static void WrapXML(XmlWriter xw, string tagname, ThreadStart act)
		{
			try
			{
				xw.WriteStartElement(tagname);
				act();
			}
			finally
			{
				xw.WriteEndElement();
			}
		}
		/// <summary>
		/// Only the exact string 1 enables this; a missing key, a missing value or a non-string
		/// value ends in false.
		/// </summary>
		public static bool ReadEnablePubNubLoggingFromRegistry()
		{
			try
			{
				using (RegistryKey regk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent"))
				{
					string res = (string)regk.GetValue("EnablePubNubLogging", "0");
					return res == "1";
				}
			}
			catch
			{
				return false;
			}
		}

		public static bool ReadDelayedAutoStartFromRegistry()
		{
			try
			{
				using (RegistryKey regk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent"))
				{
					// True, for a delayed start, unless DisableDelayedStart is "1"; a missing key or
					// value also yields true.
					string res = (string)regk?.GetValue("DisableDelayedStart", "0");
					return res != "1";
				}
			}
			catch
			{
				return true;
			}
		}
	}
}
