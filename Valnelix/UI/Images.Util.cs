using System.Windows.Forms;
using Valnelix.Util.PWEnum;

namespace Valnelix.UI {
    internal partial class Images {
        /// <summary>
        /// The icon lists of Valnelix.Images, reached as Images.Util where the name Images means
        /// this class.
        /// </summary>
        internal static class Util {
            public static ImageList GetImageList(int size) {
                return Valnelix.Images.Util.GetImageList(size);
            }

            public static string MakeIcon(ImageList imglist, string name) {
                return Valnelix.Images.Util.MakeIcon(imglist, name);
            }

            public static string MakeStatusIcon(ImageList imglist, string name, SwitchState status, bool islocked) {
                return Valnelix.Images.Util.MakeStatusIcon(imglist, name, status, islocked);
            }
        }
    }
}
