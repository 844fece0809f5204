using System.Collections.Generic;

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

        public List<BRAVEROAttachmentItem> GetAttachments()
        {
            return lstFiles;
        }
    }
}
