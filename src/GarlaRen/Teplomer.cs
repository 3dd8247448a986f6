/*
 * Drives a temperature device on top of the base datagram methods. The constructor builds manual
 * controls: a read-only temperature box, a read button and an averaging combo box. fillContent
 * attaches them to the page made by createTab, and refreshContent fills them from the device.
 * Temperatures arrive as numbers scaled by 100 and are divided by 100 before display, logging or
 * saving. The test hooks switch the device to IDLE and then MEASURE before a test and back to IDLE
 * after or on abort, and after a test the measured temperature is also logged. saveCSV reads the
 * measured temperature with retries and writes it to a small CSV file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Text;
using System.IO;
using System.Threading;

namespace GarlaRen
{
    public class Teplomer : Deska
    {

        // zde nilní spustu názvů příkazů
        private readonly Dictionary<String, String> cmds= new Dictionary<string, string>
        {
            { "MODE", "M" },
            { "TEMPERATURE", "T" },
            { "MEASURE-TEMPERATURE", "P" },
            { "AVG", "A" },
        };

        // nabídka průměrování
        private readonly Dictionary<String, String> avgvals = new Dictionary<string, string>
        {
            { "  1 vzorek (120 ms)", "0" },
            { "  4 vzorky (480 ms)", "3" },
            { " 16 vzorků (  2  s)", "5" },
            { " 64 vzorků (  7  s)", "7" },
            { "256 vzorků ( 28  s)", "9" },
        };


        // GUI elementy manuálního ovládání
        private Label tepLab;
        private TextBox txtTep;
        private Button btnReadTep;
        private Label avgLab;
        private ComboBox avgTepMeasure;

        // GroupBox pro zapouzdření manuálních ovládacích prvků
        private GroupBox manCtrl;

        /// <summary>
        /// Controls are only created here and stay detached until fillContent. Each control name is
        /// suffixed with id so that several instances produce distinct names.
        /// </summary>
        public Teplomer(HlavniOkno parent, String id, String name, String type, Int32 timeout, Boolean must)
            : base(parent, id, name, type, timeout, must)
        {
            manCtrl = new GroupBox();

            // Teplota
            tepLab = new Label();
            tepLab.Text = "Teplota:";
            tepLab.Name = "labTeplota_" + id;
            tepLab.Top = 32;
            tepLab.Left = 16;
            tepLab.Width = 80;
            txtTep = new TextBox();
            txtTep.Text = "";
            txtTep.Name = "txtTep_" + id;
            txtTep.Top = 30;
            txtTep.Left = 100;
            txtTep.Width = 100;
            txtTep.ReadOnly = true;
            txtTep.BackColor = SystemColors.Info;
            btnReadTep = new Button();
            btnReadTep.Text = "Načíst";
            btnReadTep.Name = "btnReadTep_" + id;
            btnReadTep.Top = 29;
            btnReadTep.Left = 220;
            btnReadTep.Width = 84;
            btnReadTep.Click += getTeplotaClick;
            
            // Průměr
            avgLab = new Label();
            avgLab.Text = "Průměr:";
            avgLab.Name = "labAvg_" + id;
            avgLab.Top = 62;
            avgLab.Left = 16;
            avgLab.Width = 80;
            avgTepMeasure = new ComboBox();
            avgTepMeasure.Name = "avgTepMeasure_" + id;
            avgTepMeasure.Top = 60;
            avgTepMeasure.Left = 100;
            avgTepMeasure.Width = 120;
            // The placeholder text stays until refreshAvg shows the device's actual setting.
            avgTepMeasure.Text = "...";
            // Items follow the key order of avgvals, and setAvgChange maps each chosen label back
            // to its code.
            foreach (String val in avgvals.Keys) {
                avgTepMeasure.Items.Add(val);
            }
            avgTepMeasure.SelectedValueChanged += setAvgChange;

            // GroupBox
            manCtrl.Name = "manCtrl_" + id;
            manCtrl.Text = "Manuální ovládání";
            manCtrl.Width = 328;
            manCtrl.Height = 112;
            manCtrl.Top = 24;
            manCtrl.Left = 16;
        }

        // touha získat teplotu
        public void getTeplotaClick(Object sender, EventArgs e) {
            // The log shows whatever refreshTeplota left in the box, including its error texts.
            refreshTeplota();
            loguj("Načtení teploty " + txtTep.Text);
        }

        // nastavení průměru
        public void setAvgChange(Object sender, EventArgs e)
        {
            // The selected label is translated to its code and verified with sWR, for example "  4
            // vzorky (480 ms)" sends "3" with command "A" and reads "A" back. A failure is logged
            // only.
            String avgcmbx = avgTepMeasure.SelectedItem as String;
            if (avgcmbx!= null)
            {
                if (avgvals.ContainsKey(avgcmbx))
                {
                    if (!sWR(cmds["AVG"], cmds["AVG"], avgvals[avgcmbx]))
                    {
                        // chyba
                        loguj("Chyba změny průměrování na " + avgcmbx);
                    }
                }
            }
        }

        // obnova obsahu záložky
        private void refreshTeplota()
        {
            // For example, a reply "2345" is shown as 23.45. A parse failure or no reply switches
            // the box to the default background so the bad state stands out.
            String res = sRead(cmds["TEMPERATURE"]);
            if (res != null)
            {
                try {
                    double tep = double.Parse(res);
                    tep /= 100;
                    txtTep.Text = tep.ToString();
                    txtTep.BackColor = SystemColors.Info;
                } catch {
                    txtTep.Text = "špatná hodnota";
                    txtTep.BackColor = Control.DefaultBackColor;
                } 
            }
            else
            {
                txtTep.Text = "bez odpovědi";
                txtTep.BackColor = Control.DefaultBackColor;
                // odpojeno
                if (!isConnected())
                {
                    // chyba
                    loguj("odpojeno/nekomunikuje");
                }
            }
        }

        /// <summary>
        /// Reverse lookup from the device's averaging code to its label, for example "5" selects "
        /// 16 vzorků (  2  s)". An unlisted code or no reply shows "?".
        /// </summary>
        private void refreshAvg()
        {
            // průměrování
            String resAvg = sRead(cmds["AVG"]);
            if (resAvg != null)
            {
                if (avgvals.ContainsValue(resAvg))
                {
                    foreach (String name in avgvals.Keys)
                    {
                        if (avgvals[name] == resAvg)
                        {
                            avgTepMeasure.Text = name;
                            break;
                        }
                    }
                    avgTepMeasure.BackColor = SystemColors.Info;
                }
                else
                {
                    avgTepMeasure.Text = "?";
                    avgTepMeasure.BackColor = Control.DefaultBackColor;
                }
            }
            else
            {
                avgTepMeasure.Text = "?";
                avgTepMeasure.BackColor = Control.DefaultBackColor;
                // odpojeno
                if (!isConnected())
                {
                    // chyba
                    loguj("odpojeno/nekomunikuje");
                }
            }
        }

        // log teploty v momentu měření
        public void logMeasureTep()
        {
            // Uses the separate measure-temperature command "P" and the same division by 100 as
            // refreshTeplota.
            String tepstr = sRead(cmds["MEASURE-TEMPERATURE"]);
            if (tepstr != null)
            {
                var tep = -1000.0;
                try {
                    tep = double.Parse(tepstr);
                    tep /= 100;
                    loguj("teplota při zkoušce: " + tep.ToString() + " °C");
                } catch {
                    loguj("teplota při zkoušce ? " + tepstr);
                }
            }
            else
            {
                loguj("nenačtena správná teplota při zkoušce");
                // odpojeno
                if (!isConnected())
                {
                    // chyba
                    loguj("odpojeno/nekomunikuje");
                }
            }
        }



        // testy před/přůběžně/po/protržení zkoušky závaží
        override public Boolean preZK() { 
            // The result of the first IDLE switch is ignored, so only the switch to MEASURE
            // decides success.
            setMode("IDLE");
            return setMode("MEASURE");
        }
        override public Boolean poZK() { 
            // The temperature is logged while the device is still in MEASURE, before it returns to
            // IDLE.
            logMeasureTep();
            return setMode("IDLE");
        }
        override public Boolean prrZK() { return setMode("IDLE"); }

        // ukládání csv souboru s výsledky
        override public Boolean saveCSV(String dirActZk, String zkTitle, String csvSep)
        {
            // A null or empty directory or separator returns false before any device traffic.
            if (dirActZk==null)
                return false;
            if(dirActZk.Length < 1)
                return false;
            if (csvSep == null)
                return false;
            if(csvSep.Length < 1)
                return false;
            StreamWriter swr = null;
            // The file is named after the device and replaced on every save, since the writer does
            // not append.
            String filename = dirActZk + Path.DirectorySeparatorChar + name + ".csv";
            double tep = -1000.0;
            int i;
            // Up to three reads, 200 ms apart. The loop stops at the first parsed value within
            // -200 to 600 °C, for example "2150" gives 21.5.
            for (i = 0; i < 3; i++) {
                String tepstr = sRead(cmds["MEASURE-TEMPERATURE"]);
                if(tepstr != null) {
                    try {
                        tep = double.Parse(tepstr);
                        tep /= 100;
                        // validní hodnota
                        if(tep >= -200.0 && tep <= 600.0)
                            break;
                    } catch {
                        loguj("teplota při zkoušce ? " + tepstr);
                    }
                }
                Thread.Sleep(200);
            }
            // Fails when the last value is outside the range, including the initial -1000 when no
            // read could be parsed.
            if(tep == Double.NaN || tep < -200.0 || tep > 600.0)
                return false;
            try	{
                // A failure to open the file is logged and reported as false.
                swr = new StreamWriter(filename, false, Encoding.UTF8);
            } catch (Exception ex) {
                // problém s uložením
                loguj("Nelze uložit výsledek (" + ex.Message + ")");
                return false;
            }
            try {
                // The "sep=" first line tells spreadsheet programs such as Excel which separator
                // the file uses.
                swr.WriteLine("sep=" + csvSep);

                // Without a title, the current date and time label the test.
                if (zkTitle == null || zkTitle.Length < 1)
                    swr.WriteLine("Zkouška " + DateTime.Now.ToString("dd. MM. yyyy HH:mm") + csvSep);
                else
                    swr.WriteLine("Zkouška " + zkTitle + csvSep);

                swr.WriteLine("Teplota [°C]" + csvSep);

                //v°C
                swr.WriteLine(tep.ToString() + csvSep);

                swr.Close();
            } catch (Exception ex) {
                // problém se zápisem
                loguj("Nelze zapsat výsledek (" + ex.Message + ")");
                // After a write error the writer is closed on a best-effort basis before returning
                // false.
                try { swr.Close(); } catch { }
                return false;
            }
            return true;
        }

        /***********************/
        /* VIRTUÁLNÍ METODY ****/
        /***********************/

        // naplní záložku závaží
        override public void fillContent() {
            // Needs myPage, so it runs from createTab after the page exists.
            manCtrl.Controls.Add(tepLab);
            manCtrl.Controls.Add(txtTep);
            manCtrl.Controls.Add(btnReadTep);
            manCtrl.Controls.Add(avgLab);
            manCtrl.Controls.Add(avgTepMeasure);
            myPage.Controls.Add(manCtrl);
        }

        // aktualizuje obsah záložky závaží
        override public void refreshContent() {
            // Two separate reads, and each one may add a mode query when its reply is missing.
            refreshTeplota();
            refreshAvg();
        }
    }
}
