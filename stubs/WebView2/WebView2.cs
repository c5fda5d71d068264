// Stand-in for the WebView2 browser control (Microsoft.Web.WebView2.WinForms / .Core), written from
// what src/ calls: the page's markup is shown in an editable multi-line text box.
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control
    {
        private readonly TextBox box = new TextBox
        {
            Multiline = true,
            AcceptsReturn = true,
            AcceptsTab = true,
            ScrollBars = ScrollBars.Both,
            WordWrap = false
        };
        private readonly TaskCompletionSource<bool> ready = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public WebView2()
        {
            Controls.Add(box);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            box.Bounds = ClientRectangle;
        }

        /// <summary>Null until EnsureCoreWebView2Async has completed.</summary>
        public CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>Completes once the control's window handle exists.</summary>
        public Task EnsureCoreWebView2Async()
        {
            if (IsHandleCreated) Ready();
            return ready.Task;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Completed from the message loop, once the whole form has its window: a continuation
            // that calls the form's Invoke then really runs on the UI thread.
            BeginInvoke(new Action(Ready));
        }

        private void Ready()
        {
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(box);
            ready.TrySetResult(true);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly TextBox box;
        private bool unixLines;

        internal CoreWebView2(TextBox box)
        {
            this.box = box;
        }

        /// <summary>Loads the markup into the editable text box.</summary>
        public void NavigateToString(string htmlContent)
        {
            htmlContent = htmlContent ?? "";
            unixLines = !htmlContent.Contains("\r\n");
            box.Text = htmlContent.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        /// <summary>The JSON string of the current markup (the only script src/ runs asks for the document's HTML).</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            string markup = box.Text;
            if (unixLines) markup = markup.Replace("\r\n", "\n");
            return Task.FromResult(JsonSerializer.Serialize(markup));
        }
    }
}
