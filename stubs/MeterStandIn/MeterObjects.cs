using System;
using System.Collections.Generic;
using System.Linq;
using SelraNix;

namespace MeterStandIn
{
	/// <summary>
	/// A COSEM object of the meter. Attribute 1 is its logical name; the other attributes and the
	/// methods answer from the meter's state (override them).
	/// </summary>
	public class MeterObject
	{
		public readonly ObjectDefinition Definition;

		public MeterObject(ushort classId, byte[] ln)
		{
			Definition = new ObjectDefinition(classId, ln);
		}

		public virtual GetDataResult Get(int client, sbyte attribute)
		{
			return attribute == 1
				? new GetDataResult(new Data(Data.Tag.OctetString, Definition.InstanceId))
				: new GetDataResult(DataAccessResult.ObjectUndefined);
		}

		public virtual DataAccessResult Set(int client, sbyte attribute, Data value)
		{
			return attribute == 1 ? DataAccessResult.ReadWriteDenied : DataAccessResult.ObjectUndefined;
		}

		public virtual ActionResponseWithOptionalData Action(int client, sbyte method, Data parameter)
		{
			return new ActionResponseWithOptionalData(ActionResult.ObjectUndefined);
		}
	}

	/// <summary>
	/// A data object (class 1): attribute 2 holds its value; SET replaces it where the object is writable.
	/// </summary>
	public sealed class DataObject : MeterObject
	{
		private readonly Func<Data> _value;
		private readonly bool _writable;
		private Data _written;

		public DataObject(byte[] ln, Func<Data> value, bool writable) : base(1, ln)
		{
			_value = value;
			_writable = writable;
		}

		public override GetDataResult Get(int client, sbyte attribute)
		{
			return attribute == 2 ? new GetDataResult(_written ?? _value()) : base.Get(client, attribute);
		}

		public override DataAccessResult Set(int client, sbyte attribute, Data value)
		{
			if (attribute != 2)
				return base.Set(client, attribute, value);
			if (!_writable)
				return DataAccessResult.ReadWriteDenied;
			if (value.CosemTag != _value().CosemTag)
				return DataAccessResult.TypeUnmatched;
			_written = value;
			return DataAccessResult.Success;
		}
	}

	/// <summary>
	/// The meter's objects and the xDLMS services on them: GET (normal, next, with list), SET (normal,
	/// with list, with data blocks), ACTION (normal, with parameter blocks). An answer longer than the
	/// negotiated PDU goes out in data blocks that the client asks for one by one; a request that came in
	/// blocks is joined before it is carried out. A service on an object the meter lacks answers object-undefined.
	/// </summary>
	public sealed class MeterObjects
	{
		private const int BlockHeaderSize = 12;  // tag, choice, invoke-id, last-block, block-number, raw-data choice and length

		private readonly Dictionary<ulong, MeterObject> _objects = new Dictionary<ulong, MeterObject>();
		private readonly Dictionary<int, Queue<List<byte>>> _longGet = new Dictionary<int, Queue<List<byte>>>();
		private readonly Dictionary<int, uint> _longGetBlock = new Dictionary<int, uint>();
		private readonly Dictionary<int, CosemApduLn> _longRequest = new Dictionary<int, CosemApduLn>();
		private readonly Dictionary<int, List<byte>> _longRequestData = new Dictionary<int, List<byte>>();
		private readonly Dictionary<int, uint> _longRequestBlock = new Dictionary<int, uint>();

		public void Add(MeterObject o)
		{
			_objects[o.Definition.PackedObjectDefinition] = o;
		}

		/// <summary>
		/// The client's association ended: what it left half done is dropped.
		/// </summary>
		public void Release(int client)
		{
			_longGet.Remove(client);
			_longRequest.Remove(client);
			_longRequestData.Remove(client);
		}

		/// <summary>
		/// The answer to a GET, SET or ACTION request, split in blocks of at most maxPdu bytes where longer;
		/// null for an unconfirmed request or a service that the meter does not offer.
		/// </summary>
		public CosemApdu Handle(int client, CosemApduLn request, int maxPdu)
		{
			var iid = request.InvokeIdAndPriority;
			CosemApdu response;
			if (request is GetRequestNextApdu)
				return NextBlock(client, iid, ((GetRequestNextApdu)request).BlockNumber);
			if (request is GetRequestNormalApdu)
				response = new GetResponseNormalApdu(iid, Get(client, ((GetRequestNormalApdu)request).Attribute.Attribute));
			else if (request is GetRequestWithListApdu)
				response = new GetResponseWithListApdu(iid, ((GetRequestWithListApdu)request).Attributes.Select(a => Get(client, a.Attribute)).ToList());
			else if (request is SetRequestNormalApdu)
			{
				var set = (SetRequestNormalApdu)request;
				response = new SetResponseNormalApdu(iid, Set(client, set.Attribute.Attribute, set.Value));
			}
			else if (request is SetRequestWithListApdu)
			{
				var set = (SetRequestWithListApdu)request;
				response = new SetResponseWithListApdu(iid, set.Attributes.Select((a, i) => Set(client, a.Attribute, set.Values[i])).ToList());
			}
			else if (request is SetRequestWithDatablockApdu)
				response = SetBlock(client, (SetRequestWithDatablockApdu)request);
			else if (request is ActionRequestNormalApdu)
			{
				var action = (ActionRequestNormalApdu)request;
				response = new ActionResponseNormalApdu(iid, Action(client, action.Method, action.InvocationParameter));
			}
			else if (request is ActionRequestWithPblockApdu)
				response = ActionBlock(client, (ActionRequestWithPblockApdu)request);
			else
				return null;
			if (!iid.IsConfirmed)
				return null;
			return response is GetResponseApdu ? FirstBlock(client, (GetResponseApdu)response, maxPdu) : response;
		}

		private GetDataResult Get(int client, AttributeDescriptor attribute)
		{
			MeterObject o;
			if (!_objects.TryGetValue(attribute.Object.PackedObjectDefinition, out o))
				return new GetDataResult(DataAccessResult.ObjectUndefined);
			return o.Get(client, attribute.AttributeId);
		}

		private DataAccessResult Set(int client, AttributeDescriptor attribute, Data value)
		{
			MeterObject o;
			if (!_objects.TryGetValue(attribute.Object.PackedObjectDefinition, out o))
				return DataAccessResult.ObjectUndefined;
			return o.Set(client, attribute.AttributeId, value);
		}

		private ActionResponseWithOptionalData Action(int client, MethodDescriptor method, Data parameter)
		{
			MeterObject o;
			if (!_objects.TryGetValue(method.Object.PackedObjectDefinition, out o))
				return new ActionResponseWithOptionalData(ActionResult.ObjectUndefined);
			return o.Action(client, method.MethodId, parameter);
		}

		/// <summary>
		/// A GET answer as it is, or its first data block when it is longer than maxPdu (raw data:
		/// the Data of a normal GET, the list of results of a GET with list).
		/// </summary>
		private CosemApdu FirstBlock(int client, GetResponseApdu response, int maxPdu)
		{
			_longGet.Remove(client);
			if (response.Encode().Length <= maxPdu)
				return response;
			var raw = new List<byte>();
			var normal = response as GetResponseNormalApdu;
			if (normal != null)
				normal.Result.Value.Encode(raw);
			else
			{
				var list = ((GetResponseWithListApdu)response).Results;
				AxdrHelper.EncodeLength(list.Count, raw);
				foreach (var r in list)
					r.Encode(raw);
			}
			var blocks = new Queue<List<byte>>();
			var size = Math.Max(1, maxPdu - BlockHeaderSize);
			for (var i = 0; i < raw.Count; i += size)
				blocks.Enqueue(raw.GetRange(i, Math.Min(size, raw.Count - i)));
			_longGet[client] = blocks;
			_longGetBlock[client] = 0;
			Program.Log("long GET answer of {0} bytes in {1} blocks", raw.Count, blocks.Count);
			return NextBlock(client, response.InvokeIdAndPriority, 0);
		}

		private CosemApdu NextBlock(int client, InvokeIdAndPriority iid, uint acknowledged)
		{
			Queue<List<byte>> blocks;
			if (!_longGet.TryGetValue(client, out blocks))
				return new GetResponseWithDatablockApdu(iid, new DatablockG(true, acknowledged, DataAccessResult.NoLongGetInProgress));
			if (acknowledged != _longGetBlock[client])
			{
				_longGet.Remove(client);
				return new GetResponseWithDatablockApdu(iid, new DatablockG(true, acknowledged, DataAccessResult.DataBlockNumberInvalid));
			}
			var block = blocks.Dequeue();
			var last = blocks.Count == 0;
			if (last)
				_longGet.Remove(client);
			var number = ++_longGetBlock[client];
			return new GetResponseWithDatablockApdu(iid, new DatablockG(last, number, block));
		}

		/// <summary>
		/// A block of a long SET: kept until the last one, then the SET is carried out.
		/// </summary>
		private CosemApdu SetBlock(int client, SetRequestWithDatablockApdu request)
		{
			var iid = request.InvokeIdAndPriority;
			var block = request.Datablock;
			if (!Collect(client, request, block.BlockNumber, block.RawData))
				return new SetResponseLastDatablockApdu(iid, DataAccessResult.DataBlockNumberInvalid, block.BlockNumber);
			if (!block.IsLastBlock)
				return new SetResponseDatablockApdu(iid, block.BlockNumber);
			var first = _longRequest[client];
			var en = _longRequestData[client].GetEnumerator();
			Program.Log("long SET of {0} bytes joined from {1} blocks", _longRequestData[client].Count, block.BlockNumber);
			Release(client);
			var withList = first as SetRequestWithListAndFirstDatablockApdu;
			if (withList == null)
			{
				var attribute = ((SetRequestWithFirstDatablockApdu)first).Attribute.Attribute;
				return new SetResponseLastDatablockApdu(iid, Set(client, attribute, Data.Decode(ref en)), block.BlockNumber);
			}
			var count = AxdrHelper.DecodeLength(ref en);
			var results = new List<DataAccessResult>();
			for (var i = 0; i < count; i++)
				results.Add(Set(client, withList.Attributes[i].Attribute, Data.Decode(ref en)));
			return new SetResponseLastDatablockWithListApdu(iid, results, block.BlockNumber);
		}

		/// <summary>
		/// A block of the parameters of a long ACTION: kept until the last one, then the ACTION is carried out.
		/// </summary>
		private CosemApdu ActionBlock(int client, ActionRequestWithPblockApdu request)
		{
			var iid = request.InvokeIdAndPriority;
			var block = request.Datablock;
			if (!Collect(client, request, block.BlockNumber, block.RawData) || !(_longRequest[client] is ActionRequestWithFirstPblockApdu))
			{
				Release(client);
				return new ActionResponseNormalApdu(iid, new ActionResponseWithOptionalData(ActionResult.LongActionAborted));
			}
			if (!block.IsLastBlock)
				return new ActionResponseNextPblockApdu(iid, block.BlockNumber);
			var method = ((ActionRequestWithFirstPblockApdu)_longRequest[client]).Method;
			var en = _longRequestData[client].GetEnumerator();
			Release(client);
			var parameter = AxdrHelper.DecodeBool(ref en) ? Data.Decode(ref en) : new Data();
			return new ActionResponseNormalApdu(iid, Action(client, method, parameter));
		}

		private bool Collect(int client, CosemApduLn request, uint blockNumber, List<byte> raw)
		{
			if (blockNumber == 1)
			{
				_longRequest[client] = request;
				_longRequestData[client] = new List<byte>();
			}
			else if (!_longRequest.ContainsKey(client) || blockNumber != _longRequestBlock[client] + 1)
			{
				Release(client);
				return false;
			}
			_longRequestData[client].AddRange(raw);
			_longRequestBlock[client] = blockNumber;
			return true;
		}
	}
}
