using System.Windows;

namespace Setup
{
    /// <summary>
    /// Tells whether this notebook is supported, and writes the answer to the setup log.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            C_NB_Features features = new C_NB_Features();
            bool isSupport = features.IsSupport();
            LogWriter.GlobalInstance.WriteLine("IsSupport : " + isSupport);
            txt_Support.Text = isSupport ? "This notebook is supported." : "This notebook is not supported.";
            features.Release();
        }
    }
}
