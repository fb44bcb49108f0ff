using System.Windows;
using OmApSvcBroker.PopWindow;

namespace OmApSvcBroker
{
    public partial class App : Application
    {
        /// <summary>
        /// Arguments: mode, scenario count, new Smart Auto, dark theme; for example "1 6 false true"
        /// shows Balanced in light text. The popup only hides after it fades, so the app keeps
        /// running.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Wnd_OSD_Userscenario_ADL osd = new Wnd_OSD_Userscenario_ADL();
            osd.SetUserScenario_Count(int.Parse(e.Args[1]), bool.Parse(e.Args[2]));
            osd.ChnageUI(bool.Parse(e.Args[3]));
            osd.ShowOSD(int.Parse(e.Args[0]));
        }
    }
}
