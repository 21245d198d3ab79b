/*
 * Tracks the pop-up tool windows it creates in a list. Showing a view first closes any tracked
 * window whose content has the same control type. Each window removes itself from the list when it
 * closes, and CloseAll closes whatever is still listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QComponent.Base
{
    /// <summary>
    /// 弹出窗口：把控件放进一个小窗口。同类控件同时只开一个（再次 Show 先关掉旧的）；
    /// onShow 拿到窗口后由调用方设大小、位置并 Show()，窗口关闭时回调 onClose
    /// </summary>
    public class QPopDialogVM
    {
        private readonly List<Window> windows = new List<Window>();

        public void Show(UserControl view, string title, Action<Window> onShow, Action onClose)
        {
            // The matches are copied with ToList because Close raises Closed, which removes from
            // windows while the loop is running.
            foreach (var old in windows.Where(w => w.Content?.GetType() == view.GetType()).ToList())
            {
                old.Close();
            }
            var window = new Window()
            {
                Title = title,
                Content = view,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
            };
            var main = Application.Current?.MainWindow;
            // WPF throws when Owner is set to a window that has not been shown, so ownership is
            // skipped until the main window is visible.
            if (main != null && main.IsVisible)
            {
                window.Owner = main;
            }
            window.Closed += (s, e) =>
            {
                windows.Remove(window);
                onClose?.Invoke();
            };
            windows.Add(window);
            // The window is tracked before onShow runs; if onShow never shows it, it stays in the
            // list until it is closed.
            onShow?.Invoke(window);
        }

        /// <summary>
        /// 关闭所有弹出窗口
        /// </summary>
        public void CloseAll()
        {
            foreach (var window in windows.ToList())
            {
                window.Close();
            }
        }
    }
}
