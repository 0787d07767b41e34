/*
 * Builds a page from a Glade layout with a combo box and a text view, and prepares folders under
 * the application folder. It opens an append-mode log and starts a Server on the configured port.
 * The Server receives the same CollPos and log writer the page holds, so both write through shared
 * state. Closing the page closes the writer and stops the server. Picking a combo entry passes
 * that row's integer column to CollPos.NewTekpoz under a lock on the CollPos instance.
 */
using System;
using System.IO;
using System.Threading;
using Gtk;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	public class WbpImport : WbpBase
    {

        /// <summary>
        /// Log writer handed to the Server as well, so both append to the same Log.txt; it is
        /// closed only in OnPageClose.
        /// </summary>
        StreamWriter sw;
        string title;
        /// <summary>
        /// Built from the text view and the combo's store, shared with the Server, and used as the
        /// lock object in Newtekpoz.
        /// </summary>
        CollPos collpos;
        Server ComServer;

        public string Title
        {
            get
            { return title; }
            set
            { title = value; }

        }

        public WbpImport() {

		title = "Обмен с POS";
            InitializeForm();
        }
        		#region Widgets

		[Widget]
		protected VBox vbxImportRoot;
		[Widget]
		protected Label lbImport;
		[Widget]
		protected Fixed fxdImport;
		[Widget]
		protected Label lbvImport;
		[Widget]
		protected ScrolledWindow scrlImport;
		[Widget]
		protected ComboBox cmbImport;
		[Widget]
		protected TextView txtvImport;
		[Widget]
		protected Statusbar stbarImport;

		#endregion

   

       private void InitializeForm()
        {

            // Connect the Glade file
            Glade.XML gxml = FormHelper.LoadGladeXML("WbpImport.glade", "vbxImportRoot");
            // Autoconnect binds the [Widget] fields by name, so vbxImportRoot and cmbImport may be
            // used only after this call.
            gxml.Autoconnect(this);
            Add(vbxImportRoot);
            vbxImportRoot.Show();

            //Формирование путей папок програмы
            string PATH = StoragePaths.AppFolder;

            // Combo Box
            CellRendererText cell = new CellRendererText();
            cmbImport.PackStart(cell, true);
            cmbImport.AddAttribute(cell, "text", 0);
            cmbImport.AddAttribute(cell, "text", 1);
            cmbImport.AddAttribute(cell, "text", 2);
            // Columns are a display string, the integer later passed to NewTekpoz, and a further
            // string.
            ListStore store = new ListStore(typeof(string), typeof(int), typeof(string));
            cmbImport.Model = store;

            store.AppendValues("Все POS - терминалы", 0, "Все POS - терминалы");
            // Active is set before Changed is subscribed, so this first selection does not run
            // OnComboBoxChanged; the only row carries 0 for NewTekpoz.
            cmbImport.Active = 0;
            cmbImport.Changed += new EventHandler(OnComboBoxChanged);

            // текущее положение позиции в textview для выделения красным
            collpos = new CollPos(txtvImport, store);

            //открываем файл Log.txt для записи в него хода событий
            try
            {
                //Создание каталогов для обновления прошивоки и загрузки файлов
                if(!Directory.Exists(System.IO.Path.Combine(PATH, "ServerFiles")))
                    Directory.CreateDirectory(System.IO.Path.Combine(PATH, "ServerFiles"));

                if (!Directory.Exists(System.IO.Path.Combine(PATH, "ServerFiles", "FirmwareUpdate")))
                    Directory.CreateDirectory(System.IO.Path.Combine(PATH, "ServerFiles", "FirmwareUpdate"));

                if (!Directory.Exists(System.IO.Path.Combine(PATH, "ServerFiles", "UploadedFiles")))
                    Directory.CreateDirectory(System.IO.Path.Combine(PATH, "ServerFiles", "UploadedFiles"));
                
                // Append opens or creates the file and writes at its end, so Length here is the
                // size already on disk.
                FileStream fs = new FileStream(System.IO.Path.Combine(PATH, "Log.txt"), FileMode.Append, FileAccess.Write);
                // если лог стал слишком большой, переименуем его в Logp.txt
                if (fs.Length > 50000000)
                {
                    // The stream is closed before the move so the file is not held open; for
                    // example a 60,000,000-byte Log.txt replaces any Logp.txt and a new empty
                    // Log.txt is opened.
                    fs.Close();
                    if (File.Exists(System.IO.Path.Combine(PATH, "Logp.txt")))
                    {
                        File.Delete(System.IO.Path.Combine(PATH, "Logp.txt"));
                    }
                    File.Move(System.IO.Path.Combine(PATH, "Log.txt"), System.IO.Path.Combine(PATH, "Logp.txt"));
                    fs = new FileStream(System.IO.Path.Combine(PATH, "Log.txt"), FileMode.Append, FileAccess.Write);
                }
                sw = new StreamWriter(fs);

                sw.WriteLine(DateTime.Now.ToString() + " Сервер запущен ");
                sw.Flush();
            }
            catch (Exception ex)
            {
                // Any failure in folder creation or log opening shows the message, closes the page
                // and returns, so no Server is started and ComServer stays null.
                MessageDialog dlg = new MessageDialog(null, DialogFlags.Modal, MessageType.Info, ButtonsType.Ok, "Ошибка : " + ex.Message);
                dlg.Run();
                dlg.Destroy();
                OnPageClose();
                return;
            }
            // This runs only when the log was opened, so sw is assigned here.
            int Port = BusinessDomain.AppConfiguration.PosPort;
            int Kv = BusinessDomain.AppConfiguration.PosKvstring;
            // Port and the second setting come from application configuration; ListStart runs only
            // after the log is ready.
            ComServer = new Server(Port, Kv, collpos, sw);
            ComServer.ListStart();
        }
     
        public override ViewProfile ViewProfile
        {
            get
            {
                // Falls back to a new profile with the same name when none is found, so callers
                // never get null.
                ViewProfile vs = ViewProfile.GetByName("ReportResult");
                if (vs == null)
                {
                    vs = new ViewProfile();
                    vs.Name = "ReportResult";
                }
                return vs;
            }
        }

        protected override string PageType
        {
            get { return "Report"; }
        }

        public override string PageDescription
        {
            get { return this.PageTitle; }
        }

        public override string PageTitle
        {
            get { return title; }
        }

        protected override void OnPageClose()
        {
            // Both checks cover the case where InitializeForm returned early before these fields
            // were assigned.
            if(sw!=null)sw.Close();
            if (ComServer != null)ComServer.ListClose();
            base.OnPageClose();
        }



        private void OnComboBoxChanged(object o, EventArgs args)
        {
            ComboBox cb = o as ComboBox;
            if(o==null)return;
            TreeIter iter;
            if (cb.GetActiveIter(out iter))
            {
                // Reads column 1 of the selected row as the integer handed to the worker thread.
                int ind = (int)cb.Model.GetValue(iter, 1);
                Thread myThread = new Thread(Newtekpoz);
                myThread.IsBackground = true;
                myThread.Start(ind);
                // Join makes the handler wait until NewTekpoz finishes before returning to the GTK
                // loop.
                myThread.Join();
            }
        }

        private void Newtekpoz(object ind)
        {
            // Locking the shared CollPos keeps this call from running at the same time as other
            // code that locks that same instance.
            lock(collpos)
            collpos.NewTekpoz((int)ind);
        }

    }
}
