/*
 * Backs one context menu that every caller shares through the static Instance. Each call to Show
 * overwrites the items, placement, color and callback left by the previous caller. The view binds
 * to these properties and routes clicks through ItemClickCommand, so closing and dispatching both
 * act on whatever the most recent Show stored.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;

namespace DalviTra
{
    /// <summary>
    /// 右键菜单（共用）：Show 填入菜单项、回调、位置（鼠标处再偏移 x、y）与颜色并打开；点菜单项先隐藏再回调该项
    /// </summary>
    public class RightMenuVM : BaseModel
    {
        public static RightMenuVM Instance { get; } = new RightMenuVM();

        /// <summary>
        /// Set only by Show and kept after the menu closes. ItemClickCommand invokes whatever the
        /// latest Show stored, and does nothing while it is null.
        /// </summary>
        private Action<ListAlertItem> callBack;

        private List<ListAlertItem> _items = new List<ListAlertItem>();
        public List<ListAlertItem> Items
        {
            get { return _items; }
            set { _items = value; RaisePropertyChanged("Items"); }
        }

        private bool _isOpen;
        /// <summary>
        /// 是否打开（菜单失去焦点时由视图置为 false）
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; RaisePropertyChanged("IsOpen"); }
        }

        private double _horizontalOffset;
        /// <summary>
        /// 相对鼠标位置的横向偏移
        /// </summary>
        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
            set { _horizontalOffset = value; RaisePropertyChanged("HorizontalOffset"); }
        }

        private double _verticalOffset;
        /// <summary>
        /// 相对鼠标位置的纵向偏移
        /// </summary>
        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set { _verticalOffset = value; RaisePropertyChanged("VerticalOffset"); }
        }

        private string _color;
        /// <summary>
        /// 菜单文字颜色
        /// </summary>
        public string Color
        {
            get { return _color; }
            set { _color = value; RaisePropertyChanged("Color"); }
        }

        /// <summary>
        /// 没有菜单项时不打开
        /// </summary>
        public void Show(List<ListAlertItem> items, Action<ListAlertItem> callBack, double x, double y, string color)
        {
            this.callBack = callBack;
            // A null list becomes an empty one so Items.Count below is safe and bindings see an
            // empty menu.
            Items = items ?? new List<ListAlertItem>();
            HorizontalOffset = x;
            VerticalOffset = y;
            Color = color;
            // Set last, so the menu opens with its new items, offsets and color already in place.
            // For example, Show(null, cb, 5, 5, c) stores everything but leaves the menu closed.
            IsOpen = Items.Count > 0;
        }

        private RelayCommand<ListAlertItem> _itemClickCommand;
        public RelayCommand<ListAlertItem> ItemClickCommand
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command.
                // With no CanExecute given, every click is allowed.
                return _itemClickCommand ?? (_itemClickCommand = new RelayCommand<ListAlertItem>(item =>
                {
                    // Closing first lets the callback call Show again for a follow-up menu without
                    // this line then closing it.
                    IsOpen = false;
                    callBack?.Invoke(item);
                }));
            }
        }
    }
}
