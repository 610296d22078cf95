/*
 * Distinguishes a container from a blob; container is 0 and blob is 1.
 */
namespace Azure.StorageServices
{
	public enum ResType
    {
		container,
		blob
	}
}
