/*
 * Runs a board test rig from one window. It reads a key=value configuration next to the
 * executable, opens a single serial port shared by all boards, and builds a board object and tab
 * for each valid "deska" line. Start runs the test on a background thread in fixed phases: before,
 * waiting for Start on each GPIOp panel, during, firing each GPIOg, after, then saving and graphs.
 * A stop or a failed run sends prrZK to every board. Boards and the worker log through loguj,
 * which hands the text to the UI thread; Save and Load write and read one settings line per board
 * through saveZK and loadZK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GarlaRen
{
    public partial class HlavniOkno : Form
    {
        /// <summary>
        /// Cleared by portError when a port call fails; switching tabs refreshes a board only while
        /// this is true.
        /// </summary>
        public bool portFound = false; //Port je otevřený
        public SerialPort sport; //Společná sériová linka všech desek
        /// <summary>
        /// Kept in configuration order, which is also the order of the tabs and of every test
        /// phase.
        /// </summary>
        public List<Deska> desky = new List<Deska>(); //Desky podle konfigurace
        /// <summary>
        /// Resolved against the executable folder; stays null when the configuration has no
        /// vysledky line.
        /// </summary>
        private string vysledky; //Adresář pro výsledky zkoušek
        private Thread zkouska; //Vlákno běžící zkoušky
        /// <summary>
        /// Written by the UI thread (Start, Stop) and read by the test thread, hence volatile; the
        /// worker reads it only while waiting for a panel's Start.
        /// </summary>
        private volatile bool zastavit; //Stop stisknutý během zkoušky

        public HlavniOkno()
        {
            InitializeComponent();
            // The configuration is read from the executable's folder, so File.ReadAllLines throws
            // here if that file is missing.
            nactiKonfiguraci(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "konfigurace.txt"));
        }

        //Načte konfiguraci, otevře port a vytvoří desky se záložkami
        private void nactiKonfiguraci(string soubor)
        {
            // The port name stays null and the speed stays 9600 when their keys are absent.
            string port = null;
            int rychlost = 9600;
            List<string[]> radkyDesek = new List<string[]>();
            foreach (string radek in File.ReadAllLines(soubor, Encoding.UTF8))
            {
                int i = radek.IndexOf('=');
                // Skips lines without '=' (i is -1) and lines whose key is empty because '=' is
                // the first character (i is 0).
                if (i < 1)
                    continue;
                string klic = radek.Substring(0, i).Trim();
                string hodnota = radek.Substring(i + 1).Trim();
                // Keys are matched case-sensitively after trimming, and unknown keys are ignored.
                // A repeated key overwrites the earlier value, except deska, whose lines
                // accumulate.
                if (klic == "port")
                    port = hodnota;
                else if (klic == "rychlost" && !int.TryParse(hodnota, out rychlost))
                    loguj("Špatně definovaná rychlost \"" + hodnota + "\"");
                else if (klic == "vysledky")
                    vysledky = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, hodnota);
                else if (klic == "deska")
                    radkyDesek.Add(hodnota.Split('|'));
            }

            // A port that cannot be opened is only logged; boards and tabs are still created
            // below, with portFound left false.
            try
            {
                sport = new SerialPort(port, rychlost);
                // Lines end with a single '\n', and the 500 ms timeouts limit how long one board
                // read or write can block.
                sport.NewLine = "\n";
                sport.ReadTimeout = 500;
                sport.WriteTimeout = 500;
                sport.Open();
                portFound = true;
                loguj("Port " + port + " otevřen");
            }
            catch (Exception ex)
            {
                loguj("Port " + port + " nelze otevřít (" + ex.Message + ")");
            }

            foreach (string[] d in radkyDesek)
            {
                Deska deska = vytvorDesku(d);
                if (deska == null)
                {
                    loguj("Špatně definovaná deska \"" + String.Join("|", d) + "\"");
                    continue;
                }
                // A Melveza that flags its own configuration as bad is dropped without a log line
                // here.
                if (deska is Melveza && ((Melveza)deska).badConfig)
                    continue;
                desky.Add(deska);
                // createTab runs before showTab, once per board in desky order, so the tab order
                // follows the configuration.
                deska.createTab();
                deska.showTab();
            }
        }

        //typ|id|název|timeout|must|funkce
        private Deska vytvorDesku(string[] d)
        {
            // Needs at least five fields and a numeric timeout. For example, "GPIOm|R1|Relé|5O|0"
            // returns null because "5O" does not parse.
            if (d.Length < 5 || !int.TryParse(d[3], out int timeout))
                return null;
            string funkce = d.Length > 5 ? d[5] : null;
            // Only the exact text "1" makes a board required. funkce is the optional sixth field,
            // and Teplomer is built without it.
            bool must = d[4] == "1";
            switch (d[0])
            {
                case "Melveza": return new Melveza(this, d[1], d[2], d[0], timeout, must, funkce);
                case "GPIOg": return new GPIOg(this, d[1], d[2], d[0], timeout, must, funkce);
                case "GPIOp": return new GPIOp(this, d[1], d[2], d[0], timeout, must, funkce);
                case "GPIOm": return new GPIOm(this, d[1], d[2], d[0], timeout, must, funkce);
                case "GPIOb": return new GPIOb(this, d[1], d[2], d[0], timeout, must, funkce);
                case "Teplomer": return new Teplomer(this, d[1], d[2], d[0], timeout, must);
            }
            // An unknown type name also gives null, which the caller logs as a bad board line.
            return null;
        }

        //Zapíše řádek s časem do logu, i z jiného vlákna
        public void loguj(string co)
        {
            // From another thread the call is reposted asynchronously to the UI thread, so a
            // worker never waits for the log to be drawn.
            if (txtLog.InvokeRequired)
            {
                txtLog.BeginInvoke(new MethodInvoker(delegate { loguj(co); }));
                return;
            }
            txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + co + Environment.NewLine);
        }

        public void addTab(TabPage page)
        {
            zalozky.TabPages.Add(page);
        }

        public void delTab(string name)
        {
            zalozky.TabPages.RemoveByKey(name);
        }

        //Chyba portu: zavře ho a desky dál nekomunikují
        public void portError(InvalidOperationException ex)
        {
            // After this the port stays closed, because it is opened only while the configuration
            // is read in the constructor; tab refreshes stop from here on.
            loguj("Chyba portu (" + ex.Message + ")");
            portFound = false;
            // Exceptions from Close are swallowed so that the error handler itself cannot throw.
            try
            {
                sport.Close();
            }
            catch
            {
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            btnStart.Enabled = false;
            zastavit = false;
            // The name is read here on the UI thread, because the worker must not touch controls.
            string nazev = txtNazev.Text;
            zkouska = new Thread(delegate ()
            {
                bool dokoncena = false;
                try
                {
                    dokoncena = provedZkousku(nazev);
                }
                catch (Exception ex)
                {
                    loguj("Chyba zkoušky (" + ex.Message + ")");
                }
                // A false result and an exception end alike: every board gets prrZK and the stop
                // is logged.
                if (!dokoncena)
                {
                    foreach (Deska deska in desky)
                        deska.prrZK();
                    loguj("Zkouška zastavena");
                }
                // Start is re-enabled on the UI thread on every path, after the cleanup above has
                // finished.
                BeginInvoke(new MethodInvoker(delegate { btnStart.Enabled = true; }));
            });
            // A background thread, so a running test does not keep the process alive once the
            // window is gone.
            zkouska.IsBackground = true;
            zkouska.Start();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // While a test runs, Stop only raises the flag and the worker does the cleanup. With
            // no test running, prrZK is sent directly from the UI thread.
            if (zkouska != null && zkouska.IsAlive)
            {
                zastavit = true;
                return;
            }
            foreach (Deska deska in desky)
                deska.prrZK();
        }

        //Průběh zkoušky ve vlákně; false, když se má zastavit
        private bool provedZkousku(string nazev)
        {
            // One folder per run, named by the local start time to the second. With vysledky null,
            // Path.Combine throws and the run ends as stopped.
            string slozka = Path.Combine(vysledky, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            Directory.CreateDirectory(slozka);
            loguj("Zkouška spuštěna, výsledky do " + slozka);
            foreach (Deska deska in desky)
                if (!splneno(deska, deska.preZK(), "před zkouškou"))
                    return false;
            // Each GPIOp panel must be powered and unarmed, then the worker polls its Start every
            // 200 ms; the flag or the panel's own Stop aborts the run. Panels are waited for one
            // after another.
            foreach (GPIOp panel in desky.OfType<GPIOp>())
            {
                if (!panel.isPowered() || !panel.setUnarmed())
                {
                    loguj("[" + panel.name + "] není napájen nebo odjištěn");
                    return false;
                }
                loguj("[" + panel.name + "] čeká na Start");
                while (!panel.startPressed())
                {
                    if (zastavit || panel.stopPressed())
                        return false;
                    Thread.Sleep(200);
                }
            }
            // Reached only after every panel has been started.
            foreach (Melveza melveza in desky.OfType<Melveza>())
                melveza.setMeasureGlobal();
            foreach (Deska deska in desky)
                if (!splneno(deska, deska.priZK(), "při zkoušce"))
                    return false;
            // Firing ignores must: any GPIOg returning false aborts the run.
            foreach (GPIOg odpalovac in desky.OfType<GPIOg>())
                if (!odpalovac.BUM())
                    return false;
            // Results after the test are only logged and never stop the run.
            foreach (Deska deska in desky)
                loguj("[" + deska.name + "] po zkoušce " + (deska.poZK() ? "OK" : "chyba"));
            // ToList makes loadTable, then saveCSV, run once per board here, before any graph is
            // drawn.
            List<Melveza> nactene = desky.OfType<Melveza>().Where(m => m.loadTable()).ToList();
            List<Deska> ulozene = desky.Where(d => d.saveCSV(slozka, nazev, ";")).ToList();
            // The delegate reads ClientSize and draws on the UI thread; Invoke makes the worker
            // wait for each graph in turn.
            foreach (Melveza melveza in nactene)
                Invoke(new MethodInvoker(delegate { melveza.drawGraph(slozka, nazev, ClientSize.Width, ClientSize.Height); }));
            // Only Melveza boards whose CSV was saved are set back to IDLE.
            foreach (Melveza melveza in ulozene.OfType<Melveza>())
                melveza.setMode("IDLE");
            loguj("Zkouška dokončena");
            return true;
        }

        //Selhání desky zastaví zkoušku, jen když je nezbytná (must)
        private bool splneno(Deska deska, bool ok, string kdy)
        {
            if (!ok)
                loguj("[" + deska.name + "] selhala " + kdy);
            // For example, ok false with must false: the failure is logged, but the run goes on.
            return ok || !deska.must;
        }

        private void btnUlozit_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    ulozNastaveni(dialog.FileName);
            }
        }

        private void btnNacist_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    nactiNastaveni(dialog.FileName);
            }
        }

        //Nastavení zkoušky: řádek saveZK() každé desky
        public void ulozNastaveni(string soubor)
        {
            // One line per board, in desky order, which nactiNastaveni reads back.
            File.WriteAllLines(soubor, desky.Select(d => d.saveZK()), Encoding.UTF8);
            loguj("Nastavení uloženo do " + soubor);
        }

        //Každý řádek dostane každá deska, ta si vezme svůj
        public void nactiNastaveni(string soubor)
        {
            // Every line is offered to every board. loadZK keeps being called on later lines after
            // one is accepted, and a board that accepts none is logged.
            string[] radky = File.ReadAllLines(soubor, Encoding.UTF8);
            foreach (Deska deska in desky)
            {
                bool prevzato = false;
                foreach (string radek in radky)
                    if (deska.loadZK(radek))
                        prevzato = true;
                if (!prevzato)
                    loguj("[" + deska.name + "] v nastavení není");
            }
            loguj("Nastavení načteno z " + soubor);
        }

        private void zalozky_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (Deska deska in desky)
            {
                // Only the board owning the newly selected tab is refreshed, and only while the
                // port is open.
                if (deska.myPage == zalozky.SelectedTab && portFound)
                    deska.refreshContent();
            }
        }

        private void HlavniOkno_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Also reached through Close. The null check covers a port whose construction threw,
            // which leaves sport unset.
            if (sport != null && sport.IsOpen)
                sport.Close();
        }
    }
}
