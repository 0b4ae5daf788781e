using System;
using System.ServiceProcess;

namespace AlphaControlAgent
{
    static class Program
    {
        /// <summary>
        /// "/install" and "/uninstall" register or remove the service; anything else runs it.
        /// </summary>
        static void Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            if (command == "/install")
                Console.WriteLine(SelfInstaller.InstallMe() ? "Installed" : "Install failed");
            else if (command == "/uninstall")
                Console.WriteLine(SelfInstaller.UninstallMe() ? "Uninstalled" : "Uninstall failed");
            else
                ServiceBase.Run(new Agent());
        }
    }
}
