/*
 * Registers a plug-in that is Iec6205646TransportPlugin with PreestablishedModeE set to true at
 * construction. Nothing else differs.
 */
using Add.PlugIn;

namespace SoldeMex.Iec6205646TransportPlugin
{
	//************************************************************************************
	// Iec6205646DirectTransportPlugin
	// COM-port + Mode E
	//************************************************************************************
	[PlugIn("IEC 62056-46 Direct transport", "Test & Prezentation")]
	public class Iec6205646DirectTransportPlugin : Iec6205646TransportPlugin
	{
		public Iec6205646DirectTransportPlugin()
		{
			PreestablishedModeE = true;
		}
	}
}
