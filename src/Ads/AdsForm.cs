/*
 * Hosts a full-window CEF browser control and uses its renderer to turn HTML into print codes.
 * GeneratePosCode sends an "AdsPrinter" process message carrying the HTML, the extra parameters
 * and a random id. It then polls for a "setGeneratedPrintCode" reply, which
 * WebBrowser_ProcessMessageReceived stores in shared fields. Nothing can be sent until the
 * browser's Created event has supplied the CefBrowser. Restart closes the form, and FormClosed
 * builds a fresh one unless CloseNotRestart set IsNormalClose first.
 */
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCore.CEF.EventArgs;
using Xilium.CefGlue;
using System;
using System.Windows.Forms;

namespace G.HttpServer.Ads
{
    /// <summary>
    /// ADS窗口
    /// </summary>
    public class AdsForm : Form
    {
        /// <summary>
        /// Points at the replacement form that AdsForm_FormClosed creates after an unexpected
        /// close.
        /// </summary>
        public static AdsForm BrowserHost = null;
        private string _title = string.Empty;
        public AdsBrowserCtl cefWebBrowser;//Instance of the ChromiumWebBrowserControl
        private string code_content = string.Empty;
        private string err_content = string.Empty;
        private string id_content = string.Empty;
        /// <summary>
        /// Static, so GeneratePosCode calls on every AdsForm instance run one at a time and never
        /// mix up each other's reply fields.
        /// </summary>
        private static object sync_obj = new object();
        /// <summary>
        /// Set by the reply handler when a reply arrives and read by the polling loop in
        /// GeneratePosCode; it and the three content fields are the state shared between the two.
        /// </summary>
        private bool code_identity = false;

        /// <summary>
        /// Stays null until WebBrowser_Created runs, and GeneratePosCode fails fast while it is
        /// null.
        /// </summary>
        private CefBrowser browser;
        //是否正常关闭ADS窗口
        public bool IsNormalClose;
        /// <summary>
        /// Kept so a replacement form built after an unexpected close loads the same page.
        /// </summary>
        private string _startUrl = string.Empty;

        /// <summary>
        /// ADS窗口构造实例
        /// </summary>
        /// <param name="startUrl">加载Browser的Url</param>
        public AdsForm(string startUrl)
        {
            InitializeComponent();
            //Initialize cef browser
            LoadBrowser(startUrl);
        }

        /// <summary>
        /// 初始化并加载ADS窗口的Browser
        /// </summary>
        private void LoadBrowser(string startUrl)
        {
            cefWebBrowser = new AdsBrowserCtl();
            this.cefWebBrowser.Dock = DockStyle.Fill;
            //3、加载ads内容
            this.Name = "AdsPrinter";
            this.Controls.Add(cefWebBrowser);
            _startUrl = startUrl;
            cefWebBrowser.StartUrl = startUrl;

            // Both handlers are attached before the control creates its browser, so the Created
            // event is not missed.
            this.cefWebBrowser.WebBrowser.Created += WebBrowser_Created;
            cefWebBrowser.WebBrowser.ProcessMessageReceived += WebBrowser_ProcessMessageReceived;
        }

        /// <summary>
        /// 当Browser创建完成，赋值browser实例以供调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser_Created(object sender, EventArgs e)
        {
            browser = (sender as AdsBrowser).CefBrowser;
        }


        /// <summary>
        /// ADS窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AdsForm_Load(object sender, EventArgs e)
        {
            // If the "mode" setting is missing, or contains "debug", the window stays visible; any
            // other mode hides it.
            if (System.Configuration.ConfigurationManager.AppSettings["mode"] == null) return;
            if (System.Configuration.ConfigurationManager.AppSettings["mode"].ToString().IndexOf("debug") > -1) return;
            // Show makes the window visible after Load, so the hide waits until Show is done.
            this.BeginInvoke(new MethodInvoker(this.Hide));
        }

        private void AdsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The CEF browser is closed and its control disposed before the form goes, and this
            // also runs on restarts.
            cefWebBrowser.WebBrowser.Close();
            cefWebBrowser.Dispose();
        }

        private void AdsForm_Activated(object sender, EventArgs e)
        {
        }

        #region 自定义方法
        /// <summary>
        /// 发生Html到Ads窗口生成打印指令
        /// </summary>
        /// <param name="html"></param>
        /// <param name="param">除html以外的其他参数</param>
        /// <param name="content">处理结果描述</param>
        /// <returns>生成指令成功(true)/失败(false)</returns>
        public bool GeneratePosCode(string html, string param, out string content)
        {
            lock (sync_obj)
            {
                // The id is sent as argument 2 in string form; only a reply whose id string
                // matches it is accepted.
                int id = new Random((int)DateTime.Now.Ticks).Next();
                var msg = CefProcessMessage.Create("AdsPrinter");
                msg.Arguments.SetString(0, html);
                msg.Arguments.SetString(1, param);
                msg.Arguments.SetString(2, id.ToString());
                // The message is built first but dropped here if the browser has not been created
                // yet.
                if (browser == null)
                {
                    content = "Generate Pos Code Page还未启动!";
                    return false;
                }

                // Cleared before the message goes, as the reply may come before SendProcessMessage returns.
                code_identity = false;
                try
                {
                    // A false return means the message was not delivered, so no reply is awaited.
                    if (!browser.SendProcessMessage(CefProcessId.Renderer, msg))
                    {
                        content = "消息发送失败";
                        return false;
                    }
                }
                catch
                {
                    // A throw while sending is reported as the crashed status, and the form is
                    // restarted.
                    content = PrinterStatusCode.GeneratePosCodePageCrashed.ToString();
                    Logger.Current.Debug("521错误后 Reload------");
                    this.Restart();
                    return false;
                }
                // 600 passes of 10 ms each, so the wait lasts at least about 6 seconds before it
                // times out.
                for (int i = 6000; i > 0; i -= 10)
                {
                    // A reply whose id does not match is ignored, and the loop keeps waiting until
                    // the time runs out.
                    if (code_identity && id_content.Equals(id.ToString()))
                    {
                        if (!string.IsNullOrEmpty(err_content))
                        {
                            content = err_content;
                            // This error code also restarts the form, but the error is still
                            // returned to the caller.
                            if (err_content == PrinterStatusCode.GeneratePosCodeNotFunction.ToString())
                            {
                                this.Restart();
                            }
                            code_identity = false;
                            return false;
                        }
                        else if (!string.IsNullOrEmpty(code_content))
                        {
                            content = code_content;
                            code_identity = false;
                            return true;
                        }
                        else
                        {
                            // Reached when a reply with a matching id left both contents empty,
                            // e.g. an empty printCode and no err.
                            content = "生成HTML2CODE的未知代码异常！！！";
                            return false;
                        }
                    }
                    System.Threading.Thread.Sleep(10);
                }
                // A timeout is handled the same way as a crash: the form is restarted and false is
                // returned.
                content = "生成打印指令超时";
                this.Restart();
                code_identity = false;
                return false;
            }
        }

        private void WebBrowser_ProcessMessageReceived(object sender, ProcessMessageEventArgs e)
        {
            // Messages with any other name are ignored.
            if (e.Message == "setGeneratedPrintCode")
            {
                code_content = string.Empty;
                err_content = string.Empty;
                // If there is no "err", printCode and id are stored; otherwise err and id are.
                if (e.Args.GetValue("err") == null)
                {
                    // ToString is called on the looked-up values, so a reply with no err also
                    // needs printCode and id, and one with err also needs id.
                    code_content = e.Args.GetValue("printCode").ToString();
                    id_content = e.Args.GetValue("id").ToString();
                }
                else
                {
                    err_content = e.Args.GetValue("err").ToString();
                    id_content = e.Args.GetValue("id").ToString();
                }
                // Set for every setGeneratedPrintCode message.
                code_identity = true;
            }
        }

        /// <summary>
        /// 意外中止后重新启动
        /// </summary>
        private void AdsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            //意外关闭ADS窗口：IsNormalClose=false
            if (!IsNormalClose)
            {
                Logger.Current.Error("****** ADS 窗口异常关闭 ******，开始重启");
                // The new form opens the saved start URL and replaces the static BrowserHost.
                BrowserHost = new AdsForm(_startUrl);
                BrowserHost.Show();
            }
        }

        /// <summary>
        /// 意外关闭后重启窗口
        /// </summary>
        public void Restart()
        {
            // The close is queued on the form's UI thread, so the waiting loop in GeneratePosCode
            // can call this. IsNormalClose is left as it is, so after an unexpected close
            // FormClosed builds a replacement.
            this.BeginInvoke(new MethodInvoker(() =>
            {
                Logger.Current.Error("****** ADS 窗口异常关闭 ******，Restart ready");
                this.Close();
            }));
        }

        public void CloseNotRestart()
        {
            // Set before Close so AdsForm_FormClosed skips building a replacement.
            IsNormalClose = true;
            this.Close();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AdsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "AdsForm";
            this.Text = "AdsForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Activated += new System.EventHandler(this.AdsForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdsForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AdsForm_FormClosed);
            this.Load += new System.EventHandler(this.AdsForm_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
