/*
 * Inline editor that swaps a TextBlock for a TextBox. A click on the text starts editing with the
 * current Text selected; Enter or loss of keyboard focus ends it. The editing flag makes both
 * transitions run once, which matters because Enter collapses the focused box, and that can also
 * raise LostKeyboardFocus and call EndEdit again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QComponent
{
    /// <summary>
    /// 行内编辑：点文字进入编辑，回车或失去焦点结束。IsEnabledChanged：开始编辑为 true，结束为 false，
    /// 结束时先发事件再把编辑结果写回 Text（Text 默认双向绑定）
    /// </summary>
    public class QNameEdit : UserControl
    {
        /// <summary>
        /// Two-way by default so the value written at the end of EndEdit flows back to a bound
        /// source; the change callback copies each new value into the display block.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(QNameEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((QNameEdit)d).show.Text = e.NewValue as string));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// true：开始编辑；false：结束编辑（此时 Text 还是编辑前的值）
        /// </summary>
        public new event Action<bool> IsEnabledChanged;

        private readonly TextBlock show = new TextBlock() { MinWidth = 60, Background = Brushes.Transparent, Cursor = Cursors.IBeam };
        private readonly TextBox edit = new TextBox() { Visibility = Visibility.Collapsed };
        private bool editing;

        public QNameEdit()
        {
            var grid = new Grid();
            grid.Children.Add(show);
            grid.Children.Add(edit);
            Content = grid;
            show.MouseLeftButtonUp += (s, e) => BeginEdit();
            edit.LostKeyboardFocus += (s, e) => EndEdit();
            edit.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    EndEdit();
                }
            };
        }

        private void BeginEdit()
        {
            if (editing)
            {
                return;
            }
            editing = true;
            edit.Text = Text;
            show.Visibility = Visibility.Collapsed;
            edit.Visibility = Visibility.Visible;
            // Handlers run after the box is visible but before it takes focus.
            IsEnabledChanged?.Invoke(true);
            // Focus succeeds only on a visible element, which is why the visibility swap comes
            // first.
            edit.Focus();
            edit.SelectAll();
        }

        private void EndEdit()
        {
            if (!editing)
            {
                return;
            }
            // The flag is cleared before the box is collapsed, so the focus loss caused by
            // collapsing returns at the guard above.
            editing = false;
            edit.Visibility = Visibility.Collapsed;
            show.Visibility = Visibility.Visible;
            IsEnabledChanged?.Invoke(false);
            // Text is written after the handlers run, so a value a handler assigns to Text is
            // overwritten by the edited text.
            Text = edit.Text;
        }
    }
}
