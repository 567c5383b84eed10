using System;
using System.Collections.Generic;
using SelraNix;

namespace MeterStandIn
{
	/// <summary>
	/// The meter's COSEM application layer: takes the APDUs that the link layers carry (one link per TCP
	/// connection, all on this one meter) and answers them, decoded and encoded with SelraNix.
	/// Association (AARQ -> AARE with an InitiateResponse, RLRQ -> RLRE) per client address; every
	/// other service is refused with an exception-response until the meter is extended with it.
	/// Settings: Conformance (0x001E1D: the services offered), MaxReceivePduSize (1024).
	/// </summary>
	public sealed class CosemServer
	{
		private const ushort VaaNameLn = 0x0007;

		private readonly object _lock = new object();
		private readonly CosemInitiateConformanceFlags _conformance;
		private readonly ushort _maxReceivePduSize;
		private readonly HashSet<int> _associated = new HashSet<int>();   // client addresses with an association

		public CosemServer(Settings settings)
		{
			_conformance = (CosemInitiateConformanceFlags)settings.Int("Conformance", 0x001E1D);
			_maxReceivePduSize = (ushort)settings.Int("MaxReceivePduSize", 1024);
		}

		/// <summary>
		/// The answer to an APDU from a client, or null where none is due.
		/// </summary>
		public byte[] Handle(int client, byte[] apdu)
		{
			lock (_lock)
			{
				CosemApdu request;
				try
				{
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
				if (_associated.Remove(client))
					Program.Log("association of client {0} released", client);
			}
		}

		private CosemApdu Associate(int client, CosemOpenRequestApdu aarq)
		{
			var context = aarq.ApplicationContextName;
			if (context.Value == null || context.LastValue != 1)
				return Reject(context, AcseServiceUser.ApplicationContextNameNotSupported);
			if (aarq.MechanismName.HasValue && !aarq.MechanismName.Value.Equals(StandardObjects.ObjectIdentifiers.MechanismNameLowest))
				return Reject(context, AcseServiceUser.AuthenticationMechanismNameNotRecognised);
			var initiate = aarq.InitiateRequestApdu;
			if (initiate == null)
				return Reject(context, AcseServiceUser.NoReasonGiven);

			var response = new CosemInitiateResponseApdu(initiate.ProposedConformance & _conformance, _maxReceivePduSize, VaaNameLn);
			var aare = new CosemOpenResponseApdu(context, AssociationResult.Accepted, AcseServiceUser.Null);
			var userInformation = new List<byte>();
			response.Encode(userInformation);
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
