/*
 * Starts the tool either as a command-line POT generator or as the WinForms editor. Main first
 * treats the arguments as a complete extraction request. Only when that writes no file does it
 * show the setup dialog, if the stored configuration is incomplete, and then the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace TranslationHelper
{
    static class Program
    {
        /// <summary>
        /// None expects a flag; each other state expects that flag's value.
        /// </summary>
        enum ParserState
        {
            None,
            ExpectingAssemblies,
            ExpectingProject,
            ExpectingPotFile
        }

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main(params string[] args)
        {
            // True only when a POT file was written; missing or invalid arguments, including none
            // at all, fall through to the GUI.
            if (ParseCommandLine(args))
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            // Setup is shown when requested or when the POT file, locale folder or project name
            // from LocalConfig is unusable; cancelling it quits.
            if (LocalConfig.AskForSetupOnStartup || !File.Exists(LocalConfig.PotFile) || !Directory.Exists(LocalConfig.LocaleFolder) || string.IsNullOrEmpty(LocalConfig.ProjectName))
            {
                DlgSetup dlg = new DlgSetup();
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            Application.Run(new FrmMain());
        }

        static bool ParseCommandLine(IEnumerable<string> args)
        {
            ParserState state = ParserState.None;

            List<FileEntry> assemblies = new List<FileEntry>();
            string project = string.Empty;
            string potFile = string.Empty;

            // Arguments come as flag/value pairs, such as -a a.dll,b.dll -p Demo -pot demo.pot. -a
            // may repeat and accumulates, while an unknown flag or a second -p or -pot aborts.
            foreach (string key in args)
            {
                switch(state)
                {
					case ParserState.None:
						switch(key)
						{
							case "-a":
								state = ParserState.ExpectingAssemblies;
							break;
							case "-p":
								state = ParserState.ExpectingProject;
							break;
							case "-pot":
								state = ParserState.ExpectingPotFile;
							break;
							default:
								return false;
						}
                        break;
					case ParserState.ExpectingAssemblies:
						foreach (string fileName in key.Split(','))
						{
							assemblies.Add(new FileEntry(fileName.Trim()));
						}
                        state = ParserState.None;
					break;
					case ParserState.ExpectingProject:
						if (!string.IsNullOrEmpty(project))
						{
							return false;
						}
						project = key.Trim();
                        state = ParserState.None;
					break;
					case ParserState.ExpectingPotFile:
						if (!string.IsNullOrEmpty(potFile))
						{
							return false;
						}
						potFile = key.Trim();
                        state = ParserState.None;
					break;
					
					default:
                    throw new ArgumentOutOfRangeException();
                }
            }

			// All three values are required; a trailing -p or -pot with no value leaves that value
			// empty and fails here.
			if (assemblies.Count == 0)
			{
				return false;
			}
			
			if (string.IsNullOrEmpty(project))
			{
				return false;
			}
			
			if (string.IsNullOrEmpty(potFile))
			{
				return false;
			}

            // The write result decides whether Main exits or opens the GUI.
            return POTHelper.WritePotFile(assemblies, potFile, project);
        }
    }
}
