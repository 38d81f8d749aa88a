using System.Drawing;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// Turns an image into the picture object that Office command bar buttons take; AxHost holds
    /// the conversion, so the class only exposes it.
    /// </summary>
    internal class ConvertImage : AxHost
    {
        private ConvertImage() : base(null)
        {
        }

        public static object Convert(Image image)
        {
            return GetIPictureDispFromPicture(image);
        }
    }
}
