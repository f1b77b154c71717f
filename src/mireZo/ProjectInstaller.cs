using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Collections.Specialized;

namespace mireZo
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        public ProjectInstaller()
            : base()
        {
            InitializeComponent();

            // Both installers run as children of this one, one registering the service and one
            // setting the account it runs under.
            Installers.Add(this.GetServiceInstaller());
            Installers.Add(this.GetServiceProcessInstaller());
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            StringDictionary dict = this.Context.Parameters;
            // The installer quotes the executable path when it writes it, so the closing quote
            // added here ends the path and leaves /s outside it as a service-mode argument.
            dict["assemblypath"] = dict["assemblypath"] + "\" /s";
            base.OnBeforeInstall(savedState);
        }

        private ServiceInstaller GetServiceInstaller()
        {
            ServiceInstaller si = new ServiceInstaller();
            // Must match the ServiceName the service sets at runtime, since both read
            // INI.CFG.ServiceName.
            si.ServiceName = INI.CFG.ServiceName;
            si.Description = INI.CFG.ServiceDescription;
            si.StartType = ServiceStartMode.Automatic;
            return si;
        }

        private ServiceProcessInstaller GetServiceProcessInstaller()
        {
            ServiceProcessInstaller spi = new ServiceProcessInstaller();
            spi.Account = ServiceAccount.LocalSystem;
            return spi;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
        }
    }
}
