/*
 * A plain data holder for an attachment: file name, content type and display name, all settable
 * strings.
 */
namespace BRAVERO
{
    public class BRAVEROAttachmentItem
    {
        public string sFileName { get; set; }
        public string sContentType { get; set; }
        public string sDisplayName { get; set; }

        public BRAVEROAttachmentItem()
        {
        }
    }
}
