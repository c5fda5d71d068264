using System;
using System.Text.Json;
using System.Windows.Forms;

namespace DevExpressGridCRUD
{
    public partial class HtmlEditForm : Form
    {
        /// <summary>
        /// This is set only after the save script returns, and is read by the caller when
        /// ShowDialog returns OK.
        /// </summary>
        public string HtmlContent { get; private set; }
        private string originalHtml;

        public HtmlEditForm(string initialHtml)
        {
            InitializeComponent();
            originalHtml = initialHtml;
            // Navigation has to wait until the WebView2 core is ready. The continuation runs off
            // the UI thread, so it marshals back with Invoke. A failed start is shown, as there is
            // no core to navigate.
            webView21.EnsureCoreWebView2Async().ContinueWith(t =>
            {
                this.Invoke((Action)(() =>
                {
                    if (t.IsFaulted)
                        MessageBox.Show("WebView2 failed to start: " + t.Exception.GetBaseException().Message);
                    else
                        webView21.CoreWebView2.NavigateToString(initialHtml);
                }));
            });
        }

        private void btnSave_Click(object sender, EventArgs e)
        {        
            // ExecuteScriptAsync returns the script result as JSON, so the HTML arrives as a
            // quoted string that has to be deserialized.
            webView21.CoreWebView2.ExecuteScriptAsync("(function() { return document.documentElement.outerHTML; })();")
                .ContinueWith(t =>
                {
                    if (t.Result != null)
                    {
                        // The result is a JSON string
                        string outerHtml = JsonSerializer.Deserialize<string>(t.Result);

                        HtmlContent = outerHtml;
                        this.Invoke((Action)(() =>
                        {
                            this.DialogResult = DialogResult.OK;
                            this.Close();
                        }));
                    }
                });

        }
    }
}
