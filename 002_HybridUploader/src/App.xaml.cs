using System.Windows;

namespace HybridUploader
{
    public partial class App : Application
    {
        /// <summary>
        /// The application that Test.aspx's object loads from HybridUploader.xap; its start shows
        /// MainPage, which holds the Uploader.
        /// </summary>
        public App()
        {
            this.Startup += this.Application_Startup;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
