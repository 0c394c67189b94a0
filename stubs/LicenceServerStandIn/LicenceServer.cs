// Stand-in for the licence server that SBase.Devices asks whether a device's licence holds a module.
// The real server cannot be had here: this one grants no module, ever.
namespace LicenceServerStandIn
{
	public static class LicenceServer
	{
		public static bool HoldsModule(string pDevice, int pModule)
		{
			return false;
		}
	}
}
