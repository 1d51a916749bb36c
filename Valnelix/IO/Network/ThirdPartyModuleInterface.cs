using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Data;
using Results = Valnelix.IO.Results;



namespace Valnelix.IO.Network {

	/// <summary>
	/// A module found by MacId prefix. Most properties and every request method throw
	/// NotSupportedException, while ModuleInfo and ModuleType give fixed answers.
	/// </summary>
	public class ThirdPartyModuleInterface : PWModuleInterface {

		#region Constructors

		/// <summary>
		/// Internally create a (Non) SED node
		/// </summary>
		/// <param name="sender">The MC</param>
		/// <param name="pvMacId">The node its unique Id</param>
		internal ThirdPartyModuleInterface(PWNetworkInterface sender, UInt64 pvMacId)
			: base(sender, pvMacId) {
		}


		/// <summary>
		/// Internally create a (Non) SED node
		/// </summary>
		/// <param name="sender">The MC</param>
		/// <param name="pvData">Load the module from the set values</param>
		internal ThirdPartyModuleInterface(PWNetworkInterface sender, PWModuleData pvData)
			: base(sender, pvData) {
		}
		#endregion



		#region ModuleInfo
		/// <summary>
		/// Not supported by third party devices, always returns null
		/// </summary>
		public override Results.PWModuleInfoResult ModuleInfo {
			// This always returns null and ignores any value set, so a save writes no module-info
			// properties.
			get {
				return null;
			}
			internal set {
			}
		}
		#endregion

		#region Specialized

		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		public override PWAbstractSpecialized Specialized {
			// Base members that read Specialized throw for this type, including SaveModuleData.
			get {
				throw new NotSupportedException("This property is not supported by third party devices");
			}
		}
		#endregion

		#region CommandGroupVersion

		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		public override PWSimpleVersion CommandGroupVersion {
			get {
				// The base ModuleInfo setter never runs here, so this getter is the only way it is
				// read.
				throw new NotSupportedException("This property is not supported by third party devices");
			}
		}
		#endregion

		#region EswActivated

		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		public override bool EswActivated {
			get {
				throw new NotSupportedException("This property is not supported by third party devices");
			}
			internal set {
				throw new NotSupportedException("This property is not supported by third party devices");
			}
		}
		#endregion

		#region SupportedFeatures

		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		public override PWFeatureSet SupportedFeatures {
			get {
				// SaveModuleData reads this property, so saving a third-party module throws.
				throw new NotSupportedException("This property is not supported by third party devices");
			}
		}
		#endregion

		#region ModuleType

		/// <summary>
		/// Gets ThirdParty, you cant set the moduletype since its not supported by thirdparty devices
		/// </summary>
		public override PWModuleType ModuleType {
			get {
				// This is fixed, so the base setter's switch never picks a Specialized interface
				// for this type.
				return PWModuleType.ThirdParty;
			}
			// The value is ignored, which lets LoadModuleData assign a NodeType without an error.
			internal set {
			}
		}
		#endregion

		#region ResidingImageTimestamp

		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		public override DateTime? ResidingImageTimestamp {
			get {
				// Throwing here also makes the base ESW checks fail with NotSupportedException.
				throw new NotSupportedException("This property is not supported by third party devices");
			}
			internal set {
				throw new NotSupportedException("This property is not supported by third party devices");
			}
		}
		#endregion

		#region ModuleInfo.req / .cfm

		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		/// <param name="tag">The tag that will be returned with result</param>
		/// <param name="resultHandler">The handler that passes the result</param>
		/// <param name="priority">The priority of the command</param>
		/// <returns>The handle for the command</returns>
		public override ulong SendModuleInfoRequest(object tag, Results.PWCommandResultHandler resultHandler, PWRequestPriority priority) {
			throw new NotSupportedException("This method is not supported by third party devices");
		}
		#endregion

		#region GetFeatureSet.req / .cfm


		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		/// <param name="tag">User Defined tag</param>
		/// <param name="resultHandler">A result handler to retrieve the requested featureSet</param>
		/// <param name="priority">The Send priority of this command</param>
		/// <returns>The Command Handle of the command</returns>
		public override ulong SendGetFeatureSetRequest(object tag, Results.PWCommandResultHandler resultHandler, PWRequestPriority priority) {
			throw new NotSupportedException("This method is not supported by third party devices");
		}
		#endregion

		#region Esw.Activate.req(49055) / .cfm
		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		/// <param name="tag">The tag that will be returned with result</param>
		/// <param name="resultHandler">The handler that passes the result</param>
		/// <param name="priority">The priority of the command</param>
		/// <returns>The handle for the command</returns>
		public override ulong SendEswImageActivateRequest(object tag, Results.PWCommandResultHandler resultHandler, PWRequestPriority priority, byte delay) {
			throw new NotSupportedException("This method is not supported by third party devices");
		}
		#endregion

		#region Esw.Validate.req(49052) / .cfm
		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		/// <param name="tag">The tag that will be returned with result</param>
		/// <param name="resultHandler">The handler that passes the result</param>
		/// <param name="priority">The priority of the command</param>
		/// <returns>The handle for the command</returns>
		public override ulong SendEswImageValidationRequest(object tag, Results.PWCommandResultHandler resultHandler, PWRequestPriority priority) {
			throw new NotSupportedException("This method is not supported by third party devices");
		}
		#endregion

		#region Reset.req(29956) / .cfm
		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		/// <param name="tag">The tag that will be returned with result</param>
		/// <param name="resultHandler">The handler that passes the result</param>
		/// <param name="priority">The priority of the command</param>
		/// <returns>The handle for the command</returns>
		public override ulong SendResetRequest(object tag, Results.PWCommandResultHandler resultHandler, PWRequestPriority priority, byte delay) {
			throw new NotSupportedException("This method is not supported by third party devices");
		}
		#endregion

		#region Esw.Image.req(47120) / .cfm
		/// <summary>
		/// Not supported by third party devices
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Not supported by the third party devices
		/// </exception>
		/// <param name="tag">The tag that will be returned with result</param>
		/// <param name="resultHandler">The handler that passes the result</param>
		/// <param name="priority">The priority of the command</param>
		/// <returns>The handle for the command</returns>
		public override ulong SendEswImageSendRequest(object tag, Results.PWCommandResultHandler resultHandler, PWRequestPriority priority) {
			throw new NotSupportedException("This method is not supported by third party devices");
		}
		#endregion

	}
}
