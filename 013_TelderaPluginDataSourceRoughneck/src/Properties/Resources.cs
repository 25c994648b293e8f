using System.Drawing;
using System.IO;

namespace Teldera.Plugin.DataSource.Roughneck.Properties
{
	/// <summary>
	/// Icons and images of the plug-in: the art is not part of the project, so each is a blank
	/// (transparent) placeholder.
	/// </summary>
	public static class Resources
	{
		public static Icon LocationIcon { get { return BlankIcon(32); } }

		public static Icon EquipmentIcon { get { return BlankIcon(32); } }

		public static Icon WorkOrderIcon { get { return BlankIcon(32); } }

		public static Icon Logo { get { return BlankIcon(48); } }

		public static Image SwitchAccount { get { return new Bitmap(16, 16); } }

		/// <summary>
		/// A one-image 32-bit .ico: header, directory entry, BITMAPINFOHEADER, zero pixels (fully
		/// transparent) and an AND mask.
		/// </summary>
		private static Icon BlankIcon(int size)
		{
			int pixelBytes = size * size * 4, maskBytes = ((size + 31) / 32) * 4 * size;
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write((short)0); w.Write((short)1); w.Write((short)1);
			w.Write((byte)size); w.Write((byte)size); w.Write((short)0); w.Write((short)1); w.Write((short)32);
			w.Write(40 + pixelBytes + maskBytes); w.Write(22);
			w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
			w.Write(0); w.Write(pixelBytes + maskBytes); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
			w.Write(new byte[pixelBytes + maskBytes]);
			w.Flush();
			stream.Position = 0;
			return new Icon(stream);
		}
	}
}
