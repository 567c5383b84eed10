/*
 * Reads an image stream in fixed-size blocks numbered from zero and wraps each as an image_block.
 * StartRead stores the block size and starting number and returns that block. GetNextImageBlock
 * advances the stored number and reads the following block, so StartRead must be called first. A
 * final block is cut to the bytes left in the stream. GetImageBlock and GetImageToActivateInfo
 * read at absolute offsets without touching the stored state, and their failures are wrapped in
 * ImageReaderException.
 */
using System;
using System.IO;
using Add.Transfering;

namespace Add.ImageFileReader
{
    public class ImageReader : IImageReader
    {
        /// <summary>
        /// Set by StartRead and reused by every sequential read after it.
        /// </summary>
        private uint _blockSize;
        /// <summary>
        /// Number of the block most recently read; GetNextImageBlock moves it forward.
        /// </summary>
        private uint _blockNumber;

        public Stream ImageStream;

        public ImageReader() { }

        public ImageReader(Stream image)
        {
            ImageStream = image;
        }

        ~ImageReader()
        {
            if (ImageStream != null)
            {
                try
                {
                    ImageStream.Close();
                }
                catch (Exception ex)
                {
                    throw new ImageReaderException(ex, "ImageStream.Closed");
                }
            }
        }

        //---------------------------- ReadBlock ---------------------------
        private byte[] ReadBlock(uint blockNumber)
        {
            byte[] block = new byte[_blockSize];
            try
            {
                // Offset is block size times block number in uint arithmetic, e.g. 512 * 3 = 1536.
                ImageStream.Seek((_blockSize * blockNumber), SeekOrigin.Begin);
                // IsLastBlock tests the stored _blockNumber, which StartRead and GetNextImageBlock
                // set to this same value before calling.
                if (!IsLastBlock())
                {
                    if (ImageStream.Read(block, 0, (int)_blockSize) != _blockSize)
                        throw new ImageReaderException("StartRead: bad read block");
                }
                else
                {
                    // Only the remaining bytes are read: length 1300, size 512, block 2 gives 1300
                    // - 1024 = 276.
                    int count = (int)(ImageStream.Length - (_blockSize * blockNumber));
                    block = new byte[count];
                    if (ImageStream.Read(block, 0, count) != count)
                        throw new ImageReaderException("StartRead: bad read block");
                }
            }
            catch (Exception e)
            {
                throw new ImageReaderException(e, "ReadBlock");
            }
            return block;
        }

        //---------------------------- ReadBytes ---------------------------
        private byte[] ReadBytes(uint startIndex, uint count)
        {
            byte[] bytes = new byte[count];
            try
            {
                ImageStream.Seek(startIndex, SeekOrigin.Begin);
                int readCount = ImageStream.Read(bytes, 0, (int)count);
                // A read that stops short near the stream end is copied into a smaller array, so
                // the result length equals the bytes actually read.
                if (readCount < count)
                {
                    byte[] outBytes = new byte[readCount];
                    for (int i = 0; i < readCount; i++)
                        outBytes[i] = bytes[i];
                    bytes = outBytes;
                }
            }
            catch (Exception e)
            {
                throw new ImageReaderException(e, "ReadBytes");
            }
            return bytes;
        }

        //---------------------------- GetImageToActivateInfo ---------------------------
        public image_to_activate_info GetImageToActivateInfo()
        {
            try
            {
                uint size = (uint)ImageStream.Length;
                // The identifier is the 16 bytes at offset 6 and the digest the 16 bytes that
                // follow at 22; either comes back shorter if the stream ends first.
                byte[] imageId = this.ReadBytes(6, 16);
                byte[] imageDigest = this.ReadBytes(22, 16);

                return new image_to_activate_info(size, imageId, imageDigest);
            }
            catch (Exception e)
            {
                throw new ImageReaderException(e, "GetImageActivateInfo");
            }
        }

        //---------------------------- IsLastBlock ---------------------------
        public bool IsLastBlock()
        {
            try
            {
                // True when the current block ends at or past the stream end: size 512, block 2
                // gives 1536 >= 1300.
                return ((uint)(_blockSize * (_blockNumber + 1)) >= ImageStream.Length);
            }
            catch (Exception e)
            {
                throw new ImageReaderException(e, "IsLastBlock");
            }
        }

        /// <summary>
        /// Initial reading of a given block from image file
        /// </summary>
        public image_block StartRead(uint blockSize, uint blockNumber)
        {
            _blockSize = blockSize;
            _blockNumber = blockNumber;
            byte[] bytes = ReadBlock(blockNumber);

            return new image_block(_blockNumber, bytes);
        }

        //---------------------------- GetImageBlock ---------------------------
        public image_block GetImageBlock(uint blockNumber, uint blockSize)
        {
            // Reads by absolute offset through ReadBytes, so the stored block state is unchanged
            // and a final block comes back shorter.
            byte[] bytes = this.ReadBytes(blockNumber * blockSize, blockSize);

            return new image_block(blockNumber, bytes);
        }

        /// <summary>
        /// Reading next block from image file
        /// </summary>
        public image_block GetNextImageBlock()
        {
            // Incremented before reading, so the first call after StartRead with block n returns
            // block n + 1.
            _blockNumber++;

            byte[] bytes = ReadBlock(_blockNumber);
            return new image_block(_blockNumber, bytes);
        }
    }
}
