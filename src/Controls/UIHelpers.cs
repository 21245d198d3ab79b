/*
 * Static helpers for the IM views: picking image files, building paths under a folder in the
 * system temp directory, shrinking images to JPEG, searching the visual tree, placing pop-ups
 * beside an element on screen, and turning colour text into brushes. The classes share no state;
 * each call works only on its arguments and the file system.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalviTra
{
    /// <summary>
    /// 本地文件：选图片、临时文件与日志目录。GetTempPath、GetLogPathHasNotFile 不用 WPF（登录路径上调用）
    /// </summary>
    public class FileManager
    {
        public enum LocalFileType
        {
            IMG,
        }

        /// <summary>
        /// 打开文件对话框选文件，每个选中的文件回调一次 ok；取消时回调 cancel
        /// </summary>
        public static void ImportFileByType(LocalFileType type, bool multiselect, Action<string> ok, Action cancel)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Multiselect = multiselect,
                Filter = "图片|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
            };
            // ShowDialog returns bool?; false and null both take the cancel branch.
            if (dialog.ShowDialog() == true)
            {
                // With Multiselect false, FileNames holds one entry, so ok runs once.
                foreach (var file in dialog.FileNames)
                {
                    ok?.Invoke(file);
                }
            }
            else
            {
                cancel?.Invoke();
            }
        }

        /// <summary>
        /// 临时目录下名为 name 的文件路径（目录不存在时创建）
        /// </summary>
        public static string GetTempPath(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "DalviTra");
            // CreateDirectory returns without error when the folder already exists, so every call
            // may run it.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// 日志目录（只是目录，不含文件名）
        /// </summary>
        public static string GetLogPathHasNotFile()
        {
            // Same temp folder as GetTempPath, with a Log subfolder.
            var dir = Path.Combine(Path.GetTempPath(), "DalviTra", "Log");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public class ImageCompressHelper
    {
        /// <summary>
        /// 把图片缩到长边不超过 maxSide 像素（不放大），以 quality 质量存成 JPEG；失败返回 false
        /// </summary>
        public static bool CompressImageFileTo(string src, string dest, int maxSide, int quality)
        {
            try
            {
                BitmapFrame frame;
                using (var stream = File.OpenRead(src))
                {
                    // OnLoad decodes the pixels at once so the stream can be closed at the end of
                    // the using block; only the first frame is kept, so an animated GIF becomes a
                    // still image.
                    frame = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                }
                // The longer side sets the scale: 4000×3000 with maxSide 1600 gives 0.4, i.e.
                // 1600×1200; 800×600 gives 2.0, clamped to 1.0, so the image is left as is.
                double scale = Math.Min(1.0, (double)maxSide / Math.Max(frame.PixelWidth, frame.PixelHeight));
                BitmapSource image = frame;
                if (scale < 1.0)
                {
                    image = new TransformedBitmap(frame, new ScaleTransform(scale, scale));
                }
                // QualityLevel accepts 1 to 100; a value outside that throws, which the catch
                // below turns into false.
                var encoder = new JpegBitmapEncoder() { QualityLevel = quality };
                encoder.Frames.Add(BitmapFrame.Create(image));
                // File.Create overwrites an existing dest file.
                using (var output = File.Create(dest))
                {
                    encoder.Save(output);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The error is written only to the console; callers see just false.
                Console.WriteLine(ex);
                return false;
            }
        }
    }

    public static class UIFindHelper
    {
        /// <summary>
        /// 在可视树中深度优先找第一个名为 name 的 T 类型子元素；name 为空时找第一个 T
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string name) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // A T whose name differs is not returned, but its subtree is still searched; with
                // a non-empty name, an element that is not a FrameworkElement never matches.
                if (child is T found && (string.IsNullOrEmpty(name) || (child as FrameworkElement)?.Name == name))
                {
                    return found;
                }
                var deeper = FindChild<T>(child, name);
                if (deeper != null)
                {
                    return deeper;
                }
            }
            return null;
        }
    }

    public class PositionHelper
    {
        /// <summary>
        /// 元素旁边的屏幕位置（与度量无关的像素，可直接给 Window.Left/Top）：
        /// dx 不小于 0 时从元素右边缘起算（在右侧打开），小于 0 时从左边缘起算（在左侧打开）；dy 从上边缘起算
        /// </summary>
        public static Rect GetAbsolutePlacement(FrameworkElement element, double dx, double dy)
        {
            var source = PresentationSource.FromVisual(element);
            if (source == null)
            {
                // An element not attached to a presentation source has no screen position, so its
                // own size is returned at 0,0.
                return new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            }
            // PointToScreen gives device pixels; TransformFromDevice turns them into
            // device-independent units, e.g. at 150% scaling a device point of (300,150) becomes
            // (200,100).
            var topLeft = source.CompositionTarget.TransformFromDevice.Transform(element.PointToScreen(new Point(0, 0)));
            // Left edge 400, width 100: dx 8 gives 508 (right of the element), dx −250 gives 150
            // (left of it).
            double x = topLeft.X + dx + (dx >= 0 ? element.ActualWidth : 0);
            return new Rect(x, topLeft.Y + dy, element.ActualWidth, element.ActualHeight);
        }
    }

    public class ColorHelper
    {
        /// <summary>
        /// "#RRGGBB" 等颜色文字转画刷；无法解析时为黑色
        /// </summary>
        public static SolidColorBrush StringToBrush(string color)
        {
            try
            {
                // null, empty or unrecognised text throws inside this line and ends in the black
                // brush below.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }
            catch (Exception)
            {
                return new SolidColorBrush(Colors.Black);
            }
        }
    }
}
