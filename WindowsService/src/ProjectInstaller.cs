/*
 * Describes the service to the installer framework: AssemblyInstaller in Program finds this class
 * through RunInstaller(true) and installs one service running as LocalSystem.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace WindowsService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceInstaller VpnServiceInstaller;
        private ServiceProcessInstaller VpnServiceProcessInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceNameProvider.Name must be set before construction, since it is copied here.
        /// </summary>
        private void InitializeComponent()
        {
            this.VpnServiceInstaller = new ServiceInstaller();
            this.VpnServiceProcessInstaller = new ServiceProcessInstaller();

            this.VpnServiceInstaller.ServiceName = ServiceNameProvider.Name;
            this.VpnServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.VpnServiceProcessInstaller.Password = null;
            this.VpnServiceProcessInstaller.Username = null;

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.VpnServiceInstaller,
                this.VpnServiceProcessInstaller});
        }
    }
}
