/*
 * Drives a relay board whose switchable functions come from a configuration string. The functions
 * are parsed into name-keyed maps of read and write channels before any control is built. The
 * constructor creates a manual-control group with one button per function, plus four combo boxes
 * listing the same names, one for each test phase: before, during, after, and when stopped.
 * fillContent puts these controls on the page. The phase overrides read the chosen name and switch
 * it on through sWR. preZK and prrZK also request the base modes MEASURE and IDLE. loadZK and
 * saveZK turn the four choices into a single comma-separated line and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace GarlaRen
{
    // Deska pro ovládání relé
    public class GPIOm : Deska
    {
        // pro zobrazení zvoleného

        private System.Windows.Forms.TextBox selState;

        // pro ovládání ručně
        private System.Windows.Forms.Button[] setState;

        // group box pro ovládání ručně
        private System.Windows.Forms.GroupBox manCtrl;

        // group box před zkouškou
        private System.Windows.Forms.GroupBox zkPreG;

        // group box při zkoušce
        private System.Windows.Forms.GroupBox zkPriG;

        // group box po zkoušce
        private System.Windows.Forms.GroupBox zkPoG;

        // group box při zastavení zkoušky
        private System.Windows.Forms.GroupBox zkStopG;

        // combo box před zkouškou
        private System.Windows.Forms.ComboBox zkPreState;

        // combo box při zkouško
        private System.Windows.Forms.ComboBox zkPriState;

        // combo box po zkoušce
        private System.Windows.Forms.ComboBox zkPoState;

        // combo box při zastavení zkoušky
        private System.Windows.Forms.ComboBox zkStopState;

        /// <summary>
        /// Function name to read channel. Every configured function has an entry here, and the
        /// combo items and buttons are built from these keys.
        /// </summary>
        private Dictionary<string, string> cmdsr = new Dictionary<string, string>();
        /// <summary>
        /// Function name to write channel. Only these functions can be switched, manually or by a
        /// phase.
        /// </summary>
        private Dictionary<string, string> cmdsw = new Dictionary<string, string>();

        /// <summary>
        /// Function name to the fourth configuration field, filled only when cmdsr also got the
        /// name.
        /// </summary>
        private Dictionary<string, string> cmdss = new Dictionary<string, string>();

        private readonly Dictionary<string, string> vals = new Dictionary<string, string>() { { "ON", "1" }, { "OFF", "0" } };

        public GPIOm(HlavniOkno parent, string id, string name, string type, int timeout, bool must, string funs)
            : base(parent, id, name, type, timeout, must)
        {
            // Must run before the controls are built, because the button array size and the combo
            // items come from cmdsr.
            parseCmds(funs);

            manCtrl = new GroupBox();
            zkPreG = new GroupBox();
            zkPriG = new GroupBox();
            zkPoG = new GroupBox();
            zkStopG = new GroupBox();

            selState = new TextBox();

            zkPreState = new ComboBox();
            zkPriState = new ComboBox();
            zkPoState = new ComboBox();
            zkStopState = new ComboBox();


            // before zkouška
            zkPreState.Name = "zkPreState_" + id;
            zkPreState.Top = 30;
            zkPreState.Left = 32;
            zkPreState.Width = 100;
            zkPreState.Text = "";
            zkPreState.DropDownStyle = ComboBoxStyle.DropDownList;
            // při zkoušce
            zkPriState.Name = "zkPriState_" + id;
            zkPriState.Top = 30;
            zkPriState.Left = 32;
            zkPriState.Width = 100;
            zkPriState.Text = "";
            zkPriState.DropDownStyle = ComboBoxStyle.DropDownList;
            // po zkoušce
            zkPoState.Name = "zkPoState_" + id;
            zkPoState.Top = 30;
            zkPoState.Left = 32;
            zkPoState.Width = 100;
            zkPoState.Text = "";
            zkPoState.DropDownStyle = ComboBoxStyle.DropDownList;
            // při zastavení zkoušky
            zkStopState.Name = "zkStopState_" + id;
            zkStopState.Top = 30;
            zkStopState.Left = 32;
            zkStopState.Width = 100;
            zkStopState.Text = "";
            zkStopState.DropDownStyle = ComboBoxStyle.DropDownList;

            // zvolená podmínka
            selState.Text = "";
            selState.Name = "txtGPIOm_ " + id;
            selState.Top = 30;
            selState.Left = 32;
            selState.Width = 100;
            selState.ReadOnly = true;
            selState.BackColor = System.Drawing.SystemColors.Info;

            // manuální ovládání
            manCtrl.Name = "manCtrl_" + id;
            manCtrl.Text = "Manuální ovládání";
            manCtrl.Width = 290;
            manCtrl.Top = 24;
            manCtrl.Left = 16;

            // One button per read function. A button is enabled and wired to the click handler
            // only when the function also has a write channel, so read-only functions show as
            // disabled buttons.
            setState = new Button[cmdsr.Count()];
            {
                ushort i = 0;
                foreach (string key in cmdsr.Keys)
                {
                    // before zkouška
                    zkPreState.Items.Add(key);
                    // při zkoušce
                    zkPriState.Items.Add(key);
                    // po zkoušce
                    zkPoState.Items.Add(key);
                    // při zastavení zkoušky
                    zkStopState.Items.Add(key);

                    setState[i] = new Button();
                    setState[i].Name = "labGPIOmSet-" + i + "_" + id;
                    setState[i].Text = key;
                    // Buttons start below the state box at 32 px steps. With three functions they
                    // sit at 62, 94 and 126.
                    setState[i].Top = 62 + i * 32;
                    setState[i].Left = 32;
                    setState[i].Width = 100;
                    setState[i].Enabled = false;
                    setState[i].Tag = key;
                    if (cmdsw.Keys.Contains(key))
                    {
                        setState[i].Enabled = true;
                        setState[i].Click += GPIOmSet_Click;
                    }
                    i++;
                }
                // The height grows with the function count, so three functions give 176 px. The
                // groups sit side by side with 16 px gaps: 16 + 290 + 16 = 322, then steps of 180
                // + 16.
                manCtrl.Height = 80 + i * 32;
                zkPreG.Name = "zkPreG_" + id;
                zkPreG.Text = "Před zkouškou";
                zkPreG.Width = 180;
                zkPreG.Height = 80 + i * 32;
                zkPreG.Top = 24;
                zkPreG.Left = 322;
                zkPriG.Name = "zkPriG_" + id;
                zkPriG.Text = "Při zkoušce";
                zkPriG.Width = 180;
                zkPriG.Height = 80 + i * 32;
                zkPriG.Top = 24;
                zkPriG.Left = 518;
                zkPoG.Name = "zkPoG_" + id;
                zkPoG.Text = "Po zkoušce";
                zkPoG.Width = 180;
                zkPoG.Height = 80 + i * 32;
                zkPoG.Top = 24;
                zkPoG.Left = 714;
                zkStopG.Name = "zkStopG_" + id;
                zkStopG.Text = "Při zastavení zkoušky";
                zkStopG.Width = 180;
                zkStopG.Height = 80 + i * 32;
                zkStopG.Top = 24;
                zkStopG.Left = 910;
            }
        }

        /// <summary>
        /// Replaces all three maps, so a null funs keeps the empty maps from the field
        /// initialisers. In that case no buttons or combo items are created.
        /// </summary>
        private void parseCmds(string funs)
        {
            if (funs == null) return;
            cmdsr = new Dictionary<string, string>();
            cmdsw = new Dictionary<string, string>();
            cmdss = new Dictionary<string, string>();
            try
            {
                string[] funslines = funs.Split(';');
                foreach (string fun in funslines)
                {
                    try
                    {
                        // Each ';' entry must have exactly four '/' parts: name/read/write/fourth.
                        // For example, "R1/A/E/_" gives read A and write E, and no fourth entry.
                        // Entries with another part count are skipped silently.
                        string[] funparts = fun.Split('/');
                        if (funparts != null && funparts.Count() == 4)
                        {
                            // An empty or "_" read part drops the whole entry, even if the write
                            // part is set.
                            if (funparts[1].Length > 0 && funparts[1] != "_")
                            {
                                // A repeated name makes Add throw. The catch logs that entry and
                                // keeps parsing the rest.
                                cmdsr.Add(funparts[0], funparts[1]);
                                if (funparts[2].Length > 0 && funparts[2] != "_")
                                {
                                    cmdsw.Add(funparts[0], funparts[2]);
                                }
                                if (funparts[3].Length > 0 && funparts[3] != "_")
                                {
                                    cmdss.Add(funparts[0], funparts[3]);
                                }
                            }
                        }
                    }
                    catch
                    {
                        loguj("Špatná konfigurace \"" + fun + "\"");
                    }
                }
            }
            catch
            {

            }
        }

        // OVLÁDÁNÍ RELÉ ...
        public void GPIOmSet_Click(Object sender, EventArgs e)
        {
            // The Tag holds the function name that was set when the button was built.
            Button b = (Button)sender;
            if (b != null)
            {
                string fun = b.Tag.ToString();

                // Switching needs both channels. sWR gets the write channel, the read channel and
                // "1".
                if (cmdsw.Keys.Contains(fun) && cmdsr.Keys.Contains(fun))
                {
                    if (!sWR(cmdsw[fun], cmdsr[fun], vals["ON"]))
                    {
                        loguj("Chyba přepnutí funkce \"" + fun + "\"");
                    }
                    else
                    {
                        loguj(fun + " přepnuto");
                        // The state box is updated only after a successful switch.
                        selState.Text = fun;
                        selState.BackColor = System.Drawing.SystemColors.Info;
                    }
                }
                else
                {
                    loguj("Nelze přepnout " + fun);
                }
            }
        }

        /// <summary>
        /// Reads the combo on its own thread, because the phase call may come from another thread.
        /// Invoke runs the delegate before returning, so fun is set by the next step.
        /// </summary>
        public override bool preZK()
        {
            string fun = "";
            if (zkPreState.InvokeRequired)
            {
                zkPreState.Invoke(new MethodInvoker(delegate
                {
                    fun = zkPreState.Text;
                }));
            }
            else
            {
                fun = zkPreState.Text;
            }
            // IDLE is requested first, and its result is ignored. MEASURE is requested only after
            // the switch succeeds, and its result becomes the return value.
            setMode("IDLE");
            // An empty selection, or a name with no write channel, fails here and is logged.
            if (cmdsw.Keys.Contains(fun) && cmdsr.Keys.Contains(fun))
            {
                if (!sWR(cmdsw[fun], cmdsr[fun], vals["ON"]))
                {
                    loguj("Chyba přepnutí funkce \"" + fun + "\"");
                }
                else
                {
                    loguj(fun + " přepnuto");
                    return setMode("MEASURE");
                }
            }
            else
            {
                loguj("Nelze přepnout na \"" + fun + "\"");
            }
            return false;
        }

        /// <summary>
        /// Same selection and switch as preZK, without any mode change. The result is true only if
        /// sWR succeeds.
        /// </summary>
        public override bool priZK()
        {
            string fun = "";
            if (zkPriState.InvokeRequired)
            {
                zkPriState.Invoke(new MethodInvoker(delegate
                {
                    fun = zkPriState.Text;
                }));
            }
            else
            {
                fun = zkPriState.Text;
            }
            if (cmdsw.Keys.Contains(fun) && cmdsr.Keys.Contains(fun))
            {
                if (!sWR(cmdsw[fun], cmdsr[fun], vals["ON"]))
                {
                    loguj("Chyba přepnutí funkce \"" + fun + "\"");
                }
                else
                {
                    loguj(fun + " přepnuto");
                    return true;
                }
            }
            else
            {
                loguj("Nelze přepnout na \"" + fun + "\"");
            }
            return false;
        }

        public override bool poZK()
        {
            string fun = "";
            if (zkPoState.InvokeRequired)
            {
                zkPoState.Invoke(new MethodInvoker(delegate
                {
                    fun = zkPoState.Text;
                }));
            }
            else
            {
                fun = zkPoState.Text;
            }
            if (cmdsw.Keys.Contains(fun) && cmdsr.Keys.Contains(fun))
            {
                if (!sWR(cmdsw[fun], cmdsr[fun], vals["ON"]))
                {
                    loguj("Chyba přepnutí funkce \"" + fun + "\"");
                }
                else
                {
                    loguj(fun + " přepnuto");
                    return true;
                }
            }
            else
            {
                loguj("Nelze přepnout na \"" + fun + "\"");
            }
            return false;
        }

        /// <summary>
        /// Switches to the stop-phase function, then requests IDLE in every case. On success it
        /// returns IDLE's result, and on any failure it returns false after the IDLE request.
        /// </summary>
        public override bool prrZK()
        {
            string fun = "";
            if (zkStopState.InvokeRequired)
            {
                zkStopState.Invoke(new MethodInvoker(delegate
                {
                    fun = zkStopState.Text;
                }));
            }
            else
            {
                fun = zkStopState.Text;
            }
            if (cmdsw.Keys.Contains(fun) && cmdsr.Keys.Contains(fun))
            {
                if (!sWR(cmdsw[fun], cmdsr[fun], vals["ON"]))
                {
                    loguj("Chyba přepnutí funkce \"" + fun + "\"");
                }
                else
                {
                    loguj(fun + " přepnuto");
                    if (setMode("IDLE"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                loguj("Nelze přepnout na \"" + fun + "\"");
            }
            setMode("IDLE");
            return false;
        }

        // NAČTE VŠECHNA NASTAVENÍ 1 ŘÁDEK
        public override bool loadZK(string zkline)
        {
            bool ok = true;
            if (zkline != null)
            {
                // Expects "id,pre,during,after,stop". Fields after the fifth are ignored, and a
                // line for another id returns false without changes.
                string[] zkbits = zkline.Split(',');
                if (zkbits.Count() > 4)
                {
                    if (zkbits[0] == id)
                    {
                        // An unknown name leaves that combo unchanged and makes the result false,
                        // but the other fields are still applied.
                        if (cmdsr.ContainsKey(zkbits[1]))
                        {
                            zkPreState.Text = zkbits[1];
                        }
                        else ok = false;

                        if (cmdsr.ContainsKey(zkbits[2]))
                        {
                            zkPriState.Text = zkbits[2];
                        }
                        else ok = false;

                        if (cmdsr.ContainsKey(zkbits[3]))
                        {
                            zkPoState.Text = zkbits[3];
                        }
                        else ok = false;

                        if (cmdsr.ContainsKey(zkbits[4]))
                        {
                            zkStopState.Text = zkbits[4];
                        }
                        else ok = false;

                        return ok;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Always writes five fields and leaves a field blank when the combo text is not a
        /// configured function. For example, id "M1" with only a before-phase choice "R1" gives
        /// "M1,R1,,,". loadZK returns false for any such unconfigured field.
        /// </summary>
        public override string saveZK()
        {
            string outline = id + ",";
            if (cmdsr.ContainsKey(zkPreState.Text))
            {
                outline += zkPreState.Text;
            }
            outline += ",";
            if (cmdsr.ContainsKey(zkPriState.Text))
            {
                outline += zkPriState.Text;
            }
            outline += ",";
            if (cmdsr.ContainsKey(zkPoState.Text))
            {
                outline += zkPoState.Text;
            }
            outline += ",";
            if (cmdsr.ContainsKey(zkStopState.Text))
            {
                outline += zkStopState.Text;
            }
            return outline;
        }

        // NAPLNI GUI DAT
        public override void fillContent()
        {
            // Uses the controls built in the constructor and the base page. Calling it twice would
            // try to add the same controls again.
            manCtrl.Controls.Add(selState);
            foreach (Button b in setState)
            {
                manCtrl.Controls.Add(b);
            }
            zkPreG.Controls.Add(zkPreState);
            zkPriG.Controls.Add(zkPriState);
            zkPoG.Controls.Add(zkPoState);
            zkStopG.Controls.Add(zkStopState);

            myPage.Controls.Add(manCtrl);
            myPage.Controls.Add(zkPreG);
            myPage.Controls.Add(zkPriG);
            myPage.Controls.Add(zkPoG);
            myPage.Controls.Add(zkStopG);
        }

        public override void refreshContent()
        {
            refreshCheckState();
        }

        /// <summary>
        /// Reads every function's read channel. If several read "1", the state box keeps the last
        /// one visited. The box is highlighted only when at least one is on.
        /// </summary>
        private void refreshCheckState()
        {
            bool state = false;
            selState.Text = "";
            foreach (string key in cmdsr.Keys)
            {
                string r = sRead(cmdsr[key]);
                if (r == vals["ON"])
                {
                    selState.Text = key;
                    state = true;
                }
            }
            if (state)
            {
                selState.BackColor = System.Drawing.SystemColors.Info;
            }
            else
            {
                selState.BackColor = System.Windows.Forms.Control.DefaultBackColor;
            }
        }
    }
}
