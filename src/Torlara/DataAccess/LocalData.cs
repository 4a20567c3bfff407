using UnityEngine;
using System;
using System.IO;
using Torlara;

namespace Torlara.DataAccess
{
    internal class LocalData {

        public delegate void StoredCampaignsClearedHandler();

        /// <summary>
        /// Each session was appended followed by "\n", so the split ends with an empty entry. For
        /// example, "a\nb\n" gives ["a","b",""].
        /// </summary>
        public static BackupReadResult ReadBackup() {
            string path = LocalPaths.dataPath;
            BackupReadResult result;

            if (File.Exists(path)) {
                // The file can vanish or be locked between Exists and the read; any read error
                // becomes ReadFailure.
                try
                {
                    result = BackupReadResult.CreateFrom(File.ReadAllText(path).Split('\n'));
                }
                catch
                {
                    result = BackupReadResult.ReadFailure();
                }
            }
            else {
                result = BackupReadResult.FileNotFound();
            }
            return result;
        }

        internal static void WriteSessionJSON(string sessionInfoJSON) {
            // Creates the file if missing, but the prophet directory must already exist.
            File.AppendAllText(LocalPaths.dataPath, sessionInfoJSON + "\n");
        }

        internal static void WriteLogs() {
            string logs = Console.GetLogs();
            // Overwrites; only the latest log dump is kept.
            File.WriteAllText(LocalPaths.logPath, logs);
        }

        internal static void ClearBackup() {
            if (File.Exists(LocalPaths.dataPath)) {
                File.Delete(LocalPaths.dataPath);
            }
        }

        internal static void ClearStoredCampaign() {
            // Deletes top-level files only; subdirectories are left in place.
            string[] filePaths = Directory.GetFiles(LocalPaths.hermesDirectory);
            for(int i = 0; i < filePaths.Length; i++) {
                // Clears read-only and other attributes so Delete does not fail on them.
                File.SetAttributes(filePaths[i], FileAttributes.Normal);
                File.Delete(filePaths[i]);
            }
        }
    }
}
