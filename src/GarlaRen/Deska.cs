/*
 * Models one device on a serial link that all devices share through the parent window's port. Each
 * request is a text datagram: a newline, an address-type letter, the device id, an operation
 * letter, the command, an optional value and the ";" terminator. sRead sends a READ datagram and
 * accepts only a reply of the form "id:<cmd><data>". The sWR, sWRN and sSR methods write or save,
 * wait timeout milliseconds, then read back to verify. The mode helpers use command "M". The
 * virtual hooks let subclasses supply tab content, test-phase actions, CSV output and graphs, and
 * createTab must run before showTab or hideTab because both use myPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Threading;

namespace GarlaRen
{
    public class Deska {
        public String id;
        public String name;
        public String type;
        public String subtype;
        /// <summary>
        /// Milliseconds that sWR, sWRN and sSR sleep between the write and the verifying read. Both
        /// constructors clamp it to zero or more.
        /// </summary>
        public Int32 timeout;
        public Boolean must;
        

        // modes
        protected readonly Dictionary<String,String> modes = new Dictionary<string,string>
        {
            { "IDLE", "I" },
            { "MEASURE", "M" },
            { "RESISTIVITY", "R" },
            { "DONE", "D" },
            { "ERROR", "E" },
        };

        // datagram operations
        protected readonly Dictionary<String,String> operations = new Dictionary<string,string>
        {
            { "READ", "R" },
            { "WRITE", "W" },
            { "LOAD", "L" },
            { "SAVE", "S" },
        };

        // datagram address types
        protected readonly Dictionary<String, String> addresses = new Dictionary<string, string>
        {
            { "ADDRESS", "A" },
            { "BROADCAST", "B" },
        };

        // datagram file end
        protected readonly String charEnd = ";";

        // command to switch between modes
        protected readonly String cmdMode = "M";

        /// <summary>
        /// Supplies portFound, the shared sport, portError, addTab/delTab and loguj, so every
        /// device talks through the same port and log.
        /// </summary>
        protected HlavniOkno parent;
        /// <summary>
        /// Null until createTab runs, and showTab and hideTab depend on it.
        /// </summary>
        public TabPage myPage;
        

        /// <summary>
        /// A negative timeout becomes 0, for example -5 becomes 0, because Thread.Sleep treats -1
        /// as an infinite wait and throws on other negative values.
        /// </summary>
        public Deska(HlavniOkno parent, String id, String name, String type, String subtype, Int32 timeout, Boolean must)
        {
            this.parent = parent;
            this.id = id;
            this.name = name;
            this.type = type;
            this.subtype = subtype;
            if(timeout >= 0) this.timeout = timeout;
            else this.timeout = 0;
            this.must = must;
        }

        /// <summary>
        /// Same as the full constructor, but leaves subtype null.
        /// </summary>
        public Deska(HlavniOkno parent, String id, String name, String type, Int32 timeout, Boolean must)
        {
            this.parent = parent;
            this.id = id;
            this.name = name;
            this.type = type;
            this.subtype = null;
            if (timeout >= 0) this.timeout = timeout;
            else this.timeout = 0;
            this.must = must;
        }


        /**********************/
        /** MELVEZA KOMUNIKACE ***/
        /**********************/
        
        // čtení
        public String sRead(String cmd)
        {
            // For example, id "12" and cmd "T" give "\nA12RT;", and WriteLine then appends the
            // port's newline.
            String cmdcomp = "\n" + addresses["ADDRESS"] + id + operations["READ"] + cmd + charEnd;
            String res = null;
            // With no port found, nothing is sent and the caller sees the same null as for a bad
            // reply.
            if (!parent.portFound) {
                return null;
            }
            try {
                // garbage collect
                parent.sport.DiscardInBuffer();
                // Clearing both buffers drops stale bytes, so ReadLine returns the reply to this
                // request and not a leftover line.
                parent.sport.DiscardOutBuffer();
                // answer request for device
                Thread.Sleep(100);
                // ReadLine blocks until a full line arrives. A timeout or other exception lands in
                // the generic catch and leaves res null.
                parent.sport.WriteLine(cmdcomp);
                // read data
                res = parent.sport.ReadLine();
            } catch (InvalidOperationException ex){
                // Only InvalidOperationException is reported to the parent. Every other failure is
                // swallowed and yields null.
                parent.portError(ex);
            } catch {
                //don't care
            }
            if (res != null) {
                // check data
                String[] logs = res.Split(':');
                // The reply must split into exactly two parts and the payload must start with cmd.
                // For id "12" and cmd "T", the reply "12:T2345" returns "2345", while "12:T2:3" or
                // "13:T2345" returns null.
                if (logs != null && logs.Count() == 2) {
                    if (logs[0] == id && logs[1].Substring(0, 1) == cmd) {
                        // data are right
                        return logs[1].Substring(1);
                    }
                }
            }
            return null;
        }

        // zápis
        public Boolean sWrite(String cmd, String val)
        {
            // No reply is read, so true means only that the datagram was written without an
            // exception.
            String cmdcomp = "\n" + addresses["ADDRESS"] + id + operations["WRITE"] + cmd + val + charEnd;
            if (!parent.portFound) return false;
            // answer request for device
            try {
                // garbage collect
                parent.sport.DiscardInBuffer();
                parent.sport.DiscardOutBuffer();
                Thread.Sleep(100);
                parent.sport.WriteLine(cmdcomp);
            } catch (InvalidOperationException ex) {
                parent.portError(ex);
                return false;
            } catch { //nothing to do
                return false;
            }
            return true;
        }

        // zápis do EEPROM
        public Boolean sSave(String cmd, String val)
        {
            // Same frame as sWrite with the SAVE operation letter, and true again means only that
            // the write succeeded.
            String cmdcomp = "\n" + addresses["ADDRESS"] + id + operations["SAVE"] + cmd + val + charEnd;
            if (!parent.portFound)
            {
                return false;
            }
            // answer request for device
            try {
                // garbage collect
                parent.sport.DiscardInBuffer();
                parent.sport.DiscardOutBuffer();
                Thread.Sleep(100);
                parent.sport.WriteLine(cmdcomp);
            } catch (InvalidOperationException ex) {
                parent.portError(ex);
                return false;
            } catch {
                //nothing to do
                return false;
            }
            return true;
        }


        // zápis N bitu
        public Boolean sLoad(String cmd, UInt32 val)
        {
            //conversion to string
            String cmdcomp = "\n" + addresses["ADDRESS"] + id + operations["LOAD"] + cmd + val.ToString() + charEnd;
            // The value is sent as decimal text, for example 255 becomes "\nA12L<cmd>255;".
            if (!parent.portFound)
            {
                return false;
            }
            // answer request for device
            try {
                // garbage collect
                parent.sport.DiscardInBuffer();
                parent.sport.DiscardOutBuffer();
                Thread.Sleep(100);
                parent.sport.WriteLine(cmdcomp);
            } catch (InvalidOperationException ex) {
                parent.portError(ex);
                return false;
            } catch {
                return false;
            }
            return true;
        }

        // zápis 1 bitu
        public Boolean sLoad(String cmd)
        {
            // A LOAD datagram with no value, just the command between the id and the terminator.
            String cmdcomp = "\n" + addresses["ADDRESS"] + id + operations["LOAD"] + cmd + charEnd;
            if (!parent.portFound)
            {
                return false;
            }
            // answer request for device
            try {
                // garbage collect
                parent.sport.DiscardInBuffer();
                parent.sport.DiscardOutBuffer();
                Thread.Sleep(100);
                parent.sport.WriteLine(cmdcomp);
            } catch (InvalidOperationException ex) {
                parent.portError(ex);
                return false;
            } catch {
                return false;
            }
            return true;
        }

        // zápis a načtení
        public Boolean sWR(String cmdw, String cmdr, String val)
        {
            // A failed write returns at once without sleeping or reading.
            if (!sWrite(cmdw, val))
            {
                // CHYBA
                return false;
            }

            Thread.Sleep(timeout);

            String res = sRead(cmdr);
            // The comparison is exact text, so a read-back of "03" does not confirm a written "3".
            if (res!= null && res == val)
            {
                // OK
                return true;
            }
            // CHYBA
            return false;
        }

        // zápis a načtení
        public Boolean sWRN(String cmdw, String cmdr, UInt32 val)
        {
            // Unlike sWR, the read-back is compared as a number, so a reply "007" confirms val 7.
            if (!sWrite(cmdw, val.ToString()))
            {
                // CHYBA
                return false;
            }

            Thread.Sleep(timeout);

            UInt32 res;
            String read = sRead(cmdr);
            if (read!= null)
            {
                // convert to N bits
                res = 0;
                try {
                    // Non-numeric, negative or too-large text throws here and is reported as a
                    // failed verification.
                    res = UInt32.Parse(read);
                } catch { 
                    // CHYBA
                    return false;
                }

                if (res==val)
                {
                    // OK
                    return true;
                }
            }
            // CHYBA
            return false;
        }

        // zápis do EEPROM a načtení
        public Boolean sSR(String cmds, String cmdr, String val)
        {
            // Same write, wait and read-back pattern as sWR, but the write uses the SAVE
            // operation.
            if (!sSave(cmds, val))
            {
                return false;
            }

            Thread.Sleep(timeout);

            String res = sRead(cmdr);
            if (res != null && res == val)
            {
                return true;
            }
            return false;
        }

        // zápis broadcast
        public Boolean sBtypeWrite(String cmd, String val)
        {
            // Addresses every device whose id shares the first character, for example id "T1"
            // gives "\nBTW<cmd><val>;". The id must be non-empty for Substring, and no reply is
            // read.
            String cmdcomp = "\n" + addresses["BROADCAST"] + id.Substring(0,1) + operations["WRITE"] + cmd + val + charEnd;
            if (!parent.portFound) return false;
            try { 
                // garbage collect
                parent.sport.DiscardInBuffer();
                parent.sport.DiscardOutBuffer();
                // answer request for device
                Thread.Sleep(100);
                parent.sport.WriteLine(cmdcomp);
            } catch (InvalidOperationException ex) {
                parent.portError(ex);
                return false;
            } catch { //nothing to do
                return false;
            }
            return true;
        }



        /**********************/
        /** MELVEZA NASTAVENÍ  ***/
        /**********************/

        // nastaví mód
        public Boolean setMode(String mode)
        {
            // Maps a mode name to its letter, then writes and reads it back through "M". An
            // unknown name returns false without sending anything.
            if (modes.Keys.Contains(mode)) {
                return sWR(cmdMode, cmdMode, modes[mode]);
            }
            return false;
        }

        // je daný mód?
        public Boolean isMode(String mode)
        {
            // Returns false when the name is unknown or no valid reply arrives.
            if (modes.Keys.Contains(mode))
            {
                String res = sRead(cmdMode);
                if (res != null)
                {
                    if (modes[mode] == res)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // není daný mód?
        public Boolean isNotMode(String mode)
        {
            // Also returns false on an unknown name or no reply, so it is not simply the negation
            // of isMode.
            if (modes.Keys.Contains(mode))
            {
                String res = sRead(cmdMode);
                if (res != null)
                {
                    if (modes[mode] != res)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // vrací mód
        public String getMode()
        {
            // Returns the raw mode letter from the device, or null.
            return sRead(cmdMode);
        }

        // loguje mód
        public void logMode()
        {
            String mode = getMode();
            // Reverse lookup from letter to name, for example "M" logs "Mód MEASURE". A null or
            // unlisted letter logs the unknown message.
            if (mode!= null && modes.Values.Contains(mode)) 
            {
                foreach(var key in modes.Keys)
                {
                    if(modes[key] == mode)
                    {
                        loguj("Mód " + key);
                        return;
                    }
                }
            }
            loguj("Mód neznámý");
        }

        // zruší měření
        public void cancelMeasure()
        {
            // Acts only when the device reports MEASURE. The short-circuit || sends a second IDLE
            // request only if the first one fails verification.
            if (getMode() == modes["MEASURE"])
            {
                if(setMode("IDLE") || setMode("IDLE"))
                    loguj("Zajištěno");
                else
                    loguj("Zůstalo odjištěno !!");
            }
        }

        // je připojeno (nějaký mód)?
        public Boolean isConnected()
        {
            // Any reply carrying a known mode letter counts as connected, whatever the mode.
            String mode = getMode();
            if (mode != null)
            {
                if (modes.Values.Contains(mode)) return true;
            }
            return false;
        }


        /***********************/
        /* VIRTUÁLNÍ METODY ****/
        /***********************/

        // naplní záložku závaží
        public virtual void fillContent() { }

        // aktualizuje obsah záložky závaží
        public virtual void refreshContent() { }

        // testy před!/přůběžně/po/protržení zkoušky závaží
        public virtual Boolean preZK() { return true; }
        /// <summary>
        /// The phase hooks in the base class do nothing and report true.
        /// </summary>
        public virtual Boolean priZK() { return true; }
        public virtual Boolean poZK() { return true; }
        public virtual Boolean prrZK() { return true; }

        // načtení parameteru závaží z řetez. reprezentace
        public virtual Boolean loadZK(String zkline) { return true; }

        // uložení parameteru závaží do řetez. reprezentace
        public virtual String saveZK() { return id + ",,,,"; }

        // ukládání csv souboru s výsledky
        public virtual Boolean saveCSV(String dirActZk, String zkTitle, String csvSep) { return false; }


        // kreslení do grafu měření závaží
        public virtual Boolean drawGraph(String dirActZk, String zkTitle, Int32 winW, Int32 winH) { return false; }

        // zobrazení záložky
        public void createTab()
        {
            // The page Name is set to the device name because hideTab removes the page by that
            // name. fillContent then fills the new page.
            myPage = new TabPage(name);
            myPage.Name = name;
            fillContent();
        }

        // zobrazení záložky
        public void showTab()
        {
            // The content is refreshed only when a port exists, so showing a tab offline sends no
            // requests.
            parent.addTab(myPage);
            if (parent.portFound)
            {
                refreshContent();
            } 
        }

        // schování záložky
        public void hideTab()
        {
            // Requires an earlier createTab, because myPage is dereferenced here.
            parent.delTab(myPage.Name);
        }

        // loguje
        protected void loguj(String co)
        {
            // Prefixes every message with the device name in brackets before passing it to the
            // parent's log.
            parent.loguj("[" + name+ "] " + co);
        }
    }
}
