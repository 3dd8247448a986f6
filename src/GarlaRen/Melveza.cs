/*
 * Drives one measuring unit over a serial port as a Deska page: it parses its configuration
 * string, builds two groups of Windows Forms controls, checks the load resistance before a test
 * and downloads the captured voltage and current samples afterwards. The constructor calls
 * parseCmds first and returns before creating any control when that fails, so methods that touch
 * controls need badConfig to be false. A resistance check runs readR or preZK, then the
 * RESISTIVITY mode, then parseRlevels and calculateR, and the readed* fields carry the raw levels
 * and derived values between those steps. Captured data goes getCapturedLen, then loadTable, which
 * fills readedTable through calcU and calcI; saveCSV and drawGraph read that table afterwards. The
 * test hooks preZK, priZK, poZK and prrZK read or change the unit's mode, while loadZK and saveZK
 * move the selector settings to and from a one-line text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;

namespace GarlaRen
{
    /// <summary>
    /// Board-specific subclass of Deska; communication goes through inherited helpers such as
    /// sRead, sWRN, sLoad, isMode and setMode, and through parent.sport, while the overrides below
    /// are the hooks of the base class.
    /// </summary>
    public class Melveza : Deska
    {

        /// <summary>
        /// Controls of the manual group: labels, read-only text boxes and a button showing state,
        /// U, I, R and supply voltage, all placed at fixed pixel positions in the constructor.
        /// </summary>
        private Label labU;
        private Label labuU;
        private Label labI;
        private Label labuI;
        private Label labR;
        private Label labuR;
        private Label labVcc;
        private Label labuVcc;
        private Label labState;
        private TextBox txtU;
        private TextBox txtI;
        private TextBox txtR;
        private TextBox txtVcc;
        private TextBox txtState;
        private Button btnReadR;

        private GroupBox manCtrl;


        private Label labMinR;
        private Label labMaxR;
        private Label labTup;
        private Label labTdown;
        private Label labuMinR;
        private Label labuMaxR;
        private Label labuTup;
        private Label labuTdown;

        /// <summary>
        /// Test selectors: resistance limits in ohms and pulse times in milliseconds, while the
        /// configuration holds times in seconds, hence the factor 1000 wherever the two meet.
        /// </summary>
        private NumericUpDown selMinR;
        private NumericUpDown selMaxR;
        private NumericUpDown selTup;
        private NumericUpDown selTdown;
        private GroupBox zkG;


        
        private double ampU; //zesileni v prvnim a druhem stupni mereni U v jednotce
        private double divU; //delic napeti pred referencni vstup desky
        private double ampI; //zesileni mereni proudu v jednotce
        private double Vref; //nastavene referencni napeti
        private double meaR; //odpor mericiho rezistoru R
        private uint levels; // pocet uroveni

        private double minR; //odpor rezistoru nebo cca Inf nebo 0.0
        private double maxR;
        /// <summary>
        /// minT and maxT are in seconds; setTime checks both pulse times against them and the
        /// constructor scales them by 1000 for the millisecond selectors.
        /// </summary>
        private double minT;
        private double maxT;
        private double stepT; //kroky v s
        private string Tunits; //v jakych jednotkach je cas uvadem

        /// <summary>
        /// Properties from the Vlastnosti section; ADC_maxRate is the sample rate that turns a row
        /// number into seconds in saveCSV and is passed on to the graph window.
        /// </summary>
        private ushort ADC_resolution;
        private ushort ADC_channels;
        private uint ADC_minRate;
        private uint ADC_maxRate;
        private uint ADC_minSamples;
        private uint ADC_maxSamples;

        /// <summary>
        /// Maps a time-unit name to how many of that unit make one second, e.g. ms to 1000;
        /// parseCmds accepts only these keys as the Limity time unit.
        /// </summary>
        protected readonly Dictionary<String, double> unitst = new Dictionary<String, double> {
            { "s", 1.0 },
            { "ms", 1000.0 },
            { "us", 1000000.0 },
            { "ns", 1000000000.0 },
            { "ps", 1000000000000.0 },
        };

        /// <summary>
        /// Set when parseCmds fails; the constructor then returns before any control exists, so the
        /// owner has to check it before fillContent or any other UI call.
        /// </summary>
        public bool badConfig;


        /// <summary>
        /// Raw levels of voltage, current and reference stored by parseRlevels; calculateR turns
        /// them into readedU, readedI, readedR and readedVcc.
        /// </summary>
        private uint readedUlevel;
        private uint readedIlevel;
        private uint readedReflevel;
        private double readedU;
        private double readedI;
        private double readedR;
        private double readedVcc;
        /// <summary>
        /// Samples filled by loadTable, one row per sample: column 0 voltage in volts, column 1
        /// current in amperes; set to null by a load that found no data.
        /// </summary>
        public Double[,] readedTable;
        /// <summary>
        /// Per-row flag telling whether loadTable holds a checksum-verified value for that sample;
        /// it is kept across the bulk retries, so later passes only add to it.
        /// </summary>
        private bool[] readedSuccess;

        /// <summary>
        /// The values are one-letter command codes passed to sRead and sWRN; MODE, TIMEUP and
        /// TIMEDOWN use the same letter for reading and writing.
        /// </summary>
        private Dictionary<string, string> cmdsr = new Dictionary<string, string> { // prikazy ktere ctou veliciny z jendnoty
            { "VOLTAGE", "U" },
            { "CURRENT", "I" },
            { "REFERENCE", "R" },
            { "MODE", "M" },
            { "LENGTH", "L" },
            { "TIMEUP", "J" },
            { "TIMEDOWN", "K" }
        };
        private Dictionary<string, string> cmdsw = new Dictionary<string, string> { // prikazy ktere zapisuji
            { "MODE", "M" },
            { "TIMEUP", "J" },
            { "TIMEDOWN", "K" }
        };
        /// <summary>
        /// TABLE asks for the whole capture at once, SAMPLE for one row by its index, as used in
        /// loadTable.
        /// </summary>
        private Dictionary<string, string> cmdsl = new Dictionary<string, string> { // prikaz ktere nacitaji z jendnoty
            { "SAMPLE", "S" },
            { "TABLE", "T" }
        };

        /// <summary>
        /// Maps the mode letter returned by the MODE read to the status text shown in txtState;
        /// refreshCheckState shows any other reply as unknown.
        /// </summary>
        private readonly Dictionary<string, string> lstavy = new Dictionary<string, string> {
            { "I", "OK" },
            { "M", "Měření zkoušky" },
            { "R", "Měření odporu" },
            { "D", "Airbag změřen" },
            { "E", "Chyba" }
        };



        /// <summary>
        /// Parses the configuration before building controls because the selector ranges come from
        /// minR, maxR, minT, maxT and stepT; the controls are only created and placed here and are
        /// attached to the page later by fillContent.
        /// </summary>
        public Melveza(HlavniOkno parent, string id, string name, string type, int timeout, bool must, string funs)
            : base(parent, id, name, type, timeout, must) // konstruktor pro tuhle konkretni desku
        {
            

            badConfig = false;
            // On failure the object is left without controls and badConfig tells the caller.
            if (!parseCmds(funs))
            {
                loguj("Bez správné konfigurce nelze pokračovat!!!");
                badConfig = true;
                return;
            }



            manCtrl = new GroupBox();
            zkG = new GroupBox();


            txtState = new TextBox();
            txtState.Text = "";
            txtState.Name = "txtMelvezaState_ " + id;
            txtState.Top = 30;
            txtState.Left = 132;
            txtState.Width = 100;
            txtState.ReadOnly = true;
            txtState.BackColor = System.Drawing.SystemColors.Info;

            labState = new Label();
            labState.Text = "Stav:";
            labState.Name = "labMelvezaState_" + id;
            labState.Top = 32;
            labState.Left = 32;
            labState.Width = 86;

            labU = new Label();
            labU.Text = "Napětí:";
            labU.Name = "labMelvezaU_" + id;
            labU.Top = 64;
            labU.Left = 32;
            labU.Width = 86;

            labI = new Label();
            labI.Text = "Proud:";
            labI.Name = "labMelvezaI_" + id;
            labI.Top = 96;
            labI.Left = 32;
            labI.Width = 86;

            labR = new Label();
            labR.Text = "Odpor:";
            labR.Name = "labMelvezaR_" + id;
            labR.Top = 128;
            labR.Left = 32;
            labR.Width = 86;

            labVcc = new Label();
            labVcc.Text = "Napájení:";
            labVcc.Name = "labMelvezaVcc_" + id;
            labVcc.Top = 160;
            labVcc.Left = 32;
            labVcc.Width = 86;

            labuU = new Label();
            labuU.Text = "[V]";
            labuU.Name = "labAibguU_" + id;
            labuU.Top = 64;
            labuU.Left = 232;
            labuU.Width = 86;

            labuI = new Label();
            labuI.Text = "[A]";
            labuI.Name = "labAibguI_" + id;
            labuI.Top = 96;
            labuI.Left = 232;
            labuI.Width = 86;

            labuR = new Label();
            labuR.Text = "[Ω]";
            labuR.Name = "labAibguR_" + id;
            labuR.Top = 128;
            labuR.Left = 232;
            labuR.Width = 86;

            labuVcc = new Label();
            labuVcc.Text = "[V]";
            labuVcc.Name = "labAibguVcc_" + id;
            labuVcc.Top = 160;
            labuVcc.Left = 232;
            labuVcc.Width = 86;

            txtU = new TextBox();
            txtU.Text = "";
            txtU.Name = "txtMelveza_ " + id;
            txtU.Top = 62;
            txtU.Left = 132;
            txtU.Width = 100;
            txtU.ReadOnly = true;
            txtU.BackColor = System.Drawing.SystemColors.Info;

            txtI = new TextBox();
            txtI.Text = "";
            txtI.Name = "txtMelveza_ " + id;
            txtI.Top = 94;
            txtI.Left = 132;
            txtI.Width = 100;
            txtI.ReadOnly = true;
            txtI.BackColor = System.Drawing.SystemColors.Info;

            txtR = new TextBox();
            txtR.Text = "";
            txtR.Name = "txtMelveza_ " + id;
            txtR.Top = 126;
            txtR.Left = 132;
            txtR.Width = 100;
            txtR.ReadOnly = true;
            txtR.BackColor = System.Drawing.SystemColors.Info;

            txtVcc = new TextBox();
            txtVcc.Text = "";
            txtVcc.Name = "txtMelveza_ " + id;
            txtVcc.Top = 158;
            txtVcc.Left = 132;
            txtVcc.Width = 100;
            txtVcc.ReadOnly = true;
            txtVcc.BackColor = System.Drawing.SystemColors.Info;

            // The Click handler starts a manual resistance measurement through readR.
            btnReadR = new Button();
            btnReadR.Name = "btnMelvezaReadR_" + id;
            btnReadR.Text = "Zkotrolovat R";
            btnReadR.Top = 190;
            btnReadR.Left = 132;
            btnReadR.Width = 100;
            btnReadR.Tag = "R";
            btnReadR.Click += new System.EventHandler(MelvezaReadR_Click);



            // The manual group sits at the left of the page and zkG at the same top 360 px to the
            // right; both are 328 by 272 px.
            manCtrl.Name = "manCtrl_" + id;
            manCtrl.Text = "Manuální ovládání";
            manCtrl.Width = 328;
            manCtrl.Top = 24;
            manCtrl.Left = 16;
            manCtrl.Height = 272;

            labMinR = new Label();
            labMinR.Text = "Minimální odpor:";
            labMinR.Name = "labMelvezaMinR_" + id;
            labMinR.Top = 32;
            labMinR.Left = 32;
            labMinR.Width = 86;

            labMaxR = new Label();
            labMaxR.Text = "Maximální odpor:";
            labMaxR.Name = "labMelvezaMaxR_" + id;
            labMaxR.Top = 64;
            labMaxR.Left = 32;
            labMaxR.Width = 90;

            labTup = new Label();
            labTup.Text = "Čas odpálení:";
            labTup.Name = "labMelvezaTup_" + id;
            labTup.Top = 96;
            labTup.Left = 32;
            labTup.Width = 86;

            labTdown = new Label();
            labTdown.Text = "Konec pulsu:";
            labTdown.Name = "labMelvezaTdown_" + id;
            labTdown.Top = 128;
            labTdown.Left = 32;
            labTdown.Width = 86;

            labuMinR = new Label();
            labuMinR.Text = "[Ω]";
            labuMinR.Name = "labAibguMinR_" + id;
            labuMinR.Top = 32;
            labuMinR.Left = 232;
            labuMinR.Width = 86;

            labuMaxR = new Label();
            labuMaxR.Text = "[Ω]";
            labuMaxR.Name = "labAibguMaxR_" + id;
            labuMaxR.Top = 64;
            labuMaxR.Left = 232;
            labuMaxR.Width = 86;

            labuTup = new Label();
            labuTup.Text = "[ms]";
            labuTup.Name = "labAibguTup_" + id;
            labuTup.Top = 96;
            labuTup.Left = 232;
            labuTup.Width = 86;

            labuTdown = new Label();
            labuTdown.Text = "[ms]";
            labuTdown.Name = "labAibguTdown_" + id;
            labuTdown.Top = 128;
            labuTdown.Left = 232;
            labuTdown.Width = 86;


            // selMinR stops 0.1 Ω below maxR and selMaxR starts 0.1 Ω above minR, so neither
            // selector can reach the other's extreme bound.
            selMinR = new NumericUpDown();
            selMinR.Maximum = (decimal)(maxR-0.1);
            selMinR.Minimum = (decimal)minR;
            selMinR.Value = (decimal)minR;
            selMinR.Increment = (decimal)(0.1);
            selMinR.Name = "selMelvezaMinR_ " + id;
            selMinR.Top = 30;
            selMinR.Left = 132;
            selMinR.Width = 100;
            selMinR.DecimalPlaces = 1;
            // Attached only after Value is assigned: MelvezaRm_Change reads selMaxR, which is
            // still null here, so an earlier attach could throw on the initial assignment.
            selMinR.ValueChanged += new System.EventHandler(MelvezaRm_Change);

            selMaxR = new NumericUpDown();
            selMaxR.Maximum = (decimal)(maxR);
            selMaxR.Minimum = (decimal)(minR+0.1);
            selMaxR.Value = (decimal)(maxR);
            selMaxR.Increment = (decimal)(0.1);
            selMaxR.Name = "selMelvezaMaxR_ " + id;
            selMaxR.Top = 62;
            selMaxR.Left = 132;
            selMaxR.Width = 100;
            selMaxR.DecimalPlaces = 1;
            selMaxR.ValueChanged += new System.EventHandler(MelvezaRm_Change);

            selTup = new NumericUpDown();
            // Shown in milliseconds: for example minT 0.001 s, maxT 0.1 s and stepT 0.0005 s give
            // a 1 to 100 ms range in 0.5 ms steps.
            selTup.Maximum = (decimal)(maxT*1000.0);
            selTup.Minimum = (decimal)(minT*1000.0);
            selTup.Increment = (decimal)(stepT * 1000.0);
            selTup.Value = (decimal)(minT * 1000.0);
            selTup.Name = "selMelvezaTup_ " + id;
            selTup.Top = 94;
            selTup.Left = 132;
            selTup.Width = 100;
            selTup.DecimalPlaces = 2;
            // Attached after the initial Value for the same reason as selMinR: MelvezaTup_Change
            // reads selTdown, which does not exist yet.
            selTup.ValueChanged += new System.EventHandler(MelvezaTup_Change);

            selTdown = new NumericUpDown();
            selTdown.Maximum = (decimal)(maxT * 1000.0);
            selTdown.Minimum = (decimal)(minT * 1000.0);
            selTdown.Increment = (decimal)(stepT * 1000.0);
            // The pulse end starts 2 ms after the firing time, the same offset MelvezaTup_Change
            // keeps.
            selTdown.Value = selTup.Value + 2.0m;
            selTdown.Name = "selMelvezaTdown_ " + id;
            selTdown.Top = 126;
            selTdown.Left = 132;
            selTdown.Width = 100;
            selTdown.DecimalPlaces = 2;
            selTdown.ValueChanged += new System.EventHandler(MelvezaTup_Change);
            // Disabled so the user cannot edit it; MelvezaTup_Change derives it from selTup,
            // though loadZK also assigns it directly.
            selTdown.Enabled = false;


            zkG.Name = "zkG_" + id;
            zkG.Text = "Zkouška";
            zkG.Width = 328;
            zkG.Top = 24;
            zkG.Left = 360;
            zkG.Height = 272;
        }

        /// <summary>
        /// Reads the configuration: entries separated by ';', each with at least seven
        /// '/'-separated fields whose first field names the section, e.g.
        /// Kalibrace/10/2/20/1.2/0.1/1024. Shorter entries are skipped without a message, an
        /// unknown section name is only logged, and any unparsable value is logged and returns
        /// false at once. Returns true only after at least three recognised sections; a repeated
        /// section counts again and overwrites the earlier values.
        /// </summary>
        private bool parseCmds(string funs)
        {
            if (funs == null) return false;
            ushort no = 0;
            try
            {
                string[] funvals = funs.Split(';');
                foreach (string funline in funvals)
                {
                    string[] funitem;
                    try
                    {
                        funitem = funline.Split('/');
                        // Split never returns null, so this only filters short entries such as the
                        // empty piece after a trailing ';'.
                        if (funitem != null && funitem.Count() >= 7)
                        {
                            if (funitem[0].Length > 0)
                            {
                                if (funitem[0] == "Kalibrace")
                                {
                                    try
                                    {
                                        // AllowDecimalPoint alone rejects signs, exponents,
                                        // thousands separators and surrounding spaces, so -1, 1e3
                                        // or a padded value fail; InvariantInfo makes '.' the
                                        // decimal mark whatever the system culture.
                                        ampU = double.Parse(funitem[1], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        ampU = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[1] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        divU = double.Parse(funitem[2], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        divU = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[2] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        ampI = double.Parse(funitem[3], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        ampI = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[3] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        Vref = double.Parse(funitem[4], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        Vref = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[4] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        meaR = double.Parse(funitem[5], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        meaR = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[5] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        // Integer fields use the default parse of the current
                                        // culture; values that do not fit the unsigned type fail
                                        // and end parsing.
                                        levels = uint.Parse(funitem[6]);
                                    }
                                    catch
                                    {
                                        levels = 0;
                                        loguj("Špatná konfigurace \"" + funitem[6] + "\"");
                                        return false;
                                    }
                                    no++;
                                }
                                else if (funitem[0] == "Limity")
                                {
                                    try
                                    {
                                        minR = double.Parse(funitem[1], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        minR = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[1] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        maxR = double.Parse(funitem[2], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        maxR = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[2] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        minT = double.Parse(funitem[3], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        minT = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[3] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        maxT = double.Parse(funitem[4], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        maxT = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[4] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        stepT = double.Parse(funitem[5], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                    catch
                                    {
                                        stepT = 0.0;
                                        loguj("Špatná konfigurace \"" + funitem[5] + "\"");
                                        return false;
                                    }
                                    // The last Limity field has to be one of the unitst keys, e.g.
                                    // ms; anything else ends parsing with false.
                                    if (unitst.Keys.Contains(funitem[6]))
                                    {
                                        Tunits = funitem[6];
                                    }
                                    else
                                    {
                                        loguj("Špatná konfigurace \"" + funitem[6] + "\"");
                                        return false;
                                    }

                                    no++;
                                }
                                else if (funitem[0] == "Vlastnosti")
                                {
                                    try
                                    {
                                        // Vlastnosti keeps its own field order: 1 resolution, 2
                                        // channels, 3 and 4 minimum and maximum sample count, 5
                                        // and 6 minimum and maximum rate; the rates are parsed
                                        // before the sample counts.
                                        ADC_resolution = ushort.Parse(funitem[1]);
                                    }
                                    catch
                                    {
                                        ADC_resolution = 0;
                                        loguj("Špatná konfigurace \"" + funitem[1] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        ADC_channels = ushort.Parse(funitem[2]);
                                    }
                                    catch
                                    {
                                        ADC_channels = 0;
                                        loguj("Špatná konfigurace \"" + funitem[2] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        ADC_minRate = uint.Parse(funitem[5]);
                                    }
                                    catch
                                    {
                                        ADC_minRate = 0;
                                        loguj("Špatná konfigurace \"" + funitem[5] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        ADC_maxRate = uint.Parse(funitem[6]);
                                    }
                                    catch
                                    {
                                        ADC_maxRate = 0;
                                        loguj("Špatná konfigurace \"" + funitem[6] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        ADC_minSamples = uint.Parse(funitem[3]);
                                    }
                                    catch
                                    {
                                        ADC_minSamples = 0;
                                        loguj("Špatná konfigurace \"" + funitem[3] + "\"");
                                        return false;
                                    }
                                    try
                                    {
                                        ADC_maxSamples = uint.Parse(funitem[4]);
                                    }
                                    catch
                                    {
                                        ADC_maxSamples = 0;
                                        loguj("Špatná konfigurace \"" + funitem[4] + "\"");
                                        return false;
                                    }
                                    no++;
                                }
                                else
                                {
                                    // Parsing goes on with the next entry, and this entry does not
                                    // count towards the three sections required.
                                    loguj("Špatně definovaná konfigurace \"" + funitem[0] + "\"");
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            // Also reached when an exception skipped the rest of the string, so the sections
            // parsed before it still decide the result.
            if (no < 3)
            {
                loguj("Špatná konfigurace");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The cast is direct, so only a null sender is filtered out here; any Button click runs
        /// readR, which sleeps about three seconds on the calling thread.
        /// </summary>
        public void MelvezaReadR_Click(object sender, EventArgs e)
        {
            Button senderButton = (Button)sender;

            if (senderButton != null)
            {
                readR();
            }
        }


        /// <summary>
        /// Shared by selTup and selTdown. Example with a 100 ms maximum: choosing 99 ms moves the
        /// firing time back to 98 ms and the end to 100 ms. Changing Value inside the handler
        /// raises ValueChanged again, but the second pass computes the same values, so it settles.
        /// </summary>
        public void MelvezaTup_Change(object sender, EventArgs e)
        {
            if (selTup.Value + 2.0m > selTdown.Maximum) selTup.Value = selTdown.Maximum - 2.0m;//kdyz by se konec pulsu nevesel do maxima, odpal se posune o 2 ms pred maximum
            selTdown.Value = selTup.Value + 2.0m; // konec je nastaven 2 ms od zacatku
        }

        /// <summary>
        /// Keeps at least 0.5 Ω between the limits, first by raising the maximum and, only if that
        /// would leave selMaxR's range, by lowering the minimum. Example: min 2.0 and max 2.3 give
        /// a gap of 0.3, so max becomes 2.5 when its Maximum is above 2.5; the test is strict, so a
        /// Maximum of exactly 2.5 falls to lowering the minimum, and when neither bound has room
        /// nothing changes.
        /// </summary>
        public void MelvezaRm_Change(object sender, EventArgs e)
        {
            if (selMaxR.Value - selMinR.Value <= 0.5m) // kdyz je rozdil mezi minimal a maximalni hodnotou mensi nez 0.5 Ohm, tak pokusi se posunout obe hodnoty do stran aby se udrzel rozdil 0.5 Ohm
            {
                if(selMaxR.Maximum > selMinR.Value + 0.5m)
                {
                    selMaxR.Value = selMinR.Value + 0.5m;
                }
                else if(selMinR.Minimum < selMaxR.Value - 0.5m)
                {
                    selMinR.Value = selMaxR.Value - 0.5m;
                }
            }
        }

        /// <summary>
        /// Takes both times in seconds, checks that each lies in minT..maxT inclusive, converts
        /// them to counts of stepT and writes them with sWRN, trying each write twice at most. The
        /// cast truncates, so a quotient of 12.7 steps becomes 12, and no order between up and down
        /// is checked here. Returns false on a range error or a write that fails twice; TIMEDOWN is
        /// not attempted once TIMEUP has failed.
        /// </summary>
        public bool setTime(double time_up, double time_down)
        {
            if ((minT <= time_up) && (time_up <= maxT) && (minT <= time_down) && (time_down <= maxT))
            {
                uint countsUp = (uint)(time_up / stepT);
                uint countsDown = (uint)(time_down / stepT);
                if (!sWRN(cmdsw["TIMEUP"], cmdsr["TIMEUP"], countsUp))//pokud by se zapis/cteni nepovedlo, zkusit znovu
                {
                    if (!sWRN(cmdsw["TIMEUP"], cmdsr["TIMEUP"], countsUp))
                    {
                        return false;
                    }
                }
                if (!sWRN(cmdsw["TIMEDOWN"], cmdsr["TIMEDOWN"], countsDown))
                {
                    if (!sWRN(cmdsw["TIMEDOWN"], cmdsr["TIMEDOWN"], countsDown))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Asks for the captured sample count with the LENGTH read; 0 comes back both for a real
        /// zero and for a missing or non-numeric reply, so callers treat 0 as no data and retry
        /// where they need to.
        /// </summary>
        public uint getCapturedLen()
        {
            string readCmd = null;
            uint capturedLen = 0;

            readCmd = sRead(cmdsr["LENGTH"]);
            if (readCmd != null)
            {
                try
                {
                    capturedLen = uint.Parse(readCmd);
                }
                catch
                {
                    capturedLen = 0;
                }
            }
            return capturedLen;
        }

        /// <summary>
        /// Converts a raw voltage level to volts with the reference level of the same sample:
        /// Vref/hodRef is volts per level and divU scales back through the divider. Example: Vref
        /// 1.2, hodRef 300, hodU 500 and divU 0.5 give 500 × 0.004 / 0.5 = 4.0 V. A zero on either
        /// input gives 0.0 instead of a division by zero.
        /// </summary>
        private double calcU(UInt16 hodU, UInt16 hodRef)
        {
            if (hodRef > 0 && hodU > 0)
                return (hodU * (Vref / hodRef)) / divU;
            else 
                return 0.0;
        }

        /// <summary>
        /// Same level scaling as calcU, then divides by the current gain times the measuring
        /// resistor meaR, Ohm's law on the amplified resistor voltage. Example: 0.004 V per level,
        /// hodI 250, ampI 20 and meaR 0.1 give 1.0 / 2.0 = 0.5 A.
        /// </summary>
        private double calcI(UInt16 hodI, UInt16 hodRef)
        {
            if (hodRef > 0 && hodI > 0)
                return (hodI * (Vref / hodRef)) / (ampI*meaR);
            else
                return 0.0;
        }

        /// <summary>
        /// The reference level gives the supply: with Vref 1.2 V, levels 1024 and readedReflevel
        /// 300, readedVcc = 1.2 × 1023 / 300 = 4.092 V and uPerLevel = 0.004 V. Voltage levels
        /// below 40 and current levels below 7 count as zero, which picks one of four results: both
        /// low gives NaN, low voltage only 0 Ω, low current only +∞, otherwise R = U / I. Without a
        /// reference reading every value is set to 0.
        /// </summary>
        private void calculateR()
        {
            if (readedReflevel > 0)
            {
                readedVcc = (Vref * (levels - 1)) / readedReflevel;

                double uPerLevel = readedVcc / (levels-1);

                if (readedUlevel < 40)
                {
                    readedU = 0.0;
                    if (readedIlevel < 7)
                    {
                        readedR = double.NaN; //otevreny okruh
                        readedI = 0.0;
                    }
                    else
                    {
                        readedR = 0;
                        readedI = (readedIlevel * uPerLevel) / (ampI * meaR);
                    }
                }
                else if (readedIlevel < 7)
                {
                    readedI = 0.0;
                    readedR = double.PositiveInfinity;
                    readedU = readedUlevel * uPerLevel / ampU;
                }
                else
                {
                    readedU = readedUlevel * uPerLevel / ampU;
                    readedI = (readedIlevel * uPerLevel) / (ampI * meaR);
                    readedR = readedU / readedI;
                }
            }
            else
            {
                readedU = 0.0;
                readedI = 0.0;
                readedR = 0.0;
                readedVcc = 0.0;
            }
        }

        /// <summary>
        /// Reads voltage, current and reference levels in that order and stops at the first missing
        /// or non-numeric reply; levels already read keep their new values, and the failing one is
        /// set to 0 only when its reply was non-numeric. Returns true only when all three were
        /// parsed, which is what calculateR needs.
        /// </summary>
        public bool parseRlevels()
        {
            string readCmd = null;

            readCmd = sRead(cmdsr["VOLTAGE"]);
            if (readCmd == null)
                return false;
            else
            {
                try
                {
                    readedUlevel = uint.Parse(readCmd);
                }
                catch
                {
                    readedUlevel = 0;
                    return false;
                }
                readCmd = sRead(cmdsr["CURRENT"]);
                if (readCmd == null)
                    return false;
                else
                {
                    try
                    {
                        readedIlevel = uint.Parse(readCmd);
                    }
                    catch
                    {
                        readedIlevel = 0;
                        return false;
                    }

                    readCmd = sRead(cmdsr["REFERENCE"]);
                    if (readCmd == null)
                        return false;
                    else
                    {
                        try
                        {
                            readedReflevel = uint.Parse(readCmd);
                        }
                        catch
                        {
                            readedReflevel = 0;
                            return false;
                        }
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// On success the values are written with a unit chosen by magnitude; on failure it logs,
        /// clears the four boxes and gives them the default colour, so no stale reading stays
        /// visible.
        /// </summary>
        public void refreshTxtUIR()
        {
            if (parseRlevels() || parseRlevels()) // kdyz se nepodari cist hodnoty, tak to zkusi podruhe.
            {
                calculateR();
                // Values under 1 are shown in milli-units with one decimal, e.g. 0.0456 V as 45.6
                // mV; larger ones with three decimals in the base unit.
                if (readedU < 1.0)
                {
                    txtU.Text = Math.Round(readedU * 1000.0, 1).ToString();
                    labuU.Text = "[mV]";
                }
                else
                {
                    txtU.Text = Math.Round(readedU, 3).ToString();
                    labuU.Text = "[V]";
                }
                if (readedI < 1.0)
                {
                    txtI.Text = Math.Round(readedI * 1000.0, 1).ToString();
                    labuI.Text = "[mA]";
                }
                else
                {
                    txtI.Text = Math.Round(readedI, 3).ToString();
                    labuI.Text = "[A]";
                }
                // NaN has to be tested first because every comparison with NaN is false; it and
                // anything under 0.1 Ω are shown as a short, and +∞ fails this test and reaches
                // its own branch. Megaohms are tested before kiloohms, so 2 500 000 Ω shows 2.5
                // MΩ, 2 500 Ω shows 2.5 kΩ and 0.25 Ω shows 250 mΩ.
                if (double.IsNaN(readedR) || readedR < 0.1)
                {
                    txtR.Text = "Zkrat";
                    labuR.Text = "";
                }
                else if (readedR == double.PositiveInfinity)
                {
                    txtR.Text = "Otevřený";
                    labuR.Text = "";
                }
                else if (readedR < 1.0)
                {
                    txtR.Text = Math.Round(readedR * 1000.0, 1).ToString();
                    labuR.Text = "[mΩ]";
                }
                else if (readedR > (1000.0 * 1000.0))
                {
                    txtR.Text = Math.Round(readedR / (1000.0 * 1000.0), 1).ToString();
                    labuR.Text = "[MΩ]";
                }
                else if (readedR > 1000.0)
                {
                    txtR.Text = Math.Round(readedR / 1000.0, 1).ToString();
                    labuR.Text = "[kΩ]";
                }
                else
                {
                    txtR.Text = Math.Round(readedR, 3).ToString();
                    labuR.Text = "[Ω]";
                }
                // The supply voltage is always shown in volts with three decimals.
                txtVcc.Text = Math.Round(readedVcc, 3).ToString();
                labuVcc.Text = "[V]";

                // Restores the Info colour after an earlier failed read greyed the boxes.
                txtU.BackColor = System.Drawing.SystemColors.Info;
                txtI.BackColor = System.Drawing.SystemColors.Info;
                txtR.BackColor = System.Drawing.SystemColors.Info;
                txtVcc.BackColor = System.Drawing.SystemColors.Info;
            }
            else
            {
                loguj("Nepodařilo se získat hodnoty měření R");

                txtU.Text = "";
                txtI.Text = "";
                txtR.Text = "";
                txtVcc.Text = "";

                txtU.BackColor = Control.DefaultBackColor;
                txtI.BackColor = Control.DefaultBackColor;
                txtR.BackColor = Control.DefaultBackColor;
                txtVcc.BackColor = Control.DefaultBackColor;
            }
        }

        /// <summary>
        /// Manual resistance check, only from IDLE: switches to RESISTIVITY, waits 1 s, confirms
        /// the mode by comparing getMode() with the mode code, waits 2 s more and then refreshes
        /// the boxes. Both sleeps run on the calling thread. In any other mode it logs and clears
        /// the boxes the same way a failed refresh does.
        /// </summary>
        public void readR()
        {
            if (isMode("IDLE"))
            {
                setMode("RESISTIVITY");

                txtState.Text = "měření";


                System.Threading.Thread.Sleep(1000);

                if (getMode() == modes["RESISTIVITY"])
                {
                    txtState.Text = lstavy["R"];

                    System.Threading.Thread.Sleep(2000);

                    refreshTxtUIR();
                }
                else
                {
                    txtState.Text = "";
                    loguj("Nepodařilo se změřit R");
                }
            }
            else
            {
                loguj("Nelze změřit");

                txtU.Text = "";
                txtI.Text = "";
                txtR.Text = "";
                txtVcc.Text = "";

                txtU.BackColor = Control.DefaultBackColor;
                txtI.BackColor = Control.DefaultBackColor;
                txtR.BackColor = Control.DefaultBackColor;
                txtVcc.BackColor = Control.DefaultBackColor;
            }
        }

        /// <summary>
        /// Checksum of the sample lines: the sum of the UTF-16 code units of the text held in 16
        /// bits, so in the default unchecked context it wraps modulo 65536. Example: the text
        /// 1,2,3,4, sums 49 + 50 + 51 + 52 plus four commas of 44, giving 378.
        /// </summary>
        private UInt16 getCRC(string txt)
        {
            char[] arr = txt.ToCharArray();
            UInt16 crc = 0;
            if (arr != null)
            {
                foreach (char ch in arr )
                {
                    crc += ch;
                }
            }
            return crc;
        }

        /// <summary>
        /// Writes the loaded samples to name.csv inside dirActZk, overwriting any existing file,
        /// and returns false on a rejected argument, a bad sample count or an I/O error; the file
        /// is opened only after the count check has passed.
        /// </summary>
        public override bool saveCSV(string dirActZk, string zkTitle, string csvSep)
        {
            StreamWriter writer = null;
            Int32 row;

            uint returnedSamples;

            string ffile = dirActZk + Path.DirectorySeparatorChar + name + ".csv";

            if (dirActZk == null)
                return false;
            if (dirActZk.Length < 1)
                return false;
            if (csvSep == null)
                return false;
            if (csvSep.Length < 1)
                return false;
            if (ADC_maxRate < 1)
                return false;

            returnedSamples = getCapturedLen();
            // LENGTH is asked up to three times while it reads 0, since getCapturedLen also
            // returns 0 when a reply is lost.
            if (returnedSamples<1)
                returnedSamples = getCapturedLen();
            if (returnedSamples < 1)
                returnedSamples = getCapturedLen();

            try
            {
                // The row count is clipped to the rows of readedTable, so loadTable has to have
                // run; with no table GetLength throws and the catch returns false.
                if (readedTable.GetLength(0) < returnedSamples)
                    returnedSamples = (uint)readedTable.GetLength(0);
                if (returnedSamples < 1)
                {
                    return false;
                }
            }
            catch
            {
                loguj("Špatný počet výsledků");
                return false;
            }

            try
            {
                writer = new StreamWriter(ffile, false , System.Text.Encoding.UTF8); // vytvori soubor pro csv, ktery je pro zapis a je prepsatelny
            }
            catch(Exception e)
            {
                loguj("Nelze uložit výsledek (" + e.Message + ")");
                return false;
            }
            try
            {
                // The sep= line names the separator for spreadsheet programs; a title line follows
                // (current date and time when no title is given), then a header, then one row per
                // sample, each ending with a separator.
                writer.WriteLine("sep=" + csvSep);
                if (zkTitle == null || zkTitle.Length < 1)
                    writer.WriteLine("Zkouška " + DateTime.Now.ToString("dd. MM. yyyy HH:mm") + csvSep);
                else
                    writer.WriteLine("Zkouška " + zkTitle + csvSep);
                writer.WriteLine("Čas [s]" + csvSep + "Napětí [V]" + csvSep + "Proud [A]" + csvSep);
                for (row = 0; row < returnedSamples; row++)
                {
                    // Time is the row divided by ADC_maxRate: at 10000 samples per second row 25
                    // is 0.0025 s. Numbers are formatted with the current culture, so the decimal
                    // mark follows the system settings.
                    writer.WriteLine(((double)row / (double)ADC_maxRate).ToString()+ csvSep +
                        readedTable[row, 0].ToString() + csvSep +
                        readedTable[row, 1].ToString() + csvSep);
                }
                writer.Close();
            }
            catch(Exception e)
            {
                loguj("Nelze zapsat výsledek (" + e.Message + ")");
                // Closing is wrapped on its own so an exception there does not escape after the
                // error has been logged.
                try { writer.Close(); } catch { }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads the capture into readedTable and returns true only when every sample has a
        /// checksum-verified value. It first asks for the whole table up to three times, then
        /// requests each still-missing sample one by one with SAMPLE, and fails if any row is still
        /// missing. Each line reads index,U,I,ref,crc, where crc is getCRC of the first four fields
        /// each followed by a comma, and the index inside the line, not its position, decides the
        /// row.
        /// </summary>
        public bool loadTable()
        {
            uint i;
            uint returnedSamples;

            returnedSamples = getCapturedLen();
            string auxline = null;
            int ret1, cnt1, xrep;
            UInt16 noerr;

            // 30 characters per sample are allowed for the whole reply; anything beyond that is
            // not read into the buffer.
            char[] recbuff = new char[returnedSamples*30];


            // A nonzero length and a found port are both required; otherwise the table is cleared
            // and false is returned.
            if (returnedSamples > 0 && parent.portFound)
                {
                    // A fresh table on every call, so rows of an earlier capture never mix with
                    // this one.
                    readedTable = new Double[returnedSamples, 2];
                    readedSuccess = new bool[returnedSamples];
                    string[] pieces = new string[returnedSamples];

                    for (i = 0; i < returnedSamples; i++)
                    {
                        readedSuccess[i] = false;
                    }

                    noerr = 0;
                    // Up to three bulk passes; a pass is accepted when it scored fewer than 10
                    // error points, 1 per bad line plus 10 when fewer lines than 99 % of the
                    // samples arrived, e.g. fewer than 990 for 1000 samples.
                    for (xrep = 0; xrep < 3; xrep++)
                    {
                        ret1 = 10;
                        cnt1 = 0;
                        // Clearing both port buffers and pausing 100 ms drops what is left of an
                        // earlier reply before the TABLE command is sent.
                        parent.sport.DiscardInBuffer();
                        parent.sport.DiscardOutBuffer();
                        System.Threading.Thread.Sleep(100);
                        sLoad(cmdsl["TABLE"]); // prikaz pro cteni veleicin
                        // The loop also ends when Read returns 0.
                        while (ret1 > 0) // zkus cist znaky do bufferu tak dlouho, dokud neprijde timeout chyba
                        {
                            try
                            {
                                ret1 = parent.sport.Read(recbuff, cnt1, (30 * (int)returnedSamples) - cnt1);
                            }
                            catch
                            {
                                break;
                            }
                            cnt1 += ret1;
                        }
                        // The whole buffer is converted, so the unfilled zero characters after
                        // cnt1 stay in the last piece.
                        auxline = new String(recbuff); // nacti retezec z bufferu
                        pieces = auxline.Split('\n'); 
                        if (pieces.Count() < ((99 * returnedSamples) / 100))
                            noerr+=10;
                        // Only the first returnedSamples pieces are examined; each good line is
                        // stored at the index it carries.
                        for (i = 0; i < returnedSamples && i < pieces.Count(); i++) //projede to vsechny radky
                        {
                            if (pieces[i] != null) 
                            {
                                string[] lines2split = pieces[i].Split(',');
                                UInt16 ii = 0;
                                UInt16 iu = 0;
                                UInt16 ir = 0;
                                UInt16 ic = 0;
                                UInt16 crc = 0;
                                bool firstpart = true;
                                try
                                {
                                    // A line with fewer than five fields throws here and is
                                    // counted as an error through firstpart; the short-circuit
                                    // below keeps getCRC from reaching the missing fields.
                                    crc = UInt16.Parse(lines2split[4]);
                                }
                                catch
                                {
                                    firstpart = false;
                                }
                                try
                                {
                                    ii = UInt16.Parse(lines2split[0]); // cislo vzorku
                                }
                                catch
                                {
                                    firstpart = false;
                                }

                                if (firstpart && crc == getCRC(lines2split[0] + "," + lines2split[1] + "," + lines2split[2] + "," + lines2split[3] + ","))
                                {
                                    // An index at or above returnedSamples is dropped without
                                    // adding to noerr.
                                    if (ii < returnedSamples && ii >= 0)
                                    {
                                        readedSuccess[ii] = true;
                                        try // ted to pjde radku po radku a vsechny vzorky zkontroluje
                                        {
                                            iu = UInt16.Parse(lines2split[1]);
                                        }
                                        catch
                                        {
                                            readedSuccess[ii] = false;
                                        }
                                        try
                                        {
                                            ir = UInt16.Parse(lines2split[2]);
                                        }
                                        catch
                                        {
                                            readedSuccess[ii] = false;
                                        }
                                        try
                                        {
                                            ic = UInt16.Parse(lines2split[3]);
                                        }
                                        catch
                                        {
                                            readedSuccess[ii] = false;
                                        }
                                        if (readedSuccess[ii])
                                        {
                                            // Field 1 is the voltage level, field 2 the current
                                            // level and field 3 the reference level used by both
                                            // conversions.
                                            readedTable[ii, 0] = calcU(iu, ic);
                                            readedTable[ii, 1] = calcI(ir, ic);
                                        }
                                        else
                                        {
                                            noerr++;
                                        }
                                    }
                                }
                                else
                                {
                                    noerr++;
                                }
                            }
                        }

                        // Success flags survive a retry, so a row filled in an earlier pass stays
                        // filled even if the next pass loses it, and a row received again is
                        // overwritten.
                        if (noerr < 10)
                            break;
                        else
                            noerr = 0;
                    }
                    for (i = 0; i < returnedSamples; i++)//pokud deska neposlala vsechny vzorky, chybejici se nactou po jednom
                    {
                        if (!readedSuccess[i])
                        { 
                                try
                                {
                                    // Each missing row is requested with SAMPLE and its index and
                                    // one line is read back; a read exception, such as a timeout,
                                    // leaves that row missing.
                                    sLoad(cmdsl["SAMPLE"], i);
                                    auxline = parent.sport.ReadLine();
                                    if (auxline != null)
                                    {
                                        string[] lines2split = auxline.Split(',');
                                        // Here exactly five fields are required, while the bulk
                                        // pass also accepts lines with more.
                                        if (lines2split != null && lines2split.Count() == 5)
                                        {
                                            UInt16 ii = 0;
                                            UInt16 iu = 0;
                                            UInt16 ir = 0;
                                            UInt16 ic = 0;
                                            UInt16 crc = 0;
                                            // Success starts true and every failed parse clears
                                            // it, so the checksum test below runs only when index
                                            // and checksum both parsed.
                                            readedSuccess[i] = true;
                                            try
                                            {
                                                crc = UInt16.Parse(lines2split[4]);
                                            }
                                            catch
                                            {
                                                readedSuccess[i] = false;
                                            }
                                            try
                                            {
                                                ii = UInt16.Parse(lines2split[0]);
                                            }
                                            catch
                                            {
                                                readedSuccess[i] = false;
                                            }

                                            if (readedSuccess[i] && crc == getCRC(lines2split[0] + "," + lines2split[1] + "," + lines2split[2] + "," + lines2split[3] + ","))
                                            {
                                                if (ii > i && ii < returnedSamples) //pouzije se cislo vzorku z radku aby se jednoznacne urcilo do ktereho sloupce ma zapsat vysledek.
                                                {
                                                    readedSuccess[i] = false;
                                                    readedSuccess[ii] = true;
                                                }
                                                // An index equal to i fills the requested row; a
                                                // larger one fills row ii while row i stays marked
                                                // missing; a smaller one only marks row i missing.
                                                if (ii >= i && ii < returnedSamples)
                                                {
                                                    try
                                                    {
                                                        iu = UInt16.Parse(lines2split[1]);
                                                    }
                                                    catch
                                                    {
                                                        readedSuccess[ii] = false;
                                                    }
                                                    try
                                                    {
                                                        ir = UInt16.Parse(lines2split[2]);
                                                    }
                                                    catch
                                                    {
                                                        readedSuccess[ii] = false;
                                                    }
                                                    try
                                                    {
                                                        ic = UInt16.Parse(lines2split[3]);
                                                    }
                                                    catch
                                                    {
                                                        readedSuccess[ii] = false;
                                                    }

                                                    if (readedSuccess[ii])
                                                    {
                                                        readedTable[ii, 0] = calcU(iu, ic);
                                                        readedTable[ii, 1] = calcI(ir, ic);
                                                    }
                                                }
                                                else
                                                {
                                                    readedSuccess[i] = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    readedSuccess[i] = false;
                                }
                        }
                    }
                    // Any row still missing makes the whole load fail, though the rows already
                    // converted stay in readedTable.
                    for (i = 0; i < returnedSamples; i++)
                    {
                        if (!readedSuccess[i])
                        {
                            loguj("Data nejsou úplná");
                            return false;
                        }
                    }
                }
                else
                {
                    readedTable = null;
                    readedSuccess = null;
                    loguj("Žádná data");
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Writes the MEASURE mode code through sBtypeWrite and cmdMode; nothing is sent when the
        /// modes table has no MEASURE entry.
        /// </summary>
        public void setMeasureGlobal()
        {
            if (modes.Keys.Contains("MEASURE") )
            {
                sBtypeWrite(cmdMode, modes["MEASURE"]);
            }
        }

        /// <summary>
        /// Returns true only when the load resistance lies inside the selected limits. Order: write
        /// firing and pulse-end times (selectors in ms, setTime in s), require IDLE, switch to
        /// RESISTIVITY, wait 1 s, confirm the mode, wait 2 s, read the levels with one retry,
        /// compute R. Every failure logs its reason and falls through to false, except two failed
        /// level reads, which return false without a message.
        /// </summary>
        public override bool preZK()
        {
            if (setTime((double)selTup.Value / 1000.0, (double)selTdown.Value / 1000.0))
            {
                if (isMode("IDLE")) // jeste nez spustim mereni R, overim ze jednotka je v klidu a ne v modu DONE (namerena data by se prepsala)
                {
                    setMode("RESISTIVITY");

                    System.Threading.Thread.Sleep(1000);

                    if (getMode() == modes["RESISTIVITY"])
                    {
                        System.Threading.Thread.Sleep(2000);//2s mereni R
                        if (parseRlevels() || parseRlevels())
                        {
                            calculateR();
                            // NaN fails both comparisons and takes the else branch, and so does +∞
                            // because selMaxR is finite.
                            if (readedR >= (double)selMinR.Value && readedR <= (double)selMaxR.Value)
                            {
                                loguj("Zkontrolovaný R je " + Math.Round(readedR, 1).ToString() + " [Ω] - OK");
                                return true;
                            }
                            else
                            {
                                // Uses calculateR's current threshold: a current level under 7
                                // means R is +∞ or NaN and is reported as a missing load, while R
                                // within 0.1 Ω of meaR is reported as a short.
                                if (readedIlevel < 7)
                                {
                                    loguj("Airbag pravděpodobně není připojený k jednotce, R je přes " + Math.Round(readedR, 1).ToString() + " [Ω]");
                                }
                                else if (readedR <= meaR+0.1)
                                {
                                    loguj("Jednotka je pravděpodobně zkratována, R je menší než " + Math.Round(readedR, 1).ToString() + " [Ω]");
                                }
                                else
                                {
                                    loguj("Zkontrolovaný R je " + Math.Round(readedR, 1).ToString() + " [Ω] - mimo nastavené meze");
                                }
                            }
                        }
                    }
                    else
                    {
                        loguj("Nepodařilo se změřit R");
                    }
                }
                else
                {
                    if(isMode("DONE"))
                    {
                        loguj("Nelze změřit R, jednotka obsahuje naměřené výsledky");
                    }
                    else
                    {
                        loguj("Nelze změřit R");
                    }
                }
            }
            else loguj("Špatné nastavení času odpalu");
            return false;
        }

        /// <summary>
        /// True as long as the unit reports MEASURE.
        /// </summary>
        public override bool priZK()
        {
            return isMode("MEASURE");// zkouska bezi a merim
        }
        /// <summary>
        /// A unit still in MEASURE is forced to DONE and its partial count is logged, but the
        /// result is false; only a unit already in DONE gives true, and any other mode is logged
        /// through logMode.
        /// </summary>
        public override bool poZK()
        {
            if (isMode("MEASURE"))
            {
                setMode("DONE");
                // The count logged is whatever LENGTH reports after the switch to DONE.
                loguj("nedokončil měření, změřeno " + getCapturedLen().ToString() + " vzorků");
            }
            else
            {
                if(isMode("DONE")) // data v jednotce jsou cerstve zmerene
                {
                    loguj("OK, změřeno " + getCapturedLen().ToString() + " vzorků");
                    return true;
                }
                else
                {
                    logMode();
                }
            }
            return false;
        }

        /// <summary>
        /// Cancels a running measurement and succeeds when the unit no longer reports MEASURE
        /// afterwards.
        /// </summary>
        public override bool prrZK()
        {
            cancelMeasure();
            return isNotMode("MEASURE");
        }

        /// <summary>
        /// Restores the selectors from a line written by saveZK: the id, then minR;maxR;tup;tdown
        /// with '.' as decimal mark, e.g. id,1.5;4.0;10;12. A line for another id or with fewer
        /// than four values returns false; otherwise each value is checked on its own, a bad one is
        /// logged and skipped while the rest are applied, and the result is true.
        /// </summary>
        public override bool loadZK(string zkline)
        {
            if (zkline != null)
            {
                string[] pieces = zkline.Split(',');
                if (pieces.Count() > 1)
                {
                    if (pieces[0] == id)
                    {
                        string[] vals = pieces[1].Split(';');
                        if (vals.Count() > 3)
                        {
                            // Assignment order matters: setting selMinR can move selMaxR through
                            // MelvezaRm_Change before the stored maximum is applied, and setting
                            // selTup rewrites selTdown to tup + 2 ms before the stored end time
                            // overwrites it.
                            decimal val = 0;
                            try {
                                val = decimal.Parse(vals[0], System.Globalization.CultureInfo.InvariantCulture);
                                // The check uses the configured minR..maxR, which is wider than
                                // the control's own range (selMinR stops at maxR − 0.1); a value
                                // the control refuses throws and is reported by the catch as a bad
                                // setting.
                                if (val >= (decimal)minR && val <= (decimal)maxR)
                                {
                                    selMinR.Value = val;
                                }
                                else
                                {
                                    loguj("Hodnota minimálního odporu mimo meze " + val.ToString());
                                }
                            }
                            catch {
                                loguj("Špatné nastavení hodnoty minimálního odporu");
                            }
                            val = 0;
                            try {
                                val = decimal.Parse(vals[1], System.Globalization.CultureInfo.InvariantCulture);
                                if (val >= (decimal)minR && val <= (decimal)maxR)
                                {
                                    selMaxR.Value = val;
                                }
                                else
                                {
                                    loguj("Hodnota maximálního odporu mimo meze " + val.ToString());
                                }
                            }
                            catch {
                                loguj("Špatné nastavení hodnoty maximálního odporu");
                            }
                            val = 0;
                            try {
                                val = decimal.Parse(vals[2], System.Globalization.CultureInfo.InvariantCulture);
                                // Times are stored in milliseconds, so the limits in seconds are
                                // scaled by 1000.
                                if (val >= (decimal)(1000.0 * minT) && val <= (decimal)(1000.0 * maxT))
                                {
                                    selTup.Value = val;
                                }
                                else
                                {
                                    loguj("Hodnota času odpálení mimo meze " + val.ToString());
                                }
                            }
                            catch {
                                loguj("Špatné nastavení hodnoty času odpálení");
                            }
                            val = 0;
                            try {
                                val = decimal.Parse(vals[3], System.Globalization.CultureInfo.InvariantCulture);
                                if (val >= (decimal)(1000.0 * minT) && val <= (decimal)(1000.0 * maxT))
                                {
                                    selTdown.Value = val;
                                }
                                else
                                {
                                    loguj("Hodnota času konce pulsu mimo meze " + val.ToString());
                                }
                            }
                            catch {
                                loguj("Špatné nastavení hodnoty času konce pulsu");
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the line loadZK reads back. decimal.ToString follows the current culture, so a
        /// comma decimal mark is turned into '.' to match loadZK's invariant parsing and to keep
        /// ',' and ';' free as separators.
        /// </summary>
        public override string saveZK()
        {
            string res = id + ",";
            res += selMinR.Value.ToString().Replace(',', '.');
            res += ";";
            res += selMaxR.Value.ToString().Replace(',', '.');
            res += ";";
            res += selTup.Value.ToString().Replace(',', '.');
            res += ";";
            res += selTdown.Value.ToString().Replace(',', '.');
            return res;
        }

        /// <summary>
        /// Shows readedTable as last loaded in a modal GrafoveOkno, with ADC_maxRate as sample rate
        /// and centred on the parent; returns true only when the window closes with OK and disposes
        /// it either way.
        /// </summary>
        public override bool drawGraph(string dirActZk, string zkTitle, int winW, int winH)
        {
            var f = new GrafoveOkno(name, dirActZk, zkTitle, winW, winH, readedTable, (int)ADC_maxRate);
            f.Parent = parent.Parent;
            f.StartPosition = FormStartPosition.CenterParent;
            if (f.ShowDialog(parent) == DialogResult.OK)
            {
                f.Dispose();
                return true;
            }
            else
            {
                f.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Attaches the constructor's controls: the manual group with state, U, I, R, Vcc and the R
        /// button, and the test group with the limit and time selectors, both onto myPage. Needs a
        /// successful constructor, since with badConfig the controls are null.
        /// </summary>
        public override void fillContent()
        {
            manCtrl.Controls.Add(labState);
            manCtrl.Controls.Add(labU);
            manCtrl.Controls.Add(labI);
            manCtrl.Controls.Add(labR);
            manCtrl.Controls.Add(labVcc);
            manCtrl.Controls.Add(txtState);
            manCtrl.Controls.Add(txtU);
            manCtrl.Controls.Add(txtI);
            manCtrl.Controls.Add(txtR);
            manCtrl.Controls.Add(txtVcc);
            manCtrl.Controls.Add(labuU);
            manCtrl.Controls.Add(labuI);
            manCtrl.Controls.Add(labuR);
            manCtrl.Controls.Add(labuVcc);
            manCtrl.Controls.Add(btnReadR);
            myPage.Controls.Add(manCtrl);

            zkG.Controls.Add(labMinR);
            zkG.Controls.Add(labMaxR);
            zkG.Controls.Add(labTup);
            zkG.Controls.Add(labTdown);
            zkG.Controls.Add(selMinR);
            zkG.Controls.Add(selMaxR);
            zkG.Controls.Add(selTup);
            zkG.Controls.Add(selTdown);
            zkG.Controls.Add(labuMinR);
            zkG.Controls.Add(labuMaxR);
            zkG.Controls.Add(labuTup);
            zkG.Controls.Add(labuTdown);
            myPage.Controls.Add(zkG);
        }

        /// <summary>
        /// The page refresh only updates the status box and, in IDLE, the resistance readings.
        /// </summary>
        public override void refreshContent()
        {
            refreshCheckState();
        }

        /// <summary>
        /// Shows the lstavy text for the mode letter, or Neznámý with the default colour for a
        /// missing or unlisted reply. Only in IDLE does it take a new U/I/R reading; the mode is
        /// asked again through isMode, so two mode requests go to the unit.
        /// </summary>
        private void refreshCheckState()
        {
            string readCmd=null;
            txtState.Text = "";
            readCmd = sRead(cmdsr["MODE"]);
            if (readCmd != null && lstavy.Keys.Contains(readCmd))
            {
                txtState.Text = lstavy[readCmd];
                txtState.BackColor = System.Drawing.SystemColors.Info;
            }
            else
            {
                txtState.Text = "Neznámý";
                txtState.BackColor = Control.DefaultBackColor;
            }
            if (isMode("IDLE"))
            {
                refreshTxtUIR();
            }
        }
    }
}
