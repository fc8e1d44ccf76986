namespace SparkApp.Modules
{
    /// <summary>
    /// Process-wide NFC state shared through static members, with no instance data.
    /// </summary>
    public class NfcControl
    {
        public static bool initiated = false;

        public static bool firstScreenLoaded = false;

        public static bool Enabled { get; set; }
        public static bool Available { get; set; }
    }
}
