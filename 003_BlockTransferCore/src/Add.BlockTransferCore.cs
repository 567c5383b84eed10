/*
 * Reassembles a COSEM APDU that was split into blocks back into a single APDU. Join looks only at
 * the first block. A null or empty input gives null. A non-block APDU, or a ReadRequest,
 * WriteResponse, GetRequest or SetResponse, is returned as that first block. The remaining types
 * go to a type-specific joiner. Each joiner walks all the blocks, checks their types, and appends
 * every block's raw payload bytes to one buffer. It then decodes that buffer through a single
 * enumerator passed by ref, so each decode call continues where the previous one stopped. Header
 * fields such as the invoke id come from the first block.
 */
using System;
using System.Collections.Generic;
using SelraNix;

namespace Add.BlockTransferCore.SSBT
{
	public static class Joiner
	{
		/// <summary>
		/// The joiners are handed the whole blocks sequence and enumerate it again from its start.
		/// The first block's payload is therefore included in the join. Any APDU type not named in
		/// the switch throws a CosemException.
		/// </summary>
		public static CosemApdu Join(IEnumerable<CosemApdu> blocks, int withListCount)
		{
			if (blocks == null)
				return null;
			var en = blocks.GetEnumerator();
			if (!en.MoveNext())
				return null;

			var apdu = en.Current;
			if (apdu == null)
				return null;
			// A non-block APDU needs no joining and is returned as is, and any later blocks are
			// ignored.
			if (!apdu.IsBlockApdu())
				return apdu;

			switch (apdu.Type)
			{
				case ApduType.ReadRequest:
					return apdu;
				case ApduType.WriteRequest:
					return JoinWriteRequest(blocks);
				case ApduType.ReadResponse:
					return JoinReadResponse(blocks);
				case ApduType.WriteResponse:
					return apdu;
				case ApduType.GetRequest:
					return apdu;
				case ApduType.SetRequest:
					return JoinSetRequest(blocks, withListCount);
				case ApduType.ActionRequest:
					return JoinActionRequest(blocks, withListCount);
				case ApduType.GetResponse:
					return JoinGetResponse(blocks, withListCount);
				case ApduType.SetResponse:
					return apdu;
				case ApduType.ActionResponse:
					return JoinActionResponse(blocks, withListCount);
				default:
					throw new CosemException("Unsupported APDU type");
			}
		}

		public static WriteRequestApdu JoinWriteRequest(IEnumerable<CosemApdu> blocks)
		{
			// A fixed leading byte is placed before the joined octet strings so CosemApdu.Decode
			// sees a complete encoded APDU. The result is then cast back, and the cast throws if
			// the bytes decode to another APDU type.
			var data = new List<byte> { 0x06 };
			foreach (var apdu in blocks)
			{
				var wa = apdu as WriteRequestApdu;
				if (wa == null)
					throw new CosemException("Expected WriteRequestApdu");
				// Only the octet string of each block's first value is used; any further values in
				// a block contribute nothing.
				data.AddRange(wa.Values[0].OctetString);
			}
			var en = data.GetEnumerator();
			return (WriteRequestApdu)CosemApdu.Decode(ref en);
		}

		public static ReadResponseApdu JoinReadResponse(IEnumerable<CosemApdu> blocks)
		{
			var data = new List<byte> { 0x0C };
			foreach (var apdu in blocks)
			{
				var ra = apdu as ReadResponseApdu;
				if (ra == null)
					throw new CosemException("Expected ReadResponseApdu");
				// Likewise, only the data-block result of each block's first specification entry
				// contributes bytes.
				var dbr = ra.Specification[0].ADataBlockResult;
				data.AddRange(dbr.RawData);
			}
			var en = data.GetEnumerator();
			return (ReadResponseApdu)CosemApdu.Decode(ref en);
		}

		public static SetRequestApdu JoinSetRequest(IEnumerable<CosemApdu> blocks, int withListCount)
		{
			// Only the sign of withListCount matters here and in the three methods below. A
			// negative value picks the normal form, and zero or more picks the with-list form. For
			// example, -1 gives SetRequestNormalApdu, while 0 or 2 give SetRequestWithListApdu.
			return withListCount < 0
				? (SetRequestApdu)JoinSetRequestNormal(blocks)
				: JoinSetRequestWithList(blocks);
		}

		public static ActionRequestApdu JoinActionRequest(IEnumerable<CosemApdu> blocks, int withListCount)
		{
			return withListCount < 0
				? (ActionRequestApdu)JoinActionRequestNormal(blocks)
				: JoinActionRequestWithList(blocks);
		}

		public static GetResponseApdu JoinGetResponse(IEnumerable<CosemApdu> blocks, int withListCount)
		{
			return withListCount < 0
				? (GetResponseApdu)JoinGetResponseNormal(blocks)
				: JoinGetResponseWithList(blocks);
		}

		public static ActionResponseApdu JoinActionResponse(IEnumerable<CosemApdu> blocks, int withListCount)
		{
			return withListCount < 0
				? (ActionResponseApdu)JoinActionResponseNormal(blocks)
				: JoinActionResponseWithList(blocks);
		}


		private static SetRequestNormalApdu JoinSetRequestNormal(IEnumerable<CosemApdu> blocks)
		{
			SetRequestWithFirstDatablockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				// first stays null until a block of the first-datablock type appears, so the
				// header fields come from the earliest such block. Every block, including that
				// one, must also cast to SetRequestWithDatablockApdu, or the join throws.
				if (first == null)
					first = apdu as SetRequestWithFirstDatablockApdu;
				var next = apdu as SetRequestWithDatablockApdu;
				if (next == null)
					throw new CosemException("Expected SetRequestWithDatablockApdu");

				data.AddRange(next.Datablock.RawData);
			}
			var en = data.GetEnumerator();
			if (first == null)
				throw new CosemException("Expected SetRequestWithFirstDatablockApdu");

			// The whole joined buffer is decoded as one Data value, which becomes the value
			// written to first.Attribute.
			return new SetRequestNormalApdu(
				first.InvokeIdAndPriority,
				first.Attribute,
				Data.Decode(ref en)
			);
		}

		private static SetRequestWithListApdu JoinSetRequestWithList(IEnumerable<CosemApdu> blocks)
		{
			SetRequestWithListAndFirstDatablockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				if (first == null)
					first = apdu as SetRequestWithListAndFirstDatablockApdu;
				var next = apdu as SetRequestWithDatablockApdu;
				if (next == null)
					throw new CosemException("Expected SetRequestWithDatablockApdu");

				data.AddRange(next.Datablock.RawData);
			}

			if (first == null)
				throw new CosemException("Expected SetRequestWithListAndFirstDatablockApdu");

			var res = new SetRequestWithListApdu(first.InvokeIdAndPriority) {
				Attributes = first.Attributes
			};
			var en = data.GetEnumerator();
			// The joined bytes start with an A-XDR length that gives the value count, followed by
			// that many encoded values. For example, a length of 2 leads to two Data.Decode calls,
			// each reading on from where the last one ended.
			var values = AxdrHelper.DecodeLength(ref en);
			for (var i = 0; i < values; i++)
				res.Values.Add(Data.Decode(ref en));
			return res;
		}

		private static ActionRequestNormalApdu JoinActionRequestNormal(IEnumerable<CosemApdu> blocks)
		{
			ActionRequestWithFirstPblockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				if (first == null)
					first = apdu as ActionRequestWithFirstPblockApdu;
				var next = apdu as ActionRequestWithPblockApdu;
				if (next == null)
					throw new CosemException("Expected ActionRequestWithPblockApdu");

				data.AddRange(next.Datablock.RawData);
			}
			if (first == null)
				throw new CosemException("Expected ActionRequestWithFirstPblockApdu");

			var en = data.GetEnumerator();
			// The joined parameter bytes start with a boolean flag. When it is false, no data
			// follows and the method is given an empty Data.
			var hasData = AxdrHelper.DecodeBool(ref en);
			var value = new Data();
			if (hasData)
				value = Data.Decode(ref en);
			return new ActionRequestNormalApdu(
				first.InvokeIdAndPriority,
				first.Method,
				value
			);
		}

		private static ActionRequestWithListApdu JoinActionRequestWithList(IEnumerable<CosemApdu> blocks)
		{
			ActionRequestWithListAndFirstPblockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				if (first == null)
					first = apdu as ActionRequestWithListAndFirstPblockApdu;
				var next = apdu as ActionRequestWithPblockApdu;
				if (next == null)
					throw new CosemException("Expected ActionRequestWithPblockApdu");

				data.AddRange(next.Datablock.RawData);
			}
			if (first == null)
				throw new CosemException("Expected ActionRequestWithListAndFirstPblockApdu");

			var res = new ActionRequestWithListApdu(first.InvokeIdAndPriority) {
				Methods = first.Methods
			};
			var en = data.GetEnumerator();
			// This uses the same count-prefixed layout as the set-request list: one Data per
			// counted invocation parameter, read in order from the shared enumerator.
			var values = AxdrHelper.DecodeLength(ref en);
			for (var i = 0; i < values; i++)
				res.InvocationParameters.Add(Data.Decode(ref en));
			return res;
		}

		private static GetResponseNormalApdu JoinGetResponseNormal(IEnumerable<CosemApdu> blocks)
		{
			GetResponseWithDatablockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				// Here the first block and every later block must have the same type, so first is
				// simply the first block in the sequence.
				if (first == null)
					first = apdu as GetResponseWithDatablockApdu;
				var next = apdu as GetResponseWithDatablockApdu;
				if (next == null)
					throw new CosemException("Expected GetResponseWithDatablockApdu");

				data.AddRange(next.Datablock.RawData);
			}
			if (first == null)
				throw new CosemException("Expected GetResponseWithDatablockApdu");

			var en = data.GetEnumerator();
			GetDataResult res;
			// The buffer is decoded as a full GetDataResult in two cases: it begins with 0x00 and
			// has more bytes, or it is exactly two bytes, beginning with 0x01, with a nonzero
			// second byte. For example, [0x01, 0x05] takes the GetDataResult path. A lone [0x00],
			// or a buffer starting with any other byte, is decoded as a bare Data value and
			// wrapped. Reading data[0] needs at least one payload byte.
			if ((data[0] == 0x00 && data.Count > 1) || (data[0] == 0x01 && data.Count == 2 && data[1] != 0x00))
				res = GetDataResult.Decode(ref en);
			else
				res = new GetDataResult(Data.Decode(ref en));
			return new GetResponseNormalApdu(
				first.InvokeIdAndPriority,
				res
			);
		}

		private static GetResponseWithListApdu JoinGetResponseWithList(IEnumerable<CosemApdu> blocks)
		{
			GetResponseWithDatablockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				if (first == null)
					first = apdu as GetResponseWithDatablockApdu;
				var next = apdu as GetResponseWithDatablockApdu;
				if (next == null)
					throw new CosemException("Expected GetResponseWithDatablockApdu");

				data.AddRange(next.Datablock.RawData);
			}
			if (first == null)
				throw new CosemException("Expected GetResponseWithDatablockApdu");

			var en = data.GetEnumerator();
			var res = new GetResponseWithListApdu(first.InvokeIdAndPriority);
			// Each counted item is decoded as a GetDataResult rather than as plain Data, so every
			// list entry carries its own result encoding.
			var length = AxdrHelper.DecodeLength(ref en);
			for (var i = 0; i < length; i++)
			{
				var dataValue = GetDataResult.Decode(ref en);
				res.Results.Add(dataValue);
			}
			return res;
		}

		private static ActionResponseNormalApdu JoinActionResponseNormal(IEnumerable<CosemApdu> blocks)
		{
			ActionResponseWithPblockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				if (first == null)
					first = apdu as ActionResponseWithPblockApdu;
				var next = apdu as ActionResponseWithPblockApdu;
				if (next == null)
					throw new CosemException("Expected ActionResponseWithPblockApdu");

				data.AddRange(next.Datablock.RawData);
			}

			var en = data.GetEnumerator();
			// The whole joined buffer decodes as a single ActionResponseWithOptionalData. It is
			// paired with the invoke id of the first block.
			var res = ActionResponseWithOptionalData.Decode(ref en);

			if (first == null)
				throw new CosemException("Expected ActionResponseWithPblockApdu");
			return new ActionResponseNormalApdu(
				first.InvokeIdAndPriority,
				res
			);
		}

		private static ActionResponseWithListApdu JoinActionResponseWithList(IEnumerable<CosemApdu> blocks)
		{
			ActionResponseWithPblockApdu first = null;
			var data = new List<byte>();
			foreach (var apdu in blocks)
			{
				if (first == null)
					first = apdu as ActionResponseWithPblockApdu;
				var next = apdu as ActionResponseWithPblockApdu;
				if (next == null)
					throw new CosemException("Expected ActionResponseWithPblockApdu");

				data.AddRange(next.Datablock.RawData);
			}
			if (first == null)
				throw new CosemException("Expected ActionResponseWithPblockApdu");

			var en = data.GetEnumerator();
			var res = new ActionResponseWithListApdu(first.InvokeIdAndPriority);
			// This is again a count-prefixed list, here of ActionResponseWithOptionalData entries.
			// Each one is decoded in turn from the shared enumerator and appended to Responses in
			// order.
			var length = AxdrHelper.DecodeLength(ref en);
			for (var i = 0; i < length; i++)
			{
				var dataValue = ActionResponseWithOptionalData.Decode(ref en);
				res.Responses.Add(dataValue);
			}
			return res;
		}
	}
}
