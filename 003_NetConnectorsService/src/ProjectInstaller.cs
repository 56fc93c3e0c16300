/*
 * Installer found by installation tools through RunInstaller(true). It adds a service process
 * installer and a service installer whose service name matches the one ConnectorService sets.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;

namespace NetConnectors
{
    using System.ServiceProcess;

    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller ConnectorServiceProcessInstaller;
        private ServiceInstaller ConnectorServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ConnectorServiceProcessInstaller = new ServiceProcessInstaller();
            this.ConnectorServiceInstaller = new ServiceInstaller();

            // ConnectorServiceProcessInstaller
            this.ConnectorServiceProcessInstaller.Password = null;
            this.ConnectorServiceProcessInstaller.Username = null;
 
            // ConnectorServiceInstaller
            this.ConnectorServiceInstaller.ServiceName = "LorneTix Connector Service";
                        
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.ConnectorServiceProcessInstaller,
            this.ConnectorServiceInstaller});
        }
    }
}
