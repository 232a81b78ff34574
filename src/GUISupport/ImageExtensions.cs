using System.Drawing;

namespace ValleTia.GUISupport
{
    public static class ImageExtensions
    {
        /// <summary>
        /// The image scaled to the screen's DPI; the image itself at 96 DPI.
        /// </summary>
        public static Image Scaled(this Image image)
        {
            if (image == null)
                return null;
            Size size = DpiSupport.Adjust(image.Size, 0f);
            return size == image.Size ? image : new Bitmap(image, size);
        }
    }
}
