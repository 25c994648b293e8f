using System.Collections.Generic;
using System.Drawing;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// Converts icons to 16x16 images once and hands the same image out for the same icon.
	/// </summary>
	public class IconImageCache
	{
		private readonly Dictionary<Icon, Image> images = new Dictionary<Icon, Image>();

		public Image this[Icon icon]
		{
			get
			{
				if (icon == null)
				{
					return null;
				}

				Image image;
				if (!images.TryGetValue(icon, out image))
				{
					using (Icon small = new Icon(icon, 16, 16))
					{
						image = small.ToBitmap();
					}
					images[icon] = image;
				}
				return image;
			}
		}
	}
}
