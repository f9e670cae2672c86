/*
 * Runs one call of InstrumentMain.EntryPoint on its own STA thread and records what that start
 * produced: the trace output, the captions of the modal boxes, the main window's title, whether an
 * internal-source data service was registered while the window showed, and the exit code. The
 * constructor blocks until EntryPoint returns, so every field is set once it finishes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Agilent.SA.BaseInterfaces;
using Agilent.SA.InternalSource;
using Agilent.SA.SystemInternal;

namespace Agilent.SA.xSA.Tests
{
    /// <summary>
    /// One start of the program through InstrumentMain.EntryPoint, as SiclLanD makes it. Its timer
    /// answers each message box and closes the main window once it shows.
    /// </summary>
    public class Start
    {
        public readonly List<string> Captions = new List<string>();
        public string Log;
        public string Title;
        public bool InternalSourceWhileShown;
        public int ExitCode;

        public Start(string args, DialogResult answer = DialogResult.OK)
        {
            StringWriter log = new StringWriter();
            // Synchronized, because trace lines may come from threads other than this one.
            TraceListener listener = new TextWriterTraceListener(TextWriter.Synchronized(log));
            Trace.Listeners.Add(listener);
            Thread thread = new Thread(() =>
            {
                // A Forms timer ticks on this thread's message loop, so it keeps running inside
                // the modal loops of message boxes and the main window.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // ToList takes a copy first, because closing a form changes OpenForms while
                    // the loop runs.
                    foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form is IContainerForm && form.Visible)
                        {
                            Title = form.Text;
                            InternalSourceWhileShown = InstrumentServiceProvider.GetService<IInternalSourceCtrlDataService>() != null;
                            form.Close();
                        }
                        else if (form.Modal)
                        {
                            Captions.Add(form.Text);
                            // Setting DialogResult on a modal form closes it with that answer.
                            form.DialogResult = answer;
                        }
                    }
                };
                timer.Start();
                ExitCode = InstrumentMain.EntryPoint(args);
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // The listener is removed so later starts do not write into this log.
            Trace.Listeners.Remove(listener);
            Log = log.ToString();
        }

        public bool PoweredUp
        {
            // True once the first power-up step has been logged.
            get { return Log.Contains("PowerUp: Create MessageService"); }
        }
    }
}
