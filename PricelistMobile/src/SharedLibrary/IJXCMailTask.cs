namespace BRAVERO
{
    public interface IJXCMailTask
    {
        /// <summary>
        /// Gets a value indicating whether this instance can send email.
        /// </summary>
        /// <value><c>true</c> if this instance can send email; otherwise, <c>false</c>.</value>
        bool CanSendEmail { get; }

        void SendEmail(IJXCMailMessage _oMailMessage);

        /// <summary>
        /// Shortcut for a single recipient. It takes no Cc, Bcc or attachment arguments.
        /// </summary>
        void SendEmail(string _sTo, string _sSubject, string _sMessage);
    }
}
