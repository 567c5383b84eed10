/*
 * Static helpers around device type data. They convert lists of Cosem_Obj_Base to
 * x_ShortObjectInfo arrays, replace a DevTypeFile's null arrays with empty ones, shallow-copy any
 * object through reflection, and map a class id and attribute id to a default attribute name. No
 * helper keeps state, so they can be called in any order.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Add.DevTypeRef.Logic
{
    public static class Utils
    {
        /// <summary>
        /// The output has the same length and order as the input. Each element that is a
        /// Cosem_RegisterInfo at run time goes to the x_ShortObjectInfo constructor taking that
        /// type, and every other element uses the Cosem_Obj_Base overload. An empty list gives an
        /// empty array.
        /// </summary>
        public static x_ShortObjectInfo[] ObjListToObjArray(List<Cosem_Obj_Base> lst)
        {
            var arr = new x_ShortObjectInfo[lst.Count];
            for (var i = 0; i < lst.Count; i++)
            {
                // The as cast yields null for items that are not registers instead of throwing,
                // and that null picks the branch.
                var reg = lst[i] as Cosem_RegisterInfo;
                if (reg != null)
                {
                    arr[i] = new x_ShortObjectInfo(reg);
                }
                else
                {
                    arr[i] = new x_ShortObjectInfo(lst[i]);
                }
            }

            return arr;
        }

        /// <summary>
        /// Works in place on the given object. Each array property checked here that is null
        /// becomes a zero-length array of its element type, while arrays already set, even empty
        /// ones, are left alone. Afterwards code can read Length or loop over these arrays without
        /// null checks, as FillCommonRefs does on Resources, Interfaces and Categories. A null dt
        /// throws on the first property access.
        /// </summary>
        public static void DevTypeFileCorrection(DevTypeFile dt)
        {
            if (dt.Resources == null)
            {
                dt.Resources = new SimpleRef[0];
            }
            if (dt.Interfaces == null)
            {
                dt.Interfaces = new SimpleRef[0];
            }
            if (dt.Categories == null)
            {
                dt.Categories = new SimpleRef[0];
            }

            if (dt.Configs == null)
            {
                dt.Configs = new Config[0];
            }

            if (dt.Services == null)
            {
                dt.Services = new Service[0];
            }

            if (dt.ObjInfo == null)
            {
                dt.ObjInfo = new Cosem_ObjInfo[0];
            }
            if (dt.DataInfo == null)
            {
                dt.DataInfo = new Cosem_DataInfo[0];
            }
            if (dt.RegisterInfo == null)
            {
                dt.RegisterInfo = new Cosem_RegisterInfo[0];
            }
            if (dt.RegMonInfo == null)
            {
                dt.RegMonInfo = new Cosem_RegMonInfo[0];
            }
            if (dt.LIInfo == null)
            {
                dt.LIInfo = new Cosem_LIInfo[0];
            }
            if (dt.RDCInfo == null)
            {
                dt.RDCInfo = new Cosem_RDCInfo[0];
            }
            if (dt.DisconCtrlInfo == null)
            {
                dt.DisconCtrlInfo = new Cosem_DisconCtrlInfo[0];
            }
            if (dt.ACInfo == null)
            {
                dt.ACInfo = new Cosem_ACInfo[0];
            }
            if (dt.SDInfo == null)
            {
                dt.SDInfo = new Cosem_SDInfo[0];
            }
            if (dt.STInfo == null)
            {
                dt.STInfo = new Cosem_STInfo[0];
            }
            if (dt.SASInfo == null)
            {
                dt.SASInfo = new Cosem_SASInfo[0];
            }
            if (dt.ProfileInfo == null)
            {
                dt.ProfileInfo = new Cosem_ProfileInfo[0];
            }
        }

        /// <summary>
        /// Makes a shallow copy by calling the protected Object.MemberwiseClone through reflection.
        /// GetMethod with NonPublic and Instance finds this method on the runtime type. The copy
        /// gets its own field storage, but its reference fields point at the same objects as the
        /// source's, so a change to a shared array shows through both. A boxed struct comes back as
        /// a new box. Null input returns null without touching reflection.
        /// </summary>
        public static object CopyObject(object o)
        {
            if (o == null)
            {
                return null;
            }
            var t = o.GetType().GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);
            return t.Invoke(o, null);
        }

        /// <summary>
        /// Maps a class id and an attribute id to a name, with three kinds of fallback that the
        /// caller can tell apart. Attribute 2 of classes 3, 4 and 5 yields string.Empty. Attribute
        /// 2 of class 8448 or of any unlisted class yields null. Any other unmapped attribute
        /// yields its number as text. For example, (3, 3) gives "ScalerUnit", (3, 9) gives "9",
        /// (99, 2) gives null and (99, 6) gives "6". Classes 7, 70, 71 and 72 name attribute 2
        /// instead.
        /// </summary>
        public static string GetDefaultAttributeName(ushort classId, sbyte attributeId)
        {
            switch (classId)
            {
                case 3: // register
                    switch (attributeId)
                    {
                        case 2:
                            return string.Empty; // skip value
                        case 3:
                            return "ScalerUnit"; // scaler unit
                        default:
                            return attributeId.ToString();
                    }
                case 4: // extended register
                    switch (attributeId)
                    {
                        case 2:
                            return string.Empty; // skip value
                        case 3:
                            return "ScalerUnit"; // scaler unit
                        case 4:
                            return "Status"; // status
                        case 5:
                            return "CaptureTime"; // capture_time
                        default:
                            return attributeId.ToString();
                    }
                case 5: // demand register
                    switch (attributeId)
                    {
                        case 2:
                            return string.Empty; // skip value
                        case 3:
                            return "LastAverageValue"; // last_average_value
                        case 4:
                            return "ScalerUnit"; // scaler unit
                        case 5:
                            return "Status"; // status
                        case 6:
                            return "CaptureTime"; // capture_time
                        case 7:
                            return "StartTimeCurrent"; // start_time_current
                        case 8:
                            return "Period"; // period
                        case 9:
                            return "NumberOfPeriods"; // number of periods
                        default:
                            return attributeId.ToString();
                    }
                case 7: // profile (load profile)
                    switch (attributeId)
                    {
                        case 2:
                            return "Buffer"; // buffer
                        case 3:
                            return "CaptureObject"; // capture_objects
                        case 4:
                            return "CapturePeriod"; // capture_period
                        case 5:
                            return "SortMethod"; // sort_method
                        case 6:
                            return "SortObject"; // sort_object
                        case 7:
                            return "EntriesInUse"; // entries_in_use
                        case 8:
                            return "ProfileEntries"; // profile_entries
                        default:
                            return attributeId.ToString();
                    }
                // Negative attribute ids are mapped only under this class. Other negative values
                // here, or negatives under any other class, fall to the default and print with a
                // minus sign, e.g. (70, -3) gives "-3".
                case 70: // disconnect control
                    switch (attributeId)
                    {
                        case -1: //CauseDisconnect
                            return "CauseDisconnect";
                        case 2:
                            return "OutputState";
                        case 3:
                            return "ControlState";
                        case 4:
                            return "ControlMode";
                        case -2:
                            return "TimeoutMin";
                        default:
                            return attributeId.ToString();
                    }
                // Attribute 2 is named here, unlike in the register classes, and any id outside 2
                // to 11 comes back as its number.
                case 71:
                    switch (attributeId)
                    {
                        case 2:
                            return "MonitoredValue";
                        case 3:
                            return "ThresholdActive";
                        case 4:
                            return "ThresholdNormal";
                        case 5:
                            return "ThresholdEmergency";
                        case 6:
                            return "MinOverThresholdDuration";
                        case 7:
                            return "MinUnderThresholdDuration";
                        case 8:
                            return "EmergencyProfile";
                        case 9:
                            return "EmergencyProfileGroupId";
                        case 10:
                            return "EmergencyProfileActive";
                        case 11:
                            return "Actions";
                        default:
                            return attributeId.ToString();
                    }
                // Covers ids 2 to 12; any other value falls through to its number, e.g. 13 gives
                // "13".
                case 72:
                    switch (attributeId)
                    {
                        case 2:
                            return "MBUSPortReference";
                        case 3:
                            return "CaptureDefinition";
                        case 4:
                            return "CapturePeriod";
                        case 5:
                            return "PrimaryAddress";
                        case 6:
                            return "slaveId";
                        case 7:
                            return "ManufacturerId";
                        case 8:
                            return "Version";
                        case 9:
                            return "DeviceType";
                        case 10:
                            return "AccessNumber";
                        case 11:
                            return "status";
                        case 12:
                            return "Alarm";
                        default:
                            return attributeId.ToString();
                    }
                // Only ids 3, 4, 7 and 11 get names. Attribute 2 gives null, as for unlisted
                // classes, and every other id gives its number, e.g. 5 gives "5".
                case 8448: // prepayment
                    switch (attributeId)
                    {
                        case 3:
                            return "CurrentAverageValue"; // CurrentCredit Amount
                        case 4:
                            return "LastAverageValue"; // LastCreditApplied
                        case 7:
                            return "CaptureTime"; // LastTokenApplicationTime
                        case 11:
                            return "ValueOfObject2"; //InstanceTokensIdentifier
                        default:
                            return attributeId == 2 ? null : attributeId.ToString();
                    }
                // Any class not listed ends here: attribute 2 maps to null and everything else to
                // its decimal text.
                default:
                    return attributeId == 2 ? null : attributeId.ToString();
            }
        }
    }
}
