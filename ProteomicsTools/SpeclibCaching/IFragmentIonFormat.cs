/*
 * Writes fragment ions to byte arrays and reads them back from a MemoryStream, and gives a storage
 * path for a run owner.
 */
using ProteomicsTools.TransferObjects.BasicObjects;
using System.IO;

namespace ProteomicsTools.SpeclibCaching
{
	public interface IFragmentIonFormat
	{
		string getStoragePath(ARunStoreOwner r);
		byte[] writeAFragmentIonToByteArray(AFragmentIon ion);
		AFragmentIon readAFragmentIonFromByteArray(MemoryStream stream);
	}
}
