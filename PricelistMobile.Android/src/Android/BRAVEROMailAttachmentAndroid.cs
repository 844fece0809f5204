/*
 * Keeps the attachments of one mail message in a list that is created on the first Add.
 */
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(BRAVERO.BRAVEROMailAttachmentAndroid))]
namespace BRAVERO
{
    public class BRAVEROMailAttachmentAndroid : IJXCMailAttachment
    {
        private List<BRAVEROAttachmentItem> lstFiles;

        public void Add(BRAVEROAttachmentItem _oBRAVEROAttachmentItem)
        {
            if (lstFiles == null)
            {
                lstFiles = new List<BRAVEROAttachmentItem>();
            }

            lstFiles.Add(_oBRAVEROAttachmentItem);
        }

        public void Clear()
        {
            lstFiles = null;
        }

        /// <summary>
        /// Returns null before the first Add and after Clear, because Clear drops the list rather
        /// than emptying it.
        /// </summary>
        public List<BRAVEROAttachmentItem> GetAttachments()
        {
            return lstFiles;
        }
    }
}
