/*
 * Plain data holder for one comment: numeric id, message text, author id and name, creation time
 * and avatar URL. Replies nest as further BoxnetComment objects, so a thread forms a tree.
 */
using System;
using System.Collections.Generic;

namespace Teldera.Plugin.DataSource.Boxnet.Entities
{
    public class BoxnetComment
    {
        public BoxnetComment()
        {
        }

        public long Id
        {
            get; set;
        }

        public string Message
        {
            get; set;
        }

        public string UserId
        {
            get; set;
        }

        public string UserName
        {
            get; set;
        }

        public DateTime Created
        {
            get; set;
        }

        public string AvatarUrl
        {
            get; set;
        }

        /// <summary>
        /// Neither an initializer nor the constructor sets this, so it stays null until assigned;
        /// check it before iterating.
        /// </summary>
        public IList<BoxnetComment> ReplyComments
        {
            get; set;
        }
    }
}
