/*
 * Code-behind for the cloud education container. It binds the view to the shared container view
 * model and shows messenger tips in a popup while the view is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// CloudEducationContainerView.xaml 的交互逻辑
    /// </summary>
    public partial class CloudEducationContainerView : UserControl
    {
        public CloudEducationContainerView()
        {
            InitializeComponent();
            this.DataContext = CloudEducationContainerVM.Instance;
            // 提示：在显示中的视图上显示约 2 秒，后一条提示取代前一条
            MessengerHelper.Register(this, CommonEvents.Tips, msg => DispatcherHelper.BeginInvoke(() =>
            {
                if (!IsLoaded)
                {
                    return;
                }
                tipsText.Text = msg.data as string;
                tipsPop.IsOpen = true;
                // The timer key includes this view's hash code, so each view instance has its own
                // timer.
                TimerHelper.Deley(2000, () => tipsPop.IsOpen = false, "CloudEducationTips" + GetHashCode());
            }));
        }
    }
}
