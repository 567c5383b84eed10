/*
 * Maps between a task's last performed transfer step, the status reported for it, and the step
 * that comes next. GetStatus turns the step, plus any error text and the update time, into an
 * image_transfer_status. GetStepFromStatus maps a status back to a step. GetCurrentStep walks the
 * step sequence and takes the broadcast completeness check only when the transfer is not unicast.
 * GetStatus and GetCurrentStep throw InvalidOperationException for steps they don't list, such as
 * ClearStatus, EraseImage or FinishAfterError.
 */
using System;
namespace Add.Transfering
{
    public static class ResultHelper
    {
        public static image_transfer_status GetStatus(
            ImageTransferStep lastPerformedStep, string errorText, DateTime updated)
        {
            switch (lastPerformedStep)
            {
                case ImageTransferStep.Stopped:
                    if (string.IsNullOrEmpty(errorText))
                    {
                        // A stopped task without error text is judged by its update time:
                        // DateTime.MinValue gives not initiated, and any other time gives
                        // activation successful.
                        return updated == DateTime.MinValue
     ? image_transfer_status.Image_transfer_not_initiated
     : image_transfer_status.Image_activation_successful;
                    }
                    // Only these two exact error texts map to failure statuses. Any other text on
                    // a stopped task reads as not initiated.
                    if (errorText == ImageTransferConstants.ImageVerificationFailedErrorText)
                    {
                        return image_transfer_status.Image_verification_failed;
                    }
                    if (errorText == ImageTransferConstants.ImageActivationFailedErrorText)
                    {
                        return image_transfer_status.Image_activation_failed;
                    }
                    return image_transfer_status.Image_transfer_not_initiated;
                case ImageTransferStep.GetImageBlockSize:
                    return image_transfer_status.Image_transfer_not_initiated;
                // Initiation, block transfer and the broadcast check all report transfer
                // initiated, while the unicast completeness check already counts as verification
                // initiated.
                case ImageTransferStep.InitiateImageTransfer:
                case ImageTransferStep.TransferImageBlocks:
                case ImageTransferStep.CheckCompletenessBroadcast:
                    return image_transfer_status.Image_transfer_initiated;
                case ImageTransferStep.CheckCompleteness:
                    return image_transfer_status.Image_verification_initiated;
                case ImageTransferStep.VerifyImage:
                // A task scheduled to activate still reports only verification successful.
                case ImageTransferStep.ImageSheduledToActivate:
                    return image_transfer_status.Image_verification_successful;
                case ImageTransferStep.CheckImageBeforeActivation:
                    return image_transfer_status.Image_activation_initiated;
                case ImageTransferStep.ActivateImage:
                    return image_transfer_status.Image_activation_successful;
                default:
                    throw new InvalidOperationException(string.Format("Invalid step {0}", lastPerformedStep));
            }
        }

        public static ImageTransferStep GetCurrentStep(ImageTransferStep lastPerformedStep, bool isUnicast)
        {
            switch (lastPerformedStep)
            {
                case ImageTransferStep.Stopped:
                    return ImageTransferStep.Stopped;
                case ImageTransferStep.GetImageBlockSize:
                    return ImageTransferStep.InitiateImageTransfer;
                case ImageTransferStep.InitiateImageTransfer:
                    return ImageTransferStep.TransferImageBlocks;
                case ImageTransferStep.TransferImageBlocks:
                    // After TransferImageBlocks, a unicast task goes straight to
                    // CheckCompleteness. A broadcast task first goes to
                    // CheckCompletenessBroadcast, which then also leads to CheckCompleteness.
                    return isUnicast ? ImageTransferStep.CheckCompleteness : ImageTransferStep.CheckCompletenessBroadcast;
                case ImageTransferStep.CheckCompletenessBroadcast:
                    return ImageTransferStep.CheckCompleteness;
                case ImageTransferStep.CheckCompleteness:
                    return ImageTransferStep.VerifyImage;
                case ImageTransferStep.VerifyImage:
                    return ImageTransferStep.CheckImageBeforeActivation;
                case ImageTransferStep.CheckImageBeforeActivation:
                    return ImageTransferStep.ActivateImage;
                // Both a finished activation and a scheduled activation end the sequence at
                // Stopped.
                case ImageTransferStep.ActivateImage:
                    return ImageTransferStep.Stopped;
                case ImageTransferStep.ImageSheduledToActivate:
                    return ImageTransferStep.Stopped;
                default:
                    throw new InvalidOperationException(string.Format("Invalid step {0}", lastPerformedStep));
            }
        }

        /// <summary>
        /// Not initiated and both failure statuses all become Stopped, so the failure kind is lost.
        /// For example, Image_verification_initiated yields TransferImageBlocks, which
        /// GetCurrentStep advances to CheckCompleteness for a unicast task.
        /// </summary>
        public static ImageTransferStep GetStepFromStatus(image_transfer_status status)
        {
            switch (status)
            {
                case image_transfer_status.Image_transfer_not_initiated:
                case image_transfer_status.Image_verification_failed:
                case image_transfer_status.Image_activation_failed:
                    return ImageTransferStep.Stopped;
                case image_transfer_status.Image_transfer_initiated:
                    return ImageTransferStep.InitiateImageTransfer;
                case image_transfer_status.Image_verification_initiated:
                    return ImageTransferStep.TransferImageBlocks;
                case image_transfer_status.Image_verification_successful:
                    return ImageTransferStep.VerifyImage;
                case image_transfer_status.Image_activation_initiated:
                    return ImageTransferStep.CheckImageBeforeActivation;
                case image_transfer_status.Image_activation_successful:
                    return ImageTransferStep.ActivateImage;
                default:
                    // Reached only for a byte value that is none of the eight named statuses.
                    throw new InvalidOperationException(string.Format("Invalid status {0}", status));
            }
        }
    }
}
