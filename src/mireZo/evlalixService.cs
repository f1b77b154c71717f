using System.ComponentModel;
using System.Configuration.Install;
using System.Dynamic;
using System.ServiceProcess;
using System.Timers;

namespace mireZo
{
    public class evlalixService : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        private evlalix _app = new evlalix();

        public evlalixService()
        {
            InitializeComponent();
            // Without this flag the service control manager would never send OnPause or
            // OnContinue.
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            // Recreates the app if it was cleared, so a start after a stop still has an instance
            // to run.
            if (_app == null) {_app = new evlalix();}
            _app.Start();
        }



        protected override void OnStop()
        {
            if (_app != null) {_app.Stop();}
        }

        protected override void OnPause()
        {
            if (_app != null) {_app.Pause();}
        }

        protected override void OnContinue()
        {
            if (_app != null) {_app.Continue();}
        }

        protected override void OnShutdown()
        {
            // Shutdown is handled as a stop, since CanShutdown is set and the service is not
            // stopped separately first.
            if (_app != null) { _app.Stop(); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose();}
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = INI.CFG.ServiceName;
        }
    }

}
