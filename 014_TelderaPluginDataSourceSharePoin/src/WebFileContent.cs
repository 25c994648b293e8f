using System;
using System.IO;
using System.Net;
using Teldera.UI.Controls;
using Teldera.UI.DragDrop;

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// A SharePoint file dragged out of the file list: its content is read from the site with the
	/// site's web client when the drop target asks for it.
	/// </summary>
	public class WebFileContent : FileContent
	{
		private readonly Uri uri;
		private readonly WebClient webClient;

		public WebFileContent(string name, DateTime date, Uri uri, WebClient webClient)
			: base(name, date)
		{
			this.uri = uri;
			this.webClient = webClient;
		}

		protected override uint WriteFileContent(Stream stream, ProgressWaitDialog progressWaitDialog)
		{
			using (Stream source = webClient.OpenRead(uri))
			{
				byte[] buffer = new byte[81920];
				int read;
				while (!Cancelled && (read = source.Read(buffer, 0, buffer.Length)) > 0)
					stream.Write(buffer, 0, read);
			}
			return Cancelled ? E_ABORT : 0u;
		}
	}
}
