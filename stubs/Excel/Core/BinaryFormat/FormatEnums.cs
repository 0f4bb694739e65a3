// Excel Data Reader library: the BIFF format enums the project held, as it held them.
namespace Excel.Core.BinaryFormat
{
	internal enum DECOLOR : byte
	{
		DE_RED = 0,
		DE_BLACK = 1
	}

	/// <summary>
	/// The uint backing lets values above int range match raw 32-bit entries.
	/// </summary>
	internal enum FATMARKERS : uint
	{
		FAT_EndOfChain = 0xFFFFFFFE,
		FAT_FreeSpace = 0xFFFFFFFF,
		FAT_FatSector = 0xFFFFFFFD,
		FAT_DifSector = 0xFFFFFFFC
	}

	internal enum STGTY : byte
	{
		STGTY_INVALID = 0,
		STGTY_STORAGE = 1,
		STGTY_STREAM = 2,
		STGTY_LOCKBYTES = 3,
		STGTY_PROPERTY = 4,
		STGTY_ROOT = 5
	}
}
