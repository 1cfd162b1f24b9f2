/*
 * Runs the main window inside a test and records what it writes to the console. The constructor
 * redirects Console.Out to a StringWriter and starts a 100 ms timer whose tick answers any open
 * file dialog with Answer. Only then does it show the form, so a dialog opened during Show is
 * still answered. Get reads private fields of the form by reflection, and Click and Scroll use it
 * to fire control events. Dispose stops the timer, closes the form if it is still open and
 * restores the earlier console writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Part001.Tests
{
    /// <summary>
    /// Starts the program's main window and works it as a user would: it answers the file dialog,
    /// clicks buttons and moves sliders, and keeps what the simulated programmer printed.
    /// </summary>
    sealed class FormDriver : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so anything the form's constructor
        /// prints goes to the earlier console and not to Output. savedOut is likewise taken before
        /// the redirect.
        /// </summary>
        public readonly global::Form Form = new global::Form();
        /// <summary>
        /// Text typed into the next file dialog; null makes that dialog be cancelled, and a test
        /// may change it before clicking Browse.
        /// </summary>
        public string Answer;
        readonly StringWriter output = new StringWriter();
        readonly TextWriter savedOut = Console.Out;
        readonly Timer dialogTimer = new Timer { Interval = 100 };

        public FormDriver(string file)
        {
            Console.SetOut(output);
            Answer = file;
            dialogTimer.Tick += AnswerFileDialog;
            dialogTimer.Start();
            Form.Show();
        }

        public string Output { get { return output.ToString(); } }

        /// <summary>
        /// Writes length bytes counting 0, 1, 2 and wrapping after 255, under a fresh random name
        /// ending in .mp3.
        /// </summary>
        public static string MakeFile(int length)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp3");
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)i).ToArray());
            return path;
        }

        public T Get<T>(string field)
        {
            // GetField looks only at fields declared on the form's own class. An unknown name
            // makes GetField return null, so the call throws.
            return (T)typeof(global::Form).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public AudioPlayer Player { get { return Get<AudioPlayer>("audioPlayer"); } }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
            // Lets posted messages and timer ticks raised by the click run before the test checks
            // anything.
            Application.DoEvents();
        }

        public void Scroll(string trackBar, int value)
        {
            TrackBar bar = Get<TrackBar>(trackBar);
            bar.Value = value;
            // Setting Value does not raise Scroll, so OnScroll is invoked to run the form's Scroll
            // handlers as a drag would. A value outside Minimum to Maximum throws when Value is
            // set.
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Polls every 20 ms while pumping messages, then checks once more, so the result reflects
        /// the last pump. A condition that is always false turns this into a wait that keeps the
        /// window alive.
        /// </summary>
        public bool WaitUntil(Func<bool> condition, double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        // The file dialog runs its own modal loop, in which this timer still ticks.
        void AnswerFileDialog(object sender, EventArgs e)
        {
            // Copied first, because clicking Open or Cancel closes the dialog and so changes
            // OpenForms during the loop.
            foreach (System.Windows.Forms.Form f in Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
            {
                Control[] all = Controls(f).ToArray();
                Button cancel = all.OfType<Button>().FirstOrDefault(b => b.Text == "Cancel");
                if (f == Form || !f.Visible || cancel == null)
                {
                    continue;
                }
                if (Answer == null)
                {
                    cancel.PerformClick();
                    continue;
                }
                // The first combo box whose text can be edited is taken as the filename field. If
                // no such box or no Open button exists, First throws inside the tick.
                all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Answer;
                all.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            }
        }

        /// <summary>
        /// Walks the control tree depth first, returning each parent before its children.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in Controls(c))
                {
                    yield return child;
                }
            }
        }

        public void Dispose()
        {
            // The timer is stopped first so that no tick answers a dialog while the form closes.
            // The form is closed only if it is not already disposed, as it is after a cancelled
            // dialog.
            dialogTimer.Stop();
            if (!Form.IsDisposed)
            {
                Form.Close();
            }
            Console.SetOut(savedOut);
        }
    }
}
