/*
 * Array type built over an index-keyed DatabaseCore, adding nothing to its base.
 */
namespace PlayerIOClient.Internal
{
	internal class MyDbArray : DatabaseArray
	{
		public MyDbArray(DatabaseCore<int> core)
			: base(core)
		{
		}
	}
}
