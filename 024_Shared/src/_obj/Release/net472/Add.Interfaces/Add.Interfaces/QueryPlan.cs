using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

using Add;
using Add.MELTARIX;
using Add.MELTARIX.COSEM;


namespace Add.MELTARIX
{
    /// <summary>
    /// Identification of planned data readouts. Supposed to be serialized into DB.
    /// </summary>
    [Serializable]
    public class QueryPlan
    {
        #region Serializable Members

        [SqlEx.Identity]
        /// <summary>
        /// Id of this QueryPlan in database.
        /// </summary>
        public int Id;

        /// <summary>
        /// Prometfiy.Task identifier
        /// </summary>
        public int TaskId;

        /// <summary>
        /// MELTARIX.Service.Device identifier
        /// </summary>
        public int DeviceId;

        /// <summary>
        /// Request id assigned by SL protocol.
        /// </summary>
        public int RequestId;

        /// <summary>
        /// Query index in queue assigneg by Task.
        /// </summary>
        public int Index;

        /// <summary>
        /// Profile class id
        /// </summary>
        public UInt16 ProfileClassId;

        /// <summary>
        /// Profile logical name from COSEM
        /// </summary>
        [SqlEx.SqlType("binary(6)")]
        public byte[] ProfileLogicalName;

        /// <summary>
        /// Profile attribute id from COSEM
        /// </summary>
        public SByte ProfileAttributeId;

        /// <summary>
        /// Parameter class id
        /// </summary>
        public UInt16 ClassId;

        /// <summary>
        /// Parameter object from COSEM
        /// </summary>
        [SqlEx.SqlType("binary(6)")]
        public byte[] LogicalName;

        /// <summary>
        /// Parameter attribute id from COSEM
        /// </summary>
        public SByte AttributeId;

        /// <summary>
        /// When the query was planned (DateTime(kind: Local))
        /// </summary>
        public DateTime CreateTime;

        /// <summary>
        /// Time period desired for read data (DateTime(kind: local)).
        /// </summary>
        public DateTime DataTime;

        /// <summary>
        /// When query resulted (DateTime(kind: local)).
        /// </summary>
        public DateTime ResponceTime;

        /// <summary>
        /// Transmission attempts counter
        /// </summary>
        public int AttemptCounter;

        /// <summary>
        /// A query lyfecycle state
        /// </summary>
        public QueryPlanState State;
        #endregion

        /// <summary>
        /// Reflective ctor.
        /// </summary>
        public QueryPlan() { }

        /// <summary>
        /// Common ctor.
        /// </summary>
        public QueryPlan(int taskId, int deviceId, DateTime dataTime,
            Cosem_Attribute_Descriptor profile, Cosem_Attribute_Descriptor param)
        {
            this.TaskId = taskId;
            this.DeviceId = deviceId;
            this.DataTime = dataTime;
            this.ProfileDescr = profile;
            this.ParamDescr = param;
            // Local clock time, matching the Local kind documented for CreateTime.
            this.CreateTime = DateTime.Now;
            // New plans always start in ToSend; AttemptCounter and ResponceTime stay at their
            // defaults.
            this.State = QueryPlanState.ToSend;
        }

        /// <summary>
        /// Profile object descriptor
        /// </summary>
        public Cosem_Attribute_Descriptor ProfileDescr
        {
            // Built fresh on every read from the flat fields, which are what gets stored. Changing
            // properties on the returned descriptor does not update this plan; assign the whole
            // descriptor back instead.
            get { return new Cosem_Attribute_Descriptor(ProfileClassId, ProfileLogicalName, ProfileAttributeId); }
            set { ProfileClassId = value.ClassId; ProfileLogicalName = value.LogicalName; ProfileAttributeId = value.AttributeId; }
        }

        /// <summary>
        /// ParameterDescriptor object descriptor
        /// </summary>
        public Cosem_Attribute_Descriptor ParamDescr
        {
            // Same as ProfileDescr: rebuilt from ClassId, LogicalName and AttributeId on each
            // read, so assign the whole descriptor to change them.
            get { return new Cosem_Attribute_Descriptor(ClassId, LogicalName, AttributeId); }
            set { ClassId = value.ClassId; LogicalName = value.LogicalName; AttributeId = value.AttributeId; }
        }

        /// <summary>
        /// Converts member wise into a human readable string
        /// </summary>
        public override string ToString()
        {
            // DataTime is formatted with the current culture.
            return string.Format("QP [dev={0}, date={1}, prof={2}, par={3}, state={4}]",
                DeviceId, DataTime, ProfileDescr, ParamDescr, State);
        }
    }
}
