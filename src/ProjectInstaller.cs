/*
 * Configures the service installer and lets the executable install or uninstall itself. The
 * constructor applies the registry-driven delayed-start setting only after InitializeComponent has
 * created the installer. SelfInstaller passes the running assembly's path to
 * ManagedInstallerClass.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using Microsoft.Win32;
using System.Reflection;

namespace AlphaControlAgent
{
	[RunInstaller(true)]
	public partial class ProjectInstaller : Installer
	{
		public ProjectInstaller()
		{
			InitializeComponent();
			AlphaControlAgentInstaller.DelayedAutoStart = GetInfo.ReadDelayedAutoStartFromRegistry();
		}
		private void AlphaControlAgentProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
		}
	}
	public static class SelfInstaller
	{
		private static readonly string _exePath = Assembly.GetExecutingAssembly().Location;
		/// <summary>
		/// Any exception during installation turns into false.
		/// </summary>
		public static bool InstallMe()
		{

			try
			{
				ManagedInstallerClass.InstallHelper(new string[] { _exePath });
			}
			catch
			{
				return false;
			}
			return true;

		}
		/// <summary>
		/// The /u argument makes InstallHelper uninstall, and any exception again yields false.
		/// </summary>
		public static bool UninstallMe()
		{
			try
			{
				ManagedInstallerClass.InstallHelper(new string[] { "/u", _exePath });
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
