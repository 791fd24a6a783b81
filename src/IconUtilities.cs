/*
 * Converts a System.Drawing icon into a WPF ImageSource through a GDI bitmap handle, which is
 * created, copied into a WPF bitmap and then freed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DI = System.Drawing.Imaging;

namespace Fenvovan.LORRERIX.PostProcessor
{
    static internal class IconUtilities
    {
        /// <summary>
        /// SetLastError lets the Win32Exception below pick up the error code of a failed
        /// DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
        public static ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            IntPtr bitmap;
            using (var iconBitmap = icon.ToBitmap())
            {
                bitmap = iconBitmap.GetHbitmap();
            }
            ImageSource imageSource;
            try
            {
                imageSource = Imaging.CreateBitmapSourceFromHBitmap(
                bitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The handle from GetHbitmap is not freed by the garbage collector, so it is
                // deleted here even when the conversion throws; an exception thrown here replaces
                // any exception from the try block.
                if (!DeleteObject(bitmap))
                {
                    throw new System.ComponentModel.Win32Exception();
                }
            }
            return imageSource;
        }
    }
}
