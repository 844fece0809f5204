namespace BRAVERO
{
    using System.Collections.Generic;

    /// <summary>
    /// Message passed to IJXCMailTask.SendEmail. Recipients sit in three separate lists for To, Cc
    /// and Bcc. Each list and the attachment set can be replaced as a whole through its setter.
    /// </summary>
    public interface IJXCMailMessage
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        string sMessage { get; set; }

        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        /// <value>The attachment.</value>
        IJXCMailAttachment Attachment { get; set; }

        /// <summary>
        /// Gets or sets the recipient.
        /// </summary>
        /// <value>The recipient.</value>
        List<string> lstRecipient { get; set; }

        /// <summary>
        /// Gets or sets the recipient bcc.
        /// </summary>
        /// <value>The recipient bcc.</value>
        List<string> lstRecipientBcc { get; set; }

        /// <summary>
        /// Gets or sets the recipient cc.
        /// </summary>
        /// <value>The recipient cc.</value>
        List<string> lstRecipientCc { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>The subject.</value>
        string sSubject { get; set; }
    }
}
