using System;
using System.ServiceProcess;
using WindowsService.Management;

namespace WindowsService
{
    internal partial class VpnService : ServiceBase
    {
        private readonly ProcessObserver _processObserver;
        private readonly VpnManagement _vpnManagement;

        public VpnService()
        {
            InitializeComponent();

            AddLog("service ctor started");
            _vpnManagement = new VpnManagement();
            _processObserver = new ProcessObserver(this);
            AddLog("service ctor finished");
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the
        /// service by the Service Control Manager (SCM) or when the operating system starts
        /// (for a service that starts automatically). Specifies actions to take when the
        /// service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            AddLog("service OnStart");
            AutoLog = false;
            try
            {
                if (args.Length != 2)
                {
                    Stop();
                    return;
                }

                string managementTcpPort = args[0];
                string parentProcessId = args[1];

                AddLog("_vpnManagement init");
                _vpnManagement.Start(Int32.Parse(managementTcpPort));
                AddLog("_vpnManagement init finished");
                AddLog("_processObserver init");
                _processObserver.Start(Int32.Parse(parentProcessId));
                AddLog("_processObserver init finished");
            }
            catch (Exception ex)
            {
                AddLog(ex.ToString());
                Stop();
            }
            AddLog("service OnStart exit");
        }

        private void AddLog(string message)
        {
            try
            {
                VpnServiceLog.WriteEntry(message);
            }
            catch
            {
                //ignored
            }
            
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the
        /// service by the Service Control Manager (SCM). Specifies actions to take when a
        /// service stops running.
        /// </summary>
        protected override void OnStop()
        {
            _vpnManagement.Stop();
        }
    }
}
