/*
 * Checks and repairs file names for transfer against a reserved-name list and a fixed table of
 * characters. ValidateFileName rejects any name that holds a character from the table.
 * SuggestFileRename replaces each such character with its substitute. Every substitute is '_',
 * which is not itself in the table, so a renamed name passes the character check.
 */
namespace LinuxAgent
{
    using System.Collections.Generic;
    using System.Linq;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;

    public class FileTransferNameValidator : IFileTransferFileNameValidator
    {
        /// <summary>
        /// Keys are the characters refused in names; each value is the replacement that
        /// SuggestFileRename uses.
        /// </summary>
        static readonly Dictionary<char, char> chartransitions = new Dictionary<char, char>
                                                                 {
                                                                     { '<', '_' },
                                                                     { '>', '_' },
                                                                     { '?', '_' },
                                                                     { '*', '_' },
                                                                     { ':', '_' },
                                                                     { '"', '_' },
                                                                     { '/', '_' },
                                                                     { '|', '_' }
                                                                 };

        /// <summary>
        /// Whole names are compared against these entries ordinally, ignoring case.
        /// </summary>
        private static readonly string[] reservedFilenames = new string[] { };

        public bool ValidateFileName(string afname)
        {
            if (reservedFilenames.Any(f => f.Equals(afname, System.StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            // Returns false at the first character found in the table, e.g. "a:b" fails at ':'.
            foreach (var c in afname)
            {
                if (chartransitions.ContainsKey(c))
                {
                    return false;
                }
            }
            return true;
        }

        public string SuggestFileRename(string afname)
        {
            if (reservedFilenames.Any(f => f.Equals(afname, System.StringComparison.OrdinalIgnoreCase)))
            {
                // A reserved name gets an underscore appended, and its characters are not
                // replaced.
                return afname + "_";
            }
            foreach (var trans in chartransitions)
            {
                // Each Replace swaps every occurrence of one key, so "a:b?c" becomes "a_b_c".
                afname = afname.Replace(trans.Key, trans.Value);
            }
            return afname;
        }
    }
}
