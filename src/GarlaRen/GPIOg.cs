/*
 * Drives a firing board over the main window's serial port. The constructor parses the sample
 * limits from the configuration string. BUM then sends one activation command and waits for two
 * replies: first an acknowledgement that echoes the command, then a completion code. The limits
 * are parsed once. The working values Samples and SampleTime are set from the maximums, and
 * SampleTime sets how long BUM waits for the completion reply. prrZK only asks the base class for
 * the IDLE mode, and the board adds nothing to its page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarlaRen
{
    // Deska pro odpalování
    public class GPIOg : Deska
    {
        /// <summary>
        /// Limits parsed from the configuration string. The sample counts fall back to 5000 and the
        /// times, held in milliseconds, fall back to 100.
        /// </summary>
        public uint minSamples;
        public uint maxSamples;
        public ushort minSampleTime;
        public ushort maxSampleTime;
        /// <summary>
        /// Working values, set by parseCmds to the maximums. SampleTime is the wait in milliseconds
        /// before each completion read in BUM.
        /// </summary>
        public uint Samples;
        public ushort SampleTime;

        private readonly Dictionary<string, string> cmdsr = new Dictionary<string, string>() { { "A", "A" }, { "B", "B" }, { "C", "C" }, { "D", "D" }, { "E", "E" }, { "F", "F" }, { "G", "G" }, { "H", "H" }  };
        private readonly Dictionary<string, string> cmdsw = new Dictionary<string, string>() { { "E", "E" }, {"F", "F" }, {"G", "G" }, {"H", "H" }};
        /// <summary>
        /// Together these form the activation payload "XU". BUM expects "id:XU" as the
        /// acknowledgement and cmdBum plus a rets code as the completion reply.
        /// </summary>
        private readonly string cmdBum = "X";
        private readonly string valBum = "U";
        private readonly Dictionary<string, string> vals = new Dictionary<string, string>() { { "ON", "1" }, { "OFF", "0" } };
        private readonly Dictionary<string, string> rets = new Dictionary<string, string>() { { "DONE", "D" }, { "ERROR", "E" } };

        /// <summary>
        /// If funs is null, every limit and working value stays zero, so BUM then reads its
        /// completion replies without waiting.
        /// </summary>
        public GPIOg(HlavniOkno parent, string id, string name, string type, int timeout, bool must, string funs)
            : base(parent, id, name, type, timeout, must)
        {
            parseCmds(funs);
        }

        private void parseCmds(string funs)
        {
            if (funs == null) return;
            try
            {
                // Needs exactly four ';' fields in the order
                // minSamples;maxSamples;minSampleTime;maxSampleTime, with times in seconds. Any
                // other count only logs the error, and every value stays zero.
                string[] funslines = funs.Split(';');
                if (funslines.Count() == 4)
                {
                    double val;
                    uint uival = 0;
                    try
                    {
                        // Text that is not a number, or is negative, throws and becomes 5000. An
                        // explicit 0 is also mapped to 5000, so the count is never zero after this
                        // step.
                        uival = uint.Parse(funslines[0]);
                    }
                    catch
                    {
                        uival = 5000;
                    }
                    if (uival != 0)
                    {
                        minSamples = uival;
                    }
                    else
                    {
                        minSamples = 5000;
                    }
                    uival = 0;
                    try
                    {
                        uival = uint.Parse(funslines[1]);
                    }
                    catch
                    {
                        uival = 5000;
                    }
                    if (uival != 0)
                    {
                        maxSamples = uival;
                    }
                    else
                    {
                        maxSamples = 5000;
                    }
                    val = 0;
                    try
                    {
                        // The invariant culture allows only digits and a '.' decimal point. A
                        // sign, a group separator or surrounding spaces make it throw, and the
                        // default of 0.1 s applies.
                        val = double.Parse(funslines[2], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    }
                    catch
                    {
                        val = 0.1;
                    }
                    // Converts seconds to milliseconds, so "0.25" gives 250. A value of 0 goes to
                    // the else branch and becomes 100 ms.
                    val *= 1000;
                    if (val > 0)
                    {
                        minSampleTime = (ushort)val;
                    }
                    else
                    {
                        minSampleTime = 100;
                    }

                    val = 0;
                    try
                    {
                        val = double.Parse(funslines[3], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    }
                    catch
                    {
                        val = 0.1;
                    }
                    val *= 1000;
                    if (val > 0)
                    {
                        maxSampleTime = (ushort)val;
                    }
                    else
                    {
                        maxSampleTime = 100;
                    }

                    // The working values start at the maximums. For example, "2000;8000;0.05;0.25"
                    // gives Samples 8000 and SampleTime 250.
                    SampleTime = maxSampleTime;
                    Samples = maxSamples;
                }
                else
                {
                    loguj("Špatně definovaná konfigurace");
                }
            }
            catch
            {
                loguj("Špatně definovaná konfigurace");
            }
        }

        /// <summary>
        /// Returns true only when the board both acknowledges the command and then reports DONE.
        /// Each failure is logged before false is returned.
        /// </summary>
        public bool BUM()
        {
            // The command starts with a newline and joins the base's address and write prefixes
            // with this board's id, the payload and the base terminator.
            string command = "\n" + addresses["ADDRESS"] + id + operations["WRITE"] + cmdBum + valBum + charEnd;
            int c; bool f = false; string inds; string[] bits;
            // send activation command, and listen for ack/nack
            if (!parent.portFound) return false;
            // Up to three sends. Each one clears both buffers, waits 100 ms, writes, waits timeout
            // ms and reads one line. A miss waits another timeout before the retry, so with
            // timeout 500 the phase takes at most about 3 × 1100 ms.
            for (c=0;c<3;c++) {
                f = false;
                try
                {
                    parent.sport.DiscardInBuffer();
                    parent.sport.DiscardOutBuffer();
                    System.Threading.Thread.Sleep(100);
                    parent.sport.WriteLine(command);
                }
                catch (InvalidOperationException e)
                {
                    parent.portError(e);
                    return false;
                }
                catch
                {
                    return false;
                }
                System.Threading.Thread.Sleep(timeout);
                inds = null;
                try
                {
                    // A read failure leaves inds null, and that attempt counts as a miss.
                    inds = parent.sport.ReadLine();
                }
                catch (InvalidOperationException e)
                {
                    parent.portError(e);
                }
                catch
                {
                }
                if (inds != null)
                {
                    bits = inds.Split(':');
                    // A valid reply splits into exactly two parts. With id "7" the acknowledgement
                    // must be "7:XU".
                    if (bits != null && bits.Count() == 2)
                    {
                        if (bits[0] == id && bits[1] == (cmdBum + valBum))
                        {
                            f = true;
                            break;
                        }
                    }
                }
                System.Threading.Thread.Sleep(timeout);
            }
            if (!f)
            {
                loguj("Nepodařilo odeslat příkaz odpálení");
                return false;
            }
            // Three reads, each after SampleTime ms. A line for another id, or with an unknown
            // code, uses up one read without ending the loop.
            for (c = 0; c < 3; c++)
            {
                f = false;
                System.Threading.Thread.Sleep(SampleTime);
                inds = null;
                try
                {
                    inds = parent.sport.ReadLine();
                }
                catch (InvalidOperationException e)
                {
                    parent.portError(e);
                }
                catch
                {
                }
                if (inds != null)
                {
                    bits = inds.Split(':');
                    if (bits != null && bits.Count() == 2)
                    {
                        if (bits[0] == id)
                        {
                            if (bits[1] == (cmdBum + rets["DONE"]))
                            {
                                f = true;
                                break;
                            }
                            else if (bits[1] == (cmdBum + rets["ERROR"]))
                            {
                                f = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (f)
            {
                loguj("Synchronizace byla generována");
                return true;
            }
            else
            {
                loguj("Nepodařilo vytvořit správnou synchronizaci");
                return false;
            }
        }

        /// <summary>
        /// When the test is stopped, this board only requests the base IDLE mode.
        /// </summary>
        public override bool prrZK()
        {
            return setMode("IDLE");
        }

        public override void fillContent()
        {

        }

        public override void refreshContent()
        {
        }
    }
}
