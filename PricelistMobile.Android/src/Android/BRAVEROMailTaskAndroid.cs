/*
 * Sends email by building an Android send intent and starting whichever mail app the system
 * resolves for it. SendEmail goes ahead only if some activity handles message/rfc822, and
 * otherwise returns without doing anything. It copies the recipients, subject and body into intent
 * extras. Each attachment is copied to the external storage root and passed as a FileProvider
 * content URI.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;

[assembly: Xamarin.Forms.Dependency(typeof(BRAVERO.BRAVEROMailTaskAndroid))]
namespace BRAVERO
{
    class BRAVEROMailTaskAndroid : IJXCMailTask
    {
        public bool CanSendEmail
        {
            get
            {
                PackageManager manager = Application.Context.PackageManager;
                Intent intent = new Intent(Intent.ActionSend);
                intent.SetType("message/rfc822");
                return intent.ResolveActivity(manager) != null;
            }
        }

        public BRAVEROMailTaskAndroid()
        {

        }


        public void SendEmail(IJXCMailMessage _oMailMessage)
        {
            if (_oMailMessage == null)
            {
                throw new ArgumentNullException("email");
            }

            if (CanSendEmail)
            {
                var intent = new Intent(Intent.ActionSend);

                // More than one attachment needs ActionSendMultiple to match the list extra set
                // below. A null attachment list gives a null Count, so the comparison is false.
                if (_oMailMessage.Attachment.GetAttachments()?.Count > 1)
                {
                    intent = new Intent(Intent.ActionSendMultiple);
                }
                intent.SetType("message/rfc822");


                if (_oMailMessage.lstRecipient.Count > 0)
                {
                    intent.PutExtra(Intent.ExtraEmail, _oMailMessage.lstRecipient.ToArray());
                }

                if (_oMailMessage.lstRecipientCc.Count > 0)
                {
                    intent.PutExtra(Intent.ExtraCc, _oMailMessage.lstRecipientCc.ToArray());
                }
                if (_oMailMessage.lstRecipientBcc.Count > 0)
                {
                    intent.PutExtra(Intent.ExtraBcc, _oMailMessage.lstRecipientBcc.ToArray());
                }


                intent.PutExtra(Intent.ExtraSubject, _oMailMessage.sSubject);

                // Because of this cast, only BRAVEROMailMessageAndroid messages are accepted here;
                // other implementations throw InvalidCastException.
                if (((BRAVEROMailMessageAndroid)_oMailMessage).IsHtml)
                {
                    intent.PutExtra(Intent.ExtraText, Android.Text.Html.FromHtml(_oMailMessage.sMessage));
                }
                else
                {
                    intent.PutExtra(Intent.ExtraText, _oMailMessage.sMessage);
                }


                if (_oMailMessage.Attachment.GetAttachments()?.Count > 0)
                {
                    // When there are attachments, the type is widened from message/rfc822 to any
                    // type.
                    intent.SetType("*/*");
                    // Need this to access the attached file
                    intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                    List<IParcelable> lstFiles = new List<IParcelable>();

                    foreach (var oAttachment in _oMailMessage.Attachment.GetAttachments())
                    {
                        string sFileName = oAttachment.sFileName;
                        // Keeps the text after the last slash, so "/data/files/list.pdf" becomes
                        // "list.pdf"; a name without a slash stays whole.
                        int idx = sFileName.LastIndexOf("/");

                        if (idx != -1)
                        {
                            sFileName = sFileName.Substring(idx + 1);
                        }

                        var path = Android.OS.Environment.ExternalStorageDirectory.Path;
                        path = System.IO.Path.Combine(path, sFileName);

                        // The whole source file is read into memory and written over any file with
                        // the same name in the storage root.
                        System.IO.File.WriteAllBytes(path, System.IO.File.ReadAllBytes(oAttachment.sFileName));

                        // The authority must match a FileProvider declared for the app, and the
                        // file must lie in one of that provider's configured paths, or
                        // GetUriForFile throws.
                        Android.Net.Uri uri = FileProvider.GetUriForFile(Application.Context, "com.sytavio.epr.Pricelist.provider", new Java.IO.File(Android.Net.Uri.Parse(path).Path));

                        lstFiles.Add(uri);
                    }

                    // Several URIs go out as a parcelable list for ActionSendMultiple, and a
                    // single URI goes as one stream extra.
                    if (lstFiles.Count > 1)
                    {
                        intent.PutParcelableArrayListExtra(Intent.ExtraStream, lstFiles);
                    }
                    else
                    {
                        intent.PutExtra(Intent.ExtraStream, lstFiles[0]);
                    }
                }


                intent.AddFlags(ActivityFlags.ClearTop);
                // NewTask is required because the activity is started from the application
                // context, not from an Activity.
                intent.AddFlags(ActivityFlags.NewTask);

                Application.Context.StartActivity(intent);
            }
        }

        public void SendEmail(string to, string subject, string message)
        {
            SendEmail(new BRAVEROMailMessageAndroid(to, subject, message));
        }
    }
}
