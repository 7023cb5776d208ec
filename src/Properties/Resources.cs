/*
 * Each read of dalbenor creates a new blank white 400×120 bitmap. The caller holds the only
 * reference to it.
 */
using System.Drawing;

namespace DorveMex.Properties
{
    /// <summary>
    /// 程序资源
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// pdf 报告右下角的标志（空白占位图）
        /// </summary>
        internal static Bitmap dalbenor
        {
            get
            {
                Bitmap bmp = new Bitmap(400, 120);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                }
                return bmp;
            }
        }
    }
}
