/*
 * Loads the view's markup, then sets its DataContext to ConfirmDialogVM.Instance so bindings
 * resolve against that view model.
 */
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// 确认对话框的内容（CloudEducationContainerView 在 ConfirmDialogVM.IsShow 时显示）
    /// </summary>
    public partial class ConfirmDialogView : UserControl
    {
        public ConfirmDialogView()
        {
            InitializeComponent();
            this.DataContext = ConfirmDialogVM.Instance;
        }
    }
}
