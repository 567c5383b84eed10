using System;
using System.Collections.Generic;
using System.Globalization;
using SelraNix;

namespace Add.BlockTransferCore.SSBT
{
    /// <summary>
    /// generic block transfer implementation of the splitting method.<br/>
    /// this method can be used to fragment any superbig COSEM C-APDU/S-APDU into smaller blocks.<br/>
    /// it does NOT create LastBlock requests nor Error resposes.<br/>
    /// the cosem apdus generated will be of the same type as the passed-in original. for instance, if the original is
    /// an action response, we can reasonably expect that the other fragments too will be action responses,
    /// but the same is not certain for event-notification / information-report / data-notification / gloabelCiphering / dedicatedCiphering variants of action response.
    /// </summary>
    public static class Splitter
    {
        #region Constants

        // The size of an empty WriteRequest (no data) with 1 block (WriteDataBlockAccess).
        private static readonly int SizeOfSetRequestWithDatablockApdu;
        // The size of an empty ActionRequestWithPblockApdu (no parameter)
        private static readonly int SizeOfActionRequestWithPblockApdu;
        // The size of an empty ActionRequestWithFirstPblockApdu (no parameter)
        private static readonly int SizeOfActionRequestWithFirstPblockApdu;
        // The size of an empty ActionRequestWithListAndFirstPblockApdu (one attribute)
        private static readonly int SizeOfActionRequestWithListAndFirstPblockApdu;
        // The size of an empty method invocation.
        private static readonly int SizeOfActionRequestWithListAndFirstPblockMethod;
        // The size of an empty GetResponseWithDatablockApdu.
        private static readonly int SizeOfGetResponseWithDatablockApdu;
        // The size of an empty ActionResponseWithPblockApdu.
        private static readonly int SizeOfActionResponseWithPblockApdu;
        // The size of an empty ReadResponseApdu (no data) with 1 block (ReadResponseSpecification).
        private static readonly int SizeOfReadResponseApdu;
        // The size of an empty WriteRequestApdu (no data) with 1 block (WriteDataBlockAccess).
        private static readonly int SizeOfWriteRequestApdu;
        #endregion

        #region Constructor

        /// <summary>
        /// Each size is measured once by encoding an empty APDU of that kind. The splitters
        /// therefore reserve exactly the header bytes the encoder emits instead of hard-coded
        /// figures.
        /// </summary>
        static Splitter()
        {
            var invokeIdAndPriority = new InvokeIdAndPriority();

            // Get the block sizes of the APDUS that are split into blocks.
            SizeOfSetRequestWithDatablockApdu = GetApduSize(new SetRequestWithDatablockApdu(invokeIdAndPriority));
            SizeOfActionRequestWithPblockApdu = GetApduSize(new ActionRequestWithPblockApdu(invokeIdAndPriority));
            SizeOfActionRequestWithFirstPblockApdu = GetApduSize(new ActionRequestWithFirstPblockApdu(invokeIdAndPriority));
            var apduListAndFirstPblock = new ActionRequestWithListAndFirstPblockApdu(invokeIdAndPriority);
            // This must be measured before the method descriptor is added below. The next size is
            // the difference between the two encodings.
            SizeOfActionRequestWithListAndFirstPblockApdu = GetApduSize(apduListAndFirstPblock);
            (apduListAndFirstPblock).Methods.Add(new MethodDescriptor());
            // This is the cost of one method descriptor: the size with one MethodDescriptor minus
            // the size with none. If the empty form encodes to 12 bytes and the one-method form to
            // 21, this is 9.
            SizeOfActionRequestWithListAndFirstPblockMethod = GetApduSize(apduListAndFirstPblock) - SizeOfActionRequestWithListAndFirstPblockApdu;
            SizeOfGetResponseWithDatablockApdu = GetApduSize(new GetResponseWithDatablockApdu(invokeIdAndPriority));
            SizeOfActionResponseWithPblockApdu = GetApduSize(new ActionResponseWithPblockApdu(invokeIdAndPriority));
            // The Read and Write forms are measured with one block spec and an empty data item, so
            // only payload bytes remain to be placed per block.
            SizeOfReadResponseApdu = GetApduSize(new ReadResponseApdu(new ReadResponseSpecification(new DataBlockResult(false, 1, new List<byte>()))));
            SizeOfWriteRequestApdu = GetApduSize(new WriteRequestApdu(new List<VariableAccessSpecification> { new VariableAccessSpecification(new WriteDataBlockAccess(false, 1)) },
                new List<Data> { new Data(Data.Tag.OctetString, new byte[0]) }));
        }
        #endregion

        #region Splitting

        /// <summary>
        /// generic block transfer splitting method.<br/>
        /// this method can be used to fragment any superbig COSEM C-APDU/S-APDU into smaller blocks.<br/>
        /// it does NOT create LastBlock requests nor Error resposes.<br/>
        /// the cosem apdus generated will be of the same type as the passed-in original. for instance, if the original is
        /// an action response, we can reasonably expect that the other fragments too will be action responses,
        /// but the same is not certain for event-notification / information-report / data-notification / gloabelCiphering / dedicatedCiphering variants of action response.
        /// </summary>
        /// <param name="apdu">The original apdu that must be split</param>
        /// <param name="maxBlockSize">The max size of a block as negotiated between this COSEM system and the other one, usually corresponding to the Client-Max-Receive-PDU-Size</param>
        /// <returns>The resulting APDUs, that are the split blocks</returns>
        public static IEnumerable<CosemApdu> Split(CosemApdu apdu, int maxBlockSize)
        {
            // The whole APDU is encoded up front. This gives its true size for the limit check,
            // and for the Write/Read paths it is also the payload that gets cut up.
            var rawData = new List<byte>();
            apdu.Encode(rawData);

            // Aarq and Rlrq are never split, whatever their size. They come back whole even when
            // larger than maxBlockSize.
            if (rawData.Count <= maxBlockSize || apdu.Type == ApduType.Aarq || apdu.Type == ApduType.Rlrq) //no split was necessary, we return the decoded apdu when the original apdu is not too big or is an association apdu.
            {
                var enumerator = rawData.GetEnumerator();
                return new[] { CosemApdu.Decode(ref enumerator) }; //return the decoded apdu, it will not remember the invoke-ids
            }

            switch (apdu.Type)
            {
                // These types have no block form here, so an oversized one is refused with both
                // the limit and its actual size.
                case ApduType.ReadRequest:
                case ApduType.WriteResponse:
                case ApduType.DataNotification:
                case ApduType.UnconfirmedWriteRequest:
                case ApduType.InformationReportRequest:
                case ApduType.GetRequest:
                case ApduType.EventNotificationRequest:
                case ApduType.SetResponse:
                    throw new BlockTransferBlockSizeException(maxBlockSize, rawData.Count);

                case ApduType.WriteRequest:
                    return SplitWriteRequest(rawData, maxBlockSize);

                case ApduType.ReadResponse:
                    return SplitReadResponse(rawData, maxBlockSize);

                // Only a confirmed SetRequest is split. An unconfirmed one that is too big is
                // refused like the types above.
                case ApduType.SetRequest:
                    if (!(apdu as CosemApduLn).InvokeIdAndPriority.IsConfirmed)
                        throw new BlockTransferBlockSizeException(maxBlockSize, rawData.Count);
                    return SplitSetRequest(apdu as SetRequestApdu, maxBlockSize);

                // Same rule as SetRequest: only a confirmed ActionRequest is split.
                case ApduType.ActionRequest:
                    if (!(apdu as CosemApduLn).InvokeIdAndPriority.IsConfirmed)
                        throw new BlockTransferBlockSizeException(maxBlockSize, rawData.Count);
                    return SplitActionRequest(apdu as ActionRequestApdu, maxBlockSize);

                case ApduType.GetResponse:
                    return SplitGetResponse(apdu as GetResponseApdu, maxBlockSize);

                case ApduType.ActionResponse:
                    return SplitActionResponse(apdu as ActionResponseApdu, maxBlockSize);

                // Any other type only reaches this point when oversized, and it is rejected as
                // unsupported.
                default:
                    throw new BlockTransferException("unsupported APDU type");
            }
        }
        #endregion

        #region GetApduSize

        /// <summary>
        /// Returns the size of an APDU.
        /// </summary>
        /// <param name="apdu">The APDU.</param>
        /// <returns>The size of an APDU.</returns>
        private static int GetApduSize(CosemApdu apdu)
        {
            // The size comes from a real encoding, so it reflects the instance as it is now,
            // including any list entries already added.
            var rawData = new List<byte>();
            apdu.Encode(rawData);
            return rawData.Count;
        }
        #endregion

        #region GetDatablockRawSize

        /// <summary>
        /// Calculates how many raw bytes can be put in a datablock.
        /// </summary>
        /// <param name="maxBlockSize">The maximum size of a block.</param>
        /// <param name="emptyApduSize">The size of an empty APDU of the usual type (normally just the header is input, but no data, may be a single event notification as well).</param>
        /// <param name="rawDataLength">The length of the raw data.</param>
        /// <returns>The size of the datablock.</returns>
        private static int GetDatablockRawSize(int maxBlockSize, int emptyApduSize, int rawDataLength)
        {
            // Start with set the size of the block to the full.
            var datablockRawSize = maxBlockSize - emptyApduSize;

            // The datablock size will be encoded as A-XDR.
            // Calculate the A-XDR length.
            // If the datablockSize is less than 128, the A-XDR length is 1.
            // If the datablockSize is bigger than 127, the size of the length depends on the value, 2, 3 or more bytes.
            if (datablockRawSize >= 128)
            {
                // Once the room is 128 or more, the A-XDR length of the block needs extra bytes,
                // and these come out of the payload room. Below 128 nothing is subtracted.
                datablockRawSize -= AxdrHelper.GetByteLength((ulong)datablockRawSize);
            }

            // If the remaining data are less than the datablock size, use only the remaining data size as datablock size.
            if (rawDataLength < datablockRawSize)
            {
                // The last block is clamped to what remains. For example, with maxBlockSize 100
                // and emptyApduSize 20 the room is 80, below 128; if 50 bytes remain, the block
                // gets 50.
                datablockRawSize = rawDataLength;
            }

            // The result is zero or negative when emptyApduSize alone reaches maxBlockSize.
            return datablockRawSize;
        }
        #endregion

        #region SplitWriteRequest
        /// <summary>
        /// split a superbig WriteRequest into blocks as per blocktransfer
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="maxBlockSize"></param>
        /// <returns></returns>
        private static IEnumerable<CosemApdu> SplitWriteRequest(List<byte> rawData, int maxBlockSize)
        {
            // The payload is everything from the second encoded byte on, since the leading tag
            // byte is not carried in the blocks.
            var rawDataIndex = 1; // split does not reserve space for tag
            // Blocks are numbered from 1. As a ushort, blockIndex wraps to 0 after 65535.
            ushort blockIndex = 1;
            var result = new List<CosemApdu>();
            while (rawDataIndex < rawData.Count)
            {
                var varAccSpec = new List<VariableAccessSpecification>();
                var dataList = new List<Data>();
                var datablockRawSize = GetDatablockRawSize(maxBlockSize, SizeOfWriteRequestApdu, rawData.Count - rawDataIndex);
                // A zero size would keep the loop from advancing, and a negative one would make
                // GetRange throw. Both mean the fixed WriteRequest overhead already fills
                // maxBlockSize.
                if (datablockRawSize <= 0)
                    throw new BlockTransferBlockSizeException();
                // This is evaluated before the index moves. It is true when this slice reaches the
                // end of rawData.
                var lastBlock = rawDataIndex + datablockRawSize >= rawData.Count;

                varAccSpec.Add(new VariableAccessSpecification(new WriteDataBlockAccess(lastBlock, blockIndex++)));
                // Do not encode Get.Data (i.e. choice), add the raw to the list.
                dataList.Add(new Data(Data.Tag.OctetString, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                // Each block is a complete WriteRequest with one WriteDataBlockAccess spec and one
                // octet-string item holding the slice.
                result.Add(new WriteRequestApdu(varAccSpec, dataList));
            }
            return result;
        }
        #endregion

        #region SplitReadResponse
        /// <summary>
        /// split a superbig ReadResponse into blocks as per blocktransfer
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="maxBlockSize"></param>
        /// <returns></returns>
        private static IEnumerable<CosemApdu> SplitReadResponse(List<byte> rawData, int maxBlockSize)
        {
            // Same layout as SplitWriteRequest: the first encoded byte is left out and numbering
            // starts at 1.
            var rawDataIndex = 1; // split does not reserve space for tag
            ushort blockIndex = 1;
            var result = new List<CosemApdu>();
            while (rawDataIndex < rawData.Count)
            {
                var datablockRawSize = GetDatablockRawSize(maxBlockSize, SizeOfReadResponseApdu, rawData.Count - rawDataIndex);
                // Guards against a header that leaves no payload room, which would otherwise stall
                // or break the loop.
                if (datablockRawSize <= 0)
                    throw new BlockTransferBlockSizeException();
                var lastBlock = rawDataIndex + datablockRawSize >= rawData.Count;

                // Each block is a ReadResponse with one DataBlockResult carrying the last flag,
                // block number and slice.
                result.Add(new ReadResponseApdu(new ReadResponseSpecification(new DataBlockResult(lastBlock, blockIndex++, rawData.GetRange(rawDataIndex, datablockRawSize)))));

                rawDataIndex += datablockRawSize;
            }
            return result;
        }
        #endregion

        #region SplitSetRequestNormal/WithList
        private static IEnumerable<CosemApdu> SplitSetRequest(SetRequestApdu apdu, int maxBlockSize)
        {
            switch (apdu.ASubType)
            {
                case SetRequestApdu.SubType.Normal:
                    return SplitSetRequestNormal(apdu as SetRequestNormalApdu, maxBlockSize);
                case SetRequestApdu.SubType.WithList:
                    return SplitSetRequestWithList(apdu as SetRequestWithListApdu, maxBlockSize);
                default:
                    throw new BlockTransferException(string.Format(CultureInfo.InvariantCulture, "Illegal SetRequestApdu.SubType {0}", apdu.ASubType));
            }
        }

        /// <summary>
        /// split a superbig SetRequestNormal into blocks as per blocktransfer
        /// </summary>
        /// <param name="apdu"></param>
        /// <param name="maxBlockSize"></param>
        /// <returns></returns>
        private static IEnumerable<CosemApdu> SplitSetRequestNormal(SetRequestNormalApdu apdu, int maxBlockSize)
        {
            // The first block takes number 1, and each following block takes the next value.
            uint blockNoCounter = 1;

            // Create the first datablock.
            var firstApdu = new SetRequestWithFirstDatablockApdu(apdu.InvokeIdAndPriority, apdu.Attribute,
                new DatablockSA(false, blockNoCounter++, new List<byte>()));

            // The first block is measured with the attribute descriptor and an empty datablock.
            // Its payload room therefore accounts for the descriptor, which later blocks do not
            // carry.
            var firstApduSize = GetApduSize(firstApdu);
            if (firstApduSize > maxBlockSize)
                throw new BlockTransferBlockSizeException(maxBlockSize, firstApduSize);

            var rawData = new List<byte>();

            // Encode the data to be transferred.
            apdu.Value.Encode(rawData);

            // Calculate the number of raw bytes that can be put in a block.
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, firstApduSize, rawData.Count);

            // Add raw data to firt block.
            firstApdu.Datablock.RawData = rawData.GetRange(0, datablockRawSize);

            // Calculate the new raw data index.
            var rawDataIndex = datablockRawSize;

            // The first block is always present. The loop only adds continuation blocks, which use
            // the shorter SetRequestWithDatablock header.
            var result = new List<CosemApdu>() { firstApdu };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, SizeOfSetRequestWithDatablockApdu, rawData.Count - rawDataIndex);

                // Create a new block.
                var apduWithDataBlock = new SetRequestWithDatablockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                //check if we have been able to get all data.
                //if rawDataIndex >= rawData.Count we have been able to split all data in blocks.
                apduWithDataBlock.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result.Add(apduWithDataBlock);
            }
            return result;
        }

        /// <summary>
        /// split a superbig SetRequestWithList into blocks as per blocktransfer
        /// </summary>
        /// <param name="apdu"></param>
        /// <param name="maxBlockSize"></param>
        /// <returns></returns>
        private static IEnumerable<CosemApdu> SplitSetRequestWithList(SetRequestWithListApdu apdu, int maxBlockSize)
        {
            uint blockNoCounter = 1;

            // Create the first datablock.
            var firstApdu = new SetRequestWithListAndFirstDatablockApdu(apdu.InvokeIdAndPriority, apdu.Attributes,
                new DatablockSA(false, blockNoCounter++, new List<byte>()));

            // The first block is measured with the full attribute list, so a long list can by
            // itself exceed maxBlockSize and is refused here.
            var firstApduSize = GetApduSize(firstApdu);
            if (firstApduSize > maxBlockSize)
                throw new BlockTransferBlockSizeException(maxBlockSize, firstApduSize);

            var rawData = new List<byte>();

            // Encode the data to be transferred.
            AxdrHelper.EncodeInt(apdu.Values.Count, rawData);
            // The payload starts with the A-XDR count of values, then each value encoded in list
            // order.
            foreach (var data in apdu.Values)
            {
                data.Encode(rawData);
            }

            // Calculate the number of raw bytes that can be put in a block.
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, firstApduSize, rawData.Count);

            // Add raw data to firt block.
            firstApdu.Datablock.RawData = rawData.GetRange(0, datablockRawSize);

            // Calculate the new raw data index.
            var rawDataIndex = datablockRawSize;

            var result = new List<CosemApdu>() { firstApdu };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, SizeOfSetRequestWithDatablockApdu, rawData.Count - rawDataIndex);

                // Create a new block.
                var apduWithDataBlock = new SetRequestWithDatablockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                apduWithDataBlock.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result.Add(apduWithDataBlock);
            }
            return result;
        }
        #endregion

        #region SplitActionRequestNormal/WithList
        private static IEnumerable<CosemApdu> SplitActionRequest(ActionRequestApdu apdu, int maxBlockSize)
        {
            switch (apdu.ASubType)
            {
                case ActionRequestApdu.SubType.Normal:
                    return SplitActionRequestNormal(apdu as ActionRequestNormalApdu, maxBlockSize);
                case ActionRequestApdu.SubType.WithList:
                    return SplitActionRequestWithList(apdu as ActionRequestWithListApdu, maxBlockSize);
                default:
                    throw new BlockTransferException(string.Format(CultureInfo.InvariantCulture, "Illegal ActionRequestApdu.SubType {0}", apdu.ASubType));
            }
        }

        private static IEnumerable<CosemApdu> SplitActionRequestNormal(ActionRequestNormalApdu apdu, int maxBlockSize)
        {
            uint blockNoCounter = 1;

            // This comes from the static measurement of an empty ActionRequestWithFirstPblockApdu,
            // not from an instance built with this request's method.
            var firstApduSize = SizeOfActionRequestWithFirstPblockApdu;
            if (firstApduSize > maxBlockSize)
                throw new BlockTransferBlockSizeException(maxBlockSize, firstApduSize);

            var rawData = new List<byte>();
            // The payload begins with a one-byte flag. It is 0 when the parameter is NullData,
            // with nothing after it, else 0xff followed by the encoded parameter. A method without
            // parameters therefore yields a one-byte payload.
            if (apdu.InvocationParameter.CosemTag == Data.Tag.NullData)
            {
                // Set the indicator that the method has no parameters.
                AxdrHelper.EncodeUInt8(0, rawData);
            }
            else
            {
                // Set the indicator that the method has parameters.
                AxdrHelper.EncodeUInt8(0xff, rawData);

                //encode the invocation parameter after the pblock tag
                apdu.InvocationParameter.Encode(rawData);
            }

            // Calculate the number of raw bytes that can be put in a block.
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, firstApduSize, rawData.Count);

            // Create a new block.
            var firstApdu = new ActionRequestWithFirstPblockApdu(apdu.InvokeIdAndPriority, apdu.Method,
                new DatablockSA(false, blockNoCounter++, rawData.GetRange(0, datablockRawSize)));

            // Calculate the new raw data index.
            var rawDataIndex = datablockRawSize;

            // Continuation blocks use the plain ActionRequestWithPblock header, sized separately
            // from the first block's.
            var result = new List<CosemApdu>() { firstApdu };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, SizeOfActionRequestWithPblockApdu, rawData.Count - rawDataIndex);

                // Create a new block.
                var apduWithDataBlock = new ActionRequestWithPblockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                apduWithDataBlock.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result.Add(apduWithDataBlock);
            }
            return result;
        }

        private static IEnumerable<CosemApdu> SplitActionRequestWithList(ActionRequestWithListApdu apdu, int maxBlockSize)
        {
            uint blockNoCounter = 1;

            //apdu: ActionRequestWithListAndFirstPblockApdu
            var apduHdrWithListAndOneMethod = SizeOfActionRequestWithListAndFirstPblockApdu + apdu.Methods.Count * SizeOfActionRequestWithListAndFirstPblockMethod;
            // Header room grows with the method count: the empty list size plus one measured
            // descriptor per method. For example, with 12 bytes empty and 9 per method, three
            // methods need 39 bytes before any parameter data.
            if (apduHdrWithListAndOneMethod > maxBlockSize)
                throw new BlockTransferBlockSizeException(maxBlockSize, apduHdrWithListAndOneMethod);

            var rawData = new List<byte>();

            // The payload is the A-XDR count of invocation parameters, then each parameter in list
            // order. Only the first block carries the method list; continuation blocks carry data
            // alone.
            AxdrHelper.EncodeInt(apdu.InvocationParameters.Count, rawData);
            foreach (var invocationParameter in apdu.InvocationParameters)
            {
                invocationParameter.Encode(rawData);
            }

            // Calculate the number of raw bytes that can be put in a block.
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrWithListAndOneMethod, rawData.Count);

            // Create a new block.
            var firstApdu = new ActionRequestWithListAndFirstPblockApdu(apdu.InvokeIdAndPriority, apdu.Methods, new DatablockSA(false, blockNoCounter++, rawData.GetRange(0, datablockRawSize)));

            // Calculate the new raw data index.
            var rawDataIndex = datablockRawSize;

            var result = new List<CosemApdu>() { firstApdu };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, SizeOfActionRequestWithPblockApdu, rawData.Count - rawDataIndex);

                // Create a new block.
                var apduWithDataBlock = new ActionRequestWithPblockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                apduWithDataBlock.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result.Add(apduWithDataBlock);
            }
            return result;
        }
        #endregion

        #region SplitGetResponseNormal/WithList
        private static IEnumerable<CosemApdu> SplitGetResponse(GetResponseApdu apdu, int maxBlockSize)
        {
            switch (apdu.ASubType)
            {
                case GetResponseApdu.SubType.Normal:
                    return SplitGetResponseNormal(apdu as GetResponseNormalApdu, maxBlockSize);
                case GetResponseApdu.SubType.WithList:
                    return SplitGetResponseWithList(apdu as GetResponseWithListApdu, maxBlockSize);
                default:
                    throw new BlockTransferException(string.Format(CultureInfo.InvariantCulture, "Illegal GetResponseApdu.SubType {0}", apdu.ASubType));
            }
        }

        private static IEnumerable<CosemApdu> SplitGetResponseNormal(GetResponseNormalApdu apdu, int maxBlockSize)
        {
            uint blockNoCounter = 1;

            var apduHdrSize = SizeOfGetResponseWithDatablockApdu;
            // Using >= ensures at least one payload byte fits. Only a SUCCESS result's data value
            // is split; any other result is refused with the same exception, without sizes.
            if ((apduHdrSize >= maxBlockSize) || (apdu.Result.Result != DataAccessResult.SUCCESS))
                throw new BlockTransferBlockSizeException();

            var rawData = new List<byte>();

            // Encode the return data of the GetResponse.
            apdu.Result.Value.Encode(rawData);

            // Calculate the number of raw bytes that can be put in a block.
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count);

            // Create a new block.
            var firstApdu = new GetResponseWithDatablockApdu(apdu.InvokeIdAndPriority, new DatablockG(false, blockNoCounter++, rawData.GetRange(0, datablockRawSize)));

            // Calculate the new raw data index.
            var rawDataIndex = datablockRawSize;

            // Every block, first or not, is a GetResponseWithDatablock, so one header size serves
            // them all.
            var result = new List<CosemApdu>() { firstApdu };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count - rawDataIndex);

                // Create a new block.
                var apduWithDataBlock = new GetResponseWithDatablockApdu(apdu.InvokeIdAndPriority, new DatablockG(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                //check if we have been able to get all data.
                //if rawDataIndex >= rawData.Count we have been able to split all data in blocks.
                apduWithDataBlock.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result.Add(apduWithDataBlock);
            }
            return result;
        }

        private static IEnumerable<CosemApdu> SplitGetResponseWithList(GetResponseWithListApdu apdu, int maxBlockSize)
        {
            uint blockNoCounter = 1;

            var apduHdrSize = SizeOfGetResponseWithDatablockApdu;
            // The reported size is apduHdrSize + 1, the smallest block that fits the header plus
            // one payload byte.
            if (apduHdrSize >= maxBlockSize)
                throw new BlockTransferBlockSizeException(maxBlockSize, apduHdrSize + 1);

            var rawData = new List<byte>();

            // The payload is the A-XDR count of results followed by each result encoded whole, in
            // list order.
            AxdrHelper.EncodeInt(apdu.Results.Count, rawData);
            foreach (var result in apdu.Results)
            {
                result.Encode(rawData);
            }

            // Calculate the number of raw bytes that can be put in a block.
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count);

            // Create a new block.
            var firstApdu = new GetResponseWithDatablockApdu(apdu.InvokeIdAndPriority, new DatablockG(false, blockNoCounter++, rawData.GetRange(0, datablockRawSize)));

            // Calculate the new raw data index.
            var rawDataIndex = datablockRawSize;

            // Here the first block has the same form as the rest, so apduHdrSize applies to every
            // block.
            var result1 = new List<CosemApdu>() { firstApdu };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count - rawDataIndex);

                // Create a new block.
                var apduWithDataBlock = new GetResponseWithDatablockApdu(apdu.InvokeIdAndPriority, new DatablockG(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                apduWithDataBlock.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result1.Add(apduWithDataBlock);
            }
            return result1;
        }
        #endregion

        #region SplitActionResponseNormal/WithList
        private static IEnumerable<CosemApdu> SplitActionResponse(ActionResponseApdu apdu, int maxBlockSize)
        {
            switch (apdu.ASubType)
            {
                case ActionResponseApdu.SubType.Normal:
                    return SplitActionResponseNormal(apdu as ActionResponseNormalApdu, maxBlockSize);
                case ActionResponseApdu.SubType.WithList:
                    return SplitActionResponseWithList(apdu as ActionResponseWithListApdu, maxBlockSize);
                default:
                    throw new BlockTransferException(string.Format(CultureInfo.InvariantCulture, "Illegal ActionResponseApdu.SubType {0}", apdu.ASubType));
            }
        }

        private static IEnumerable<CosemApdu> SplitActionResponseNormal(ActionResponseNormalApdu apdu, int maxBlockSize)
        {
            uint blockNoCounter = 1;
            var apduHdrSize = SizeOfActionResponseWithPblockApdu;
            // As with GetResponse, the reported size is the header plus one payload byte.
            if (apduHdrSize >= maxBlockSize)
                throw new BlockTransferBlockSizeException(maxBlockSize, apduHdrSize + 1);

            var rawData = new List<byte>();

            // The whole Response encoding becomes the payload, not only a return value.
            apdu.Response.Encode(rawData);
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count);
            // The first block uses the same ActionResponseWithPblock form as the rest, so
            // apduHdrSize applies throughout.
            var ret = new ActionResponseWithPblockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(0, datablockRawSize)));
            var rawDataIndex = datablockRawSize;

            var result = new List<CosemApdu> { ret };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count - rawDataIndex);

                // Create a new block.
                var ret1 = new ActionResponseWithPblockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                //check if we have been able to get all data.
                //if rawDataIndex >= rawData.Count we have been able to split all data in blocks.
                ret1.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result.Add(ret1);
            }
            return result;
        }

        private static IEnumerable<CosemApdu> SplitActionResponseWithList(ActionResponseWithListApdu apdu, int maxBlockSize)
        {
            uint blockNoCounter = 1;
            var apduHdrSize = SizeOfActionResponseWithPblockApdu;
            if (apduHdrSize >= maxBlockSize)
                throw new BlockTransferBlockSizeException(maxBlockSize, apduHdrSize + 1);

            var rawData = new List<byte>();

            // The payload is the A-XDR count of responses, then each response encoded in list
            // order.
            AxdrHelper.EncodeInt(apdu.Responses.Count, rawData);
            foreach (var response in apdu.Responses)
            {
                response.Encode(rawData);
            }
            var datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count);
            var ret = new ActionResponseWithPblockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(0, datablockRawSize)));
            var rawDataIndex = datablockRawSize;

            var result = new List<CosemApdu> { ret };

            // Create blocks until there are no more raw data to send.
            while (rawDataIndex < rawData.Count)
            {
                // Calculate the number of raw bytes that can be put in a block.
                datablockRawSize = GetDatablockRawSize(maxBlockSize, apduHdrSize, rawData.Count - rawDataIndex);

                // Create a new block.
                var ret1 = new ActionResponseWithPblockApdu(apdu.InvokeIdAndPriority, new DatablockSA(false, blockNoCounter++, rawData.GetRange(rawDataIndex, datablockRawSize)));

                // Calculate the new raw data index.
                rawDataIndex += datablockRawSize;

                //check if we have been able to get all data.
                //if rawDataIndex >= rawData.Count we have been able to split all data in blocks.
                ret1.Datablock.IsLastBlock = rawDataIndex >= rawData.Count;

                result.Add(ret1);
            }
            return result;
        }
        #endregion
    }
}
