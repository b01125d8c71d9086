using System.ComponentModel;
using System.ServiceProcess;

namespace Hydra.Sdk.Windows.Service
{
    /// <summary>
    /// Provides the ProjectInstaller class which allows to install and uninstall the vpn windows service.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;
        private ServiceInstaller VpnServiceInstaller;
        private ServiceProcessInstaller VpnServiceProcessInstaller;

        /// <summary>
        /// Initialize a new instance of the ProjectInstaller class.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name is read when the installer is constructed, so ServiceNameProvider.Name
        /// must already hold the name from the command line.
        /// </summary>
        private void InitializeComponent()
        {
            VpnServiceInstaller = new ServiceInstaller();
            VpnServiceProcessInstaller = new ServiceProcessInstaller();

            // 
            // VpnServiceInstaller
            // 
            VpnServiceInstaller.ServiceName = ServiceNameProvider.Name;
            // 
            // VpnServiceProcessInstaller
            // 
            VpnServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            VpnServiceProcessInstaller.Password = null;
            VpnServiceProcessInstaller.Username = null;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            VpnServiceInstaller,
            VpnServiceProcessInstaller});
        }
    }
}
