using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

// Mono's WinForms runs one UI thread at a time: the test classes that show forms run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Com.weldaVo.WorkOfficeAddIn.Patcher.Tests
{
    /// <summary>Closes the message boxes the test thread shows (as the user would), recording their captions.</summary>
    internal sealed class DialogCloser : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 100 };

        public DialogCloser()
        {
            _timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !f.InvokeRequired).ToList())
                {
                    Captions.Add(form.Text);
                    form.Close();
                }
            };
            _timer.Start();
        }

        public List<string> Captions { get; } = new List<string>();

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
