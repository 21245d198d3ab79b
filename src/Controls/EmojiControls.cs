/*
 * Three WPF controls for the chat view. An editable rich text box reads its whole document as
 * plain text and replaces it with one paragraph when written. A read-only, bindable variant
 * rebuilds its single paragraph on every change and hands mouse-wheel scrolling to its parent. An
 * emoji grid reports each clicked emoji to the action most recently passed to Show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DalviTra.Emoji.Wpf
{
    /// <summary>
    /// 输入框：Text 读文档的全部文字（段落间为 "\r\n"），写入时以一段文字替换文档
    /// </summary>
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public string Text
        {
            get { return new TextRange(Document.ContentStart, Document.ContentEnd).Text; }
            set
            {
                // Writing drops every existing block, so formatting or embedded elements are lost;
                // null is written as an empty paragraph.
                Document.Blocks.Clear();
                Document.Blocks.Add(new Paragraph(new Run(value ?? "")));
            }
        }
    }

    /// <summary>
    /// 只读文字显示（可选中复制）；Text 可绑定，改变时重填文档
    /// </summary>
    public class RichTextBoxReadOnly : System.Windows.Controls.RichTextBox
    {
        /// <summary>
        /// The change callback refills the document each time the bound value changes; a null value
        /// leaves one empty paragraph.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RichTextBoxReadOnly),
            new PropertyMetadata(null, (d, e) => ((RichTextBoxReadOnly)d).Fill(e.NewValue as string)));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public RichTextBoxReadOnly()
        {
            IsReadOnly = true;
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
        }

        /// <summary>
        /// 滚轮交给外层（消息列表滚动），不在文字框里滚
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Marking the original handled stops this box from scrolling itself. A fresh wheel
            // event with the same delta is raised on the parent so the enclosing message list
            // scrolls; with no UIElement parent the wheel does nothing.
            e.Handled = true;
            (Parent as UIElement)?.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelEvent });
        }

        private void Fill(string text)
        {
            Document.Blocks.Clear();
            // Zero margin removes the default paragraph spacing so the text lines up with its
            // container.
            Document.Blocks.Add(new Paragraph(new Run(text ?? "")) { Margin = new Thickness(0) });
        }
    }

    /// <summary>
    /// 表情选择：常用表情的网格，点一个即回调 Show 给的动作
    /// </summary>
    public class EmojiSelectView : UserControl
    {
        /// <summary>
        /// Entries are separated by single spaces, and Split(' ') makes one button per entry, so an
        /// entry must not itself contain a space.
        /// </summary>
        private const string Common = "😀 😁 😂 🤣 😊 😍 😘 😎 🤔 😏 😴 😭 😡 😱 👍 👎 👏 🙏 💪 👌 ✌️ 🤝 ❤️ 💔 🌹 🎉 🎁 ☕ 🍉 ⭐ 🔥 ✅ ❌ ❓ 💯 📚";

        private Action<string> select;

        public EmojiSelectView()
        {
            // 288 pixels holds eight 36-pixel buttons per row (288 / 36 = 8) before the WrapPanel
            // starts a new row.
            var panel = new WrapPanel() { Width = 288, Margin = new Thickness(6) };
            foreach (var emoji in Common.Split(' '))
            {
                var button = new Button() { Content = emoji, Width = 36, Height = 36, FontSize = 18, Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
                // Since C# 5 the foreach variable is fresh on each pass, so each button reports
                // its own emoji; before Show is called, clicks do nothing.
                button.Click += (s, e) => select?.Invoke(emoji);
                panel.Children.Add(button);
            }
            Content = new Border() { Child = panel, Background = Brushes.White, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1) };
        }

        public void Show(Action<string> action)
        {
            // Only stores the callback; each call replaces the previous one.
            select = action;
        }
    }
}
