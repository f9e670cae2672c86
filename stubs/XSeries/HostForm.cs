// Stand-in for the X-Series host display: a plain main window exported to the host program.
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Agilent.SA.BaseInterfaces;
using Agilent.SA.SystemInternal;

namespace Agilent.SA.XSeries
{
    [Export(typeof(IHostPresentation))]
    public class HostForm : Form, IHostPresentation, IContainerForm, ISystemExit, IHostLifeCycle
    {
        private readonly ManualResetEvent _exitComplete = new ManualResetEvent(false);

        public HostForm()
        {
            Text = SystemInfo.ModelDescription;
            ClientSize = new Size(800, 600);
            InstrumentServiceProvider.AddService<IHostLifeCycle>(this);
        }

        public event EventHandler PrepareForExit;

        public bool IsExiting { get; private set; }

        public void Run()
        {
            System.Windows.Forms.Application.Run(this);
        }

        public bool WaitForExitComplete(int milliseconds)
        {
            return _exitComplete.WaitOne(milliseconds);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            IsExiting = true;
            if (PrepareForExit != null)
                PrepareForExit(this, EventArgs.Empty);
            _exitComplete.Set();
        }
    }
}
