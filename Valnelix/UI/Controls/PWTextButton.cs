using System.Windows.Forms;
using Valnelix.UI;

namespace Valnelix.UI.Controls {
   public partial class PWTextButton : PWImageControl {

      /// <summary>
      /// Image, zero inflation, size and default title come from InitializeComponent.
      /// </summary>
      public PWTextButton() {
         // This call is required by the Windows Form Designer.
         InitializeComponent();

      } // end constructor

   } // end class
} // end namespace
