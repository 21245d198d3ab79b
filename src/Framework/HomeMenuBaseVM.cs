/*
 * The tab contract the host composes through MEF, and a base view model for pages arranged as a
 * parent–child tree. Showing a child records it as its parent's current page, and HideAll on the
 * parent hides that recorded page.
 */
using System.Windows.Controls;
using QComponent.Base;

namespace DalviTra
{
    /// <summary>
    /// 首页 tab 组件（主程序通过 MEF 以 "IHomeTabItem" 加载）
    /// </summary>
    public interface IHomeTabItem
    {
        HomeTabType TabType { get; }
        UserControl TabView { get; }
        bool IsShowing { get; set; }
        void RefreshShow();
        void RefreshHide();
        UserControl GetSubView(string viewName);
    }

    /// <summary>
    /// 页面菜单：ParentMenu 记录当前显示的子页面
    /// </summary>
    public class HomeMenuBaseVM : BaseVM
    {
        public HomeMenuBaseVM ParentMenu { get; set; }

        public HomeMenuBaseVM CurrentMenu { get; set; }

        public HomeTabType TabType { get; set; }

        private bool _isShow;
        /// <summary>
        /// 页面是否显示
        /// </summary>
        public bool IsShow
        {
            get { return _isShow; }
            set { _isShow = value; RaisePropertyChanged("IsShow"); }
        }

        public bool IsInitAction { get; set; }

        public virtual void Show(bool ifRecord = true)
        {
            IsShow = true;
            // With ifRecord false the page is shown without being recorded, so the parent's
            // HideAll will not hide it.
            if (ifRecord && ParentMenu != null)
            {
                ParentMenu.CurrentMenu = this;
            }
        }

        public virtual void Hide()
        {
            IsShow = false;
        }

        /// <summary>
        /// Records this page as current without changing IsShow.
        /// </summary>
        public void SetPageCheck()
        {
            if (ParentMenu != null)
            {
                ParentMenu.CurrentMenu = this;
            }
        }

        public void HideAll()
        {
            // Only the last recorded child is hidden; siblings shown earlier stay visible.
            CurrentMenu?.Hide();
        }

        /// <summary>
        /// 构建操作菜单（只构建一次）
        /// </summary>
        public virtual void InitActionMenu()
        {
            // Nothing here reads the flag; skipping a second build is up to the code that checks
            // IsInitAction.
            IsInitAction = true;
        }
    }
}
