/*
 * Tests the PublicMethod calls that reach outside the process, and the library's forms, on a Linux
 * runtime. OpenUrl's effect is read from standard output, which the test points at a temp file
 * through libc dup and dup2. The MX check is tried on good, missing and malformed domains, then
 * repeated to watch the count of open descriptors. Message boxes are shown through ShowAndClose,
 * whose Windows Forms timer finds the open box, records its caption and icon, and clicks its
 * button so that the modal call returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PublicInterface;
using Xunit;

// the message box tests find their box among the open forms: no other test may open one meanwhile
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PublicInterface.Tests
{
    public class WindowsPartsTests
    {
        /// <summary>
        /// dup and dup2 from the C library let the test copy and replace file descriptor 1, which
        /// is standard output.
        /// </summary>
        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        [Fact]
        public void OpenUrlReachesTheShell()
        {
            string path = Path.GetTempFileName();
            using (FileStream file = new FileStream(path, FileMode.Create))
            {
                // Keeps a copy of descriptor 1 so that standard output can be put back after the
                // call.
                int stdout = dup(1);
                // From here until the restore, anything written to descriptor 1 goes into the temp
                // file.
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                PublicMethod.OpenUrl("http://example.test/a?b=1");
                dup2(stdout, 1);
            }

            // The output is a single line naming the verb and the URL unchanged, query string
            // included.
            Assert.Equal("ShellExecute Open http://example.test/a?b=1\n", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void VerifyMailValidityByMxAsksTheDnsServer()
        {
            // A domain with an MX record passes and one without fails, and a domain carrying ';'
            // and extra words must fail too.
            Assert.True(PublicMethod.VerifyMailValidityByMx("user@example.test"));
            Assert.False(PublicMethod.VerifyMailValidityByMx("user@nomx.test"));
            Assert.False(PublicMethod.VerifyMailValidityByMx("user@example.test;echo mail exchanger"));

            // each lookup closes the pipes of its process
            int open = Directory.GetFileSystemEntries("/proc/self/fd").Length;
            for (int i = 0; i < 10; i++)
            {
                PublicMethod.VerifyMailValidityByMx("user@example.test");
            }
            // Ten lookups that each left descriptors open would exceed the slack of five above the
            // starting count.
            Assert.InRange(Directory.GetFileSystemEntries("/proc/self/fd").Length, 0, open + 5);
        }

        /// <summary>
        /// the icon of the last box shown, which Mono's message box form keeps in its field icon_image
        /// </summary>
        private static object shownIcon;

        /// <summary>
        /// show a message box, read its caption and icon and click its button from a timer
        /// </summary>
        private static DialogResult ShowAndClose(Func<DialogResult> show, out string caption)
        {
            // Written by the tick handler and read only after show returns; both run on the same
            // UI thread.
            string seen = null;
            using (Timer timer = new Timer())
            {
                // Every 200 ms the tick looks for a box, and it keeps ticking until the modal call
                // has put a form on screen.
                timer.Interval = 200;
                timer.Tick += (sender, e) =>
                {
                    // The last open form is taken to be the box just shown, which holds only
                    // because no other test opens forms meanwhile.
                    Form box = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (box != null)
                    {
                        timer.Stop();
                        seen = box.Text;
                        // Reads the icon by reflection from the non-public instance field
                        // icon_image of the box form.
                        shownIcon = box.GetType().GetField("icon_image", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        // Clicking the first button closes the box and lets show return its
                        // result.
                        box.Controls.OfType<Button>().First().PerformClick();
                    }
                };
                timer.Start();
                // show blocks in its own message loop, and that loop is what lets the timer ticks
                // run.
                DialogResult result = show();
                caption = seen;
                return result;
            }
        }

        [Fact]
        public void MessageBoxCaptionsFollowTheIcon()
        {
            string caption;
            // With no caption and no icon argument, the caption is Info and the result is OK.
            Assert.Equal(DialogResult.OK, ShowAndClose(() => PublicMethod.ShowMessageBox("text"), out caption));
            Assert.Equal("Info", caption);
            ShowAndClose(() => PublicMethod.ShowMessageBox(null, "标题", "text"), out caption);
            Assert.Equal("标题", caption);

            // Given an icon but no caption, the caption is the icon's name, and None falls back to
            // Info. The Error and Warning icons must be the very SystemIcons instances.
            ShowAndClose(() => PublicMethod.ShowMessageBox(null, "text", MessageBoxIcon.Question), out caption);
            Assert.Equal("Question", caption);
            ShowAndClose(() => PublicMethod.ShowMessageBox(null, "text", MessageBoxIcon.Error), out caption);
            Assert.Equal("Error", caption);
            Assert.Same(SystemIcons.Error, shownIcon);
            ShowAndClose(() => PublicMethod.ShowMessageBox(null, "text", MessageBoxIcon.Warning), out caption);
            Assert.Equal("Warning", caption);
            Assert.Same(SystemIcons.Warning, shownIcon);
            ShowAndClose(() => PublicMethod.ShowMessageBox(null, "text", MessageBoxIcon.None), out caption);
            Assert.Equal("Info", caption);
        }

        [Fact]
        public void WaitServerFormShowsTheTextAtItsSpeed()
        {
            using (WaitServerForm form = new WaitServerForm())
            {
                // ShowText must also make the form visible, and Speed sets the marquee speed of
                // its progress bar; the form holds exactly one label and one progress bar.
                form.ShowText("正在连接...");
                form.Speed = 50;

                Assert.True(form.Visible);
                Assert.Equal("正在连接...", form.Controls.OfType<Label>().Single().Text);
                Assert.Equal(50, form.Controls.OfType<ProgressBar>().Single().MarqueeAnimationSpeed);
            }
        }
    }
}
