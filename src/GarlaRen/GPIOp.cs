/*
 * Reads the inputs and drives the LEDs of an operator panel through fixed function names. The
 * configuration only attaches read and write channels to those names. The is* and
 * startPressed/stopPressed helpers each read one channel and report whether it returns "1".
 * isUnarmed also needs the base mode to be MEASURE first, and setUnarmed requests that mode when
 * the key input is on. After the test and when stopped, the board turns off the start and stop
 * LEDs and then requests the DONE or IDLE mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarlaRen
{
    // Deska pro interkace na G35K
    public class GPIOp: Deska
    {
        /// <summary>
        /// Fixed names for read channels, each null until configured. The key and power inputs, the
        /// buttons and the unarmed LED are read through these.
        /// </summary>
        private Dictionary<string, string> cmdsr = new Dictionary<string, string>() { { "Klíč", null }, { "Napájení", null }, { "Start", null }, { "Stop", null }, { "LED-unarmed", null }, { "LED-done", null }, { "LED-start", null }, { "LED-stop", null }  };
        /// <summary>
        /// Only these two LEDs can be written. A null channel is skipped by lightsOff.
        /// </summary>
        private Dictionary<string, string> cmdsw = new Dictionary<string, string>() { { "LED-start", null}, {"LED-stop", null}};

        private readonly Dictionary<string, string> vals = new Dictionary<string, string>() { { "ON", "1" }, { "OFF", "0" } };

        public GPIOp(HlavniOkno parent, string id, string name, string type, int timeout, bool must, string funs)
            : base(parent, id, name, type, timeout, must)
        {
            parseCmds(funs);
        }

        private void parseCmds(string funs)
        {
            bool df = true;
            if (funs == null)
            {
                loguj("Nedefinovány funkce");
            }
            else
            {
                string[] funslines, funbits;
                try
                {
                    funslines = funs.Split(';');
                    foreach (string funline in funslines)
                    {
                        try
                        {
                            funbits = funline.Split('/');
                            // Each ';' entry must be name/read/write. For example, "LED-start/G/H"
                            // sets both channels, while "Start/C/_" sets only the read channel.
                            // Unknown names are ignored, and a repeated name overwrites the
                            // earlier one.
                            if (funbits != null && funbits.Count() == 3)
                            {
                                if (funbits[0].Length > 0) {
                                    if (cmdsr.Keys.Contains(funbits[0])) {
                                        if (funbits[1].Length > 0 && funbits[1] != "_")
                                        {
                                            cmdsr[funbits[0]] = funbits[1];
                                        }
                                    }
                                    if (cmdsw.Keys.Contains(funbits[0])) 
                                    {
                                                if (funbits[2].Length > 0 && funbits[2] != "_")
                                                {
                                                    cmdsw[funbits[0]] = funbits[2];
                                                }
                                    }
                                }
                            }
                        } catch {
                        }
                    }
                } catch {
                }
                // The read channels are checked first. The write channels are checked only when
                // every read channel is set, so at most one warning is logged.
                foreach (string key in cmdsr.Keys)
                {
                    // make sure all (necessary) functions are set
                    if (cmdsr[key] == null)
                    {
                        df = false;
                    }
                }
                if (!df)
                {
                    loguj("Některé funkce nejsou definované, zkouška nemůže proběhnout správně !!");
                }
                else
                {
                    foreach (string key in cmdsw.Keys)
                    {
                        if (cmdsw[key] == null)
                        {
                            df = false;
                        }
                    }
                    if (!df)
                    {
                        loguj("Některé nepodstatné funkce nejsou definované");
                    }
                }
            }
        }

        // read actual STATE of UNARMED
        // and if it is ON, device is locked from task
        // if OFF, task tan proceed...
        public bool isUnarmed()
        {
            string ind = null;
            // Without this channel the result is false, and the mode is not queried.
            if (cmdsr["LED-unarmed"] == null)
            {
                loguj("Funkce odjištění nebyla definována");
                return false;
            }

            // The mode is queried at most twice. If neither answer equals the MEASURE code, the
            // result is false without reading the LED.
            ind = getMode();
            if (ind == null || ind != modes["MEASURE"])
            {
                ind = getMode();
                if (ind == null || ind != modes["MEASURE"])
                {
                    return false;
                }
            }
            
            // po nastavení stavu pípunuto a současně i v měření, testujeme aktuální stav
            ind = sRead(cmdsr["LED-unarmed"]);
            if (ind != null && ind == vals["ON"])
            {
                return true;
            } else {
                ind = sRead(cmdsr["LED-unarmed"]);
                if (ind != null && ind == vals["ON"])
                {
                    return true;
                } 
            }
            return false;
        }

        private bool isSetOn(string cmd_key)
        {
            string ind = null;
            // A name missing from cmdsr would throw here. The public helpers pass only the fixed
            // names.
            if (cmdsr[cmd_key] == null)
            {
                loguj("Funkce " + cmd_key + " nebyla definována");
                return false;
            }

            ind = sRead(cmdsr[cmd_key]);
            if (ind != null && ind == vals["ON"])
            {
                return true;
            }
            return false;
        }

        public bool isKeyIn()
        {
            return isSetOn("Klíč");
        }

        public bool isPowered()
        {
            return isSetOn("Napájení");
        }

        public bool startPressed()
        {
            return isSetOn("Start");
        }

        public bool stopPressed()
        {
            return isSetOn("Stop");
        }

        public bool setUnarmed()
        {
            // The MEASURE request is made only when the key input reads on, and its result is
            // ignored. isUnarmed then checks the mode again itself.
            if (isKeyIn())
            {
                setMode("MEASURE");
                return isUnarmed();
            }

            return false;
        }

        public void lightsOff()
        {
            // Reads both buttons and discards the results, before the LED outputs are set to "0".
            startPressed();
            stopPressed();
            if (cmdsw["LED-start"] != null)
            {
                sWrite(cmdsw["LED-start"], vals["OFF"]);
            }
            if (cmdsw["LED-stop"] != null)
            {
                sWrite(cmdsw["LED-stop"], vals["OFF"]);
            }
        }

        // nastavuje ovladac do režimu uložení hodnot pro záznam, po zkoušce
        public override bool poZK()
        {
            lightsOff();
            return setMode("DONE");
        }

        // nastavuje ovladac do ochranného režimu, tedy odpojit vše !! 
        public override bool prrZK()
        {
            lightsOff();
            return setMode("IDLE");
        }

        public override void fillContent()
        {
            // nic tady nic nedynamického po spuštění není
        }

        public override void refreshContent()
        {
        }
    }
}
