using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SOLLAVIK.ISR.Common
{
    public static class Screenshot
    {
        /// <summary>
        /// Copies a part of the screen. area is in device-independent units, and this program is
        /// DPI-aware, so it is scaled to screen pixels with the screen's DPI first: at 150 % a
        /// 1280 unit wide screen is 1920 pixels.
        /// </summary>
        public static BitmapSource Capture(Rect area)
        {
            double scaleX, scaleY;
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                scaleX = screen.DpiX / 96.0;
                scaleY = screen.DpiY / 96.0;
            }
            int left = (int)Math.Round(area.Left * scaleX);
            int top = (int)Math.Round(area.Top * scaleY);
            int width = (int)Math.Round(area.Width * scaleX);
            int height = (int)Math.Round(area.Height * scaleY);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(left, top, 0, 0, bitmap.Size);
                }
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
                        Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
