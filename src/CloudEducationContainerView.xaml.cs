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
            // Every instance shares the singleton, so recreating the view keeps its state.
            this.DataContext = CloudEducationContainerVM.Instance;
        }
    }
}
