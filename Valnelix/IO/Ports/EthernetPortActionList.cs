/*
 * Supplies the design-time smart-tag panel for an EthernetPort: a Connection header with Host and
 * Port entries. The panel reads values straight from the component. It writes them back through
 * the component's property descriptors, looked up by name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Valnelix.IO.Ports
{
	public class EthernetPortActionList : DesignerActionList
	{
		#region Declarations
		private EthernetPort _EthernetPort;
		private DesignerActionUIService _DesignerActionUISvc;
		#endregion

		#region Methods
		public EthernetPortActionList(IComponent component)
			: base(component)
		{
			// If the component is not an EthernetPort, the field stays null and the Hostname and
			// Port accessors below would fail.
			_EthernetPort = component as EthernetPort;
			_DesignerActionUISvc = GetService(typeof(DesignerActionUIService)) as DesignerActionUIService;
		}

		private PropertyDescriptor GetPropertyByName(String propName)
		{
			PropertyDescriptor prop = TypeDescriptor.GetProperties(_EthernetPort)[propName];

			if (prop == null)
			{
				// A wrong name fails loudly here, not as a null descriptor later.
				throw new ArgumentException("Matching EthernetPort property not found!", propName);
			}

			return prop;
		}

		public String Hostname
		{
			get { return _EthernetPort.Hostname; }
			// Setting through the property descriptor instead of the property itself lets the
			// designer see the change as a component change.
			set { GetPropertyByName("Hostname").SetValue(_EthernetPort, value); }
		}

		public int Port
		{
			get { return _EthernetPort.Port; }
			set { GetPropertyByName("Port").SetValue(_EthernetPort, value); }
		}

		public override DesignerActionItemCollection GetSortedActionItems()
		{
			DesignerActionItemCollection items = new DesignerActionItemCollection();

			items.Add(new DesignerActionHeaderItem("Connection"));
			// The first argument must match a public property name on this action list, since the
			// panel binds to the list's Hostname and Port by that name.
			items.Add(new DesignerActionPropertyItem("Hostname", "Host", "Connection", "Sets the host to connect to."));
			items.Add(new DesignerActionPropertyItem("Port", "Port", "Connection", "Sets the port to connect to."));

			return items;
		}
		#endregion
	}
}
