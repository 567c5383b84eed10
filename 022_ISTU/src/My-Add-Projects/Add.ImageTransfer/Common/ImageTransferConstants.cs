/*
 * Holds shared error texts for failed image activation and failed image verification.
 */
using System;

namespace Add.Transfering
{
    public abstract class ImageTransferConstants
    {
        public static String ImageActivationFailedErrorText = "Image activation failed";
        public static String ImageVerificationFailedErrorText = "Image verification failed";
    }
}
