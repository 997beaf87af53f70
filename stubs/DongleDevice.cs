// Stand-in for the hardware dongle that Libs.sat_EC asks. No device can be reached here, so the
// stand-in always answers that no dongle is present; nothing makes it answer otherwise.
namespace Bill.Utils
{
	public static class DongleDevice
	{
		/// <summary>
		/// Asks the dongle whether it holds the product and module; false when no dongle is found.
		/// </summary>
		public static bool Verify(string productId, string key, string module)
		{
			return false;
		}
	}
}
