/*
 * Writes PSMs to byte arrays, reads them back from a MemoryStream, and gives a storage path per
 * run owner.
 */
using ProteomicsTools.TransferObjects.BasicObjects;
using System.IO;

namespace ProteomicsTools.SpeclibCaching
{
	public interface IPSMFormat
	{
		string getStoragePath(ARunStoreOwner r);
		byte[] writeAPSMToByteArray(APSM psm);
		APSM readAPSMFromByteArray(MemoryStream stream);
	}
}
