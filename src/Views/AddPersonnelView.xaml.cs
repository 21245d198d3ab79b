/*
 * Loads the view's markup, then sets its DataContext to AddPersonnelVM.Instance so bindings
 * resolve against that view model.
 */
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// 选人弹窗的内容（CloudEducationContainerView 在 AddPersonnelVM.IsShow 时显示）
    /// </summary>
    public partial class AddPersonnelView : UserControl
    {
        public AddPersonnelView()
        {
            InitializeComponent();
            this.DataContext = AddPersonnelVM.Instance;
        }
    }
}
