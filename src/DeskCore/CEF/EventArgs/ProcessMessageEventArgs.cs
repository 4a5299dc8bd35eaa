using Newtonsoft.Json.Linq;

namespace G.DeskCore.CEF.EventArgs
{
    /// <summary>
    /// A message from the page's renderer: its name and its arguments.
    /// </summary>
    public class ProcessMessageEventArgs : System.EventArgs
    {
        public string Message { get; set; }
        public JObject Args { get; set; }
    }
}
