using System;
using LicenceServerStandIn;

namespace SBase
{
	public static class Devices
	{
		//whether this device's licence holds the module, as the licence server answers
		public static bool MayExecuteApp(int pModule)
		{
			// The machine name is the key sent, so renaming the machine changes which licence
			// answers.
			return LicenceServer.HoldsModule(Environment.MachineName, pModule);
		}
	}
}
