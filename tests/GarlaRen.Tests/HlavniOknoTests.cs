/*
 * Checks how the main form copes with its configuration file and serial port: tabs from the
 * delivered configuration, no device, unparsable numbers, a missing results folder and a port that
 * fails during use. Tests that edit the shared configuration file restore its text in finally, so
 * later tests see it unchanged.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarlaRen.Tests
{
    public class HlavniOknoTests
    {
        [Fact]
        public void ZDodaneKonfiguraceMaZalozkuKazdeDeskyAOtevrenyPort()
        {
            using (var zarizeni = new Zarizeni())
            using (var okno = new HlavniOkno())
            {
                var zalozky = Zarizeni.Prvek<TabControl>(okno, "zalozky");
                // Tab names follow the deska lines in configuration order.
                Assert.Equal(new[] { "Melveza", "Odpalovač", "G35K", "Relé", "Výstupy", "Teploměr" },
                    zalozky.TabPages.Cast<TabPage>().Select(z => z.Name));
                Assert.True(okno.portFound);
                Assert.Contains("Port /tmp/garlaren-melveza otevřen", Zarizeni.Log(okno));

                // výběr záložky ji obnoví
                zarizeni.Nastav("T1", "T", "1999");
                okno.Show();
                zalozky.SelectedIndex = 5;
                // Selecting the Teploměr tab refreshes it while the port is open: 1999 hundredths
                // show as 19.99.
                Assert.Equal(19.99.ToString(), Zarizeni.Prvek<TextBox>(okno, "txtTep_T1").Text);

                // Closing the form runs FormClosed, which closes the shared port.
                okno.Close();
                Assert.False(okno.sport.IsOpen);
            }
        }

        [Fact]
        public void BezZarizeniSePortNeotevreAOknoPresToVznikne()
        {
            using (var okno = new HlavniOkno())
            {
                Assert.False(okno.portFound);
                Assert.Contains("nelze otevřít", Zarizeni.Log(okno));
                // All six boards and their tabs are created even though the port could not be
                // opened.
                Assert.Equal(6, Zarizeni.Prvek<TabControl>(okno, "zalozky").TabCount);
            }
        }

        [Fact]
        public void NecisleneCisloVKonfiguraciSeZalogujeAOknoVznikne()
        {
            string konfigurace = File.ReadAllText(Zarizeni.Konfigurace);
            // "5O" with a letter O makes the R1 timeout unparsable and drops that board, leaving 5
            // tabs. "115200 Bd" makes the speed unparsable and is only logged.
            File.WriteAllText(Zarizeni.Konfigurace, konfigurace.Replace("|R1|Relé|50|", "|R1|Relé|5O|").Replace("=115200", "=115200 Bd"));
            try
            {
                using (var okno = new HlavniOkno())
                {
                    Assert.Contains("Špatně definovaná deska \"GPIOm|R1|Relé|5O|", Zarizeni.Log(okno));
                    Assert.Contains("Špatně definovaná rychlost \"115200 Bd\"", Zarizeni.Log(okno));
                    Assert.Equal(5, Zarizeni.Prvek<TabControl>(okno, "zalozky").TabCount);
                }
            }
            finally
            {
                File.WriteAllText(Zarizeni.Konfigurace, konfigurace);
            }
        }

        [Fact]
        public void ZkouskaBezAdresareVysledkuSeZastaviAStartJdeZnovu()
        {
            string konfigurace = File.ReadAllText(Zarizeni.Konfigurace);
            // Without a vysledky line the results path is null, so the run fails at once and ends
            // as stopped.
            File.WriteAllLines(Zarizeni.Konfigurace, konfigurace.Split('\n').Where(r => !r.StartsWith("vysledky=")));
            try
            {
                using (var okno = new HlavniOkno())
                {
                    okno.Show();
                    var start = Zarizeni.Prvek<Button>(okno, "btnStart");
                    Zarizeni.Klikni(start);
                    // Polls up to 100 × 50 ms while pumping messages, because both Start's
                    // re-enabling and the log lines arrive through BeginInvoke.
                    for (int i = 0; i < 100 && !start.Enabled; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    Assert.True(start.Enabled);
                    Assert.Contains("Zkouška zastavena", Zarizeni.Log(okno));
                }
            }
            finally
            {
                File.WriteAllText(Zarizeni.Konfigurace, konfigurace);
            }
        }

        [Fact]
        public void VolaniNaZavrenemPortuJdeDoPortErrorADoLogu()
        {
            using (new Zarizeni())
            using (var okno = new HlavniOkno())
            {
                // Closing the port directly makes the next board read fail; that failure must
                // reach portError, which clears portFound and writes the log line.
                okno.sport.Close();
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "btnReadTep_T1"));
                Assert.False(okno.portFound);
                Assert.Contains("Chyba portu", Zarizeni.Log(okno));
            }
        }
    }
}
