/*
 * Holds one outgoing email's recipients, subject, body, HTML flag and attachments for the mail
 * task. Each constructor chains down to the parameterless one. The three recipient lists, an
 * attachment collection and an empty subject and body are therefore in place before any argument
 * is applied.
 */
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(BRAVERO.BRAVEROMailMessageAndroid))]
namespace BRAVERO
{
    public class BRAVEROMailMessageAndroid : IJXCMailMessage
    {
        public List<string> lstRecipient { get; set; }
        public List<string> lstRecipientBcc { get; set; }
        public List<string> lstRecipientCc { get; set; }

        public string sMessage { get; set; }
        public string sSubject { get; set; }

        public IJXCMailAttachment Attachment { get; set; }

        /// <summary>
        /// SendEmail checks this to decide whether the body is converted from HTML.
        /// </summary>
        public bool IsHtml { get; set; }


        public BRAVEROMailMessageAndroid()
        {
            lstRecipient = new List<string>();
            lstRecipientBcc = new List<string>();
            lstRecipientCc = new List<string>();

            Attachment = new BRAVEROMailAttachmentAndroid();

            sMessage = string.Empty;
            sSubject = string.Empty;
        }

        /// <summary>
        /// A null, empty or whitespace address adds no recipient.
        /// </summary>
        public BRAVEROMailMessageAndroid(string to) : this()
        {
            if (!string.IsNullOrWhiteSpace(to))
            {
                lstRecipient.Add(to);
            }
        }

        public BRAVEROMailMessageAndroid(string _sTo, string _sSubject, string _sMessage) : this(_sTo)
        {
            sSubject = _sSubject;
            sMessage = _sMessage;
        }
    }
}
