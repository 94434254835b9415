/*
 * Database object made either from a loaded record, whose property list also becomes its server
 * state, or from a bare core with no owner, table, key or version.
 */
using System.Collections.Generic;

namespace PlayerIOClient.Internal
{
	internal class MyDbObject : DatabaseObject
	{
		public MyDbObject(BigDB owner, string table, string key, string version, List<ApiChannel.Dnet_ObjectProperty> properties, bool createIfMissingSave)
			: base(owner, table, key, version, new DatabaseDictionaryCore(properties), createIfMissingSave)
		{
			DatabaseCore<string>.GetCore(this).ServerState = properties;
		}

		public MyDbObject(DatabaseCore<string> core)
			: base(null, null, null, null, core, false)
		{
		}
	}
}
