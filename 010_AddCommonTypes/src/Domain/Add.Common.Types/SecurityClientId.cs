/*
 * Turns numeric client ids into readable names. The class holds only byte constants and GetName,
 * which returns a constant's name or, for any other value, its decimal text.
 */
using System.Globalization;

namespace Add.Common.Types
{
    /// <summary>
    /// Being abstract, it cannot be instantiated; every member is a constant or static.
    /// </summary>
    public abstract class SecurityClientId
    {
        public const byte Management = 1;
        public const byte Reading = 2;
        public const byte FirmwareUpdate = 3;
        public const byte HanController = 4;
        public const byte Public = 16;
        public const byte PreEstablished = 102;
        public const byte Technology = 120;

        public static string GetName(byte id)
        {
            switch (id)
            {
                case Management:
                    return "Management";

                case Reading:
                    return "Reading";

                case FirmwareUpdate:
                    return "FirmwareUpdate";

                case HanController:
                    return "HanController";

                case Public:
                    return "Public";

                case PreEstablished:
                    return "PreEstablished";

                case Technology:
                    return "Technology";

                default:
                    // Unlisted ids print as plain digits, so GetName(5) gives "5"; the invariant
                    // culture keeps that text independent of the thread culture.
                    return id.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
