/*
 * Starts the Python device stub from the repository's stubs folder with the configuration file
 * next to the test binaries, and stops it again on Dispose. Tests change the stub's board
 * registers from outside by writing text lines to a file named after the configured port. The
 * static helpers find controls in a window, raise their Click handlers and read the window's log,
 * and ZkouskaTests uses them all.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarlaRen.Tests
{
    // Běžící náhrada zařízení (stubs/melveza.py) na portu z dodané konfigurace, pro jeden test
    public sealed class Zarizeni : IDisposable
    {
        /// <summary>
        /// Found once by walking up from the test binaries' folder, so it does not depend on the
        /// working directory.
        /// </summary>
        public static readonly string Koren = najdiKoren();
        public static readonly string Konfigurace = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "konfigurace.txt");
        private readonly Process proces;
        private readonly string fifo;

        public Zarizeni()
        {
            // Output is redirected so the constructor can block on the stub's first line instead
            // of sleeping for a fixed time.
            proces = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Koren, "stubs", "melveza.py") + "\" \"" + Konfigurace + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Returns only after the script has written one line, so no test talks to the stub
            // before that point.
            proces.StandardOutput.ReadLine();
            // Takes the text after "port=" on the first such line and appends ".fifo", so
            // "port=COM7" gives "COM7.fifo". First throws if no line starts with "port=".
            fifo = File.ReadAllLines(Konfigurace).First(r => r.StartsWith("port=")).Substring(5) + ".fifo";
        }

        // změní registr desky zvenku
        public void Nastav(string id, string registr, string hodnota)
        {
            // Opened and closed for each command, so every line reaches the stub as its own write.
            using (var f = new FileStream(fifo, FileMode.Open, FileAccess.Write))
            {
                // One command per line in the form "id register value", for example "P1 S 1\n".
                byte[] radek = Encoding.UTF8.GetBytes(id + " " + registr + " " + hodnota + "\n");
                f.Write(radek, 0, radek.Length);
            }
            // Gives the stub time to apply the change before the test goes on and checks the
            // result.
            Thread.Sleep(200);
        }

        public void Dispose()
        {
            // The stub is killed only if it is still running, and the code waits for it to exit so
            // the next test can start a new one on the same port.
            if (!proces.HasExited)
            {
                proces.Kill();
                proces.WaitForExit();
            }
        }

        private static string najdiKoren()
        {
            var adresar = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Stops at the first ancestor that contains stubs/melveza.py.
            while (!File.Exists(Path.Combine(adresar.FullName, "stubs", "melveza.py")))
                adresar = adresar.Parent;
            return adresar.FullName;
        }

        public static T Prvek<T>(Control okno, string jmeno, int poradi = 0) where T : Control
        {
            // Searches all nested controls. The index picks one of several controls with the same
            // name, and a wrong index or a wrong type throws.
            return (T)okno.Controls.Find(jmeno, true)[poradi];
        }

        public static void Klikni(Control prvek)
        {
            // Reflection reaches the protected OnClick, so the control's Click handlers run
            // without a real mouse click.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(prvek, new object[] { EventArgs.Empty });
        }

        public static string Log(HlavniOkno okno)
        {
            return Prvek<TextBox>(okno, "txtLog").Text;
        }
    }
}
