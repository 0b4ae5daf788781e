namespace AlphaControlAgent
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.AlphaControlAgentProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.AlphaControlAgentInstaller = new System.ServiceProcess.ServiceInstaller();
			// 
			// AlphaControlAgentProcessInstaller
			// 
			this.AlphaControlAgentProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.AlphaControlAgentProcessInstaller.Password = null;
			this.AlphaControlAgentProcessInstaller.Username = null;
			this.AlphaControlAgentProcessInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.AlphaControlAgentProcessInstaller_AfterInstall);
			// 
			// AlphaControlAgentInstaller
			// 
			this.AlphaControlAgentInstaller.Description = "Monitoring & Management Agent by GALROMEX";
			this.AlphaControlAgentInstaller.DisplayName = "CyvaRio";
			this.AlphaControlAgentInstaller.ServiceName = "CyvaRio";
			this.AlphaControlAgentInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.AlphaControlAgentProcessInstaller,
            this.AlphaControlAgentInstaller});

		}

        #endregion

		private System.ServiceProcess.ServiceProcessInstaller AlphaControlAgentProcessInstaller;

		private System.ServiceProcess.ServiceInstaller AlphaControlAgentInstaller;
	}
}
