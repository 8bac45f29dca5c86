/*
 * Saves a reservation name to a text file under the user's LocalLow folder and reads it back, so
 * tools can check that one exists before creating player records. Write failures are logged, and
 * read failures yield an empty string, which VerifyReservation treats as having no reservation.
 */
#define LANSALIX_LOGGING_ENABLED
using System;
using System.IO;

namespace LansaLix.Ares {
    public static class PlayerRecordManifestReservationHelper {
        /// <summary>
        /// The ".." steps up from the expanded Roaming AppData folder to its sibling LocalLow.
        /// </summary>
        private static readonly string CurrentManifestReservationPath = "%AppData%\\..\\LocalLow\\LansaLix\\Inkbound\\PlayerRecordManifestReservation.txt";
        
        public static void SetCurrentReservation(string name) {
            string fullPath = Environment.ExpandEnvironmentVariables(CurrentManifestReservationPath);
            try {
                // Any earlier reservation is overwritten, and a missing folder makes the write
                // throw, which ends in the logged error.
                File.WriteAllText(fullPath, name);
            }
            catch (Exception) {
                ShowReservationError("Could not save the reservation to your system. Possibly a file permission error. This needs to be resolved before creating player records.");
            }
        }

        public static string GetCurrentReservation() {
            string fullPath = Environment.ExpandEnvironmentVariables(CurrentManifestReservationPath);
            try {
                // Trim means a file holding only whitespace counts as empty.
                return File.ReadAllText(fullPath).Trim();
            }
            catch {
                return string.Empty;
            }
        }

        public static bool VerifyReservation() {
            if (string.IsNullOrEmpty(GetCurrentReservation())) {
                ShowReservationError("You do not have a valid reservation to make player records. Get this sorted out. Talk to Dana if it's a big problem.");
                return false;
            }
            return true;
        }

        private static void ShowReservationError(string message) {
            Log.Error(LogGroups.Tools, message, LogOptions.None, nameof(ShowReservationError), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\PlayerRecord\\PlayerRecordManifestReservationHelper.cs", 57);
        }
    }
}
