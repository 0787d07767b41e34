/*
 * Finds calls in Mono.Cecil IL to a string-returning GetString(string, string) method whose
 * arguments are string literals, and builds the key used by the message dictionaries. Match reads
 * the arguments from the two instructions before the call. GetKey joins context and message, so
 * extraction from assemblies and PO reading in POTHelper produce matching keys.
 */
using Mono.Cecil.Cil;
using System;

namespace TranslationHelper
{
    public static class GetStringChecker
    {
        /// <summary>
        /// Separator between context and message inside a key; MessageKeyComparer splits keys at
        /// its first occurrence.
        /// </summary>
        public const char EndOfTransmission = '\u0004';

        public static bool Match(Instruction instr, out string context, out string message)
        {
            context = null;
            message = string.Empty;
            if (instr.Operand == null)
            {
                return false;
            }

            string operandString = instr.Operand.ToString();

            if (operandString.StartsWith("System.String ") && operandString.EndsWith("::GetString(System.String,System.String)"))
            {
                if (instr.Previous == null || instr.Previous.Previous == null)
                {
                    return false;
                }

                // The second argument is pushed last, so the instruction just before the call
                // holds the context and the one before that holds the message; for ldstr "File",
                // ldstr "menu", call GetString the message is File and the context is menu.
                string resultContext = instr.Previous.Operand as string;
                string resultMessage = instr.Previous.Previous.Operand as string;
                // A non-literal context, such as ldnull, just leaves context null, but without a
                // literal message there is nothing to extract.
                if (resultMessage == null)
                {
                    return false;
                }

                context = resultContext;
                message = resultMessage;

                return true;
            }

            return false;
        }

        public static string GetKey(string context, string message)
        {
            if (context != null)
            {
                return string.Format("{0}{1}{2}", context, EndOfTransmission, message);
            }

            return message;
        }
    }
}
