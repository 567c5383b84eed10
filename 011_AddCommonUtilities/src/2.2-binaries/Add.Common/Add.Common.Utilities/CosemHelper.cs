/*
 * Static helpers that recognize and build COSEM APDUs, with no shared state. One check tests
 * whether an incoming APDU is a normal action request with object definition 0 and a given method
 * id. The builders return ready APDUs: an action that registers a logical device by name, an
 * action that aborts discovery, and a set request that writes the current UTC time to a clock
 * attribute.
 */
using System;
using SelraNix;
using DorlaNex.Common.Types;

namespace Add.Common.Utilities
{
	public class CosemHelper
	{
		public static bool IsDIServiceObjectMethod(CosemApdu apdu, DIServiceObjectMethods serviceObjectMethod)
		{
			if (apdu is ActionRequestNormalApdu)
			{
				var actionRequestNormal = apdu as ActionRequestNormalApdu;
				// Any other APDU type, including other action request forms, falls through to
				// false; the enum is cast to int to compare with MethodId.
				if (actionRequestNormal.Method.Object.PackedObjectDefinition == 0 && (actionRequestNormal.Method.MethodId == (int)serviceObjectMethod))
				{
					return true;
				}
			}
			return false;
		}

		public static CosemApduLn GenerateRegisterDeviceActionApdu(LogicalDevice logicalDevice)
		{
			return new ActionRequestNormalApdu(
				new InvokeIdAndPriority(0, true, false),
				new MethodDescriptor(0, (sbyte)DIServiceObjectMethods.RegisterNewLogicalDevice),
				new Data(Data.Tag.VisibleString, logicalDevice.LogicalDeviceName)
			);
		}

		public static CosemApduLn GenerateSyncTimeSetApdu()
		{
			return new SetRequestNormalApdu(
				new InvokeIdAndPriority(),
				new AttributeDescriptorWithSelection(
					new AttributeDescriptor(
						((ushort)(CosemClassId.Clock)),
						new byte[] { 0, 0, 1, 0, 0, 255 },
						(sbyte)DIClockObjectAttributes.time
					)
				),
				new Data(Data.Tag.DateTime, new CosemDateTime(DateTime.UtcNow))
			);
		}

		public static CosemApduLn GenerateAbortDiscoveryActionApdu()
		{
			return new ActionRequestNormalApdu(
				new InvokeIdAndPriority(),
				new MethodDescriptor(0, (sbyte)DIServiceObjectMethods.AbortDSAPDiscovery),
				new Data()
			);
		}
	}
}
