using System.IO;
using Torlara;

namespace Torlara.DataAccess
{
    /// <summary>
    /// All paths stay null until EnsureLocalStructure has run once.
    /// </summary>
    internal class LocalPaths {
        public static string mainDirectory;
        public static string torlaraDirectory;
        public static string hermesDirectory;
        public static string prophetDirectory;
        public static string artemisDirectory;
        public static string stubServerDirectory;

        public static string dataPath;    	// Saved session analytics
        public static string logPath;     	// Backup of internal logs
        public static string berkleyPath;

        private static bool isInit = false;

        /// <summary>
        /// Paths are fixed by the gameID of the first call; later gameIDs are ignored.
        /// </summary>
        public static void EnsureLocalStructure(string gameID) {
            if (!isInit) { Init(gameID); }

            EnsureDirectory(torlaraDirectory);
            EnsureDirectory(hermesDirectory);
            EnsureDirectory(prophetDirectory);
            EnsureDirectory(artemisDirectory);
        }

        private static void EnsureDirectory(string directoryPath) {
            if (!Directory.Exists(directoryPath)) {
                Directory.CreateDirectory(directoryPath);
            }
        }

        private static void Init(string gameID) {
            // Per-user writable app storage, so the tree persists across launches.
            mainDirectory           = UnityEngine.Application.persistentDataPath + "/";

			/*
			 *	Structure example, assuming game ID = foo
			 *	
			 *	root
			 *	--foo
			 *	----torlara
			 *	------hermes <-- contains ad source files, image + JSON
			 *	------prophet <-- contains foo.txt where session analytics are written
			 *	------artemis <-- contains alreadySeen.txt where ad IDs seen by user are saved
			 */

            torlaraDirectory          = mainDirectory     + gameID + "/torlara/";
            hermesDirectory         = torlaraDirectory    + "hermes/";
            prophetDirectory        = torlaraDirectory    + "prophet/";
            artemisDirectory        = torlaraDirectory    + "artemis/";
            stubServerDirectory     = torlaraDirectory    + "stubServer/";

            // Named after the game ID, e.g. gameID "foo" gives prophet/foo.txt under foo/torlara/.
            dataPath                = prophetDirectory  + gameID + ".txt";
            logPath                 = torlaraDirectory    + "logs.txt";
            berkleyPath             = torlaraDirectory    + "berkley.txt";

            // Set last, so a failure above leaves Init to run again on the next call.
            isInit = true;
        }
    }
}
