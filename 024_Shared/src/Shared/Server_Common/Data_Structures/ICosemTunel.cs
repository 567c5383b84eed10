/*
 * Declares a two-way packet tunnel: each inbound method pairs with an outbound event.
 */
using Add.MELTARIX;

namespace Add.Interfaces
{
	public interface ICosemTunel
	{
		void DataFromDev(UdpPack pack);
		void DataFromCenter(UdpPack pack);
		event TunelEvent DataToDev;
		event TunelEvent DataToCenter;
	}
}
