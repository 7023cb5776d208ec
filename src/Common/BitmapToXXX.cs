/*
 * Encodes a Bitmap as PNG into a memory stream and returns its bytes.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Common
{
    public static class BitmapToXXX
    {
        /// <summary>
        /// 图片转为 PNG 字节
        /// </summary>
        public static byte[] BitmapToBytes(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
