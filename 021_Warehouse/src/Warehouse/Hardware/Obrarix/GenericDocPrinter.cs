/*
 * Registers a document printer as an add-in driver that draws through the image printer base over
 * a generic device port. Connect copies the network flag, IP address and optional port from the
 * parameters onto that port before the base connection runs.
 */
using Warehouse.Business.Devices;
using Warehouse.Business.Documenting;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Component;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	public sealed class GenericDocPrinter : ImagePrinter<EmptyDeviceConnector>, IAddinDriver
	{
		public GenericDocPrinter()
			: base(new GenericDevicePort())
		{
		}

		public override DeviceInfo[] GetSupportedDevices()
		{
			return new[]
			{
				new DeviceInfo("GenericDocPrinter")
			};
		}

		public override SerializableDictionary<string, object> GetAttributes()
		{
			return new SerializableDictionary<string, object>
			{
				{ "false", true },
				{ "false", true },
				{ "false", false },
				{ "false", true },
				{ "false", 384 },
				{ "false", true },
				{ "false", false },
				{ "false", true },
				{ "false", true }
			};
		}

		/// <summary>
		/// The port settings must be applied before base.Connect so that the base connects through
		/// them. When HasPort is false, the port is set to null.
		/// </summary>
		public override void Connect(ConnectParametersCollection parameters)
		{
			GenericDevicePort conn = (GenericDevicePort) GetConnector();
			conn.SetIsNetworkPrinter((bool) parameters[ConnectParameters.IsNetworkPrinter]);
			conn.SetIPAddress((string) parameters[ConnectParameters.IPAddress]);
			var hasPort = (bool) parameters[ConnectParameters.HasPort];
			if (hasPort)
				conn.SetPort((int) parameters[ConnectParameters.Port]);
			else
				conn.SetPort(null);
			base.Connect(parameters);
		}
	}
}
