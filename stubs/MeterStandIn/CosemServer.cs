using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorlaNex.Common.Types;
using SelraNix;

namespace MeterStandIn
{
	/// <summary>
	/// The meter's COSEM application layer: takes the APDUs that the link layers carry (one link per TCP
	/// connection, all on this one meter) and answers them, decoded and encoded with SelraNix.
	/// Association (AARQ -> AARE with an InitiateResponse, RLRQ -> RLRE) per client address, with the
	/// security of MeterSecurity (the broadcast client 0x66 has a pre-established one); GET, SET and ACTION
	/// on the objects of MeterObjects for an associated client (answers no longer than both its and the client's max PDU size, else in blocks); other
	/// services are refused with an exception-response.
	/// Settings: Conformance (0x001E1D: the services offered), MaxReceivePduSize (1024), the objects'
	/// values: LogicalDeviceName (ADD0000012345678: 0.0.42.0.0.255, and the system title made of it),
	/// FirmwareVersion (1.01: 1.0.0.2.0.255), ModuleFirmwareVersion (2.03: 0.0.0.2.0.255), Passport
	/// (30 bytes hex: 0.0.129.0.0.0; by default type 1010, software version 1, sub type 2), UserData
	/// (writable octet string, text: 0.0.96.128.0.255), and MeterSecurity's.
	/// </summary>
	public sealed class CosemServer
	{
		private const ushort VaaNameLn = 0x0007;
		internal const int BroadcastClient = 0x66;  // its association is pre-established

		private readonly object _lock = new object();
		private readonly CosemInitiateConformanceFlags _conformance;
		private readonly ushort _maxReceivePduSize;
		private readonly HashSet<int> _associated = new HashSet<int>();   // client addresses with an association
		private readonly Dictionary<int, int> _maxPdu = new Dictionary<int, int>();   // the longest answer for the client
		private readonly MeterObjects _objects = new MeterObjects();
		private readonly MeterSecurity _security;

		public CosemServer(Settings settings)
		{
			_conformance = (CosemInitiateConformanceFlags)settings.Int("Conformance", 0x001E1D);
			_maxReceivePduSize = (ushort)settings.Int("MaxReceivePduSize", 1024);
			var ldn = settings.Text("LogicalDeviceName", "ADD0000012345678");
			_security = new MeterSecurity(settings, SystemTitle.FromLDN(ldn).GetBytes());
			var passport = settings.Text("Passport", "000000F20301000000000000000000000000000000000000000000000200");
			_objects.Add(new DataObject(new byte[] { 0, 0, 42, 0, 0, 255 }, () => Text(ldn), false));
			_objects.Add(new DataObject(new byte[] { 1, 0, 0, 2, 0, 255 }, () => Text(settings.Text("FirmwareVersion", "1.01")), false));
			_objects.Add(new DataObject(new byte[] { 0, 0, 0, 2, 0, 255 }, () => Text(settings.Text("ModuleFirmwareVersion", "2.03")), false));
			_objects.Add(new DataObject(new byte[] { 0, 0, 129, 0, 0, 0 }, () => new Data(Data.Tag.OctetString,
				Enumerable.Range(0, passport.Length / 2).Select(i => Convert.ToByte(passport.Substring(2 * i, 2), 16)).ToList()), false));
			_objects.Add(new DataObject(new byte[] { 0, 0, 96, 128, 0, 255 }, () => Text(settings.Text("UserData", "user data")), true));
			for (byte e = 1; e <= 8; e++)
				for (byte b = 0; b <= 2; b++)
				{
					var broadcast = b == 2;
					_objects.Add(new DataObject(new byte[] { 0, b, 43, 1, e, 255 }, () => new Data(Data.Tag.DoubleLongUnsigned, _security.InvocationCounter(broadcast)), false));
				}
			_objects.Add(new AssociationLn(_security));
			_objects.Add(new ImageTransferObject(settings));
			_objects.Add(new ActivationSchedule());
		}

		private static Data Text(string value)
		{
			return new Data(Data.Tag.OctetString, Encoding.ASCII.GetBytes(value).ToList());
		}

		/// <summary>
		/// The association LN object (class 15, 0.0.40.0.0.255): method 1 reply_to_HLS_authentication.
		/// </summary>
		private sealed class AssociationLn : MeterObject
		{
			private readonly MeterSecurity _security;

			public AssociationLn(MeterSecurity security) : base(15, new byte[] { 0, 0, 40, 0, 0, 255 })
			{
				_security = security;
			}

			public override ActionResponseWithOptionalData Action(int client, sbyte method, Data parameter)
			{
				if (method != 1)
					return base.Action(client, method, parameter);
				var f = _security.ReplyToHlsAuthentication(client, parameter);
				return f == null ? new ActionResponseWithOptionalData(ActionResult.ReadWriteDenied)
					: new ActionResponseWithOptionalData(new GetDataResult(new Data(Data.Tag.OctetString, f.ToList())));
			}
		}

		/// <summary>
		/// The answer to an APDU from a client, or null where none is due.
		/// </summary>
		public byte[] Handle(int client, byte[] apdu)
		{
			lock (_lock)
			{
				if (client == BroadcastClient && _associated.Add(client))
				{
					_security.PreEstablish(client);
					_maxPdu[client] = _maxReceivePduSize;
				}
				CosemApdu request;
				try
				{
					if (apdu.Length > 0 && apdu[0] != 0x60 && apdu[0] != 0x62)
					{
						byte sc;
						var plain = _security.Unprotect(client, apdu, out sc);
						if (plain == null)
							return Refuse(ExceptionResponseApdu.StateError.ServiceNotAllowed, ExceptionResponseApdu.ServiceError.Ciphering);
						if (sc != 0)
							Program.Log("<- deciphered (security control {0:X2})", sc);
						request = CosemApdu.Decode(plain);
					}
					else
						request = CosemApdu.Decode(apdu);
				}
				catch (Exception e)
				{
					Program.Log("<- undecodable APDU {0}: {1}", BitConverter.ToString(apdu), e.Message);
					return Refuse(ExceptionResponseApdu.StateError.ServiceUnknown, ExceptionResponseApdu.ServiceError.OtherReason);
				}
				Program.Log("<- {0} from client {1}", request.Type, client);
				CosemApdu response;
				if (request is CosemOpenRequestApdu)
				{
					response = Associate(client, (CosemOpenRequestApdu)request);
				}
				else if (request is CosemReleaseRequestApdu)
				{
					Release(client);
					response = new CosemReleaseResponseApdu(ReleaseResponseReason.Normal, null);
				}
				else if (request is CosemApduLn && _associated.Contains(client))
				{
					if (_security.HlsPending(client) && !IsHlsReply(request))
						return Refuse(ExceptionResponseApdu.StateError.ServiceNotAllowed, ExceptionResponseApdu.ServiceError.OperationNotPossible);
					response = _objects.Handle(client, (CosemApduLn)request, _maxPdu[client]);
					if (response == null && !((CosemApduLn)request).InvokeIdAndPriority.IsConfirmed)
						return null;
					if (response == null)
						return Refuse(ExceptionResponseApdu.StateError.ServiceUnknown, ExceptionResponseApdu.ServiceError.ServiceNotSupported);
					Program.Log("-> {0}", response.ToString().Replace(Environment.NewLine, " "));
					return _security.Protect(client, response.Encode(), apdu[0] >= 0xD0);
				}
				else
				{
					return Refuse(_associated.Contains(client) ? ExceptionResponseApdu.StateError.ServiceUnknown : ExceptionResponseApdu.StateError.ServiceNotAllowed,
						ExceptionResponseApdu.ServiceError.ServiceNotSupported);
				}
				Program.Log("-> {0}", response.ToString().Replace(Environment.NewLine, " "));
				return response.Encode();
			}
		}

		/// <summary>
		/// The association of the client ends (RLRQ, or its link was reset or closed).
		/// </summary>
		public void Release(int client)
		{
			lock (_lock)
			{
				_objects.Release(client);
				_security.Release(client);
				if (_associated.Remove(client))
					Program.Log("association of client {0} released", client);
			}
		}

		private static bool IsHlsReply(CosemApdu request)
		{
			var action = request as ActionRequestNormalApdu;
			return action != null && action.Method.Object.ClassId == 15 && action.Method.MethodId == 1
				&& action.Method.Object.InstanceId.SequenceEqual(new byte[] { 0, 0, 40, 0, 0, 255 });
		}

		private CosemApdu Associate(int client, CosemOpenRequestApdu aarq)
		{
			Release(client);
			var context = aarq.ApplicationContextName;
			if (context.Value == null || context.LastValue != 1 && context.LastValue != 3)
				return Reject(context, AcseServiceUser.ApplicationContextNameNotSupported);
			var aare = new CosemOpenResponseApdu(context, AssociationResult.Accepted, AcseServiceUser.Null);
			AcseServiceUser refusal;
			var userInformation = _security.Associate(client, aarq, aare, initiate =>
			{
				_maxPdu[client] = Math.Min(initiate.ClientMaxReceivePduSize, _maxReceivePduSize) - (context.LastValue == 3 ? MeterSecurity.CipheringOverhead : 0);
				return new CosemInitiateResponseApdu(initiate.ProposedConformance & _conformance, _maxReceivePduSize, VaaNameLn);
			}, out refusal);
			if (userInformation == null)
				return Reject(context, refusal);
			aare.UserInformation = userInformation;
			_associated.Add(client);
			Program.Log("client {0} associated", client);
			return aare;
		}

		private static CosemApdu Reject(ObjectIdentifier context, AcseServiceUser reason)
		{
			Program.Log("association refused: {0}", reason);
			return new CosemOpenResponseApdu(context, AssociationResult.RejectedPermanent, reason);
		}

		private static byte[] Refuse(ExceptionResponseApdu.StateError state, ExceptionResponseApdu.ServiceError service)
		{
			Program.Log("-> exception-response {0} {1}", state, service);
			return new ExceptionResponseApdu(state, service).Encode();
		}
	}
}
