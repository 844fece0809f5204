/*
 * Contract for collecting, clearing and reading the attachment items of an email.
 */
using System.Collections.Generic;

namespace BRAVERO
{
    public interface IJXCMailAttachment
    {
        void Add(BRAVEROAttachmentItem _oBRAVEROAttachmentItem);

        void Clear();

        List<BRAVEROAttachmentItem> GetAttachments();
    }
}
