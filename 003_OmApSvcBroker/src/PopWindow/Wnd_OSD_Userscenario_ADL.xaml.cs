/*
 * A transparent on-screen display window that, on each ShowOSD call, selects one page of lv_tabs
 * and plays the ShowOSD_SB storyboard, then hides itself when the animation completes.
 * SetUserScenario_Count collapses list items for the scenario count and SmartAuto variant and
 * stores the variant, so it should run before ShowOSD mode 4 to get the right page. Size and
 * position follow the primary screen and are recomputed on every user preference change.
 */
using System.Windows;
using System.Windows.Interop;
using static OmApSvcBroker.CS.Cfunction;

namespace OmApSvcBroker.PopWindow
{
    /// <summary>
    /// Wnd_OSD_Userscenario_ADL.xaml 的互動邏輯
    /// </summary>
    public partial class Wnd_OSD_Userscenario_ADL : Window
    {
        /// <summary>
        /// Stored by SetUserScenario_Count; makes ShowOSD mode 4 select page 1 instead of page 0.
        /// </summary>
        private bool bool_New_SmartAuto = false;
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only once the source is initialized, so this cannot run in
            // the constructor.
            SetWindowExTransparent(new WindowInteropHelper(this).Handle);
        }

        private System.Windows.Media.Animation.Storyboard sbShow = new System.Windows.Media.Animation.Storyboard();
        public Wnd_OSD_Userscenario_ADL()
        {
            InitializeComponent();
            sbShow = this.FindResource("ShowOSD_SB") as System.Windows.Media.Animation.Storyboard;

            // Static system event, so SizeChange reruns whenever display or user preferences
            // change.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            SizeChange();
        }

        public void ShowOSD(int OSD_mode)
        {
            // Stopping and hiding first makes a repeated call restart the animation from the
            // beginning.
            sbShow.Stop();
            this.Visibility = Visibility.Hidden;
            // Modes 0 to 3 map to pages 3 to 6, mode 4 to page 0 or 1, and mode 6 to page 2; any
            // other mode keeps the current page but still replays the animation.
            switch (OSD_mode)
            {
                case 0:
                    lv_tabs.SelectedIndex = 3;
                    break;
                case 1:
                    lv_tabs.SelectedIndex = 4;
                    break;
                case 2:
                    lv_tabs.SelectedIndex = 5;
                    break;
                case 3:
                    lv_tabs.SelectedIndex = 6;
                    break;
                case 4:
                    lv_tabs.SelectedIndex = bool_New_SmartAuto ? 1 : 0;
                    break;
                case 6:
                    lv_tabs.SelectedIndex = 2;
                    break;
            }
            this.Visibility = Visibility.Visible;            
            sbShow.Begin();
        }

        public void SetUserScenario_Count(int Count, bool New_SmartAuto)
        {
            // Count 4 collapses both SmartAuto items and the ACA item, count 5 only the ACA item,
            // and other counts collapse nothing here.
            switch (Count)
            {
                case 4:
                    ListBoxItem_smartauto.Visibility = Visibility.Collapsed;
                    ListBoxItem_smartauto.IsEnabled = false;
                    ListBoxItem_smartauto_new.Visibility = Visibility.Collapsed;
                    ListBoxItem_smartauto_new.IsEnabled = false;
                    ListBoxItem_aca.Visibility = Visibility.Collapsed;
                    ListBoxItem_aca.IsEnabled = false;
                    break;
                case 5:
                    ListBoxItem_aca.Visibility = Visibility.Collapsed;
                    ListBoxItem_aca.IsEnabled = false;
                    break;
            }
            // Whatever the count, at most one of the two SmartAuto items stays visible.
            if (New_SmartAuto)
            {
                ListBoxItem_smartauto.Visibility = Visibility.Collapsed;
                ListBoxItem_smartauto.IsEnabled = false;
            }
            else
            {
                ListBoxItem_smartauto_new.Visibility = Visibility.Collapsed;
                ListBoxItem_smartauto_new.IsEnabled = false;
            }
            bool_New_SmartAuto = New_SmartAuto;
        }

        private void DoubleAnimationUsingKeyFrames_Completed(object sender, System.EventArgs e)
        {
            // Hides the window when the animation finishes, until the next ShowOSD.
            sbShow.Stop();
            this.Visibility = Visibility.Hidden;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SizeChange();
        }

        private void SizeChange()
        {
            double drawingScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double drawingScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            double PrimaryScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double PrimaryScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            // The ratio of screen bounds to SystemParameters is the display scale; for example
            // 3840 against 2560 gives 1.5.
            double scaleWidth = drawingScreenWidth / PrimaryScreenWidth;
            double scaleHeight = drawingScreenHeight / PrimaryScreenHeight;


            // Scales a 1765 by 300 size for 3840 by 2160 into WPF units; at scale 1.5 that is
            // about 1176.7 by 200, so Left is about 691.7 and Top is 1440 - 354 = 1086.
            Width = 1765 * (drawingScreenWidth / 3840) / scaleWidth;
            Height = 300 * (drawingScreenHeight / 2160) / scaleHeight;
            Left = (PrimaryScreenWidth - Width) / 2;
            Top = PrimaryScreenHeight - Height * 1.77;
        }

        public void ChnageUI(bool IsDark)
        {
            // The color change is done by ChangeUI_Color, applied to this window.
            ChangeUI_Color(IsDark, this);
        }
    }
}
