// Stand-in for Outlook and its interop assembly, which are not on these machines. It holds only
// what SCMMail calls; Display writes the draft to the console instead of opening Outlook.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlAttachmentType { olByValue = 1 }

    public interface Application
    {
        object CreateItem(OlItemType ItemType);
    }

    public class ApplicationClass : Application
    {
        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        public string Body;
        public string To;
        public string Subject;
        public Attachments Attachments = new Attachments();

        public void Display(object Modal)
        {
            Console.WriteLine("To: " + To);
            Console.WriteLine("Subject: " + Subject);
            foreach (string[] attachment in Attachments.added)
            {
                Console.WriteLine("Attachment: " + attachment[1] + " from " + attachment[0]);
            }
        }
    }

    public class Attachments
    {
        internal List<string[]> added = new List<string[]>();

        // The file is not opened here: Outlook reads it when the draft is saved or sent.
        public void Add(object Source, object Type, object Position, object DisplayName)
        {
            added.Add(new string[] { (string)Source, (string)DisplayName });
        }
    }
}
