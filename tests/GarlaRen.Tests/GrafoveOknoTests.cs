/*
 * Opens a GrafoveOkno on a synthetic 200-sample table at 50 kHz, so 0.02 ms per sample, with a
 * pulse on samples 60 to 159. It checks the automatic crop, the full and manual crop buttons, and
 * the saved images. Each test gets its own window and temporary folder, both removed in Dispose.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace GarlaRen.Tests
{
    // Okno grafu s pulsem 60..159 z 200 vzorků při 50 kHz
    public sealed class GrafoveOknoTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps repeated or parallel runs from sharing files.
        /// </summary>
        private readonly string slozka = Path.Combine(Path.GetTempPath(), "garlaren-graf-" + Guid.NewGuid().ToString("N"));
        private readonly GrafoveOkno okno;

        public GrafoveOknoTests()
        {
            Directory.CreateDirectory(slozka);
            var tabulka = new double[200, 2];
            for (int i = 60; i < 160; i++)
            {
                // Column 0 falls linearly from 20.0 at sample 60 to 10.1 at sample 159, and column
                // 1 is 1.5 across the pulse; every other sample stays 0.
                tabulka[i, 0] = 20.0 - (i - 60) * 0.1;
                tabulka[i, 1] = 1.5;
            }
            okno = new GrafoveOkno("M1", slozka, "Zkouška", 800, 500, tabulka, 50000);
            okno.Show();
        }

        public void Dispose()
        {
            okno.Dispose();
            Directory.Delete(slozka, true);
        }

        private T Prvek<T>(string jmeno) where T : Control
        {
            return Zarizeni.Prvek<T>(okno, jmeno);
        }

        [Fact]
        public void PriOtevreniUkazeAutomatickyOriznutyPuls()
        {
            // začátek 10 vzorků před pulsem, konec 20 vzorků za ním
            Assert.Equal(1.0m, Prvek<NumericUpDown>("numBeg").Value);
            // Begin is sample 50 × 0.02 ms = 1.0 and end is sample 179 × 0.02 ms = 3.58. That
            // covers samples 50..178, so 129 points, and point 10 is sample 60 at 20.0.
            Assert.Equal(3.58m, Prvek<NumericUpDown>("numEnd").Value);
            var graf = Prvek<Chart>("chrt");
            Assert.Equal(new[] { 129, 129 }, graf.Series.Select(s => s.Points.Count));
            Assert.Equal(20.0f, graf.Series[0].Points[10].Y);
            Assert.Equal("Zkouška - M1", graf.Titles[0].Text);
        }

        [Fact]
        public void CelyPrubehAOrezaniNaZvolenyUsek()
        {
            Zarizeni.Klikni(Prvek<Button>("btnAll"));
            var graf = Prvek<Chart>("chrt");
            Assert.Equal(200, graf.Series[1].Points.Count);
            Assert.Equal(0m, Prvek<NumericUpDown>("numBeg").Value);
            Assert.Equal(4m, Prvek<NumericUpDown>("numEnd").Value);

            // 2 to 3.5 ms covers samples 100..174, so 75 points: the first lies inside the pulse
            // (1.5) and the last after it (0).
            Prvek<NumericUpDown>("numBeg").Value = 2m;
            Prvek<NumericUpDown>("numEnd").Value = 3.5m;
            Zarizeni.Klikni(Prvek<Button>("btnCut"));
            Assert.Equal(75, graf.Series[1].Points.Count);
            Assert.Equal(1.5f, graf.Series[1].Points[0].Y);
            Assert.Equal(0f, graf.Series[1].Points[74].Y);
        }

        [Fact]
        public void UlozitZapisePngAEmfSCaramiAZavreOkno()
        {
            Zarizeni.Klikni(Prvek<Button>("btnSave"));
            Assert.Equal(DialogResult.OK, okno.DialogResult);
            Assert.True(File.Exists(Path.Combine(slozka, "M1.emf")));
            using (var obrazek = new Bitmap(Path.Combine(slozka, "M1.png")))
            {
                int modre = 0, oranzove = 0;
                for (int x = 0; x < obrazek.Width; x++)
                    for (int y = 0; y < obrazek.Height; y++)
                    {
                        Color c = obrazek.GetPixel(x, y);
                        if (c.ToArgb() == Color.Blue.ToArgb()) modre++;
                        if (c.ToArgb() == Color.Orange.ToArgb()) oranzove++;
                    }
                // More than 300 pixels of each colour show that both series were drawn into the
                // PNG.
                Assert.True(modre > 300 && oranzove > 300, modre + " modrých, " + oranzove + " oranžových");
            }
        }
    }
}
