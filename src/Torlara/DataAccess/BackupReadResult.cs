using UnityEngine;

namespace Torlara.DataAccess
{
    /// <summary>
    /// Success is the first member, so a default-initialised result reads as FileParsingSuccess.
    /// </summary>
    internal enum BackupReadResultScenario {
        FileParsingSuccess,
        FileReadFailed,
        FileNotFound,
        FileCorrupted
    }

    /// <summary>
    /// Outcome of reading the session backup. Only the CreateFrom factories set a success scenario.
    /// The failure factories leave content null, so check resultScenario before touching content.
    /// </summary>
    internal class BackupReadResult {

        public BackupReadResultScenario resultScenario;
        public string[] content;

        /// <summary>
        /// Leaves resultScenario at FileParsingSuccess with content null, unlike every factory.
        /// </summary>
        public BackupReadResult() {}

        public static BackupReadResult CreateFrom(string content) {
            BackupReadResult result = new BackupReadResult();
            result.resultScenario = BackupReadResultScenario.FileParsingSuccess;
            // Wraps a single string as a one-element array, so callers always get string[].
            result.content = new string[] { content };
            return result;
        }

        public static BackupReadResult CreateFrom(string[] content) {
            BackupReadResult result = new BackupReadResult();
            result.resultScenario = BackupReadResultScenario.FileParsingSuccess;
            // Stores the given array as-is, so a null array gives success with null content.
            result.content = content;
            return result;
        }

        public static BackupReadResult ReadFailure() {
            BackupReadResult result = new BackupReadResult();
            result.content = null;
            result.resultScenario = BackupReadResultScenario.FileReadFailed;
            return result;
        }

        public static BackupReadResult FileNotFound() {
            BackupReadResult result = new BackupReadResult();
            result.content = null;
            result.resultScenario = BackupReadResultScenario.FileNotFound;
            return result;
        }

        public static BackupReadResult FileCorrupted() {
            BackupReadResult result = new BackupReadResult();
            result.content = null;
            result.resultScenario = BackupReadResultScenario.FileCorrupted;
            return result;
        }
    }
}
