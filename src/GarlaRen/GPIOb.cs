/*
 * Shows named on/off functions, configured as name/read/write/save command sets, as WinForms
 * checkboxes. A manual-control group reads and writes the live state of each function. Four
 * further groups hold the wanted state before, during and after a test and when a test is stopped.
 * The constructor parses the configuration and builds the controls, fillContent places them on
 * myPage, and refreshContent reads current states into the manual group. The phase hooks preZK,
 * priZK, poZK and prrZK push each group's states through the write commands, and loadZK and saveZK
 * convert the four phase groups to and from one comma-separated line keyed by id.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;

namespace GarlaRen {
	public class GPIOb : Deska {
		/// <summary>
		/// Values written for on and off, and compared with what sRead returns: "ON" maps to "1"
		/// and "OFF" to "0".
		/// </summary>
		private readonly Dictionary<string, string> vals = new Dictionary<string, string> { { "ON", "1" }, { "OFF", "0" } };

		/// <summary>
		/// Manual-control checkboxes, one per readable function, each tagged with the function
		/// name; only those with a write command are enabled and clickable.
		/// </summary>
		private CheckBox[] checkState;
		/// <summary>
		/// Per-function save buttons, enabled and wired to a handler only where a save command is
		/// configured.
		/// </summary>
		private Button[] saveState;
		private GroupBox manCtrl;
		/// <summary>
		/// Wanted states for the phase before a test; the next two arrays and checkStopState hold
		/// the during, after and stop phases. All five checkbox arrays stay null when no function
		/// has a read command, which is why the phase methods test for null.
		/// </summary>
		private CheckBox[] checkPreState;
		private CheckBox[] checkPriState;
		private CheckBox[] checkPoState;
		private CheckBox[] checkStopState;
		private GroupBox zkPreG;
		private GroupBox zkPriG;
		private GroupBox zkPoG;
		private GroupBox zkStopG;
		/// <summary>
		/// Function name mapped to its read, write and save command in turn; a name is in cmdsw or
		/// cmdss only if it is also in cmdsr, because parseCmds adds it to cmdsr first.
		/// </summary>
		private Dictionary<string, string> cmdsr = new Dictionary<string, string>();
		private Dictionary<string, string> cmdsw = new Dictionary<string, string>();
		private Dictionary<string, string> cmdss = new Dictionary<string, string>();

		//											Název funkce/cmdRead/cmdWrite/cmdSave
		public GPIOb(HlavniOkno parent, string id, string name, string type, int timeout, bool must, string funs) : base(parent, id, name, type, timeout, must) {
			// Parsing must come first because the number of controls is taken from cmdsr.
			parseCmds(funs);
			// With no readable function no controls are created, and fillContent returns early on
			// the null arrays.
			if(cmdsr.Count() > 0) {
				manCtrl = new GroupBox();
				zkPreG = new GroupBox();
				zkPriG = new GroupBox();
				zkPoG = new GroupBox();
				zkStopG = new GroupBox();
				checkState = new CheckBox[cmdsr.Count()];
				checkPreState = new CheckBox[cmdsr.Count()];
				checkPriState = new CheckBox[cmdsr.Count()];
				checkPoState = new CheckBox[cmdsr.Count()];
				checkStopState = new CheckBox[cmdsr.Count()];
				saveState = new Button[cmdsr.Count()];
				// i is both the row index and, after the loop, the row count used for the group
				// heights.
				ushort i = 0;
				foreach(string key in cmdsr.Keys) {
					checkState[i] = new CheckBox();
					checkPreState[i] = new CheckBox();
					checkPriState[i] = new CheckBox();
					checkPoState[i] = new CheckBox();
					checkStopState[i] = new CheckBox();
					saveState[i] = new Button();
					checkState[i].Name = "labGPIObCheck-" + i + "_" + id;
					checkState[i].Checked = false;
					// Rows start at 30 and are 32 pixels apart, so three functions sit at 30, 62
					// and 94.
					checkState[i].Top = 30 + i * 32;
					checkState[i].Left = 32;
					checkState[i].Text = key;
					checkState[i].Width = 132;
					checkState[i].Enabled = false;
					checkState[i].Tag = key;
					checkPreState[i].Name = "labGPIObCheckPre-" + i + "_" + id;
					checkPreState[i].Checked = false;
					checkPreState[i].Top = 30 + i * 32;
					checkPreState[i].Left = 32;
					checkPreState[i].Text = key;
					checkPreState[i].Width = 132;
					checkPreState[i].Enabled = false;
					checkPreState[i].CheckState = CheckState.Unchecked;
					checkPreState[i].Tag = key;
					checkPriState[i].Name = "labGPIObCheckPri-" + i + "_" + id;
					checkPriState[i].Checked = false;
					checkPriState[i].Top = 30 + i * 32;
					checkPriState[i].Left = 32;
					checkPriState[i].Text = key;
					checkPriState[i].Width = 132;
					checkPriState[i].Enabled = false;
					checkPriState[i].CheckState = CheckState.Unchecked;
					checkPriState[i].Tag = key;
					checkPoState[i].Name = "labGPIObCheckPo-" + i + "_" + id;
					checkPoState[i].Checked = false;
					checkPoState[i].Top = 30 + i * 32;
					checkPoState[i].Left = 32;
					checkPoState[i].Text = key;
					checkPoState[i].Width = 132;
					checkPoState[i].Enabled = false;
					checkPoState[i].CheckState = CheckState.Unchecked;
					checkPoState[i].Tag = key;
					checkStopState[i].Name = "labGPIObCheckStop-" + i + "_" + id;
					checkStopState[i].Checked = false;
					checkStopState[i].Top = 30 + i * 32;
					checkStopState[i].Left = 32;
					checkStopState[i].Text = key;
					checkStopState[i].Width = 132;
					checkStopState[i].Enabled = false;
					checkStopState[i].CheckState = CheckState.Unchecked;
					checkStopState[i].Tag = key;
					saveState[i].Name = "labGPIObSave-" + i + "_" + id;
					saveState[i].Text = "Uložit trvale";
					saveState[i].Top = 30 + i * 32;
					saveState[i].Left = 32 + 138;
					saveState[i].Width = 100;
					saveState[i].Enabled = false;
					saveState[i].Tag = key;
					// Only writable functions get an enabled manual box with a click handler and
					// enabled phase boxes; read-only functions show their state but cannot be
					// switched or scheduled.
					if(cmdsw.Keys.Contains(key)) {
						checkState[i].Enabled = true;
						checkState[i].Click += new EventHandler(GPIObCheck_Click);
						checkPreState[i].Enabled = true;
						checkPriState[i].Enabled = true;
						checkPoState[i].Enabled = true;
						checkStopState[i].Enabled = true;
					}
					if(cmdss.Keys.Contains(key)) {
						saveState[i].Enabled = true;
						saveState[i].Click += new EventHandler(GPIObSave_Click);
					}
					i++;
				}
				manCtrl.Name = "manCtrl_" + id;
				manCtrl.Text = "Manuální ovládání";
				manCtrl.Width = 290;
				// Each group is 48 pixels taller than its rows span; three functions give 48 + 96
				// = 144.
				manCtrl.Height = 48 + i * 32;
				manCtrl.Top = 24;
				manCtrl.Left = 16;
				zkPreG.Name = "zkPreG_" + id;
				zkPreG.Text = "Před zkouškou";
				zkPreG.Width = 180;
				zkPreG.Height = 48 + i * 32;
				zkPreG.Top = 24;
				// Groups sit side by side with 16-pixel gaps: with the 290-wide manual group at
				// 16, the 180-wide phase groups start at 322, 518, 714 and 910.
				zkPreG.Left = 16 + manCtrl.Width + 16;
				zkPriG.Name = "zkPriG_" + id;
				zkPriG.Text = "Při zkoušce";
				zkPriG.Width = 180;
				zkPriG.Height = 48 + i * 32;
				zkPriG.Top = 24;
				zkPriG.Left = 16 + manCtrl.Width + 16 + zkPreG.Width + 16;
				zkPoG.Name = "zkPoG_" + id;
				zkPoG.Text = "Po zkoušce";
				zkPoG.Width = 180;
				zkPoG.Height = 48 + i * 32;
				zkPoG.Top = 24;
				zkPoG.Left = 16 + manCtrl.Width + 16 + (zkPreG.Width + 16) * 2;
				zkStopG.Name = "zkStopG_" + id;
				zkStopG.Text = "Při zastavení zkoušky";
				zkStopG.Width = 180;
				zkStopG.Height = 48 + i * 32;
				zkStopG.Top = 24;
				zkStopG.Left = 16 + manCtrl.Width + 16 + (zkPreG.Width + 16) * 3;
			}
		}
		/// <summary>
		/// Entries are separated by ';' and each must have exactly four '/' parts,
		/// name/read/write/save; other entries are ignored, and an empty field or "_" means the
		/// command is absent. An entry without a read command is dropped even if it has write or
		/// save commands, so "Lamp/r1/w1/_" gives a readable, writable function with no save
		/// command.
		/// </summary>
		private void parseCmds(string funs) {
			// A null string leaves the empty dictionaries from the field initializers, so the
			// constructor builds no controls.
			if(funs == null) return;
			cmdsr = new Dictionary<string, string>();
			cmdsw = new Dictionary<string, string>();
			cmdss = new Dictionary<string, string>();
			try {
				string[] items = funs.Split(';');
				foreach(string item in items) {
					try {
						string[] subitems = item.Split('/');
						if(subitems != null && subitems.Count() == 4) {
							if(subitems[1].Length > 0 && subitems[1] != "_") {
								// A repeated name makes Add throw here, before its write or save
								// command is added, so the first entry wins and the repeat is
								// logged as bad configuration.
								cmdsr.Add(subitems[0], subitems[1]);
								if(subitems[2].Length > 0 && subitems[2] != "_") cmdsw.Add(subitems[0], subitems[2]);
								if(subitems[3].Length > 0 && subitems[3] != "_") cmdss.Add(subitems[0], subitems[3]);
							}
						}
					} catch {
						loguj("Špatná konfigurace \"" + item + "\"");
					}
				}
			} catch {
			}
		}

		public void GPIObCheck_Click(object sender, EventArgs e) {
			CheckBox co = (CheckBox)sender;
			if(co != null) {
				string name = co.Tag.ToString();
				if(cmdsw.Keys.Contains(name) && cmdsr.Keys.Contains(name)) {
					if(co.Checked) {
						// The write command, the read command and the value are all passed to sWR;
						// when it reports failure the box is put back so it does not show a state
						// that was not set.
						if(!sWR(cmdsw[name], cmdsr[name], vals["ON"])) {
							loguj("Chyba zapnutí funkce \"" + name + "\"");
							// The handler is attached to Click, not CheckedChanged, and setting
							// Checked does not raise Click, so this revert does not start another
							// write.
							co.Checked = false;
						} else {
							loguj(name + " zapnuto");
						}
					} else {
						if(!sWR(cmdsw[name], cmdsr[name], vals["OFF"])) {
							loguj("Chyba vypnutí funkce \"" + name + "\"");
							co.Checked = true;
						} else {
							loguj(name + " vypnuto");
						}
					}
				}
			}
		}
		/// <summary>
		/// Stores the manual box's current state through the save command; the phase boxes play no
		/// part here.
		/// </summary>
		public void GPIObSave_Click(object sender, System.EventArgs e) {
			Button bt = (Button)sender;
			if(bt != null) {
				string name = bt.Tag.ToString();
				bool state = false;
				bool found = false;
				// Tags come from dictionary keys and are therefore distinct, so at most one box
				// matches.
				foreach(CheckBox cb in checkState) {
					if(cb.Tag.ToString() == name) {
						found = true;
						// Checked is also true for an Indeterminate box, so a function whose state
						// was not read, or not yet refreshed, is saved as ON.
						state = cb.Checked;
					}
				}
				if(!found) {
					loguj("Nelze uložit " + name);
					return;
				}
				if(cmdss.Keys.Contains(name) && cmdsr.Keys.Contains(name)) {
					if(state) {
						if(!sSR(cmdss[name], cmdsr[name], vals["ON"])) {
							loguj("Chyba uložení funkce \"" + name + "\"");
						} else {
							loguj(name + " zapnutí trvale uloženo");
						}
					} else {
						if(!sSR(cmdss[name], cmdsr[name], vals["OFF"])) {
							loguj("Chyba uložení funkce \"" + name + "\"");
						} else {
							loguj(name + " vypnutí trvale uloženo");
						}
					}
				} else {
					loguj("Nelze uložit " + name);
				}
			}
		}
		/// <summary>
		/// Switches to IDLE first, applies each writable function's pre-test state, then switches
		/// to MEASURE. A failure does not stop the loop: every function is still tried, and the
		/// result is false if any write or the MEASURE switch fails. The result of the IDLE switch
		/// is not checked.
		/// </summary>
		public override bool preZK() {
			bool ok = true;
			setMode("IDLE");
			if(checkPreState != null) {
				foreach(CheckBox co in checkPreState) {
					string name = co.Tag.ToString();
					if(cmdsw.Keys.Contains(name) && cmdsr.Keys.Contains(name)) {
						// An Indeterminate box, for example one loaded from "?", also counts as
						// Checked here and is written as ON.
						if(co.Checked) {
							if(!sWR(cmdsw[name], cmdsr[name], vals["ON"])) {
								loguj("Chyba zapnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " zapnuto");
							}
						} else {
							if(!sWR(cmdsw[name], cmdsr[name], vals["OFF"])) {
								loguj("Chyba vypnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " vypnuto");
							}
						}
					} else {
						// Functions without a write command are skipped silently; only a name
						// missing from cmdsr is logged.
						if(!cmdsr.Keys.Contains(name)) {
							loguj("Chybná funkce " + co.Tag.ToString());
						}
					}
				}
				if(!setMode("MEASURE")) ok = false;
				return ok;
			} else {
				// Null arrays mean no readable function was configured, so the hook reports
				// failure.
				loguj("Akce před zkouškou není definována");
				return false;
			}
		}
		/// <summary>
		/// Works like preZK with the during-test states, but changes no mode.
		/// </summary>
		public override bool priZK() {
			bool ok = true;
			if(checkPriState != null) {
				foreach(CheckBox co in checkPriState) {
					string name = co.Tag.ToString();
					if(cmdsw.Keys.Contains(name) && cmdsr.Keys.Contains(name)) {
						if(co.Checked) {
							if(!sWR(cmdsw[name], cmdsr[name], vals["ON"])) {
								loguj("Chyba zapnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " zapnuto");
							}
						} else {
							if(!sWR(cmdsw[name], cmdsr[name], vals["OFF"])) {
								loguj("Chyba vypnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " vypnuto");
							}
						}
					} else {
						if(!cmdsr.Keys.Contains(name)) {
							loguj("Chybná funkce " + co.Tag.ToString());
						}
					}
				}
				return ok;
			} else {
				loguj("Akce před zkouškou není definována");
				return false;
			}
		}
		/// <summary>
		/// Works like preZK with the after-test states, but changes no mode.
		/// </summary>
		public override bool poZK() {
			bool ok = true;
			if(checkPoState != null) {
				foreach(CheckBox co in checkPoState) {
					string name = co.Tag.ToString();
					if(cmdsw.Keys.Contains(name) && cmdsr.Keys.Contains(name)) {
						if(co.Checked) {
							if(!sWR(cmdsw[name], cmdsr[name], vals["ON"])) {
								loguj("Chyba zapnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " zapnuto");
							}
						} else {
							if(!sWR(cmdsw[name], cmdsr[name], vals["OFF"])) {
								loguj("Chyba vypnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " vypnuto");
							}
						}
					} else {
						if(!cmdsr.Keys.Contains(name)) {
							loguj("Chybná funkce " + co.Tag.ToString());
						}
					}
				}
				return ok;
			} else {
				loguj("Akce před zkouškou není definována");
				return false;
			}
		}
		/// <summary>
		/// Applies the stop states, then returns to IDLE; a failed write or a failed mode switch
		/// makes the result false.
		/// </summary>
		public override bool prrZK() {
			bool ok = true;
			if(checkStopState != null) {
				foreach(CheckBox co in checkStopState) {
					string name = co.Tag.ToString();
					if(cmdsw.Keys.Contains(name) && cmdsr.Keys.Contains(name)) {
						if(co.Checked) {
							if(!sWR(cmdsw[name], cmdsr[name], vals["ON"])) {
								loguj("Chyba zapnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " zapnuto");
							}
						} else {
							if(!sWR(cmdsw[name], cmdsr[name], vals["OFF"])) {
								loguj("Chyba vypnutí funkce \"" + name + "\"");
								ok = false;
							} else {
								loguj(name + " vypnuto");
							}
						}
					} else {
						if(!cmdsr.Keys.Contains(name)) {
							loguj("Chybná funkce " + co.Tag.ToString());
						}
					}
				}
				if(!setMode("IDLE")) {
					ok = false;
				}
				return ok;
			} else {
				loguj("Akce pro zastavení zkoušky není definována");
				return false;
			}
		}

		/// <summary>
		/// Reads the format saveZK writes: id, then pre, during, after and stop sections, each of
		/// name/value items joined by ';'. Nothing changes and false is returned unless there are
		/// at least five fields, the first equals id and every section has exactly one item per
		/// function. With functions A and B, "d1,A/1;B/0,A/0;B/0,A/1;B/?,A/0;B/0" checks pre-test
		/// A, makes after-test B Indeterminate and returns true.
		/// </summary>
		public override bool loadZK(string zkline) {
			if(zkline == null) return false;
			string[] its = zkline.Split(',');
			if(its.Count() > 4) {
				if(its[0] == id) {
					string[] pres = its[1].Split(';');
					string[] pris = its[2].Split(';');
					string[] pos = its[3].Split(';');
					string[] stops = its[4].Split(';');
					// With no functions the count is 0 while Split always returns at least one
					// element, so the null arrays are never iterated.
					if(pres.Count() == cmdsr.Count() && pris.Count() == cmdsr.Count() && pos.Count() == cmdsr.Count() && stops.Count() == cmdsr.Count()) {
						foreach(string pre in pres) {
							string[] subitems = pre.Split('/');
							// An item without '/' or naming an unknown function is ignored, though
							// it still counted in the length check above.
							if(subitems.Count() > 1) {
								foreach(CheckBox cb in checkPreState) {
									if(subitems[0] == cb.Tag.ToString()) {
										if(subitems[1] == "1") {
											cb.CheckState = CheckState.Checked;
										} else if(subitems[1] == "0") {
											cb.CheckState = CheckState.Unchecked;
										} else {
											// Any value other than "1" or "0" becomes
											// Indeterminate, which is how the "?" written by
											// saveZK is read back.
											cb.CheckState = CheckState.Indeterminate;
										}
										break;
									}
								}
							}
						}
						foreach(string pri in pris) {
							string[] subitems = pri.Split('/');
							if(subitems.Count() > 1) {
								foreach(CheckBox cb in checkPriState) {
									if(subitems[0] == cb.Tag.ToString()) {
										if(subitems[1] == "1") {
											cb.CheckState = CheckState.Checked;
										} else if(subitems[1] == "0") {
											cb.CheckState = CheckState.Unchecked;
										} else {
											cb.CheckState = CheckState.Indeterminate;
										}
										break;
									}
								}
							}
						}
						foreach(string po in pos) {
							string[] subitems = po.Split('/');
							if(subitems.Count() > 1) {
								foreach(CheckBox cb in checkPoState) {
									if(subitems[0] == cb.Tag.ToString()) {
										if(subitems[1] == "1") {
											cb.CheckState = CheckState.Checked;
										} else if(subitems[1] == "0") {
											cb.CheckState = CheckState.Unchecked;
										} else {
											cb.CheckState = CheckState.Indeterminate;
										}
										break;
									}
								}
							}
						}
						foreach(string stop in stops) {
							string[] subitems = stop.Split('/');
							if(subitems.Count() > 1) {
								foreach(CheckBox cb in checkStopState) {
									if(subitems[0] == cb.Tag.ToString()) {
										if(subitems[1] == "1") {
											cb.CheckState = CheckState.Checked;
										} else if(subitems[1] == "0") {
											cb.CheckState = CheckState.Unchecked;
										} else {
											cb.CheckState = CheckState.Indeterminate;
										}
										break;
									}
								}
							}
						}
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Writes id, then the pre, during, after and stop sections separated by commas, each item
		/// being name/1, name/0, or name/? for Indeterminate; with no functions only id and a comma
		/// are returned. Two functions give a line like "d1,A/1;B/0,A/0;B/0,A/1;B/?,A/0;B/0".
		/// </summary>
		public override string saveZK() {
			string zkline = id + ",";
			if(checkPreState != null && checkPreState.Count() == checkPriState.Count() && checkPriState.Count() == checkPoState.Count() && checkPoState.Count() == checkStopState.Count()) {
				// One buffer serves all four sections; they have equal lengths, so each pass
				// overwrites every entry.
				string[] items = new string[checkPreState.Count()];
				int i = 0;
				foreach(CheckBox cb in checkPreState) {
					if(cb.CheckState == CheckState.Checked) items[i] = cb.Tag.ToString() + "/1"; else if(cb.CheckState == CheckState.Unchecked) items[i] = cb.Tag.ToString() + "/0"; else items[i] = cb.Tag.ToString() + "/?";
					i++;
				}
				// i always equals the count after the loop, so each section is appended; only the
				// last section has no trailing comma.
				if(i == checkPreState.Count()) zkline = zkline + String.Join(";", items) + ",";
				i = 0;
				foreach(CheckBox cb in checkPriState) {
					if(cb.CheckState == CheckState.Checked) items[i] = cb.Tag.ToString() + "/1"; else if(cb.CheckState == CheckState.Unchecked) items[i] = cb.Tag.ToString() + "/0"; else items[i] = cb.Tag.ToString() + "/?";
					i++;
				}
				if(i == checkPriState.Count()) zkline = zkline + String.Join(";", items) + ",";
				i = 0;
				foreach(CheckBox cb in checkPoState) {
					if(cb.CheckState == CheckState.Checked) items[i] = cb.Tag.ToString() + "/1"; else if(cb.CheckState == CheckState.Unchecked) items[i] = cb.Tag.ToString() + "/0"; else items[i] = cb.Tag.ToString() + "/?";
					i++;
				}
				if(i == checkPoState.Count()) zkline = zkline + String.Join(";", items) + ",";
				i = 0;
				foreach(CheckBox cb in checkStopState) {
					if(cb.CheckState == CheckState.Checked) items[i] = cb.Tag.ToString() + "/1"; else if(cb.CheckState == CheckState.Unchecked) items[i] = cb.Tag.ToString() + "/0"; else items[i] = cb.Tag.ToString() + "/?";
					i++;
				}
				if(i == checkStopState.Count()) zkline += String.Join(";", items);
			}
			return zkline;
		}
		/// <summary>
		/// Puts the groups on myPage. Manual boxes start Indeterminate until refreshContent reads
		/// the real states.
		/// </summary>
		public override void fillContent() {
			if(checkState == null) return;
			foreach(CheckBox cb in checkState) {
				if(cmdsr.Keys.Contains(cb.Tag.ToString())) {
					cb.CheckState = CheckState.Indeterminate;
					manCtrl.Controls.Add(cb);
				} else {
					loguj("Chybná funkce " + cb.Tag.ToString());
				}
			}
			// A save button is shown only when its function has both a save and a write command; a
			// save-only function's button is created and enabled but never added.
			foreach(Button bt in saveState) {
				if(cmdss.Keys.Contains(bt.Tag.ToString()) && cmdsw.Keys.Contains(bt.Tag.ToString())) {
					manCtrl.Controls.Add(bt);
				}
			}
			myPage.Controls.Add(manCtrl);
			foreach(CheckBox cb in checkPreState) {
				if(cmdsr.Keys.Contains(cb.Tag.ToString())) {
					cb.CheckState = CheckState.Indeterminate;
					zkPreG.Controls.Add(cb);
					// Every phase box ends Unchecked once added, so states loaded by loadZK before
					// this call are lost.
					cb.CheckState = CheckState.Unchecked;
				} else {
					loguj("Chybná funkce " + cb.Tag.ToString());
				}
			}
			myPage.Controls.Add(zkPreG);
			foreach(CheckBox cb in checkPriState) {
				if(cmdsr.Keys.Contains(cb.Tag.ToString())) {
					cb.CheckState = CheckState.Indeterminate;
					zkPriG.Controls.Add(cb);
					cb.CheckState = CheckState.Unchecked;
				} else {
					loguj("Chybná funkce " + cb.Tag.ToString());
				}
			}
			myPage.Controls.Add(zkPriG);
			foreach(CheckBox cb in checkPoState) {
				if(cmdsr.Keys.Contains(cb.Tag.ToString())) {
					cb.CheckState = CheckState.Indeterminate;
					zkPoG.Controls.Add(cb);
					cb.CheckState = CheckState.Unchecked;
				} else {
					loguj("Chybná funkce " + cb.Tag.ToString());
				}
			}
			myPage.Controls.Add(zkPoG);
			foreach(CheckBox cb in checkStopState) {
				if(cmdsr.Keys.Contains(cb.Tag.ToString())) {
					cb.CheckState = CheckState.Indeterminate;
					zkStopG.Controls.Add(cb);
					cb.CheckState = CheckState.Unchecked;
				} else {
					loguj("Chybná funkce " + cb.Tag.ToString());
				}
			}
			myPage.Controls.Add(zkStopG);
		}

		public override void refreshContent() {
			refreshCheckState();
		}

		/// <summary>
		/// Reads each function's live state through its read command: "1" gives Checked, "0"
		/// Unchecked and anything else Indeterminate. Setting CheckState does not raise Click, so a
		/// refresh never triggers a write.
		/// </summary>
		private void refreshCheckState() {
			if(checkState == null) return;
			foreach(CheckBox cb in checkState) {
				if(cmdsr.Keys.Contains(cb.Tag.ToString())) {
					string state = sRead(cmdsr[cb.Tag.ToString()]);
					if(state == vals["ON"]) {
						cb.CheckState = CheckState.Checked;
					} else if(state == vals["OFF"]) {
						cb.CheckState = CheckState.Unchecked;
					} else {
						cb.CheckState = CheckState.Indeterminate;
					}
				}
			}
		}
	}
}
