using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Controllers;
using Teldera.UI.Framework;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Provide some tool functions or smallest reusable code.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>
        /// The status text of a response element, as BoxnetApiHelper reads it.
        /// </summary>
        public static string GetXmlStringValue(XmlNode element)
        {
            return BoxnetApiHelper.GetResponseStatus(element);
        }

        /// <summary>
        /// Defines the static width of comment item.
        /// </summary>
        public const int COMMENT_ROW_WIDTH = 403;

        /// <summary>
        /// The identifier represents no folder.
        /// </summary>
        public const int NULL_ID = -1;

        /// <summary>
        /// Gets the parent folder id.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Parent folder id.</returns>
        public static long GetParentFolderId(Item item)
        {
            // Info has the form "parentId,sharedToken" as written by GetInfo; a non-numeric first
            // part makes long.Parse throw.
            return long.Parse(item.Info.Split(',')[0]);
        }

        /// <summary>
        /// Gets the shared token.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Share token.</returns>
        public static string GetSharedToken(Item item)
        {
            string info = item.Info;
            string[] tmp = info.Split(',');
            // A token that is missing or only whitespace returns null.
            if (tmp.Length > 1 && tmp[1].Trim().Length > 0)
            {
                return tmp[1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get the info by <paramref name="folderId"/> and <paramref name="shareToken"/>.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="shareToken">The share token.</param>
        /// <returns>Info.</returns>
        public static string GetInfo(long folderId, string shareToken)
        {
            // Example: folder 42 with token "abc" gives "42,abc"; a null token gives "42,".
            return folderId.ToString() + ',' + shareToken;
        }

        /// <summary>
        /// Parses the shared token.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <returns>Stripped shared token.</returns>
        public static string ParseSharedToken(string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                return string.Empty;
            }
            else
            {
                if (!link.Contains(@"/s/"))
                {
                    return string.Empty;
                }
                else
                {
                    return link.Substring(link.LastIndexOf(@"/s/") + 3);
                }
            }
        }

        /// <summary>
        /// Shows the share error message.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="model">The model.</param>
        public static void ShowShareErrorMessage(IWin32Window owner, Model model)
        {
            MessageBox.Show(owner, "Either the shared link or permission is wrong.", "Error");
        }

        /// <summary>
        /// Gets the misssing item names.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="itemIds">The item ids.</param>
        /// <returns>Missing item names.</returns>
        public static string GetMisssingItemNames(IList<Item> items, IList<string> itemIds)
        {
            IDictionary<string, Item> id2Item = new Dictionary<string, Item>();
            foreach (Item item in items)
            {
                id2Item[item.Id] = item;
            }

            var missingNames = new System.Text.StringBuilder();
            // Returns the descriptions of items whose ids are not in itemIds, one per line;
            // duplicate item ids are reported once.
            foreach (var key in id2Item.Keys)
            {
                if (!itemIds.Contains(key))
                {
                    if (missingNames.Length > 0)
                    {
                        missingNames.Append(Environment.NewLine);
                    }

                    missingNames.Append(id2Item[key].Description);
                }
            }

            return missingNames.ToString();
        }

        /// <summary>
        /// Calculate the id -> folder mapping.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="dict">The id-&gt; folder mapping.</param>
        public static void BuildOrUpdateMapping(BoxnetFolder folder, IDictionary<long, BoxnetFolder> dict)
        {
            ArgumentValidator.ValidateNotNull(folder, "folder");
            ArgumentValidator.ValidateNotNull(dict, "dict");

            // Depth-first and overwriting, so an id that is already present is replaced by the
            // instance found in this tree.
            dict[folder.Id] = folder;
            foreach (var sub in folder.SubFolders)
            {
                BuildOrUpdateMapping(sub, dict);
            }
        }

        public static Image resizeImage(Image imgToResize, Size size)
        {
            ArgumentValidator.ValidateNotNull(imgToResize, "imgToResize");
            ArgumentValidator.ValidateNotNull(size, "size");

            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            // Uses the smaller scale factor so the image fits inside the target size and keeps its
            // aspect ratio. For example, 400x200 into 100x100 scales by 0.25 to 100x50.
            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);

            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
            }
            else
            {
                nPercent = nPercentW;
            }

            // Truncating to int can give 0 for very small scales, which makes the Bitmap
            // constructor throw.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic; //设置高质量插值法

            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();
            return b;
        }

        /// <summary>
        /// Judge if a file or folder has the specified permission.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        /// <param name="permission">The permission.</param>
        /// <returns>True if has, otherwise false.</returns>
        public static bool HasPermission(string permissions, BoxnetFolderPermission permission)
        {
            // Permissions is a flag string; this is a substring test for the flag mapped to the
            // permission.
            return permissions.Contains(BoxnetFile.Permission2Flag[permission]);
        }
    }
}
