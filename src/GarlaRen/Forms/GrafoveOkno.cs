/*
 * Shows a recorded two-column signal as a line chart against time in milliseconds, with column 0
 * plotted as voltage on the left axis and column 1 as current on the right axis. The constructor
 * stores the table and the sample rate and sets the millisecond ranges of the two boxes. On load
 * the chart area is built and autoCut plots the window found by findBeg and findEnd. The buttons
 * and boxes replot either the whole signal, the automatic window or a hand-chosen one, and each
 * replot writes its window back into the boxes while valChangeLock is set, so that their change
 * handlers do not start another replot. btnSave writes the chart as PNG and EMF and leaves a
 * status text in ranswer.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace GarlaRen
{
    public partial class GrafoveOkno : Form
    {
        private string dirToSave; //Adresář, do kterého bude uložen daný grafový pohled
        private string graphTitle; //Titulek grafu, je kombinací názvu zpracovávaného souboru a konkrétního nastavení (neovlivňuje ukládané jméno)
        private string uName; //Výstupní jméno souboru bez přípony
        private int kolik; //Počet prvků vektoru udaje
        private double[,] udaje; //Načtená data - analogicky jako v MelvezaSignal.inputDataTable
        /// <summary>
        /// Used as samples per second in every conversion between a sample index and milliseconds:
        /// ms = index * 1000 / srate.
        /// </summary>
        private int srate;
        /// <summary>
        /// Status text that stays readable after the window closes; Load sets the "closed without
        /// saving" text and btnSave overwrites it.
        /// </summary>
        public string ranswer = "";

        /// <summary>
        /// readedTable may be null, which leaves kolik at -1; both the plotting methods and the
        /// guards in the handlers then skip plotting.
        /// </summary>
        public GrafoveOkno(string unitName, string dirActZk, string zkTitle, int winW, int winH, double[,] readedTable, int samplerate)
        {
            InitializeComponent();

            //Nastavení plochy formuláře (a/nebo jeho velikosti)
            if (winW > 100 && winH > 100)
            {
                // Both sizes must exceed 100 pixels, otherwise the designer's 794 x 418 client
                // area is kept.
                this.ClientSize = new System.Drawing.Size(winW, winH);
            }
            //Zahrnutí argumentů předaných konstruktoru do políček třídy
            dirToSave = dirActZk;
            graphTitle = zkTitle;
            udaje = readedTable;
            srate = samplerate;
            if (zkTitle != null && unitName != null)
                this.Text = "Graf - " + zkTitle + " - " + unitName;
            uName = unitName;
            //Výpočet velikosti pole udaje
            kolik = -1;
            if (udaje != null)
                kolik = udaje.GetLength(0);
            //Nastavení max a min pro numBeg a numEnd
            valChangeLock = true;
            // The lock stays set while ranges and values are assigned, because each Value change
            // raises ValueChanged, and once numEnd rises above numBeg the handler would call
            // manCut before the chart area exists.
            numBeg.Minimum = 0;
            // Ranges are in milliseconds, and the start box stops one sample before the end box.
            // With 5000 samples at 1000 per second, numBeg runs up to 4999 ms and numEnd up to
            // 5000 ms, and numEnd starts at 5000 ms.
            numBeg.Maximum = (decimal)((kolik - 1) * 1000.0 / srate);
            numBeg.Value = 0;
            numBeg.DecimalPlaces = 2;
            numBeg.Increment = (decimal)0.1;
            numEnd.Minimum = 0;
            numEnd.Maximum = (decimal)(kolik * 1000.0 / srate);
            numEnd.Value = (decimal)(kolik * 1000.0 / srate);
            numEnd.DecimalPlaces = 2;
            numEnd.Increment = (decimal)0.1;
            valChangeLock = false;
        }

        #region OstatniFunkce
        //Funkce hledající odchylku od plata - která není větší než 10% rozsahu dat
        private double getTds()
        {
            int i; //Proměnné pro cykly
            //Najdi minimu a maximum
            double min = Double.MaxValue;
            // Double.MinValue is the most negative double, so the first sample always replaces
            // both starting values.
            double max = Double.MinValue;
            for (i = 0; i < kolik; i++)
            {
                if (udaje[i, 1] < min)
                    min = udaje[i, 1];
                if (udaje[i, 1] > max)
                    max = udaje[i, 1];
            }
            //Spočitej maximální hodnotu rozdíl mezi dvěma body signálu (10% rozsahu)
            double vyst = (max - min) / 10.0;
            // The tolerance is a tenth of the current column's full range. For example, values
            // between -2 and 8 give 1.0.
            return vyst;
        }

        //Hledej skutečný začátek signálu
        private int findBeg()
        {
            int i; //Proměnné pro cykly
            int vyst = 0; //Vracený výsledek
            // The buffer starts with the first 16 current samples. Each later sample that stays
            // within tolerance overwrites slot i % 16, so the mean follows the most recently
            // accepted samples.
            double[] begVal = new double[16]; //Polí pro začáteční hodnoty
            double Tds = getTds(); //Maximální odchylka mezi dvěma body signálu
            //Načti prvních 16 hodnot do pole begVal
            for (i = 0; i < 16 && i < kolik; i++)
            {
                begVal[i] = udaje[i, 1];
            }
            //Nyní hledej větší odchylku než je povolená a ihned přestaň
            for (i = 0; i < kolik; i++)
            {
                // The sum is always divided by 16. The first sample farther than Tds from that
                // mean ends the search, and the start is placed 10 samples earlier: a jump at
                // sample 250 gives 240.
                if (Math.Abs(udaje[i, 1] - (begVal.Sum()) / 16.0) > Tds)
                {
                    vyst = i - 10;
                    break;
                }
                else
                    begVal[i % 16] = udaje[i, 1];
            }
            //Ochrana při špatném nálezu
            if (vyst < 0)
                vyst = 0;
            // If no sample deviates, vyst stays 0 and the whole beginning is kept. A jump within
            // the first 10 samples is clamped to 0.
            return vyst;
        }

        //Hledej skutečný konec signálu
        private int findEnd()
        {
            int i; //Proměnné pro cykly
            int vyst = 0; //Vracený výsledek
            double[] endVal = new double[16]; //Polí pro koncové hodnoty
            double Tds = getTds(); //Maximální odchylka mezi dvěma body signálu
            //Načti posledních 16 hodnot do pole endVal
            for (i = 0; i < 16 && i < kolik; i++)
            {
                // Slot i gets the sample i + 1 places from the end, so slot 0 holds the last
                // sample.
                endVal[i] = udaje[kolik - (i + 1), 1];
            }
            //Nyní hledej větší odchylku než je povolená a ihned přestaň
            for (i = kolik - 1; i > 10; i--)
            {
                // The scan runs backwards and stops above index 10. The end is placed 20 samples
                // after the first deviating sample found from the end, so a jump at 4800 gives
                // 4820. The end is exclusive in the plotting loops.
                if (Math.Abs(udaje[i, 1] - (endVal.Sum()) / 16.0) > Tds)
                {
                    vyst = i + 20;
                    break;
                }
                else
                    endVal[i % 16] = udaje[i, 1];
            }
            //Ochrana při špatném nálezu
            if (vyst > kolik)
                vyst = kolik;
            // A result past kolik is clamped to kolik. If no sample deviates the result stays 0,
            // and autoCut's beg > end check then plots from 0 to kolik whenever findBeg returned a
            // positive start.
            return vyst;
        }

        //Ručně ořež data a hlavně zobraz graf s oříznutými daty
        private void manCut(int beg, int end)
        {
            // Every replot rebuilds both series from scratch. Clearing first keeps the names
            // "Napětí" and "Proud" unique in the collection.
            chrt.Series.Clear();
            //Přidej serie
            Series dataSer = new Series
            {
                Name = "Napětí",
                Font = new Font("Arial", 11),
                Color = Color.Blue,
                IsVisibleInLegend = true,
                IsXValueIndexed = true,
                ChartType = SeriesChartType.Line,
                BorderWidth = 3,
                XAxisType = AxisType.Primary,
                YAxisType = AxisType.Primary
            };
            //Přidávání serie s proudem
            Series dataSer2 = new Series
            {
                Name = "Proud",
                Font = new Font("Arial", 11),
                Color = Color.Orange,
                IsVisibleInLegend = true,
                IsXValueIndexed = true,
                ChartType = SeriesChartType.Line,
                BorderWidth = 3,
                XAxisType = AxisType.Primary,
                YAxisType = AxisType.Secondary
            };
            chrt.Series.Add(dataSer);
            chrt.Series.Add(dataSer2);
            // If the window fails this guard, both series stay empty and the boxes keep their
            // values.
            if (udaje != null && kolik > 0 && beg >= 0 && beg < end)
            {
                //Načti zbývající stovky dat do grafu
                for (int i = beg; i < end; i++)
                {
                    // X is the time in ms from the window start, so the plot always begins at 0.
                    // At 10000 samples per second, sample beg + 25 is drawn at 2.5 ms. Column 0
                    // feeds the voltage series on the primary Y axis and column 1 the current
                    // series on the secondary axis.
                    dataSer.Points.AddXY((i - beg) * 1000.0 / srate, udaje[i, 0]);
                    dataSer2.Points.AddXY((i - beg) * 1000.0 / srate, udaje[i, 1]);
                }
                // Writing the window back would otherwise raise ValueChanged and call manCut
                // again.
                valChangeLock = true;
                numBeg.Value = (decimal)(beg * 1000.0 / srate);
                numEnd.Value = (decimal)(end * 1000.0 / srate);
            }
            chrt.Invalidate();
            // The lock is released even when the guard skipped the box update.
            valChangeLock = false;
        }

        //Nekompromisně zobraz graf s neořezanými daty
        private void noCut() 
        {
            chrt.Series.Clear();
            //Přidej serie
            Series dataSer = new Series
            {
                Name = "Napětí",
                Font = new Font("Arial", 11),
                Color = Color.Blue,
                IsVisibleInLegend = true,
                IsXValueIndexed = true,
                ChartType = SeriesChartType.Line,
                BorderWidth = 3,
                XAxisType = AxisType.Primary,
                YAxisType = AxisType.Primary
            };
            //Přidávání serie s proudem
            Series dataSer2 = new Series
            {
                Name = "Proud",
                Font = new Font("Arial", 11),
                Color = Color.Orange,
                IsVisibleInLegend = true,
                IsXValueIndexed = true,
                ChartType = SeriesChartType.Line,
                BorderWidth = 3,
                XAxisType = AxisType.Primary,
                YAxisType = AxisType.Secondary
            };
            chrt.Series.Add(dataSer);
            chrt.Series.Add(dataSer2);
            if (udaje != null && kolik > 0)
            {
                int beg = 0;
                // end is exclusive, so every sample from 0 to kolik - 1 is plotted.
                int end = kolik;
                //Načti zbývající stovky dat do grafu
                for (int i = beg; i < end; i++)
                {
                    dataSer.Points.AddXY((i - beg) * 1000.0 / srate, udaje[i, 0]);
                    dataSer2.Points.AddXY((i - beg) * 1000.0 / srate, udaje[i, 1]);
                }
                valChangeLock = true;
                numBeg.Value = (decimal)(beg * 1000.0 / srate);
                // The boxes then show 0 and the full length, for example 5000 ms for 5000 samples
                // at 1000 per second.
                numEnd.Value = (decimal)(end * 1000.0 / srate);
            }
            chrt.Invalidate();
            valChangeLock = false;
        }

        //Automaticky ořež funkce v grafu
        private void autoCut()
        {
            chrt.Series.Clear();
            //Přidej serie
            Series dataSer = new Series
            {
                Name = "Napětí",
                Font = new Font("Arial", 11),
                Color = Color.Blue,
                IsVisibleInLegend = true,
                IsXValueIndexed = true,
                ChartType = SeriesChartType.Line,
                BorderWidth = 3,
                XAxisType = AxisType.Primary,
                YAxisType = AxisType.Primary
            };
            //Přidávání serie s proudem
            Series dataSer2 = new Series
            {
                Name = "Proud",
                Font = new Font("Arial", 11),
                Color = Color.Orange,
                IsVisibleInLegend = true,
                IsXValueIndexed = true,
                ChartType = SeriesChartType.Line,
                BorderWidth = 3,
                XAxisType = AxisType.Primary,
                YAxisType = AxisType.Secondary
            };
            chrt.Series.Add(dataSer);
            chrt.Series.Add(dataSer2);
            if (udaje != null && kolik > 0)
            {
                int beg = findBeg();
                int end = findEnd();
                // When the found start lies after the found end, for instance because findEnd
                // returned 0, the window becomes the stretch from the found end to the last
                // sample.
                if (beg > end)
                {
                    beg = end;
                    end = kolik;
                }
                //Načti zbývající stovky dat do grafu
                for (int i = beg; i < end; i++)
                {
                    dataSer.Points.AddXY((i - beg) * 1000.0 / srate, udaje[i, 0]);
                    dataSer2.Points.AddXY((i - beg) * 1000.0 / srate, udaje[i, 1]);
                }
                valChangeLock = true;
                numBeg.Value = (decimal)(beg * 1000.0 / srate);
                numEnd.Value = (decimal)(end * 1000.0 / srate);
            }
            chrt.Invalidate();
            valChangeLock = false;
        }
        #endregion

        #region PuvodniFunkce
        /// <summary>
        /// Removes the designer's series, chart area and titles, then builds area "Graf" with time
        /// on X, voltage on the left Y axis and current on the right Y2 axis. The series created
        /// later by autoCut, noCut and manCut use these axes through their Primary and Secondary
        /// settings.
        /// </summary>
        private void GrafoveOkno_Load(object sender, EventArgs e)
        {
            //Vyčisti chrt pro jistotu
            chrt.Series.Clear();
            chrt.ChartAreas.Clear();
            chrt.Titles.Clear();
            //Pokud je zadán titulek grafu... použij jej
            if (graphTitle != null && uName != null)
            {
                chrt.Titles.Clear();
                // The title joins the test title and the unit name; the file name used for saving
                // comes only from uName.
                chrt.Titles.Add(graphTitle + " - " + uName);
                chrt.Titles[0].Font = new Font("Arial", 12);
            }
            //Vytvoř a nastav graf
            ChartArea chrtAre = new ChartArea
            {
                Name = "Graf",
                BackColor = Color.WhiteSmoke,
                AxisX = new Axis
                {
                    Enabled = AxisEnabled.True,
                    IsLogarithmic = false,
                    TitleFont = new Font("Arial", 11),
                    LineColor = Color.Black,
                    MajorGrid = new Grid()
                    {
                        LineColor = Color.Gray,
                        LineWidth = 1,
                        LineDashStyle = ChartDashStyle.Dash
                    },
                    LineWidth = 1,
                    IntervalAutoMode = IntervalAutoMode.VariableCount,
                    Title = "Čas [ms]"
                },
                AxisY = new Axis
                {
                    Enabled = AxisEnabled.True,
                    IsLogarithmic = false,
                    TitleFont = new Font("Arial", 11),
                    IntervalAutoMode = IntervalAutoMode.VariableCount,
                    LineColor = Color.LightSeaGreen,
                    MajorGrid = new Grid()
                    {
                        LineColor = Color.LightSeaGreen,
                        LineWidth = 1,
                        LineDashStyle = ChartDashStyle.Dash
                    },
                    LineWidth = 1,
                    Title = "Napětí [V]",
                },
                AxisY2 = new Axis
                {
                    Enabled = AxisEnabled.True,
                    IsLogarithmic = false,
                    TitleFont = new Font("Arial", 11),
                    IntervalAutoMode = IntervalAutoMode.VariableCount,
                    LineColor = Color.MediumVioletRed,
                    MajorGrid = new Grid()
                    {
                        LineColor = Color.MediumVioletRed,
                        LineWidth = 1,
                        LineDashStyle = ChartDashStyle.Dash
                    },
                    LineWidth = 1,
                    Title = "Proud [A]"
                }
            };
            chrt.ChartAreas.Add(chrtAre); //Toto je nezbytné pro zobrazení
            autoCut();
            // This text remains in ranswer unless btnSave later records a success or an error.
            ranswer = "Okno uzavřeno bez uložení";
        }

        //Akce tlačítka pro uložení
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Nothing is saved and the window stays open if either the folder or the name is
            // missing.
            if (dirToSave != null && uName != null)
            {
                chrt.SaveImage(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png", ChartImageFormat.Png);
                chrt.SaveImage(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".emf", ChartImageFormat.Emf);
                // A save counts as successful only when the PNG exists and is larger than 100
                // bytes. The EMF written alongside it is not checked.
                if (System.IO.File.Exists(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png") && new System.IO.FileInfo(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png").Length > 100)
                {
                    //Ještě test velikosti souboru na velikost > 100 - kvůli pokusům při nemožnosti uložení pomocí SaveFileDialog
                    System.IO.FileInfo testSiz = new System.IO.FileInfo(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png");
                    if (testSiz.Length > 100)
                    {
                        ranswer = "Graf uložen do \"" + dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png\"";
                        // Setting DialogResult to OK before Close tells whoever opened the window
                        // that the image was stored.
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }
                }
                else
                {
                    // After a first failed check, both images are written once more and the PNG is
                    // checked again.
                    chrt.SaveImage(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png", ChartImageFormat.Png);
                    chrt.SaveImage(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".emf", ChartImageFormat.Emf);
                    if (System.IO.File.Exists(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png") && new System.IO.FileInfo(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png").Length > 100)
                    {
                        //Ještě test velikosti souboru na velikost > 100 - kvůli pokusům při nemožnosti uložení pomocí SaveFileDialog
                        System.IO.FileInfo testSiz = new System.IO.FileInfo(dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png");
                        if (testSiz.Length > 100)
                        {
                            ranswer = "Graf uložen do \"" + dirToSave + System.IO.Path.DirectorySeparatorChar + uName + ".png\"";
                            this.DialogResult = DialogResult.OK;
                            this.Close();
                        }
                    }
                    else
                    {
                        // A second failure closes the window with DialogResult.No and an error
                        // text in ranswer.
                        ranswer = "Chyba při ukládání grafu";
                        this.DialogResult = DialogResult.No;
                        this.Close();
                    }
                }
            }
        }
        #endregion

        #region VstupForm
        //Tlačítko automaticky ořež
        private void btnAutoCut_Click(object sender, EventArgs e)
        {
            autoCut();
        }

        //Tlačítko zobraz celý průběh
        private void btnAll_Click(object sender, EventArgs e)
        {
            noCut();
        }

        private void btnCut_Click(object sender, EventArgs e)
        {
            if (numBeg.Value >= 0 && numEnd.Value >= 0 && numEnd.Value > numBeg.Value)
            {
                // The boxes hold milliseconds, which are turned back into sample indices and
                // truncated. For example, 12.34 ms at 10000 samples per second gives index 123.
                int beg = (int)((double)numBeg.Value * srate / 1000.0);
                int end = (int)((double)numEnd.Value * srate / 1000.0);
                // A window ending past the data is ignored and the chart stays as it was.
                if (end <= kolik)
                {
                    manCut(beg, end);
                }
            }
        }

        //Upravil jsem čas na začátku
        private void numBeg_ValueChanged(object sender, EventArgs e)
        {
            // Skipped while the lock is set, so value writes from the constructor, manCut, noCut
            // and autoCut do not cause another replot. A user edit replots only when end lies
            // above start and within the data.
            if (!valChangeLock)
            {
                if (numBeg.Value >= 0 && numEnd.Value >= 0 && numEnd.Value > numBeg.Value)
                {
                    int beg = (int)((double)numBeg.Value * srate / 1000.0);
                    int end = (int)((double)numEnd.Value * srate / 1000.0);
                    if (end <= kolik)
                    {
                        manCut(beg, end);
                    }
                }
            }
        }

        //Upravil jsem čas na konci
        private void numEnd_ValueChanged(object sender, EventArgs e)
        {
            // Same conversion and checks as for the start box. Raising the end past the data
            // length leaves the chart unchanged.
            if (!valChangeLock)
            {
                if (numBeg.Value >= 0 && numEnd.Value >= 0 && numEnd.Value > numBeg.Value)
                {
                    int beg = (int)((double)numBeg.Value * srate / 1000.0);
                    int end = (int)((double)numEnd.Value * srate / 1000.0);
                    if (end <= kolik)
                    {
                        manCut(beg, end);
                    }
                }
            }
        }

        private void GrafoveOkno_FormClosing(object sender, FormClosingEventArgs e)
        {
        }
        #endregion
    }
}
