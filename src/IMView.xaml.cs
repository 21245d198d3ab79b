/*
 * Code-behind for the chat screen, bound to the shared IMVM instance. It listens for two messenger
 * requests: one scrolls the conversation list to a given conversation, polling until the item has
 * loaded, and the other scrolls the chat to its newest message. The input box handlers turn Enter
 * into sending, Ctrl+Enter into a line break and Ctrl+V into a plain-text paste, and keep the
 * watermark in step with focus and content. Other handlers highlight search matches, save group
 * name edits when editing ends, name conversation items for lookup and route right-clicks to the
 * context menu commands.
 */
using QComponent;
using System;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DalviTra
{
    /// <summary>
    /// IMView.xaml 的交互逻辑
    /// </summary>
    public partial class IMView : UserControl
    {
        /// <summary>
        /// Read on each use, so highlights follow the current SelectedColor.
        /// </summary>
        private SolidColorBrush brush => ColorHelper.StringToBrush(IMVM.Instance.SelectedColor);
        public IMView()
        {
            InitializeComponent();
            this.DataContext = IMVM.Instance;
            // QNameEdit.IsEnabledChanged hides UIElement's event of that name. XAML events of this
            // assembly's controls are looked up by name when the view loads, where the hidden one
            // could be taken, so these two are attached here.
            groupName.IsEnabledChanged += QNameEdit_IsEnabledChanged;
            myNickName.IsEnabledChanged += MyNickName_IsEnabledChanged;
            MessengerHelper.Register(this, HomeEvents.Request_JumpConversion, new Action<MsgBase>(msg =>
            {

                // The target id comes from a UserOrganizationInfo's tim_uid or from a plain
                // string; any other payload leaves it empty.
                string tmid = string.Empty;
                if (msg.data is UserOrganizationInfo)
                {
                    tmid = (msg.data as UserOrganizationInfo).tim_uid;

                }
                if (msg.data is string)
                {
                    tmid = msg.data as string;
                }
                // Declared before assignment so the lambda below can refer to itself and
                // reschedule the same search.
                Action find = null;
                // The first lookup waits 300 ms before searching for the conversation item.
                TimerHelper.Deley(300, find = () =>
                {
                    //滚动到指定节点
                    var offset = conv_scroll.VerticalOffset;
                    var point = new Point(0, offset);
                    // Polls every 100 ms until the item exists, without holding the UI thread; a
                    // later jump replaces the pending poll.
                    var item = conv_scroll.FindChild<RadioButton>(tmid);
                    if (item != null)
                    {
                        // Converts the item's position into the scroll viewer's coordinates;
                        // adding the current offset gives its vertical offset in the content.
                        var endP = item.TransformToVisual(conv_scroll).Transform(point);
                        conv_scroll.ScrollToVerticalOffset(endP.Y);
                        return;
                    }
                    TimerHelper.Deley(100, find, "Request_JumpConversion");
                }, "Request_JumpConversion");


            }));

            MessengerHelper.Register(this, HomeEvents.Request_FocusToMsgBottom, new Action<MsgBase>(msg =>
            {
                // Any Request_FocusToMsgBottom message scrolls the chat to its newest message.
                chart_scroll.ScrollToBottom();
            }));

        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            DispatcherHelper.BeginBackGroundInvoke(() =>
            {
                // An empty SearchText returns early; it would also match at index 0 forever, so
                // the loop below would never end.
                if (string.IsNullOrEmpty(IMVM.Instance.SearchText))
                {
                    return;
                }
                var view = sender as TextBlock;
                string tag = view.Tag as string;
                if (string.IsNullOrEmpty(tag))
                {
                    return;
                }
                // Clearing Text drops the old inlines before the runs are rebuilt.
                view.Text = string.Empty;
                string keys = IMVM.Instance.SearchText;
                // Splits the tag around each match and colors the matches with brush. For tag
                // "abcab" and key "ab" the runs are "", "ab", "c", "ab", then the trailing "",
                // with both "ab" runs colored.
                while (tag.IndexOf(keys) >= 0)
                {
                    view.Inlines.Add(new Run(tag.Substring(0, tag.IndexOf(keys))));
                    view.Inlines.Add(new Run(keys)
                    {
                        Foreground = brush
                    });
                    tag = tag.Substring(tag.IndexOf(keys) + keys.Length);
                }
                view.Inlines.Add(new Run(tag));
            });

        }

        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Focus is given to the input box 10 ms later rather than inside the mouse-down
            // handler itself.
            TimerHelper.Deley(10, () =>
            {
                txtContent.Focus();
            });

        }
        private void Content_PreviewMouseLeftButton(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from routing any further.
            e.Handled = true;
        }

        private void QNameEdit_IsEnabledChanged(bool value)
        {
            // Saving happens when the edit control becomes disabled, that is when editing ends;
            // becoming enabled does nothing.
            if (!value)
            {
                IMVM.Instance.SaveGroupInfo_Name();
            }
        }
        private void MyNickName_IsEnabledChanged(bool value)
        {
            if (!value)
            {
                IMVM.Instance.SaveMyGroupInfo_NickName();
            }
        }
        Action<TextPointer, Inline> InsertInlineAction;
        /// <summary>
        /// Builds and caches a compiled delegate for TextPointer's non-public InsertInline method,
        /// so the reflection runs once; later calls find the field set and return.
        /// </summary>
        private void InitReflection()
        {
            if (InsertInlineAction == null)
            {
                var methodInfo = typeof(TextPointer).GetMethod("InsertInline", BindingFlags.NonPublic | BindingFlags.Instance);
                var parmExp1 = Expression.Parameter(typeof(TextPointer));
                var parmExp2 = Expression.Parameter(typeof(Inline));
                var convertExp1 = Expression.Convert(parmExp1, typeof(TextPointer));
                var convertExp2 = Expression.Convert(parmExp2, typeof(Inline));
                var methodCall = Expression.Call(convertExp1, methodInfo, convertExp2);
                InsertInlineAction = Expression.Lambda<Action<TextPointer, Inline>>(methodCall, parmExp1, parmExp2).Compile();
            }
        }
        /// <summary>
        /// Wraps the element in an InlineUIContainer and inserts it at the caret through
        /// InsertInlineAction, which InitReflection must have set first; any exception is written
        /// to the console and the insert is dropped.
        /// </summary>
        private void InsertUitoRichTextBox(RichTextBox richTextBox, UIElement uIElement)
        {
            InlineUIContainer lineOne = new InlineUIContainer(uIElement);
            try
            {
                //插入行内容
                InsertInlineAction(richTextBox.CaretPosition, lineOne);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void Txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Control, so Ctrl+Shift+Enter skips this branch and falls
            // through to the plain Enter branch, which sends.
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
            {
                txtContent.Focus();
                // InsertParagraphBreak returns the position after the break, which becomes the new
                // caret.
                txtContent.CaretPosition = txtContent.CaretPosition.InsertParagraphBreak();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Only text is pasted: the clipboard is rewritten with just its string form, so
                // Paste brings no formatting or images. Ctrl+V is swallowed even when there is no
                // text, so nothing else gets pasted, and clipboard errors are ignored.
                if (Clipboard.GetDataObject().GetDataPresent(DataFormats.StringFormat))
                {
                    try
                    {
                        var text = Clipboard.GetText();
                        Clipboard.Clear();
                        Clipboard.SetText(text);
                        txtContent.Paste();
                    }
                    catch (Exception ey)
                    {

                    }
                }
                e.Handled = true;
                return;
            }
            // Any other Enter, including Shift+Enter, sends the text and then clears the box.
            if (e.Key == Key.Return)
            {
                IMVM.Instance.SendMessageCommand.Execute(GetTxtContentText());
                txtContent.Document.Blocks.Clear();
                e.Handled = true;
                return;
            }
        }

        private void TxtContent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel step scrolls the outer viewer by two lines whatever the size of Delta,
            // and marking it handled keeps the box from scrolling by itself.
            if (e.Delta > 0)
            {
                scroll_text.LineUp();
                scroll_text.LineUp();
            }
            else
            {
                scroll_text.LineDown();
                scroll_text.LineDown();
            }
            e.Handled = true;
        }

        private void TxtContent_GotFocus(object sender, RoutedEventArgs e)
        {
            this.WaterMark.Visibility = Visibility.Hidden;
        }

        private void TxtContent_LostFocus(object sender, RoutedEventArgs e)
        {
            // The watermark returns only when the box is empty on losing focus.
            if (!string.IsNullOrEmpty(GetTxtContentText()))
            {
                return;
            }
            this.WaterMark.Visibility = Visibility.Visible;
        }

        private void ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The scroll request is sent 100 ms after the size change, under its own timer key.
            TimerHelper.Deley(100, () =>
            {
                MessengerHelper.Send(HomeEvents.Request_ChatControlScrollToVerticalOffset);
            }, "ChartControlSizeChanged");
        }
        private string GetTxtContentText()
        {
            if (string.IsNullOrEmpty(txtContent.Text))
            {
                return "";
            }
            // Everything from the last "\r\n" on is dropped, so "hello\r\n" gives "hello"; text
            // without a line break is returned whole.
            var index = txtContent.Text.LastIndexOf("\r\n");
            string str = string.Empty;
            if (index != -1)
            {
                str = txtContent.Text.Substring(0, index);
            }
            else
            {
                str = txtContent.Text;
            }
            return str;
        }
        private void BtnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            // Sends the same text that Enter does and then clears the box.
            IMVM.Instance.SendMessageCommand.Execute(GetTxtContentText());
            txtContent.Document.Blocks.Clear();
        }

        private void BtnEmoji_Click(object sender, RoutedEventArgs e)
        {
            this.EmojiPop.IsOpen = true;
            // The chosen emoji is appended to the end of the text, the popup closes, and the
            // watermark is hidden because the box now has content.
            EmojiDialogView.Show(new Action<string>(str =>
            {
                txtContent.AppendText(str);
                this.EmojiPop.IsOpen = false;
                this.WaterMark.Visibility = Visibility.Hidden;
               
            }));

        }

        private void TxtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the search box opens the search popup.
            IMVM.Instance.OpenSearchPopUpCommand.Execute(null);
        }

        /// <summary>
        /// Name can't be bound: each conversation item is named by its conversation id here, so
        /// Request_JumpConversion finds it. An id that is not a valid element name is left unnamed.
        /// </summary>
        private void ConversationItem_Loaded(object sender, RoutedEventArgs e)
        {
            var item = (FrameworkElement)sender;
            try
            {
                // A missing Tag or id gives an empty name.
                item.Name = (item.Tag as Conversation)?.id ?? string.Empty;
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// 右键：Tag 为会话时出会话菜单，为消息时出消息菜单（参数为该元素）
        /// </summary>
        private void Item_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            if (element.Tag is Conversation)
            {
                IMVM.Instance.ConversationMenuCommand.Execute(element);
            }
            else if (element.Tag is TIMSDK.Message)
            {
                IMVM.Instance.ChartContentMenuCommand.Execute(element);
            }
            // The right-click is marked handled even when Tag is neither type, so outer elements
            // never receive it.
            e.Handled = true;
        }
    }
}
