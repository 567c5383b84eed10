/*
 * Mutable record of one image transfer to one device, holding its step, block progress, status and
 * timestamps in public fields. ToString renders it as a one-line log form.
 */
using System;
using System.Text;
using DorlaNex.Common.Types;

namespace Add.Transfering
{

    public class TransferImageTask
    {
        public uint TransferId;
        public uint ImageId;
        public InternalDeviceId Device;
        public byte Priority;
        public DateTime? Activate;
        public ImageTransferStep StepFinished;
        public uint BlockNumber;
        public uint TotalBlocks;
        public ImageTransferTaskStatus Status;
        public string ErrorText;
        public DateTime Updated;
        public DateTime? CreatedTime;

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Parts that hold default values are skipped: TransferId 0, null Activate, BlockNumber
            // 0, TotalBlocks 0, empty ErrorText, and Updated equal to DateTime.MinValue. A fresh
            // task with ImageId 7 therefore prints only ImageId, Device, Priority, StepFinished
            // and Status.
            if (TransferId > 0)
            {
                sb.Append("TransferId=");
                sb.Append(TransferId);
                sb.Append(" ");
            }
            sb.Append("ImageId=");
            sb.Append(ImageId);
            sb.Append(" Device=");
            sb.Append((ushort)Device);
            sb.Append(" Priority=");
            sb.Append(Priority);
            if (Activate.HasValue)
            {
                sb.Append(" Activate=");
                // ToUniversalTime treats an Unspecified kind as local time before converting,
                // whereas Updated is printed as stored.
                sb.Append(Activate.Value.ToUniversalTime());
            }
            sb.Append(" StepFinished=");
            sb.Append(StepFinished);
            if (BlockNumber > 0)
            {
                sb.Append(" BlockNumber=");
                sb.Append(BlockNumber);
            }
            if (TotalBlocks > 0)
            {
                sb.Append(" TotalBlocks=");
                sb.Append(TotalBlocks);
            }
            sb.Append(" Status=");
            sb.Append(Status);
            if (!string.IsNullOrEmpty(ErrorText))
            {
                sb.Append(" ErrorText=");
                sb.Append(ErrorText);
            }
            if (Updated != DateTime.MinValue)
            {
                sb.Append(" Updated=");
                sb.Append(Updated);
            }

            return sb.ToString();
        }

    }

}
