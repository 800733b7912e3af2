/*
 * Reads files under /proc as whole text or as lines, and extracts a single value from files made
 * of "key: value" lines.
 */
namespace LinuxAgent.ProcFS
{
    using System;
    using System.IO;

    class ProcFSReader
    {
        public static string ReadProcFile(string apath)
        {
            return File.ReadAllText(apath);
        }

        public static string[] ReadProcFileLines(string apath)
        {
            return File.ReadAllLines(apath);
        }

        public static string ReadProcFsFileKey(string apath, string akey)
        {
            var filecontents = ReadProcFile(apath);

            // Lines are split on Environment.NewLine, and empty ones are dropped. Keys are
            // compared ordinally and case-sensitively, so the line "MemTotal:  16384 kB" gives
            // "16384 kB" for the key MemTotal. A missing key throws ApplicationException.
            var pairs = filecontents.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var pair in pairs)
            {
                // The split is on the first ':' only, so a value may itself contain ':'.
                var keyPair = pair.Trim().Split(new[] { ':' }, 2);
                var key = keyPair[0].Trim();
                var value = keyPair[1].Trim();

                if (key.Equals(akey))
                {
                    return value.Trim();
                }
            }

            throw new ApplicationException(string.Format("Could not extract value for key {0} in {1}", akey, apath));
        }
    }
}
