/*
 * A plain holder for one upload error: the item name, a message and the exception, each optional
 * and freely settable.
 */
using System;

namespace Teldera.Plugin.Uploader {
	public class ErrorInfo {
		private string _ItemName;
		private string _Message;
		private Exception _Error;

		public ErrorInfo() {
		}

		public string ItemName {
			get { return _ItemName; }
			set { _ItemName = value; }
		}

		public string Message {
			get { return _Message; }
			set { _Message = value; }
		}

		public Exception Error {
			get { return _Error; }
			set { _Error = value; }
		}
	}
}
