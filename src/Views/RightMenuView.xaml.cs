/*
 * Loads the menu's markup and binds it to RightMenuVM.Instance, the one state every Show call
 * writes to.
 */
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// 右键菜单的内容（CloudEducationContainerView 把它放在鼠标处的 Popup 里）
    /// </summary>
    public partial class RightMenuView : UserControl
    {
        public RightMenuView()
        {
            InitializeComponent();
            this.DataContext = RightMenuVM.Instance;
        }
    }
}
