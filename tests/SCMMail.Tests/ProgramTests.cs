/*
 * Runs SCMMail as the source-control client would, setting the SSCM_* variables and calling the
 * program's entry point on an STA thread in this process, or starting it under mono in one case,
 * and checks what it writes to the console. The mail item's Display prints To, Subject and
 * Attachment lines, while a timer on the same thread copies the text of any message box titled
 * SCMMail into the output and closes it. FileList creates the listed files with touch and joins
 * their paths. Each test works in its own fresh temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The SSCM_* variables, Console.Out and the working folder belong to the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SCMMail.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder
        /// under the temp path.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        // Starts SCMMail as the source-control client does and returns what it wrote to the
        // console, with the text of any message box, which is closed.
        private string Run(string numFiles, string serverFile = null, string localFile = null, string localFileList = null)
        {
            // Passing null deletes a variable, so values set by an earlier test do not leak into
            // this run.
            Environment.SetEnvironmentVariable("SSCM_NUMFILES", numFiles);
            Environment.SetEnvironmentVariable("SSCM_FILE", serverFile);
            Environment.SetEnvironmentVariable("SSCM_LOCALFILE", localFile);
            Environment.SetEnvironmentVariable("SSCM_LOCALFILELIST", localFileList);
            // Relative names such as Error.log and the drive-letter file names resolve inside this
            // folder.
            Environment.CurrentDirectory = dir;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // The writer is swapped before the thread starts, so the program's lines and the
            // timer's MessageBox lines land in one buffer in order.
            Console.SetOut(output);
            Thread thread = new Thread(() =>
            {
                // This timer ticks only while this thread pumps messages, which a modal message
                // box does, so the box can be read and closed.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "SCMMail");
                    if (box != null)
                    {
                        output.WriteLine("MessageBox: " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                // Calls Main with an empty argument array; this blocks until the program returns.
                typeof(Logger).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                // Disposed after the program returns, so no tick fires on a finished run.
                timer.Dispose();
            });
            // Windows Forms and message boxes need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            Console.SetOut(console);
            return output.ToString();
        }

        // Lists the files as the client does, as network paths (\\tmp\...), which MONO_IOMAP maps
        // onto the folder, or as drive-letter paths, which Mono looks up under their literal names
        // in the start folder. touch makes those names, which MONO_IOMAP would map in this process.
        private string FileList(bool network, string separator, params string[] names)
        {
            string[] paths = names.Select((name, i) => network ? "\\" + dir.Replace('/', '\\') + "\\" + name : (char)('C' + i) + ":\\" + name).ToArray();
            for (int i = 0; i < names.Length; i++)
            {
                // missing.txt appears in the list but is never created.
                if (names[i] != "missing.txt")
                {
                    // Drive-letter paths are created as files with those literal names inside dir.
                    Process.Start(new ProcessStartInfo("touch", "\"" + (network ? names[i] : paths[i]) + "\"") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();
                }
            }
            return string.Join(separator, paths);
        }

        /// <summary>
        /// null leaves SSCM_NUMFILES unset and "0" sets it to zero.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("0")]
        public void NothingSelectedShowsAMessage(string numFiles)
        {
            string output = Run(numFiles);
            Assert.Contains("MessageBox: You must have at least one file selected", output);
            // No To line means no draft was displayed.
            Assert.DoesNotContain("To:", output);
        }

        [Fact]
        public void OneFileIsAttachedUnderItsServerName()
        {
            string localFile = Path.Combine(dir, "a.txt");
            File.WriteAllText(localFile, "file");
            // Display prints the display name, then the source, so the server path is the name and
            // the local path the source.
            Assert.Contains("Attachment: $/Project/a.txt from " + localFile, Run("1", "$/Project/a.txt", localFile));
        }

        [Fact]
        public void OneMissingFileShowsAMessage()
        {
            // The local file is never written.
            string output = Run("1", "$/Project/a.txt", Path.Combine(dir, "a.txt"));
            Assert.Contains("MessageBox: The file is not in your working directory.", output);
            Assert.DoesNotContain("To:", output);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TwoFilesAreAttachedUnderTheirShortNames(bool network)
        {
            // Spaces on both sides of the comma.
            string output = Run("2", localFileList: FileList(network, "  ,  ", "a.txt", "b.txt"));
            Assert.Contains("Attachment: a.txt from ", output);
            Assert.Contains("Attachment: b.txt from ", output);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ThreeOrMoreFilesAreAttachedUnderTheirShortNames(bool network)
        {
            string output = Run("3", localFileList: FileList(network, ", ", "a.txt", "b.txt", "c.txt"));
            Assert.Contains("Attachment: a.txt from ", output);
            Assert.Contains("Attachment: b.txt from ", output);
            Assert.Contains("Attachment: c.txt from ", output);
        }

        [Fact]
        public void OneOfSeveralMissingShowsAMessage()
        {
            string output = Run("3", localFileList: FileList(true, ", ", "a.txt", "missing.txt", "c.txt"));
            Assert.Contains("MessageBox: At least one of the files is not in your working directory.", output);
            Assert.DoesNotContain("To:", output);
        }

        // Logger only logs to the start folder on the first run in a process, so this one starts
        // SCMMail.exe as the client does.
        [Fact]
        public void CountThatIsNotANumberIsLoggedInTheStartFolder()
        {
            // The process starts in dir, so Error.log is written there.
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SCMMail.exe")) { WorkingDirectory = dir, UseShellExecute = false };
            start.EnvironmentVariables["SSCM_NUMFILES"] = "many";
            Process.Start(start).WaitForExit();
            Assert.Contains("Input string was not in a correct format.", File.ReadAllText(Path.Combine(dir, "Error.log")));
        }
    }
}
