/*
 * Extracts translatable strings from compiled assemblies with Mono.Cecil, and reads and writes
 * them as gettext PO/POT text. Extraction scans every method body with GetStringChecker and
 * collects hits into a dictionary keyed by GetStringChecker.GetKey, merging usages of the same
 * message. WritePoFile serializes such a dictionary after a fixed header. ReadPoFile parses a PO
 * file line by line into the same kind of dictionary, either adding entries or only filling
 * translations of known ones. Text stays in escaped PO form in both directions, so keys built from
 * assemblies and from PO files line up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Mono.Cecil;
using Mono.Cecil.Cil;

namespace TranslationHelper
{
    public class POTHelper
    {
        /// <summary>
        /// Format strings filled by WritePoFile: the header takes {0} language, {1} project and {2}
        /// timestamp, and the entry templates take context, id and translation, or only id and
        /// translation.
        /// </summary>
        private static readonly string headerTemplate;
        private static readonly string getStringTemplate;
        private static readonly string getStringTemplateNoCtxt;

        static POTHelper()
        {
            headerTemplate =
@"# {0} translation of {1}.
# Copyright (C) 2005 the {1}'s copyright holder
# This file is distributed under the same license as the {1} package.
# 
# 
msgid """"
msgstr """"
""Project-Id-Version: \n""
""Report-Msgid-Bugs-To: \n""
""POT-Creation-Date: {2}\n""
""PO-Revision-Date: {2}\n""
""Last-Translator: \n""
""Language-Team: \n""
""MIME-Version: 1.0\n""
""Content-Type: text/plain; charset=UTF-8\n""
""Content-Transfer-Encoding: 8bit\n""";

            getStringTemplate =
@"msgctxt ""{0}""
msgid ""{1}""
msgstr ""{2}""";

            getStringTemplateNoCtxt =
@"msgid ""{0}""
msgstr ""{1}""";
        }

        public static bool WritePotFile(List<FileEntry> assemblies, string potFile, string projectName)
        {
            // MessageKeyComparer orders entries by message text first, so the same text under
            // different contexts is written next to itself.
            SortedDictionary<string, MessageValue> messages = new SortedDictionary<string, MessageValue>(new MessageKeyComparer());

            foreach (FileEntry fileEntry in assemblies)
            {
                // An assembly that cannot be read contributes nothing.
                messages = ReadAssemblyMessages(fileEntry.FilePath, messages);
            }

            try
            {
                WritePoFile(potFile, projectName, messages);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static SortedDictionary<string, MessageValue> ReadAssemblyMessages(string fileName, SortedDictionary<string, MessageValue> messages)
        {
            // A null dictionary is replaced by one with default string ordering, not
            // MessageKeyComparer.
            if (messages == null)
            {
                messages = new SortedDictionary<string, MessageValue>();
            }
            
            AssemblyDefinition assembly;
            try
            {
                assembly = AssemblyDefinition.ReadAssembly(fileName);
            }
            catch (Exception)
            {
                return messages;
            }

            foreach (TypeDefinition type in assembly.MainModule.GetTypes())
            {
                // The "<Module>" pseudo-type is skipped.
                if (type.Name == "<Module>")
                {
                    continue;
                }

                foreach (MethodDefinition ctor in type.Methods.Where(m => m.IsConstructor))
                {
                    GetMethodMessages(ctor, messages);
                }

                foreach (MethodDefinition method in type.Methods.Where(m => !m.IsConstructor))
                {
                    GetMethodMessages(method, messages);
                }
            }
            
            return messages;
        }

        private static void GetMethodMessages(MethodDefinition method, IDictionary<string, MessageValue> messages)
        {
            // Abstract, extern and other bodiless methods have nothing to scan.
            if (method.Body == null)
            {
                return;
            }

            foreach (Instruction instArg in method.Body.Instructions)
            {
                // Only call, function-pointer and object-creation opcodes are handed to
                // GetStringChecker.Match.
                if (instArg.OpCode != OpCodes.Call && instArg.OpCode != OpCodes.Callvirt && instArg.OpCode != OpCodes.Calli && 
                    instArg.OpCode != OpCodes.Ldftn && instArg.OpCode != OpCodes.Ldvirtftn && instArg.OpCode != OpCodes.Newobj && 
                    instArg.OpCode != OpCodes.Initobj)
                {
                    continue;
                }

                string message;
                string context;
                if(GetStringChecker.Match(instArg, out context, out message))
                {
                    // Quotes and line breaks are escaped into PO notation before the key is built,
                    // because ReadPoFile keeps the text between quotes without unescaping; a
                    // literal a"b is keyed as a\"b on both paths.
                    message = message.Replace("\"", "\\\"");
                    message = message.Replace("\n", "\\n");
                    message = message.Replace("\r", "\\r");

                    string key = GetStringChecker.GetKey(context, message);

                    MessageValue msg;
                    // The method's full signature text is the usage reference, recorded once per
                    // message.
                    string strun = method.ToString();
                    if (messages.TryGetValue(key, out msg))
                    {
                        if (!msg.Usages.Contains(strun))
                        {
                            msg.Usages.Add(strun);
                        }
                    }
                    else
                    {
                        // The translation starts empty, so a new entry grades as Error in
                        // MessageValue.
                        msg = new MessageValue()
                        {
                            Context = context,
                            Message = message,
                            Translation = string.Empty,
                        };
                        msg.Usages.Add(strun);
                        messages.Add(key, msg);
                    }
                }
            }
        }

        public static void WritePoFile(string outputFile, string projectName, IDictionary<string, MessageValue> messages)
        {
            // Fills the language slot with LANGUAGE, which ReadPoLanguage then returns for such a
            // file.
            WritePoFile(outputFile, "LANGUAGE", projectName, messages);
        }

        public static void WritePoFile(string outputFile, string languageName, string projectName, IDictionary<string, MessageValue> messages)
        {
            // The file is overwritten, not appended to.
            using (StreamWriter output = new StreamWriter(outputFile, false))
            {
                // DateTime.Now fills both the creation and the revision dates through {2}.
                output.Write(headerTemplate, languageName, projectName, DateTime.Now);

                foreach (KeyValuePair<string, MessageValue> kvp in messages)
                {
                    // The templates are written without a trailing newline, so two line breaks end
                    // the previous msgstr and leave one blank line, which ReadPoFile treats as an
                    // entry boundary.
                    output.WriteLine();
                    output.WriteLine();

                    List<string> usages = kvp.Value.Usages;

                    // Sorts the entry's own list in place, so the in-memory usages are reordered
                    // too.
                    usages.Sort();

                    foreach (string usage in usages)
                    {
                        output.WriteLine("#: {0}", usage);
                    }

                    // Entries without a context omit the msgctxt line entirely.
                    if (kvp.Value.Context == null)
                    {
                        output.Write(getStringTemplateNoCtxt, kvp.Value.Message, kvp.Value.Translation);
                    }
                    else
                    {
                        output.Write(getStringTemplate, kvp.Value.Context, kvp.Value.Message, kvp.Value.Translation);
                    }
                }

                output.Flush();
            }
        }

        public static string ReadPoLanguage(string poFile)
        {
            string[] lines = File.ReadAllLines(poFile);
            // At least two lines are needed. A first line such as "# French translation of Demo."
            // yields the text between # and "translation of", trimmed: French.
            if (lines.Length > 1)
            {
                string lineOne = lines[0].Trim();

                int indexOfTranslation = lineOne.IndexOf("translation of");
                if (lineOne.StartsWith("#") && indexOfTranslation >= 0)
                {
                    return lineOne.Substring(1, indexOfTranslation - 1).Trim();
                }
            }

            return string.Empty;
        }

        public static void ReadPoFile(string poFile, SortedDictionary<string, MessageValue> messages, bool fillTranslationsOnly = false)
        {
            string[] lines = File.ReadAllLines(poFile);

            // i counts lines from 1, so TranslationLine holds the file line number of each msgstr.
            int i = 1;
            List<string> usages = new List<string>();
            string lastContext = null;
            string lastId = null;
            string lastStr = null;
            int lastStrIndex = 0;

            foreach (string l in lines)
            {
                if (l.StartsWith("#: "))
                {
                    usages.Add(l.Substring(3));
                }
                else if (l.StartsWith("msgctxt \""))
                {
                    lastContext = GetUnQuotedString(l);
                }
                else if (l.StartsWith("msgid \""))
                {
                    lastId = GetUnQuotedString(l);
                }
                else if (l.StartsWith("msgstr \""))
                {
                    lastStr = GetUnQuotedString(l);
                    lastStrIndex = i;
                }
                else
                {
                    // Any other line, whether blank, another comment or a quoted continuation
                    // line, closes the current entry: it goes to TryAddMessage and the
                    // accumulators are reset.
                    TryAddMessage(messages, fillTranslationsOnly, lastId, lastContext, lastStr, lastStrIndex, usages);
                    lastContext = null;
                    lastId = null;
                    lastStr = null;
                    usages.Clear();
                }

                i++;
            }

            // Flushes the final entry, which has no blank line after it in WritePoFile output.
            TryAddMessage(messages, fillTranslationsOnly, lastId, lastContext, lastStr, lastStrIndex, usages);
        }

        private static void TryAddMessage(SortedDictionary<string, MessageValue> messages, bool fillTranslationsOnly, 
            string lastId, string lastContext, string lastStr, int lastStrIndex, List<string> usages)
        {
            // Drops the header entry, whose msgid is empty, and any block that had no msgid.
            if (string.IsNullOrWhiteSpace(lastId))
            {
                return;
            }

            string key = GetStringChecker.GetKey(lastContext, lastId);

            MessageValue msgValue;
            if (messages.TryGetValue(key, out msgValue))
            {
                // For a known key only the translation and line number change; the file's usages
                // are ignored, and IsEdited stays as it was because the plain Translation setter
                // is used.
                msgValue.Translation = lastStr;
                msgValue.TranslationLine = lastStrIndex;
            }
            else if (!fillTranslationsOnly)
            {
                msgValue = new MessageValue
                {
                    Context = lastContext,
                    Message = lastId,
                    TranslationLine = lastStrIndex,
                    Translation = lastStr
                };
                // Usages are copied because ReadPoFile clears its list after each entry.
                msgValue.Usages.AddRange(usages);
                messages.Add(key, msgValue);
            }
        }

        private static string GetUnQuotedString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // Returns the text between the first and last double quotes, leaving inner escaped
            // quotes as they are: for msgid "abc", f is 6 and l is 10, giving Substring(7, 3),
            // which is abc.
            int f = value.IndexOf('"');
            int l = value.LastIndexOf('"');
            if (f == l)
            {
                // With a single quote, everything after it is returned.
                return value.Substring(f + 1);
            }

            int len = value.Length - l;
            return value.Substring(f + 1, (value.Length - f - 1) - len);
        }

        public class MessageKeyComparer: IComparer<string>
        {
            public int Compare(string x, string y)
            {
                int deltaContext = string.CompareOrdinal(x.Substring(x.IndexOf(GetStringChecker.EndOfTransmission) + 1), y.Substring(y.IndexOf(GetStringChecker.EndOfTransmission) + 1));
                if (deltaContext != 0)
                {
                    return deltaContext;
                }

                return string.CompareOrdinal(x, y);
            }
        }
    }
}
