/*
 * Hands out increasing numeric ids that survive restarts. A single instance, built when the class
 * is first used, takes its starting point from the larger of two values. One is the number saved
 * in a text file beside the entry assembly. The other is the largest numeric subfolder name found
 * in the queue, result, bad and work directories. Each NextId increments the number under a lock
 * and rewrites the file.
 */
using Elysium.K2.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Elysium.K2.AutoRegister
{
    internal class RegisterIdSequencer
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(RegisterIdSequencer));
        private static readonly string FILENAME = "register_id.txt";
        private readonly string homePath;
        /// <summary>
        /// Created by the static initializer. Exceptions from reading the file in Initialize are
        /// not caught, so they surface as a TypeInitializationException when the class is first
        /// used.
        /// </summary>
        private static readonly RegisterIdSequencer instance = new RegisterIdSequencer();

        /// <summary>
        /// Holds the last id handed out, not the next one.
        /// </summary>
        private long sequence = 0L;

        public static RegisterIdSequencer Instance
        {
            get
            {
                return instance;
            }
        }

        private RegisterIdSequencer()
        {
            homePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            Initialize();
        }

        /// <summary>
        /// Example: if sequence is 41, then 42 is written and returned. A failed write is only
        /// logged and the id is still returned. The directory scan in Assume helps restore the
        /// count on the next start.
        /// </summary>
        public long NextId()
        {
            lock (this)
            {
                sequence += 1;
                Serialize();
                return sequence;
            }
        }

        private void Serialize()
        {
            try
            {
                // FileMode.Create truncates the file, so it holds only the latest number, written
                // without a newline.
                using (StreamWriter sw = new StreamWriter(new FileStream(Path.Combine(homePath, FILENAME), FileMode.Create, FileAccess.Write), Encoding.ASCII))
                {
                    sw.Write(sequence);
                }
            }
            catch (Exception e)
            {
                LOG.Log("failed to serialize last published register-id: {0}", new string[] { sequence.ToString() }, e);
            }
        }

        private void Initialize()
        {
            long regSeq = 0L;
            string seqFile = Path.Combine(homePath, FILENAME);
            if (File.Exists(seqFile))
            {
                using (StreamReader sr = new StreamReader(new FileStream(seqFile, FileMode.Open, FileAccess.Read), Encoding.ASCII))
                {
                    string buf = sr.ReadLine();
                    regSeq = ParseSafe(buf);
                }
            }
            long resSeq = Assume();
            LOG.Log("deserialized register-id: {0}", regSeq);
            LOG.Log("assumed resiger-id: {0}", resSeq);
            // Example: the file holds 17 and the largest folder is 20, so sequence becomes 20 and
            // the next id is 21.
            sequence = Math.Max(regSeq, resSeq);
        }

        private long Assume()
        {
            List<long> ids = new List<long>();
            DirectoryInfo[] targetDirs = new DirectoryInfo[] { Directories.NormalQueueDir, Directories.HighQueueDir, Directories.ResultDir, Directories.BadDir, Directories.WorkDir };
            foreach (DirectoryInfo dir in targetDirs)
            {
                if (dir.Exists)
                {
                    // Folder names that are not numbers parse to 0, so they never raise the
                    // maximum.
                    ids.AddRange(from subdir in dir.GetDirectories() select ParseSafe(subdir.Name));
                }
            }
            if (ids.Count == 0)
            {
                return 0;
            }
            ids.Sort();
            return ids.Last();
        }

        /// <summary>
        /// A null, empty, non-numeric or out-of-range string yields 0, which is also the starting
        /// value when nothing is found.
        /// </summary>
        private long ParseSafe(string str)
        {
            try
            {
                return long.Parse(str);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
