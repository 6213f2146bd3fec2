/*
 * Builds an Outlook mail draft with the user's selected files attached, taking the file count,
 * paths and display names from environment variables whose names begin with SSCM_. Main reads the
 * count first, then takes either one local and one server path or a combined local list that it
 * splits into parallel local-path and short-name arrays. It checks that every local file exists
 * before creating the mail, and shows a message box instead when the selection is empty or a file
 * is missing. Exceptions are caught and passed to Logger, which appends them to Error.log and
 * echoes them to the console.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace SCMMail
{
    #region logger
    /// <summary>
    /// Our logger class to write to the log file the progress of each action
    /// </summary>
    public class Logger
    {
        // Install the path to the file handled by the StreamWriter Class
        public static void SetPath(string path)
        {
            // A trailing backslash is added only when missing, so both "C:\work" and "C:\work\"
            // give "C:\work\Error.log".
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }

            // The path is put in front of the current fileName, so a second call would prefix the
            // already-prefixed name again; call it once, before any write.
            fileName = path + fileName;
        }
        /// <summary>
        /// This method writes the log (with line feed) in the file and Console
        /// </summary>
        /// <param name="logLine">here goes the log string</param>
        public static void WriteLine(string logLine)
        {
            // The writer is opened in append mode, written and closed on each call, so each line
            // is on disk at once and no handle stays open between calls; any I/O failure is only
            // printed to the console.
            try
            {
                //Write to Console
                Console.WriteLine(logLine);

                //Open the File
                m_stream = new StreamWriter(fileName, true);

                //Write to the File
                m_stream.WriteLine(logLine);
                m_stream.Flush();

                //Close the File
                m_stream.Close();
            }
            catch (System.Exception e)
            {
                //Write to Console
                Console.WriteLine(Convert.ToString(e));
            }
        }
        /// <summary>
        /// This method writes the log in the file and Console
        /// </summary>
        /// <param name="logString">here goes the log string</param>
        public static void Write(string logString)
        {
            // Same open-append-close cycle as WriteLine, but no line feed is added, so the next
            // write continues the same line.
            try
            {
                //Write to Console
                Console.Write(logString);

                //Open the File
                m_stream = new StreamWriter(fileName, true);

                //Write to the File
                m_stream.Write(logString);
                m_stream.Flush();

                //Close the File
                m_stream.Close();
            }
            catch (System.Exception e)
            {
                //Write to Console
                Console.WriteLine(Convert.ToString(e));
            }
        }

        // Private Members
        private static StreamWriter m_stream = null;//log file handler
        /// <summary>
        /// Relative until SetPath prefixes it; before that, writes go to Error.log in whatever the
        /// current directory is.
        /// </summary>
        private static string fileName = "Error.log";//log file name
    }
    #endregion

    class Program
    {
        static void Main(string[] args)
        {
            // The log goes to the working directory, so each error from this run is appended to
            // the Error.log found there.
            Logger.SetPath(Environment.CurrentDirectory);
            string numFiles = Environment.GetEnvironmentVariable("SSCM_NUMFILES");
            // A missing variable and an explicit "0" both mean nothing was selected and get the
            // same message; no mail is created.
            if (numFiles == null)
            {
                MessageBox.Show("You must have at least one file selected", "SCMMail");
            }
            else if (numFiles.Equals("0"))
            {
                MessageBox.Show("You must have at least one file selected", "SCMMail");
            }
            else
            {
                try
                {
                    // A non-numeric value throws FormatException and a value above 32767 throws
                    // OverflowException; both reach the outer catch and are only logged.
                    int num = Convert.ToInt16(numFiles);
                    if (num == 1)
                    {
                        // With one file the server name and local path come in separate variables,
                        // so no splitting is needed; the server name becomes the attachment's
                        // display name.
                        string serverFile = Environment.GetEnvironmentVariable("SSCM_FILE");
                        string localFile = Environment.GetEnvironmentVariable("SSCM_LOCALFILE");
                        FileInfo fi = new System.IO.FileInfo(localFile);
                        // A missing local copy stops here with a message, before Outlook is
                        // started.
                        if(fi.Exists)
                        {
                            Microsoft.Office.Interop.Outlook.Application outlookObj = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                            MailItem mailItem = (MailItem)outlookObj.CreateItem(OlItemType.olMailItem);
                            //Create the body of the message.
                            mailItem.Body = " ";
                            mailItem.To = "";
                            mailItem.Subject = "";
                            //Specifying the attchment details
                            //Setting the position of the attachment in the body of message.
                            int position = mailItem.Body.Length + 1;
                            // The body is a single space, so position is 2, just after it;
                            // attachments are added by value, meaning the file content is embedded
                            // in the mail.
                            int attachType = (int)OlAttachmentType.olByValue;
                            //Adding the attachment to the collection of attachment of mailItem object
                            mailItem.Attachments.Add(localFile, attachType, position, serverFile); //attachment.FileName
                            // display the message
                            mailItem.Display(false);
                        }
                        else
                        {
                            MessageBox.Show("The file is not in your working directory.", "SCMMail");
                        }
                    }
                    else
                    {
                        // If this variable is unset, files is null and the first Contains call
                        // below throws, which the outer catch logs.
                        String files = Environment.GetEnvironmentVariable("SSCM_LOCALFILELIST");
                        String[] localFileArray = new string[num];
                        String[] serverFileArray = new string[num];
                        // Both arrays are sized from the count, and the parsers below fill them by
                        // position; any slot left null fails the existence check further down.
                        if (num == 2)
                        {
                            // A double backslash marks UNC paths; otherwise entries are taken to
                            // start with a drive letter and colon, and the split is anchored on
                            // that colon.
                            if (files.Contains(@"\\"))
                            {
                                try
                                {
                                    int index = files.LastIndexOf(@"\\");
                                    // The first entry ends five characters before the second "\\";
                                    // if the second path starts at 20, Substring(0, 15) keeps
                                    // characters 0 to 14 and drops 15 to 19.
                                    String file1WithExtra = files.Substring(0, index - 5);
                                    String file1Short = file1WithExtra.Substring(file1WithExtra.LastIndexOf('\\') + 1);
                                    String file2WithExtra = files.Substring(index);
                                    String file2Short = file2WithExtra.Substring(file2WithExtra.LastIndexOf('\\') + 1);
                                    localFileArray[0] = file1WithExtra;
                                    localFileArray[1] = file2WithExtra;
                                    serverFileArray[0] = file1Short;
                                    serverFileArray[1] = file2Short;
                                }
                                catch (System.Exception e)
                                {
                                    Logger.WriteLine(e.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The last colon belongs to the second entry's drive letter,
                                    // one character before it.
                                    int index = files.LastIndexOf(':');
                                    // Matches the UNC case with the same five dropped characters:
                                    // for a colon at 20 the second entry starts at 19, and
                                    // Substring(0, 14) keeps characters 0 to 13.
                                    String file1WithExtra = files.Substring(0, index - 6);
                                    String file1Short = file1WithExtra.Substring(file1WithExtra.LastIndexOf('\\') + 1);
                                    String file2WithExtra = files.Substring(index - 1);
                                    String file2Short = file2WithExtra.Substring(file2WithExtra.LastIndexOf('\\') + 1);
                                    localFileArray[0] = file1WithExtra;
                                    localFileArray[1] = file2WithExtra;
                                    serverFileArray[0] = file1Short;
                                    serverFileArray[1] = file2Short;
                                }
                                catch (System.Exception e)
                                {
                                    Logger.WriteLine(e.Message);
                                }
                            }
                        }
                        else
                        {
                            // For three or more entries the list is consumed from its end, so slot
                            // 0 gets the last entry in the list and attachments come out in
                            // reverse list order.
                            if (files.Contains(@"\\"))
                            {
                                try
                                {
                                    int index = files.LastIndexOf(@"\\");
                                    int i = 0;
                                    while (index > -1)
                                    {
                                        // These four lines append the index, the remaining list,
                                        // the entry and its short name to Error.log on every pass.
                                        Logger.WriteLine(index.ToString());
                                        Logger.WriteLine(files);
                                        String fileWithExtra = files.Substring(index);
                                        Logger.WriteLine(fileWithExtra);
                                        String fileShort = fileWithExtra.Substring(fileWithExtra.LastIndexOf('\\') + 1);
                                        Logger.WriteLine(fileShort);
                                        localFileArray[i] = fileWithExtra;
                                        serverFileArray[i] = fileShort;
                                        i++;
                                        // Only two characters before the found entry are cut, so
                                        // further separator characters stay at the end of the
                                        // previous entry; the Trim calls below remove any spaces
                                        // among them. An entry starting at index 2 or less is
                                        // taken as the first one and ends the loop.
                                        if (index > 2)
                                        {
                                            // If the list holds more entries than the count,
                                            // writing past the array's end throws, the catch logs
                                            // it, and the slots already filled are kept.
                                            files = files.Substring(0, index - 2);
                                            index = files.LastIndexOf(@"\\");
                                        }
                                        else
                                        {
                                            index = -1;
                                        }
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    Logger.WriteLine(e.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    int index = files.LastIndexOf(':');
                                    int i = 0;
                                    while (index > -1)
                                    {
                                        // Each entry starts one character before its colon, at the
                                        // drive letter.
                                        String fileWithExtra = files.Substring(index - 1);
                                        String fileShort = fileWithExtra.Substring(fileWithExtra.LastIndexOf('\\') + 1);
                                        localFileArray[i] = fileWithExtra;
                                        serverFileArray[i] = fileShort;
                                        i++;
                                        if (index > 2)
                                        {
                                            // Cuts the drive letter and the two characters before
                                            // it: for a colon at 12 the entry starts at 11 and the
                                            // remaining list is characters 0 to 8.
                                            files = files.Substring(0, index - 3);
                                            index = files.LastIndexOf(":");
                                        }
                                        else
                                        {
                                            index = -1;
                                        }
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    Logger.WriteLine(e.Message);
                                }
                            }
                        }
                        // One missing or unparsed entry blocks the whole mail; no partial
                        // attachment list is sent.
                        bool allFilesExist = true;
                        for (int i = 0; i < localFileArray.Length; i++)
                        {
                            // Entries are trimmed here and when they are attached, because spaces
                            // from the separators can remain around a parsed path. An entry left
                            // empty because the list could not be split counts as missing.
                            if (localFileArray[i] == null || !new System.IO.FileInfo(localFileArray[i].Trim()).Exists)
                            {
                                allFilesExist = false;
                            }
                        }
                        if (!allFilesExist)
                        {
                            MessageBox.Show("At least one of the files is not in your working directory.", "SCMMail");
                        }
                        else
                        {
                            // Only reached when every slot holds an existing file, so each
                            // serverFileArray entry was set alongside its local path and is not
                            // null.
                            Microsoft.Office.Interop.Outlook.Application outlookObj = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                            MailItem mailItem = (MailItem)outlookObj.CreateItem(OlItemType.olMailItem);
                            //Create the body of the message.
                            mailItem.Body = " ";
                            mailItem.To = "";
                            mailItem.Subject = "";
                            //Specifying the attchment details
                            //Setting the position of the attachment in the body of message.
                            int position = mailItem.Body.Length + 1;
                            int attachType = (int)OlAttachmentType.olByValue;
                            //Adding the attachment to the collection of attachment of mailItem object
                            for (int i = 0; i < localFileArray.Length; i++)
                            {
                                // Every attachment is added at the same body position, 2.
                                String localFile = localFileArray[i].Trim();
                                String serverFile = serverFileArray[i].Trim();
                                mailItem.Attachments.Add(localFile, attachType, position, serverFile); //attachment.FileName
                            }
                            // display the message
                            mailItem.Display(false);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Catches anything not handled inside, including a bad count, an unset list
                    // variable and Outlook interop failures; only the message text is logged and
                    // no dialog is shown.
                    Logger.WriteLine(e.Message);
                }
            }
        }
    }
}
