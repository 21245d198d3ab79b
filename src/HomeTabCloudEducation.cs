/*
 * Plugs the cloud education tab into the home screen through a MEF export. It hands the host its
 * view and reacts when the tab is shown, hidden or reselected by driving the container view model
 * and IMVM.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// 云教育 tab
    /// </summary>
    [Export("IHomeTabItem", typeof(IHomeTabItem))]
    public class HomeTabCloudEducation : IHomeTabItem
    {
        public HomeTabCloudEducation()
        {
            // The dispatcher helper is set up before the container view model is touched, and the
            // view model takes this tab's type.
            DispatcherHelper.Initialize();
            CloudEducationContainerVM.Instance.TabType = this.TabType;
        }

        public HomeTabType TabType
        {
            get
            {
                return HomeTabType.IM;
            }
        }

        public UserControl TabView
        {
            get
            {
                // Each read builds a new view instance.
                return new CloudEducationContainerView();
            }
        }

        private bool isShowing = false;
        /// <summary>
        /// 当前tab状态，处于显示状态还是隐藏状态。注意：只有只用新方式（返回有效HomeTabType）后，才有这个关闭显示的时机
        /// 此方式需要优先应用于登录后的tab组件
        /// </summary>
        public bool IsShowing
        {
            get
            {
                return isShowing;
            }
            set
            {
                isShowing = value;
                // Hiding the tab closes the search popup, but only once IMVM reports that it is
                // initialised.
                if (!isShowing && IMVM.Instance.IsInit)
                {
                    IMVM.Instance.IsOpenSearchPop = false;
                }
            }
        }

        /// <summary>
        /// 一个tab被重新选中的时机
        /// </summary>
        public void RefreshShow()
        {
            // The action menu is built only on the first reselection that finds it missing.
            if (!CloudEducationContainerVM.Instance.IsInitAction)
            {
                CloudEducationContainerVM.Instance.InitActionMenu();
            }

            //有子menu时，继续选中子menu。否则使用隐藏前的状态
            if (CloudEducationContainerVM.Instance.CurrentMenu != null)
            {
                CloudEducationContainerVM.Instance.CurrentMenu.SetPageCheck();
                CloudEducationContainerVM.Instance.CurrentMenu.Show(false);
            }
            else
            {
                IMVM.Instance.Show(true);
            }
        }

        /// <summary>
        /// 一个tab被关掉的时机
        /// </summary>
        public void RefreshHide()
        {
            CloudEducationContainerVM.Instance.HideAll();
        }

        //不支持
        public UserControl GetSubView(string viewName)
        {
            return null;
        }
    }
}
