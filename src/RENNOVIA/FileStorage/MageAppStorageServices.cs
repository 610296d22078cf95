/*
 * A serializable choice between two storage services; Azure is 0 and the default.
 */
using System;

namespace RENNOVIA.FileStorage
{
	[Serializable]
	public enum MageAppStorageServices
	{
		Azure,
		OVH
	}
}
