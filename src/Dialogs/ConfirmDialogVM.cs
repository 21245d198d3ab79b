/*
 * One shared yes/no prompt. Show stores the caller and its callback and makes the dialog visible;
 * both commands go through Close, which clears the stored pair before hiding and invoking, so each
 * Show gets at most one answer. A second Show before an answer replaces the first caller, whose
 * callback then never runs.
 */
using System;
using GalaSoft.MvvmLight.Command;
using QComponent.Base;

namespace DalviTra
{
    /// <summary>
    /// 确认对话框（共用）：Show 填入提示文字并显示，确定/取消隐藏后回调 (sender, true/false)
    /// </summary>
    public class ConfirmDialogVM : BaseVM
    {
        private static ConfirmDialogVM instance;

        public static ConfirmDialogVM Instance
        {
            // Created on first access; all prompts share this instance and its single pending
            // callback.
            get { return instance ?? (instance = new ConfirmDialogVM()); }
        }

        /// <summary>
        /// 调用者（回调时原样交回）
        /// </summary>
        private object sender;

        /// <summary>
        /// 调用者的回调
        /// </summary>
        private Action<object, bool> callBack;

        private bool _isShow;

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow
        {
            get { return _isShow; }
            set
            {
                _isShow = value;
                RaisePropertyChanged("IsShow");
            }
        }

        private string _text;

        /// <summary>
        /// 提示文字
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// 显示对话框
        /// </summary>
        public void Show(object sender, string text, Action<object, bool> callBack)
        {
            this.sender = sender;
            this.callBack = callBack;
            Text = text;
            IsShow = true;
        }

        private RelayCommand _confirmCommand;

        /// <summary>
        /// 确定
        /// </summary>
        public RelayCommand ConfirmCommand
        {
            get
            {
                return _confirmCommand ?? (_confirmCommand = new RelayCommand(() =>
                {
                    Close(true);
                }));
            }
        }

        private RelayCommand _cancelCommand;

        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(() =>
                {
                    Close(false);
                }));
            }
        }

        /// <summary>
        /// 隐藏并回调；回调只用一次，回调里可以再次 Show
        /// </summary>
        private void Close(bool result)
        {
            // Copying to locals and clearing first means fields set by a Show made inside cb are
            // not wiped afterwards.
            var s = sender;
            var cb = callBack;
            sender = null;
            callBack = null;
            // Hiding before the callback lets a Show made from the callback end up visible.
            IsShow = false;
            // A second Close, e.g. from a double click, finds cb null and does nothing.
            cb?.Invoke(s, result);
        }
    }
}
