/*
 * Drives each board's manual controls on its tab, through a form built from the delivered
 * configuration, with Zarizeni answering for the devices on the line. Each test finds controls by
 * name, clicks them, sets device registers with Nastav, and checks the tab, the board's register
 * reads and the log. Disposing the Zarizeni partway makes the device stop answering; the boards
 * must then log the failure and keep what they display.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarlaRen.Tests
{
    // Ruční ovládání desek na jejich záložkách, přes náhradu zařízení
    public class DeskyTests
    {
        [Fact]
        public void GPIOmTlacitkoPrepneFunkciAObnovaUkazeTuSJednickou()
        {
            using (var zarizeni = new Zarizeni())
            using (var okno = new HlavniOkno())
            {
                // Boards are looked up by id in the form's list, so the configuration must define
                // R1.
                Deska rele = okno.desky.Find(d => d.id == "R1");
                var zvolena = Zarizeni.Prvek<TextBox>(okno, "txtGPIOm_ R1");
                // Choosing function 1 is expected to show "Zkrat" and write 1 to register B.
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "labGPIOmSet-1_R1"));
                Assert.Equal("Zkrat", zvolena.Text);
                Assert.Equal("1", rele.sRead("B"));

                // On refresh the shown function follows the registers: B at 0 and C at 1 give
                // "Odpojeno".
                zarizeni.Nastav("R1", "B", "0");
                zarizeni.Nastav("R1", "C", "1");
                rele.refreshContent();
                Assert.Equal("Odpojeno", zvolena.Text);

                // With no device answering, the switch is logged as failed and the shown function
                // stays as it was.
                zarizeni.Dispose();
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "labGPIOmSet-0_R1"));
                Assert.Contains("Chyba přepnutí funkce \"Airbag\"", Zarizeni.Log(okno));
                Assert.Equal("Odpojeno", zvolena.Text);
            }
        }

        [Fact]
        public void GPIObZaskrtnutiPrepneUlozeniZapiseDoEEPROMAObnovaUkazeStavy()
        {
            using (var zarizeni = new Zarizeni())
            using (var okno = new HlavniOkno())
            {
                Deska vystupy = okno.desky.Find(d => d.id == "B1");
                // Checking output 0 is expected to set register A to 1.
                var ventilator = Zarizeni.Prvek<CheckBox>(okno, "labGPIObCheck-0_B1");
                Zarizeni.Klikni(ventilator);
                Assert.True(ventilator.Checked);
                Assert.Equal("1", vystupy.sRead("A"));

                // Register A is cleared behind the board, so reading 1 after Save shows that Save
                // writes the checkbox state again.
                zarizeni.Nastav("B1", "A", "0");
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "labGPIObSave-0_B1"));
                Assert.Contains("Ventilátor zapnutí trvale uloženo", Zarizeni.Log(okno));
                Assert.Equal("1", vystupy.sRead("A"));

                // Refresh rebuilds every checkbox from the registers: A at 0 and C at 1 give
                // unchecked, unchecked, checked.
                zarizeni.Nastav("B1", "A", "0");
                zarizeni.Nastav("B1", "C", "1");
                vystupy.refreshContent();
                Assert.Equal(CheckState.Unchecked, ventilator.CheckState);
                Assert.Equal(CheckState.Unchecked, Zarizeni.Prvek<CheckBox>(okno, "labGPIObCheck-1_B1").CheckState);
                Assert.Equal(CheckState.Checked, Zarizeni.Prvek<CheckBox>(okno, "labGPIObCheck-2_B1").CheckState);
            }
        }

        [Fact]
        public void GPIObNepotvrzeneZapnutiVratiZaskrtnutiZpet()
        {
            using (var zarizeni = new Zarizeni())
            using (var okno = new HlavniOkno())
            {
                var svetlo = Zarizeni.Prvek<CheckBox>(okno, "labGPIObCheck-1_B1");
                // The device is gone before the click, so the switch-on is never confirmed; the
                // checkbox must revert and the error must be logged.
                zarizeni.Dispose();
                Zarizeni.Klikni(svetlo);
                Assert.False(svetlo.Checked);
                Assert.Contains("Chyba zapnutí funkce \"Světlo\"", Zarizeni.Log(okno));
            }
        }

        [Fact]
        public void GPIOmAGPIObBezPlatneFunkceMajiZalozkuAleZkouskuNeprovedou()
        {
            using (var okno = new HlavniOkno())
            {
                // "Airbag/A" and null are both rejected as function definitions. The board still
                // gets a working tab, but refuses preZK and cannot load its own saved line.
                foreach (string funkce in new[] { "Airbag/A", null })
                {
                    // Boards built directly are not added to okno.desky, so they take no part in
                    // the form's test.
                    Deska[] desky = { new GPIOm(okno, "R2", "Relé 2", "GPIOm", 50, false, funkce), new GPIOb(okno, "B2", "Výstupy 2", "GPIOb", 50, false, funkce) };
                    foreach (Deska deska in desky)
                    {
                        deska.createTab();
                        deska.showTab();
                        deska.refreshContent();
                        Assert.False(deska.preZK());
                        Assert.False(deska.loadZK(deska.saveZK()));
                    }
                }
                Assert.Contains("Akce před zkouškou není definována", Zarizeni.Log(okno));

                // opakovaný název funkce
                new GPIOm(okno, "R3", "Relé 3", "GPIOm", 50, false, "Airbag/A/A/_;Airbag/B/B/_");
                new GPIOb(okno, "B3", "Výstupy 3", "GPIOb", 50, false, "Airbag/A/A/_;Airbag/B/B/_");
                // The first "Airbag" entry is kept, and the repeated one is logged as bad
                // configuration under the board name in brackets.
                Assert.Contains("[Relé 3] Špatná konfigurace \"Airbag/B/B/_\"", Zarizeni.Log(okno));
                Assert.Contains("[Výstupy 3] Špatná konfigurace \"Airbag/B/B/_\"", Zarizeni.Log(okno));
            }
        }

        [Fact]
        public void TeplomerNacteTeplotuZapisePrumerAObnovaVyberePrumer()
        {
            using (var zarizeni = new Zarizeni())
            using (var okno = new HlavniOkno())
            {
                Deska teplomer = okno.desky.Find(d => d.id == "T1");
                var teplota = Zarizeni.Prvek<TextBox>(okno, "txtTep_T1");
                var prumer = Zarizeni.Prvek<ComboBox>(okno, "avgTepMeasure_T1");
                // Register T holds hundredths of a degree: -512 shows as -5.12, formatted with the
                // current culture like the expected value.
                zarizeni.Nastav("T1", "T", "-512");
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "btnReadTep_T1"));
                Assert.Equal((-5.12).ToString(), teplota.Text);

                // Selecting averaging item 2 writes 5 to register A, while A reading 9 selects the
                // 256-sample item, so item index and register value differ.
                prumer.SelectedIndex = 2;
                Assert.Equal("5", teplomer.sRead("A"));

                zarizeni.Nastav("T1", "A", "9");
                teplomer.refreshContent();
                Assert.Equal("256 vzorků ( 28  s)", prumer.Text);

                // Without a device, the temperature field shows "bez odpovědi" instead of a value.
                zarizeni.Dispose();
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "btnReadTep_T1"));
                Assert.Equal("bez odpovědi", teplota.Text);
            }
        }

        [Fact]
        public void MelvezaZmeriOdporVModuRAUkazeHodnotySJednotkami()
        {
            using (var zarizeni = new Zarizeni())
            using (var okno = new HlavniOkno())
            {
                Deska melveza = okno.desky.Find(d => d.id == "M1");
                // Raw 6000 and 500 give U 2.9296875 and I 1.2207031, so R is 600/250 = 2.4
                // exactly. Shown values are rounded to three decimals: 2.93, 1.221 and 4.995.
                zarizeni.Nastav("M1", "U", "6000");
                zarizeni.Nastav("M1", "I", "500");
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "btnMelvezaReadR_M1"));
                // U = 6000 * 2.5/512 / 10, I = 500 * 2.5/512 / (20 * 0.1), R = U / I, Vcc = 2.5 * 1023 / 512
                Assert.Equal(new[] { 2.93.ToString(), 1.221.ToString(), 2.4.ToString(), 4.995.ToString() },
                    new[] { 0, 1, 2, 3 }.Select(i => Zarizeni.Prvek<TextBox>(okno, "txtMelveza_ M1", i).Text));
                Assert.Equal(new[] { "[V]", "[A]", "[Ω]", "[V]" },
                    new[] { "labAibguU_M1", "labAibguI_M1", "labAibguR_M1", "labAibguVcc_M1" }.Select(n => Zarizeni.Prvek<Label>(okno, n).Text));
                // Reading R leaves the board in mode I.
                Assert.Equal("I", melveza.getMode());

                // bez napětí i proudu
                zarizeni.Nastav("M1", "U", "0");
                zarizeni.Nastav("M1", "I", "0");
                melveza.refreshContent();
                // Zero voltage and current show "Zkrat" in the resistance field instead of a
                // quotient.
                Assert.Equal("Zkrat", Zarizeni.Prvek<TextBox>(okno, "txtMelveza_ M1", 2).Text);

                // Register M set to D makes the measurement impossible: the failure is logged and
                // the first value field is cleared.
                zarizeni.Nastav("M1", "M", "D");
                Zarizeni.Klikni(Zarizeni.Prvek<Button>(okno, "btnMelvezaReadR_M1"));
                Assert.Contains("[Melveza] Nelze změřit", Zarizeni.Log(okno));
                Assert.Equal("", Zarizeni.Prvek<TextBox>(okno, "txtMelveza_ M1").Text);
            }
        }
    }
}
