/*
 * Holds the mail records OutlookPipeListener parsed from one pipe connection, in reply order, for
 * handlers of its OutlookItemsReceived event.
 */
namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Data of <see cref="OutlookPipeListener.OutlookItemsReceived"/>.
    /// </summary>
    public class OutlookItemsReceivedEventArgs : EventArgs {

        public OutlookItemsReceivedEventArgs(IList<MailItemInfo> itemInfos) {
            ItemInfos = itemInfos;
        }

        public IList<MailItemInfo> ItemInfos { get; private set; }
    }
}
