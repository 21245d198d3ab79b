/*
 * Shows the contact panel, bound to the shared ContactInfoVM instance so it displays whatever Show
 * last loaded.
 */
using QComponent.Base;
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// ContactInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactInfoView : UserControl
    {
        public ContactInfoView()
        {
            InitializeComponent();
            this.DataContext = ContactInfoVM.Instance;
        }
    }
}
