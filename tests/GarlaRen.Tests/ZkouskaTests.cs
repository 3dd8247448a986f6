/*
 * Drives the real main window end to end against the device stub. Each test gets a new stub and a
 * new window. The window runs on its own STA thread with a message loop, and the test thread only
 * touches controls through Invoke. Tests press the window's buttons, set stub registers, and poll
 * the log text for expected phrases. Then they check board modes, registers and the files written
 * to the results folder. NastaveniZkouskyTests builds a window without a message loop and without
 * a stub, and round-trips its settings through a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarlaRen.Tests
{
    // Zkouška spuštěná tlačítky hlavního okna, které běží ve vlastním vlákně se smyčkou zpráv jako v programu;
    // okno grafu po zkoušce uloží časovač testu jeho tlačítkem Uložit
    public sealed class ZkouskaTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the stub is already running
        /// when the window is created.
        /// </summary>
        private readonly Zarizeni zarizeni = new Zarizeni();
        private HlavniOkno okno;
        private readonly Thread ui;

        /// <summary>
        /// The event makes the constructor wait until the window is shown. From then on the okno
        /// field is set and Invoke has a window handle to post to.
        /// </summary>
        public ZkouskaTests()
        {
            var zobrazeno = new ManualResetEvent(false);
            ui = new Thread(delegate ()
            {
                okno = new HlavniOkno();
                okno.Shown += delegate { zobrazeno.Set(); };
                // A Windows Forms timer ticks on the UI thread, so it may click controls directly.
                var casovac = new System.Windows.Forms.Timer { Interval = 300 };
                casovac.Tick += delegate
                {
                    // ToList takes a snapshot, so clicking Save cannot change OpenForms while it
                    // is being enumerated.
                    foreach (GrafoveOkno graf in Application.OpenForms.OfType<GrafoveOkno>().ToList())
                        Zarizeni.Klikni(Zarizeni.Prvek<Button>(graf, "btnSave"));
                };
                casovac.Start();
                Application.Run(okno);
            });
            // Windows Forms expects a single-threaded apartment on the thread that owns its
            // windows.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            zobrazeno.WaitOne();
        }

        public void Dispose()
        {
            // Closing the window on its own thread ends Application.Run. Joining the thread then
            // makes sure the window is gone before the stub is killed.
            okno.Invoke(new MethodInvoker(okno.Close));
            ui.Join();
            zarizeni.Dispose();
        }

        private T V<T>(Func<T> co)
        {
            // Invoke blocks until the delegate has run on the UI thread and returns its result as
            // an object, which is cast back here.
            return (T)okno.Invoke(co);
        }

        private void Klikni(string tlacitko)
        {
            // The click runs synchronously on the UI thread, so the button's handler has returned
            // before this method does.
            okno.Invoke(new MethodInvoker(delegate { Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, tlacitko)); }));
        }

        private string Cekej(string vLogu)
        {
            // Polls up to 600 times at 100 ms intervals, about 60 s in all. It returns the whole
            // log once the phrase appears and otherwise throws TimeoutException.
            for (int i = 0; i < 600; i++)
            {
                string log = V(() => Zarizeni.Log(okno));
                if (log.Contains(vLogu))
                    return log;
                Thread.Sleep(100);
            }
            throw new TimeoutException("V logu chybí \"" + vLogu + "\"");
        }

        private string ProbehniAz(string konec)
        {
            Klikni("btnStart");
            // Start must be disabled right after the click, because the click has already been
            // handled.
            Assert.False(V(() => Zarizeni.Prvek<Button>(okno, "btnStart").Enabled));
            string log = Cekej(konec);
            // Waits at most 5 s (50 × 100 ms) for Start to become enabled again. It does not fail
            // if Start stays disabled, so callers assert that themselves.
            for (int i = 0; i < 50 && !V(() => Zarizeni.Prvek<Button>(okno, "btnStart").Enabled); i++)
                Thread.Sleep(100);
            return log;
        }

        private string Mod(string id)
        {
            // Reads the board list from the test thread without Invoke. Find returns null for an
            // unknown id, and getMode then throws.
            return okno.desky.Find(d => d.id == id).getMode();
        }

        [Fact]
        public void CelaZkouskaPoStartuNaG35KUloziVysledkyAGraf()
        {
            okno.Invoke(new MethodInvoker(delegate { Zarizeni.Prvek<TextBox>(okno, "txtNazev").Text = "Airbag A"; }));
            Klikni("btnStart");
            // The results folder is the text after "výsledky do " up to the first line break. For
            // example, "… výsledky do C:\x\r\n" gives "C:\x".
            string slozka = Cekej("[G35K] čeká na Start").Split(new[] { "výsledky do " }, StringSplitOptions.None)[1].Split('\r', '\n')[0];
            // After P1's register S is set to 1, the test expects the run to reach the end.
            zarizeni.Nastav("P1", "S", "1");
            string log = Cekej("Zkouška dokončena");

            // Relé (must=0) bez zvolené funkce jen zaloguje
            Assert.Contains("[Relé] selhala před zkouškou", log);
            Assert.Contains("[Melveza] OK, změřeno 200 vzorků", log);
            string[] melveza = File.ReadAllLines(Path.Combine(slozka, "Melveza.csv"));
            Assert.Equal(new[] { "sep=;", "Zkouška Airbag A;", "Čas [s];Napětí [V];Proud [A];" }, melveza.Take(3));
            // 203 lines are the 3 header lines followed by the 200 samples reported in the log.
            Assert.Equal(203, melveza.Length);
            // vzorek 100 náhrady (za řádkem záhlaví): u,i,ref; U = u * 2.5/ref / 0.2, I = i * 2.5/ref / (20 * 0.1)
            string[] vzorek = File.ReadAllLines(Path.Combine(Zarizeni.Koren, "stubs", "zaznam_M1.txt"))[1 + 100].Split(',');
            double u = double.Parse(vzorek[0]), i = double.Parse(vzorek[1]), reference = double.Parse(vzorek[2]);
            Assert.Equal(0.002.ToString() + ";" + (u * (2.5 / reference) / 0.2).ToString() + ";" + (i * (2.5 / reference) / 2.0).ToString() + ";", melveza[103]);
            Assert.Equal(new[] { "sep=;", "Zkouška Airbag A;", "Teplota [°C];", 23.1.ToString() + ";" }, File.ReadAllLines(Path.Combine(slozka, "Teploměr.csv")));
            Assert.True(new FileInfo(Path.Combine(slozka, "Melveza.png")).Length > 100);

            // After a completed run, each board's mode is checked against a fixed expected value,
            // with P1 expected to end in D.
            Assert.Equal(new[] { "I", "D", "I", "I", "M" }, new[] { "M1", "P1", "T1", "R1", "B1" }.Select(Mod));
            Assert.Equal("U", okno.desky.Find(d => d.id == "G1").sRead("X"));
            // začátek a konec pulsu (0 a 2 ms) v krocích 0,1 ms
            Assert.Equal(new[] { "0", "20" }, new[] { "J", "K" }.Select(okno.desky.Find(d => d.id == "M1").sRead));
            Assert.True(V(() => Zarizeni.Prvek<Button>(okno, "btnStart").Enabled));
        }

        [Fact]
        public void StopNaG35KZastaviZkouskuADeskyVratiDoKlidu()
        {
            // T on P1 is set before Start, and the run is expected to stop while waiting at G35K.
            zarizeni.Nastav("P1", "T", "1");
            string log = ProbehniAz("Zkouška zastavena");
            Assert.Contains("[G35K] čeká na Start", log);
            // After the stop, all six boards are back in mode I, and G1's X is "0" instead of the
            // "U" left after a completed run.
            Assert.Equal(new[] { "I", "I", "I", "I", "I", "I" }, new[] { "M1", "G1", "P1", "T1", "R1", "B1" }.Select(Mod));
            Assert.Equal("0", okno.desky.Find(d => d.id == "G1").sRead("X"));
        }

        [Fact]
        public void StopOknaPriCekaniNaStartZastaviZkousku()
        {
            Klikni("btnStart");
            Cekej("[G35K] čeká na Start");
            Klikni("btnStop");
            Cekej("Zkouška zastavena");
            Assert.Equal("I", Mod("P1"));
        }

        [Fact]
        public void StopMimoZkouskuVratiDeskyDoKlidu()
        {
            // T1 and B1 are put in mode M directly on the stub, without any run, to check that
            // Stop alone resets them.
            zarizeni.Nastav("T1", "M", "M");
            zarizeni.Nastav("B1", "M", "M");
            Klikni("btnStop");
            Assert.Equal(new[] { "I", "I" }, new[] { "T1", "B1" }.Select(Mod));
        }

        [Fact]
        public void NezbytnaDeskaSelhavsiPredZkouskouZastaviZkouskuPredOdpalem()
        {
            // otevřený obvod airbagu: R mimo meze
            zarizeni.Nastav("M1", "I", "0");
            string log = ProbehniAz("Zkouška zastavena");
            Assert.Contains("[Melveza] selhala před zkouškou", log);
            // A required board that fails before the test means the run never reaches the G35K
            // wait, and G1's X stays "0".
            Assert.DoesNotContain("čeká na Start", log);
            Assert.Equal("0", okno.desky.Find(d => d.id == "G1").sRead("X"));
        }
    }

    public class NastaveniZkouskyTests
    {
        [Fact]
        public void UlozeniANacteniVratiVolbyKazdeDesky()
        {
            // GetTempFileName creates an empty file, and that path is used for both saving and
            // loading.
            string soubor = Path.GetTempFileName();
            using (var okno = new HlavniOkno())
            {
                Func<string, ComboBox> stav = jmeno => Zarizeni.Prvek<ComboBox>(okno, jmeno + "_R1");
                Func<string, NumericUpDown> cislo = jmeno => Zarizeni.Prvek<NumericUpDown>(okno, jmeno + "_ M1");
                var ventilatorPred = Zarizeni.Prvek<CheckBox>(okno, "labGPIObCheckPre-0_B1");
                var kameraPo = Zarizeni.Prvek<CheckBox>(okno, "labGPIObCheckPo-2_B1");
                stav("zkPreState").Text = "Airbag";
                stav("zkPriState").Text = "Zkrat";
                stav("zkPoState").Text = "Odpojeno";
                stav("zkStopState").Text = "Odpojeno";
                ventilatorPred.Checked = true;
                kameraPo.Checked = true;
                cislo("selMelvezaMinR").Value = 1.5m;
                cislo("selMelvezaMaxR").Value = 3.2m;
                cislo("selMelvezaTup").Value = 10m;
                okno.ulozNastaveni(soubor);

                stav("zkPreState").Text = "Zkrat";
                stav("zkPoState").Text = "Airbag";
                ventilatorPred.Checked = false;
                kameraPo.Checked = false;
                cislo("selMelvezaMinR").Value = 2m;
                cislo("selMelvezaMaxR").Value = 4m;
                cislo("selMelvezaTup").Value = 20m;
                okno.nactiNastaveni(soubor);

                Assert.Equal(new[] { "Airbag", "Zkrat", "Odpojeno", "Odpojeno" },
                    new[] { "zkPreState", "zkPriState", "zkPoState", "zkStopState" }.Select(j => stav(j).Text));
                Assert.True(ventilatorPred.Checked && kameraPo.Checked);
                // A box that was never checked must still be unchecked after loading.
                Assert.False(Zarizeni.Prvek<CheckBox>(okno, "labGPIObCheckPre-1_B1").Checked);
                // selMelvezaTdown is never changed here, so 12 is the value it held when the
                // settings were saved.
                Assert.Equal(new[] { 1.5m, 3.2m, 10m, 12m },
                    new[] { "selMelvezaMinR", "selMelvezaMaxR", "selMelvezaTup", "selMelvezaTdown" }.Select(j => cislo(j).Value));

                // Dropping every line that starts with "B1," makes loading report the Výstupy
                // board as missing while Relé is still found.
                File.WriteAllLines(soubor, File.ReadAllLines(soubor).Where(r => !r.StartsWith("B1,")));
                okno.nactiNastaveni(soubor);
                Assert.Contains("[Výstupy] v nastavení není", Zarizeni.Log(okno));
                Assert.DoesNotContain("[Relé] v nastavení není", Zarizeni.Log(okno));
            }
            File.Delete(soubor);
        }
    }
}
