/*
 * Holds the plug-in's fixed texts, its image-list key names and three icons. Each icon property
 * builds a new blank icon on every read, so each caller gets its own Icon object.
 */
using System.Drawing;
using System.IO;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	/// <summary>
	/// The plug-in's texts, image-list keys and icons. The tree ships no art: the icons are blank
	/// (transparent) placeholders of 16x16, made here in code.
	/// </summary>
	internal static class Resources
	{
		internal const string WindowNameText = "WellView";
		internal const string MsgCheckConnection = "Checking the connection to the WellView database...";
		internal const string MsgUdlConnect = "Reading the profiles of the UDL database...";
		internal const string WarningMsgUdlFile = "The profiles could not be read from the UDL database. Check the UDL file and its password.";
		internal const string WarningMsgUnsupportedVersion = "This version of the WellView database is not supported.";
		internal const string WarningMsgWrongDbFile = "Cannot connect to the WellView database. Check the connection settings.";

		internal const string WellIcon = "WellIcon";
		internal const string TreeNodeIcon = "TreeNodeIcon";

		internal static Icon WellViewText16 { get { return BlankIcon(16); } }

		internal static Icon Flow16 { get { return BlankIcon(16); } }

		internal static Icon SearchWell16 { get { return BlankIcon(16); } }

		/// <summary>A one-image .ico stream, 32 bpp, all pixels and mask transparent.</summary>
		private static Icon BlankIcon(int size)
		{
			// AND-mask rows are padded to whole 32-bit words: for size 16, (16 + 31) / 32 = 1
			// word, which is 4 bytes a row and 64 bytes in all.
			int maskBytes = ((size + 31) / 32) * 4 * size;
			// The image is a 40-byte BITMAPINFOHEADER, then 4 bytes for each pixel, then the mask:
			// for 16, that is 40 + 1024 + 64 = 1128 bytes.
			int imageBytes = 40 + size * size * 4 + maskBytes;
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write((short)0); w.Write((short)1); w.Write((short)1);
			w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
			// The image data starts after the 6-byte icon directory header and its single 16-byte
			// entry, at offset 22.
			w.Write((short)1); w.Write((short)32); w.Write(imageBytes); w.Write(6 + 16);
			// The bitmap height is doubled because an icon's bitmap holds the colour image and the
			// mask stacked together.
			w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
			w.Write(0); w.Write(size * size * 4 + maskBytes); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
			w.Write(new byte[size * size * 4]);
			w.Write(new byte[maskBytes]);
			w.Flush();
			// The stream is rewound so the Icon constructor reads it from the start.
			stream.Position = 0;
			return new Icon(stream);
		}
	}
}
