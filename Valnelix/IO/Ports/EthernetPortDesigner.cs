/*
 * Attaches the smart-tag action list at design time; EthernetPort names this class in its Designer
 * attribute.
 */
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Windows.Forms.Design;

namespace Valnelix.IO.Ports
{
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class EthernetPortDesigner : ComponentDesigner
	{
		#region Declarations
		private DesignerActionListCollection _ActionLists;
		#endregion

		#region Properties
		public override DesignerActionListCollection ActionLists
		{
			get
			{
				// Built on first request and cached, so later requests return the same list.
				if (null == _ActionLists)
				{
					_ActionLists = new DesignerActionListCollection();
					_ActionLists.Add(new EthernetPortActionList(Component));
				}

				return _ActionLists;
			}
		}
		#endregion
	}
}
