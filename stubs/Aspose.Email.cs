// Stand-in for the Aspose.Email members that MsgViewer calls: the registry serves Aspose.Email only with a
// paid key. The .msg file is read by the MsgReader package; License refuses every key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Mapi;
using MsgReader.Outlook;

namespace Aspose.Email {
    public class License
    {
        /// <summary>No key is accepted: the program always runs unlicensed.</summary>
        public void SetLicense (Stream stream) {
            throw new InvalidOperationException ("The licence is not valid.");
        }
    }

    public class MailAddress
    {
        readonly string displayName, address;

        internal MailAddress (string displayName, string address)
        {
            this.displayName = displayName;
            this.address = address;
        }

        public override string ToString () {
            return displayName + " <" + address + ">";
        }
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public override string ToString () {
            return string.Join (", ", this);
        }
    }

    public class MailMessage
    {
        internal MapiMessage Mapi;

        public MailAddress From { get; private set; }

        public MailAddressCollection To { get; } = new MailAddressCollection ();

        public string Subject { get; private set; }

        /// <summary>The time the message was sent.</summary>
        public DateTime Date { get; private set; }

        /// <summary>
        /// Reads an Outlook message; a file that is not one throws. The MAPI values are read at once too, as
        /// the file is closed here.
        /// </summary>
        public static MailMessage Load (string path) {
            using (var msg = new Storage.Message (path)) {
                var message = new MailMessage {
                    From = new MailAddress (msg.Sender.DisplayName, msg.Sender.Email),
                    Subject = msg.Subject,
                    Date = Time (msg.SentOn),
                    Mapi = new MapiMessage {
                        DeliveryTime = Time (msg.ReceivedOn),
                        DisplayCc = DisplayNames (msg, RecipientType.Cc),
                        DisplayBcc = DisplayNames (msg, RecipientType.Bcc),
                        Body = msg.BodyText
                    }
                };
                message.To.AddRange (msg.Recipients.Where (r => r.Type == RecipientType.To).Select (r => new MailAddress (r.DisplayName, r.Email)));
                // PR_ATTACH_LONG_FILENAME, PR_DISPLAY_NAME and PR_ATTACH_FILENAME of each attachment.
                foreach (Storage attachment in msg.Attachments) {
                    message.Mapi.Attachments.Add (new MapiAttachment {
                        LongFileName = attachment.GetMapiProperty ("3707") as string,
                        DisplayName = attachment.GetMapiProperty ("3001") as string,
                        FileName = attachment.GetMapiProperty ("3704") as string
                    });
                }
                return message;
            }
        }

        static DateTime Time (DateTimeOffset? time) {
            return time?.LocalDateTime ?? DateTime.MinValue;
        }

        static string DisplayNames (Storage.Message msg, RecipientType type) {
            return string.Join ("; ", msg.Recipients.Where (r => r.Type == type).Select (r => r.DisplayName));
        }
    }
}

namespace Aspose.Email.Mapi {
    public enum MapiConversionOptions { UnicodeFormat }

    public class MapiAttachment
    {
        public string LongFileName { get; internal set; }

        public string DisplayName { get; internal set; }

        public string FileName { get; internal set; }
    }

    public class MapiMessage
    {
        public List<MapiAttachment> Attachments { get; } = new List<MapiAttachment> ();

        /// <summary>The time the message was received.</summary>
        public DateTime DeliveryTime { get; internal set; }

        public string DisplayCc { get; internal set; }

        public string DisplayBcc { get; internal set; }

        public string Body { get; internal set; }

        public static MapiMessage FromMailMessage (MailMessage message, MapiConversionOptions options) {
            return message.Mapi;
        }
    }
}
