/*
 * Keeps message logs for a Gtk TextView: one shared log and one log for each idpos, each capped at
 * a line count the caller gives. CreateNach appends a message to both logs and reserves a slot
 * that records where a paired message belongs. CreateKon then inserts its message at that recorded
 * place, or appends it when no valid slot is given, and frees the slot. Each idpos also has a row
 * in a ListStore kept in name order. NewTekpoz chooses which log is shown, and the Create methods
 * copy their changes into the TextView only for the log that is shown.
 */
using System;
using Gtk;
using System.Xml.XPath;

namespace Warehouse.Presentation
{
	class CollPos
	{
		TextView frm;
		ListStore lst;
		/// <summary>
		/// Slot table for the shared log. -1 marks a free slot; any other value is the index in
		/// soob where the paired CreateKon message will go.
		/// </summary>
		int[] msm = new int[100];
		string[] soob = new string[0];
		int curpoz = 0;
		/// <summary>
		/// Holds one Pos per distinct idpos, in order of first arrival. Its index + 1 is the number
		/// used by tekpoz and by the list rows.
		/// </summary>
		System.Collections.Generic.List<Pos> mpos =
			new System.Collections.Generic.List<Pos> ();
		/// <summary>
		/// 0 shows the shared log; n shows mpos[n - 1].
		/// </summary>
		int tekpoz = 0;
		
		/// <summary>
		/// Leaves frm and lst null and every msm slot at 0 rather than -1, so no shared slot reads
		/// as free.
		/// </summary>
		public CollPos ()
		{
		}

		public CollPos (TextView frm, ListStore lst)
		{
			for (int i = 0; i < 100; i++) msm [i] = -1;
			this.frm = frm;
			this.lst = lst;
		}
		
		/// <summary>
		/// nompoz and nompozs return the slots reserved in the Pos table and the shared table.
		/// Passing them back to CreateKon puts its message right after this one.
		/// </summary>
		public void CreateNach(int kvstring,ref int nompoz,ref int nompozs,
			string idpos,string soobwind,string namepos)
		{
			int pozpos;
			int i;
			
			pozpos = -1;
			for (i = 0; i < mpos.Count; i++)
			{
				if (idpos == mpos[i].IdPos)
				{
					pozpos = i;
					break;
				}
			}
			if (pozpos < 0)
			{
				pozpos = mpos.Count;
				mpos.Add (new Pos (idpos, namepos));
				Gtk.Application.Invoke (delegate {
					TreeIter iter;
					// Row 0 is never passed over: comparing starts at the second row and pozic
					// starts at 1. For example, rows All, Bar, Foo and namepos Cat give pozic 2.
					int pozic = 1;
					lst.GetIterFirst (out iter);
					while (lst.IterNext (ref iter))
					{
						if (namepos.CompareTo 
							((string)lst.GetValue (iter, 0)) < 0)
						{
							break;
						}
						pozic++;
					}
					// Column 1 gets pozpos + 1, the tekpoz number for this Pos. The iter is kept
					// so that a rename can remove the row.
					mpos[pozpos].Iter = lst.InsertWithValues
						(pozic,namepos,pozpos + 1,
						 namepos + Environment.NewLine + "  (" + idpos + ")");
				});
			}
			else if (mpos[pozpos].NamePos != namepos)
			{
				mpos[pozpos].NamePos = namepos;
				Gtk.Application.Invoke (delegate {
					TreeIter iter = mpos[pozpos].Iter;
					lst.Remove (ref iter);
					int pozic = 1;
					lst.GetIterFirst (out iter);
					while (lst.IterNext (ref iter))
					{
						if (namepos.CompareTo 
							((string)lst.GetValue (iter, 0)) < 0)
						{
							break;
						}
						pozic++;
					}
					mpos[pozpos].Iter = lst.InsertWithValues
						(pozic,namepos,pozpos + 1,
						 namepos + Environment.NewLine + "  (" + idpos + ")");
				});
			} 
			
			nompoz = -1;
			// Takes the first free slot. If all 20 are in use, nompoz stays -1 and the assignment
			// below throws IndexOutOfRangeException.
			for (i = 0; i < 20; i++)
			{
				if (mpos[pozpos].Msm[i] == -1)
				{
					nompoz = i;
					break;
				}
			}			
			int kvst = mpos[pozpos].SoobPos.GetLength (0);
			int sm = 0;
			// Once the log holds kvstring lines, the oldest line is dropped and every reservation
			// moves up one. Because of kvst > 1, a log always reaches at least 2 lines. For
			// example, kvstring 3 and lines a, b, c give sm 1, kvst 2 and the new log b, c, new.
			if (kvst >= kvstring && kvst > 1)
			{
				sm = 1;
				for (i = 0; i < 20; i++)
				{
					if (mpos[pozpos].Msm[i] >= 0)
						mpos[pozpos].Msm[i]--;
				}
				kvst--;
			}
			// Stores the index just past the new line, where CreateKon will insert. In the example
			// above that index is 3.
			mpos[pozpos].Msm[nompoz] = kvst + 1;
			string[] soob = new string[kvst + 1];
			Array.Copy (mpos[pozpos].SoobPos,sm,soob,0,kvst);
			soob [kvst] = soobwind;
			mpos[pozpos].SoobPos = soob;
			// Buffer line n matches entry n only while each message is a single line ending in a
			// line break.
			if (pozpos + 1 == tekpoz)
			{
				// The copies are needed because the delegate runs later and captures variables,
				// and kvst and sm are reused below for the shared log.
				int kvstp = kvst, smp = sm;
				Gtk.Application.Invoke (delegate {
					if (smp == 1)
					{
						TextIter firstLineStart = frm.Buffer.GetIterAtLine (0);
						TextIter secondLineStart = frm.Buffer.GetIterAtLine (1);
						frm.Buffer.Delete (ref firstLineStart,ref secondLineStart);
					}
					TextIter insertIter = frm.Buffer.GetIterAtLine (kvstp);
					TextMark tm = frm.Buffer.CreateMark ("eot",insertIter,false);
					frm.ScrollToMark (tm, 0, false, 0, 0);
					frm.Buffer.Insert (ref insertIter,soobwind);
				});
			}
			// Same reservation, trimming and appending, done for the shared log with its 100
			// slots.
			nompozs = -1;
			for (i = 0; i < 100; i++)
			{
				if (this.msm[i] == -1)
				{
					nompozs = i;
					break;
				}
			}
			kvst = this.soob.GetLength (0);
			sm = 0;
			if (kvst >= kvstring && kvst > 1)
			{
				sm = 1;
				for (i = 0; i < 100; i++)
				{
					if (this.msm[i] >= 0)
						this.msm[i]--;
				}
				kvst--;
			}
			this.msm[nompozs] = kvst + 1;
			soob = new string[kvst + 1];
			Array.Copy (this.soob,sm,soob,0,kvst);
			soob [kvst] = soobwind;
			this.soob = soob;
			if (tekpoz == 0)
			{
				Gtk.Application.Invoke (delegate {
					if (sm == 1)
					{
						TextIter firstLineStart = frm.Buffer.GetIterAtLine (0);
						TextIter secondLineStart = frm.Buffer.GetIterAtLine (1);
						frm.Buffer.Delete (ref firstLineStart,ref secondLineStart);
					}
					TextIter insertIter = frm.Buffer.GetIterAtLine (kvst);
					TextMark tm = frm.Buffer.CreateMark ("eot",insertIter,false);
					frm.ScrollToMark (tm, 0, false, 0, 0);
					frm.Buffer.Insert (ref insertIter,soobwind);
				});
			}			
		}

		/// <summary>
		/// Inserts soobwind at the reserved indices and then frees the slots. nompoz and nompozs
		/// are only read.
		/// </summary>
		public void CreateKon (int kvstring,ref int nompoz,ref int nompozs,
			string idpos,string soobwind,string namepos)
		{			
			int pozpos;
			int i;
			
			pozpos = -1;
			for (i = 0; i < mpos.Count; i++)
			{
				if (idpos == mpos[i].IdPos)
				{
					pozpos = i;
					break;
				}
			}
			if (pozpos < 0)
			{
				pozpos = mpos.Count;
				mpos.Add (new Pos (idpos, namepos));
				Gtk.Application.Invoke (delegate {
					TreeIter iter;
					int pozic = 1;
					lst.GetIterFirst (out iter);
					while (lst.IterNext (ref iter))
					{
						if (namepos.CompareTo 
							((string)lst.GetValue (iter, 0)) < 0)
						{
							break;
						}
						pozic++;
					}
					mpos[pozpos].Iter = lst.InsertWithValues
						(pozic,namepos,pozpos + 1,
						 namepos + Environment.NewLine + "  (" + idpos + ")");
				});
			}
			else if (mpos[pozpos].NamePos != namepos)
			{
				mpos[pozpos].NamePos = namepos;
				Gtk.Application.Invoke (delegate {
					TreeIter iter = mpos[pozpos].Iter;
					lst.Remove (ref iter);
					int pozic = 1;
					lst.GetIterFirst (out iter);
					while (lst.IterNext (ref iter))
					{
						if (namepos.CompareTo 
							((string)lst.GetValue (iter, 0)) < 0)
						{
							break;
						}
						pozic++;
					}
					mpos[pozpos].Iter = lst.InsertWithValues
						(pozic,namepos,pozpos + 1,
						 namepos + Environment.NewLine + "  (" + idpos + ")");
				});
			} 
			
			int nst = -1;
			int sm;
			// An empty soobwind leaves the Pos log unchanged, but the slot is still freed below.
			if (soobwind.Length > 0)
			{
				int kvst = mpos[pozpos].SoobPos.GetLength (0);
				int kvstnov = kvst + 1;
				// kvstnov is the new length, and sm is 1 when the oldest line is dropped.
				if (kvst >= kvstring && kvst > 1)
					kvstnov--;
				string[] soob = new string[kvstnov];
				sm = kvst + 1 - kvstnov;
				if (nompoz >= 0 && nompoz < 20)
				{
					nst = mpos[pozpos].Msm[nompoz];
					if (nst >= 0)
					{
						// Other reservations at or after nst point past the inserted line, so they
						// move down one. A trim then moves all of them up one, this one included.
						for (i = 0; i < 20; i++)
						{
							if (mpos[pozpos].Msm[i] >= 0 && 
							    nst <= mpos[pozpos].Msm[i] &&
							    i != nompoz)
								mpos[pozpos].Msm[i]++;
						}
						if (sm > 0)
						{
							for (i = 0; i < 20; i++)
							{
								if (mpos[pozpos].Msm[i] >= 0)
									mpos[pozpos].Msm[i]--;
							}
						}
						nst = mpos[pozpos].Msm[nompoz];
						// If trimming pushed this reservation below 0, the message is not added to
						// the Pos log.
						if (nst >= 0)
						{
							// For example, lines s1, x with Msm[nompoz] 1 and no trim become s1,
							// soobwind, x.
							if (nst > 0)
								Array.Copy (mpos[pozpos].SoobPos,sm,soob,0,nst);
							soob [nst] = soobwind;
							Array.Copy (mpos[pozpos].SoobPos,nst + sm,
							            soob,nst + 1,kvst - nst - sm);
						}
					}
				}
				else
				{
					Array.Copy (mpos[pozpos].SoobPos,sm,soob,0,kvst - sm);
					nst = kvstnov - 1;
					soob [nst] = soobwind;
				}
				if (nst >= 0)
					mpos[pozpos].SoobPos = soob;
				if (pozpos + 1 == tekpoz && nst >= 0)
				{
					// The copies keep the delegate from seeing nst and sm after the shared-log
					// block reuses them.
					int nstp = nst, smp = sm;
					Gtk.Application.Invoke (delegate {
						if (smp == 1)
						{
							TextIter firstLineStart = frm.Buffer.GetIterAtLine (0);
							TextIter secondLineStart = frm.Buffer.GetIterAtLine (1);
							frm.Buffer.Delete (ref firstLineStart,ref secondLineStart);
						}
						TextIter iter = frm.Buffer.GetIterAtLine (nstp);
						TextMark tm = frm.Buffer.CreateMark ("eot",iter,false);
						frm.ScrollToMark (tm, 0, false, 0, 0);
						frm.Buffer.Insert (ref iter,soobwind);
					});
				}	
			}
			if (nompoz >= 0 && nompoz < 20)
				mpos[pozpos].Msm[nompoz] = -1;
			
			{
				// Same insertion for the shared log, which is shown when tekpoz is 0.
				int kvst = this.soob.GetLength (0);
				int kvstnov = kvst + 1;
				if (kvst >= kvstring && kvst > 1)
					kvstnov--;
				string[] soob = new string[kvstnov];
				sm = kvst + 1 - kvstnov;
				if (nompozs >= 0 && nompozs < 100)
				{
					nst = this.msm[nompozs];
					if (nst >= 0)
					{
						for (i = 0; i < 100; i++)
						{
							if (this.msm[i] >= 0 && 
							    nst <= this.msm[i] &&
							    i != nompozs)
								this.msm[i]++;
						}
						if (sm > 0)
						{
							for (i = 0; i < 100; i++)
							{
								if (this.msm[i] >= 0)
									this.msm[i]--;
							}
						}
						nst = this.msm[nompozs];
						if (nst >= 0)
						{
							if (nst > 0)
								Array.Copy (this.soob,sm,soob,0,nst);
							soob [nst] = soobwind;
							Array.Copy (this.soob,nst + sm,
							            soob,nst + 1,kvst - nst - sm);
						}
					}
				}
				else
				{
					Array.Copy (this.soob,sm,soob,0,kvst - sm);
					nst = kvstnov - 1;
					soob [nst] = soobwind;
				}
				if (nst >= 0)
					this.soob = soob;
				if (tekpoz == 0 && nst >= 0)
				{
					Gtk.Application.Invoke (delegate {
						if (sm == 1)
						{
							TextIter firstLineStart = frm.Buffer.GetIterAtLine (0);
							TextIter secondLineStart = frm.Buffer.GetIterAtLine (1);
							frm.Buffer.Delete (ref firstLineStart,ref secondLineStart);
						}
						TextIter iter = frm.Buffer.GetIterAtLine (nst);
						TextMark tm = frm.Buffer.CreateMark ("eot",iter,false);
						frm.ScrollToMark (tm, 0, false, 0, 0);
						frm.Buffer.Insert (ref iter,soobwind);
					});
				}	
			}	
			if (nompozs >= 0 && nompozs < 100)
				this.msm[nompozs] = -1;			
		}
		
		/// <summary>
		/// Rebuilds the buffer by joining the chosen log's entries, then scrolls to the end. Unlike
		/// the Create methods, it changes the buffer directly rather than through
		/// Gtk.Application.Invoke.
		/// </summary>
		public void NewTekpoz (int ntekpoz)
		{
			tekpoz = ntekpoz;
			if (tekpoz == 0)
			{
				frm.Buffer.Clear ();
				int kvst = soob.Length;
				for (int i = 0; i < kvst; i++)
				    frm.Buffer.Text += soob[i];
				TextIter iter = frm.Buffer.GetIterAtLine (kvst);
				TextMark tm = frm.Buffer.CreateMark ("eot",iter,false);
				frm.ScrollToMark (tm, 0, false, 0, 0);
			}
			else
			{
				int i = tekpoz - 1;
				frm.Buffer.Clear ();
				int kvst = mpos[i].SoobPos.Length;
				for (int y = 0; y < kvst; y++)
				    frm.Buffer.Text += mpos[i].SoobPos[y];
				TextIter iter = frm.Buffer.GetIterAtLine (kvst);
				TextMark tm = frm.Buffer.CreateMark ("eot",iter,false);
				frm.ScrollToMark (tm, 0, false, 0, 0);
			}			
		}

		public TextView FRM
		{
			get
			{
				return frm;
			}
			set
			{
				frm = value;
			}
		}
		
		public ListStore Lst
		{
			get
			{
				return lst;
			}
			set
			{
				lst = value;
			}
		}
		
		/// <summary>
		/// Returns the live array, so changes made outside affect later CreateNach and CreateKon
		/// calls.
		/// </summary>
		public int[] Msm
		{
			get
			{
				return msm;
			}
			set
			{
				msm = value;
			}
		}

		public string[] Soob
		{
			get
			{
				return soob;
			}
			set
			{
				soob = value;
			}
		}
		
		public int CurPoz
		{
			get
			{
				return curpoz;
			}
			set
			{
				curpoz = value;
			}
		}
		
		public System.Collections.Generic.List<Pos> Mpos
		{
			get
			{
				return mpos;
			}
			set
			{
				mpos = value;
			}
		}
	}

	/// <summary>
	/// Holds the log for one idpos. Its 20-slot table works like the shared one in CollPos, and
	/// Iter is its row in the ListStore.
	/// </summary>
	class Pos
	{
		TreeIter iter;
		int[] msm = new int[20];  
		string idpos = "";
		string namepos = "";
		string[] soobpos = new string[0];
		int curpoz = 0;
		
		public Pos ()
		{
		}

		public Pos (string idpos,string namepos)
		{
			for (int i = 0; i < 20; i++) msm[i] = -1;
			this.idpos = idpos;
			this.namepos = namepos;
		}
	
		public int[] Msm
		{
			get
			{
				return msm;
			}
			set
			{
				msm = value;
			}
		}

		public string IdPos
		{
			get
			{
				return idpos;
			}
			set
			{
				idpos = value;
			}
		}

		public string NamePos
		{
			get
			{
				return namepos;
			}
			set
			{
				namepos = value;
			}
		}

		public string[] SoobPos
		{
			get
			{
				return soobpos;
			}
			set
			{
				soobpos = value;
			}
		}
		
		public int CurPoz
		{
			get
			{
				return curpoz;
			}
			set
			{
				curpoz = value;
			}
		}	

		public TreeIter Iter
		{
			get
			{
				return iter;
			}
			set
			{
				iter = value;
			}
		}
	}
}
