using System.Windows.Forms;

namespace Utility
{
    /// <summary>
    /// The hidden window whose handle the .mxl file publishes, so that other components can reach
    /// this process from the Excel window alone. There is one.
    /// </summary>
    public class IPCForm : Form
    {
        private static IPCForm instance;

        private IPCForm()
        {
            ShowInTaskbar = false;
        }

        public static IPCForm GetInstance()
        {
            if (instance == null)
                instance = new IPCForm();
            return instance;
        }
    }
}
