/*
 * Declares the device configuration service. Set* and SetGroup* calls write several kinds of
 * configuration: profile objects, tariff plans, register monitors, switches, data values and AIU
 * channels. Get* calls read them back as TConfig arrays, and ConfigToCosem_* calls convert them
 * into COSEM data. Incoming responses are handed in through OnReceive and OnTimeout, keyed by a
 * message ID and user data, and results are published through OnMessageResultReceived. Tariffs and
 * XML templates have their own storage calls.
 */
namespace Add.IDevCfg
{
    #region using

    using System;

    using Add.Interfaces;
    using Add.MELTARIX;
    using Add.DevTypeRef;
    using Add.Interfaces.Windows;

    #endregion

    public interface IServiceDevConfig : IUniqueService
    {
        /// <summary>
        /// Subscribers receive configuration message results through this event.
        /// </summary>
        event ResultCallback OnMessageResultReceived;

        /// <summary>
        /// Sets a status for one device and configuration type of a client. RequestId is nullable,
        /// so a status can be set with no request, and cmdids lists the commands it covers.
        /// </summary>
        bool SetStatus(int cliid, int type_id, int devid, int? RequestId, int status, System.DateTime date, int[] cmdids);

        /// <summary>
        /// Cancellation counterpart of SetStatus; it takes no request or command IDs and returns an
        /// int rather than a bool.
        /// </summary>
        int SetStatusCanceled(int cliid, int type_id, int devid, int status, System.DateTime date);

        /// <summary>
        /// Called when a message gets no reply; MsgId and UserData identify the request, the same
        /// way they do in OnReceive.
        /// </summary>
        void OnTimeout(int MsgId, int UserData);

        /// <summary>
        /// Receives a response as a raw error code plus decoded Data values for the message
        /// identified by MsgId and UserData.
        /// </summary>
        void OnReceive(int MsgId, int UserData, byte[] ErrCode, Data[] Data);

        /// <summary>
        /// Notifies that the configuration of the given CfgType changed for one device of a client;
        /// the device type is passed with it.
        /// </summary>
        void OnChangeConfig(int clientid, int devid, CfgType typeid, DevType Dev);

        /// <summary>
        /// The Get* readers share one pattern: CmdIds, TimeOut and Priority are passed by ref, so
        /// the callee may replace them and the caller should read them back after the call.
        /// </summary>
        ProfList[] GetProfileParams(int cliid, CfgType typeid, int devid, ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority);

        /// <summary>
        /// Also returns, through the out dvlist, the data values that go with the tariff.
        /// </summary>
        TTariffBody GetCfgTariff(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority, out TDataValuesList dvlist);
        
        TCfgSwitch[] GetCfgSwitch(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority);

        TCfgDirect GetCfgLCUSwitch(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority);

        TCfgControl GetCfgSSCSwitch(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority);

        TCfgSiren GetCfgSiren(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority);

        /// <summary>
        /// Here dvlist is a nullable out, so the caller must check HasValue before reading it.
        /// </summary>
        TCfgTechData GetCfgTechData(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority, out TDataValuesList? dvlist);

        TCfgPowerLim GetCfgPowerLim(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref System.TimeSpan TimeOut, ref byte Priority);

        /// <summary>
        /// Adds a ref lgid byte array, which the callee may also replace.
        /// </summary>
        TDataValuesList GetCfgDataValues(int cliid, CfgType typeid, int devid,
            ref int[] CmdIds, string sqlmask, ref byte[] lgid, ref System.TimeSpan TimeOut, ref byte Priority);

        /// <summary>
        /// Returns an int array rather than a single value; DataList is optional (nullable), while
        /// Dev is required.
        /// </summary>
        int[] SetProfileObjects(TConfig NewConfig, TProfileObj[] ProfileObjects, System.TimeSpan Timeout, TDataValuesList? DataList, DevType Dev);

        /// <summary>
        /// Takes lgnameACId and lgnameSDId as separate byte arrays alongside the tariff body;
        /// DataList is not nullable here.
        /// </summary>
        int SetTariffPlan(TConfig NewConfig, TTariffBody tb, byte[] lgnameACId, byte[] lgnameSDId, System.TimeSpan Timeout, TDataValuesList DataList, DevType Dev);

        int SetRegisterMonitor(TConfig NewConfig, TRegisterMonList RegList, System.TimeSpan Timeout, TDataValuesList? DataList);

        int SetSwitch(TConfig NewConfig, TSwitchList SwitchList, System.TimeSpan Timeout, bool withAction);

        int SetData(TConfig NewConfig, TDataValuesList DataLists, System.TimeSpan Timeout);

        /// <summary>
        /// These three overloads add a sender object and then an out configObjectId, so a caller
        /// can choose how much context it passes and how much it gets back.
        /// </summary>
        int SetAIUConfigData(TConfig NewConfig, TDataValuesList? DataList, System.TimeSpan Timeout, ChannelConfigEx[] chcfg, bool ConfigAIU);
        int SetAIUConfigData(TConfig NewConfig, TDataValuesList? DataList, System.TimeSpan Timeout, ChannelConfigEx[] chcfg, bool ConfigAIU, object sender);
        int SetAIUConfigData(TConfig NewConfig, TDataValuesList? DataList, System.TimeSpan Timeout, ChannelConfigEx[] chcfg, bool ConfigAIU, object sender, out int configObjectId);
        /// <summary>
        /// Reads stored configurations. Besides the ref TimeOut, sqlmask, IsDesigner and onlylast
        /// are passed as plain query flags.
        /// </summary>
        TConfig[] GetProfileObjects(int Client_Id, int DeviceId, TLogName[] lognames, CfgType CmdType, string sqlmask, bool IsDesigner, ref System.TimeSpan TimeOut, bool onlylast);

        TConfig[] GetTariffPlan(int Client_Id, int DeviceId, byte[] lognameACId, byte[] lognameSDId,
            CfgType CmdType, string sqlmask, bool IsDesigner, ref System.TimeSpan TimeOut, bool onlylast, TLogName[] lognameDVIds);

        /// <summary>
        /// Unlike the other long readers, this one has no IsDesigner flag and takes extra
        /// lognameData byte arrays.
        /// </summary>
        TConfig[] GetRegisterMonitor(int Client_Id, int DeviceId, TLogName[] lognameRMIds, byte[][] lognameData,
            CfgType CmdType, string sqlmask, ref System.TimeSpan TimeOut, bool onlylast);

        TConfig[] GetSwitch(int Client_Id, int DeviceId, byte[] lognameRDCId,
            CfgType CmdType, string sqlmask, bool IsDesigner, ref System.TimeSpan TimeOut, bool onlylast);

        /// <summary>
        /// Also takes a ref lgid, like GetCfgDataValues.
        /// </summary>
        TConfig[] GetData(int Client_Id, int DeviceId, TLogName[] lognameDVIds,
            CfgType CmdType, string sqlmask, bool IsDesigner, ref byte[] lgid, ref System.TimeSpan TimeOut, bool onlylast);

        /// <summary>
        /// Short read overloads: they drop sqlmask, the ref timeout and the flags (and lgid for
        /// GetData), and keep the other parameters of the long forms in the same order.
        /// </summary>
        TConfig[] GetProfileObjects(int clientId, int deviceId, TLogName[] logNames, CfgType cmdType);
        TConfig[] GetTariffPlan(int clientId, int deviceId, byte[] logNameACId, byte[] logNameSDId,
            CfgType cmdType, TLogName[] logNameDVIds);
        TConfig[] GetRegisterMonitor(int clientId, int deviceId, TLogName[] logNameRMIds, byte[][] logNameData,
            CfgType cmdType);
        TConfig[] GetSwitch(int clientId, int deviceId, byte[] logNameRDCId,
            CfgType cmdType);
        TConfig[] GetData(int clientId, int deviceId, TLogName[] logNameDVIds,
            CfgType cmdType);
        /// <summary>
        /// The Fill*Values methods return object arrays for one history ID and set date;
        /// lastCommandIds is ref, so the commands used can be passed back.
        /// </summary>
        object[] FillProfileValues(int clientId, int deviceId, TLogName[] logicalNames,
            CfgType cmdType, DateTime setDate, int historyId, ref int[] lastCommandIds);
        /// <summary>
        /// Needs more inputs than the other Fill methods: a reference time, activeCalendar and
        /// specialDays byte arrays, a designer flag and an int now.
        /// </summary>
        object[] FillTariffPlanValues(int clientId, int deviceId, TLogName[] logicalNames,
            CfgType cmdType, DateTime setDate, DateTime refTime, int historyId,
            ref int[] lastCommandIds, byte[] activeCalendar, byte[] specialDays,
            bool isDesigner, int now);
        object[] FillRegisterMonitorValues(int clientId, int deviceId, TLogName[] logicalNames,
            byte[][] logNameData, CfgType cmdType, DateTime setDate, int historyId, ref int[] lastCommandIds);
        /// <summary>
        /// The only Fill method that takes no command type.
        /// </summary>
        object[] FillSwitchValues(int clientId, int deviceId, TLogName[] logicalNames,
            DateTime setDate, int historyId, ref int[] lastCommandIds);
        /// <summary>
        /// The command type here is a nullable int rather than a CfgType.
        /// </summary>
        object[] FillDataValues(int clientId, int deviceId, TLogName[] logicalNames, int? cmdTypeId,
            DateTime setDate, int historyId, ref int[] lastCommandIds);
        
        /// <summary>
        /// Looks up a tariff ID from a day name within one tariff type.
        /// </summary>
        int GetTariffID(int ClientId, string DayName, int tarifftypeid);

        /// <summary>
        /// The tariff names come back through ref TariffNames; MaxSwitchings is nullable, and the
        /// bool gives the outcome.
        /// </summary>
        bool GetTariffNames(int Client_Id, ref TTariffName[] TariffNames, int? MaxSwitchings);

        /// <summary>
        /// Fills MyTariffs through ref for one tariff type, with the same nullable MaxSwitchings.
        /// </summary>
        bool GetTariff(int ClientId, int TariffTypeId, ref TTariff[] MyTariffs, int? MaxSwitchings);
        /// <summary>
        /// The tariff body is stored as raw bytes; the next overload adds an isUsed flag.
        /// </summary>
        bool SaveTariff(int ClientId, int TariffId, string TariffName, int TariffTypeId, byte[] Tariffbody);
        bool SaveTariff(int ClientId, int TariffId, string TariffName, int TariffTypeId, byte[] Tariffbody, bool isUsed);
        bool DeleteTariff(int TariffId, int TariffTypeId);

        /// <summary>
        /// Takes the TTariffName array to use as an argument.
        /// </summary>
        string GetTariffName(int tariffid, int tarifftypeid, TTariffName[] TariffName);

        /// <summary>
        /// One call covers several profile IDs and device types; WithUserManager is passed as a
        /// flag.
        /// </summary>
        TDevParams[] GetProfileParamsFromRef(bool WithUserManager, int ClientId, TLogName[] ProfileIds, DevType[] DevTypes);        

        /// <summary>
        /// ProfileCfg and Profile are nullable; the results come out in Profile_Info and the bool
        /// gives the outcome.
        /// </summary>
        bool GetAutoProfileCfg(CfgType? ProfileCfg, TLogName? Profile, int[] devices, DateTime date, out CfgProfileInfo[] Profile_Info);

        /// <summary>
        /// Variant for a period bounded by date1 and date2, with a DateSorted flag.
        /// </summary>
        bool GetAutoProfileCfgForPeriod(int[] devices, DateTime date1, DateTime date2, out CfgProfileInfo[] Profile_Info, bool DateSorted);        

        /// <summary>
        /// Fetches one profile object by history ID and device ID.
        /// </summary>
        TProfileObj GetProfileObjectsByHistId(int HistoryId, int DevId);

        /// <summary>
        /// Returns the scaler and the unit through out parameters, the unit both as a byte and as a
        /// string; classid is nullable.
        /// </summary>
        void GetScalerUnit(IFrameWork fw_, IDevTypeRef idtf, int devId, DevType devtype_, byte[] lid, ushort? classid, out sbyte scaler_, out byte unit, out string unit_);

        /// <summary>
        /// The template calls work by name: check version, compatible device types, list, save XML
        /// text, test whether a file name exists, load through out xmlData, and delete with an out
        /// error text.
        /// </summary>
        bool CheckVersionTemplate(string templateName);

        DevType[] GetCompatibleDevTypes(string templateName);

        string[] GetTemplates();

        bool SaveTemplateConfigs(string fileName, string XmlData);

        bool TemplateFileNameExists(string fileName);

        bool GetTemplate(string fileName, out string xmlData);

        bool DeleteTemplateFile(string fileName, out string errorText);

        /// <summary>
        /// Builds a configuration object from an XML node name and its text; the caller must cast
        /// the object it gets back.
        /// </summary>
        object GetConfigObjFromXmlNode(string xmlNodeName, string xmlNodeTxt);

        /// <summary>
        /// The SetGroup* overloads form a ladder. This fullest group takes a completion delegate, a
        /// sender and an out array of TCmdArray command-ID lists. Each later group drops trailing
        /// parameters: first the out array, then the sender, then the delegate. TransactNeed and
        /// SetCancelPrevCfg exist only for profile objects.
        /// </summary>
        int SetGroupProfileObjects(
            TConfig NewConfig, TProfileObj[] ProfileObjects, System.TimeSpan Timeout,
            TDataValuesList? DataList, bool SaveOnly, bool TransactNeed, bool SetCancelPrevCfg,
            DevType? Dev, OnConfiguredDelegate delegateSetConfig, object sender, out TCmdArray[] configObjectIds);
        /// <summary>
        /// Dev is nullable here, unlike in SetTariffPlan.
        /// </summary>
        int SetGroupTariffPlan(
            TConfig NewConfig, TTariffBody tb, byte[] lgnameACId, byte[] lgnameSDId,
            System.TimeSpan Timeout, TDataValuesList DataList, DevType? Dev,
            OnConfiguredDelegate delegateSetConfig, object sender, out TCmdArray[] configObjectIds);
        int SetGroupRegisterMonitor(
            TConfig NewConfig, TRegisterMonList RegList, System.TimeSpan Timeout, TDataValuesList? DataList,
            OnConfiguredDelegate delegateSetConfig, object sender, out TCmdArray[] configObjectIds);
        /// <summary>
        /// SaveOnly appears in the switch, data and profile-object group forms.
        /// </summary>
        int SetGroupSwitch(
            TConfig NewConfig, TSwitchList SwitchList, System.TimeSpan Timeout, bool withAction, bool SaveOnly,
            OnConfiguredDelegate delegateSetConfig, object sender, out TCmdArray[] configObjectIds);
        int SetGroupData(
            TConfig NewConfig, TDataValuesList DataList, System.TimeSpan Timeout, bool SaveOnly,
            OnConfiguredDelegate delegateSetConfig, object sender, out TCmdArray[] configObjectIds);
        /// <summary>
        /// Same as the first group, but without the out command-ID arrays.
        /// </summary>
        int SetGroupProfileObjects(
            TConfig NewConfig, TProfileObj[] ProfileObjects, System.TimeSpan Timeout,
            TDataValuesList? DataList, bool SaveOnly, bool TransactNeed, bool SetCancelPrevCfg,
            DevType? Dev, OnConfiguredDelegate delegateSetConfig, object sender);
        int SetGroupTariffPlan(
            TConfig NewConfig, TTariffBody tb, byte[] lgnameACId, byte[] lgnameSDId,
            System.TimeSpan Timeout, TDataValuesList DataList, DevType? Dev,
            OnConfiguredDelegate delegateSetConfig, object sender);
        int SetGroupRegisterMonitor(
            TConfig NewConfig, TRegisterMonList RegList, System.TimeSpan Timeout, TDataValuesList? DataList,
            OnConfiguredDelegate delegateSetConfig, object sender);
        int SetGroupSwitch(
            TConfig NewConfig, TSwitchList SwitchList, System.TimeSpan Timeout, bool withAction, bool SaveOnly,
            OnConfiguredDelegate delegateSetConfig, object sender);
        int SetGroupData(
            TConfig NewConfig, TDataValuesList DataList, System.TimeSpan Timeout, bool SaveOnly,
            OnConfiguredDelegate delegateSetConfig, object sender);
        /// <summary>
        /// Drops the sender as well; the delegate is still passed.
        /// </summary>
        int SetGroupProfileObjects(
            TConfig NewConfig, TProfileObj[] ProfileObjects, System.TimeSpan Timeout,
            TDataValuesList? DataList, bool SaveOnly, bool TransactNeed, bool SetCancelPrevCfg,
            DevType? Dev, OnConfiguredDelegate delegateSetConfig);
        int SetGroupTariffPlan(
            TConfig NewConfig, TTariffBody tb, byte[] lgnameACId, byte[] lgnameSDId,
            System.TimeSpan Timeout, TDataValuesList DataList, DevType? Dev,
            OnConfiguredDelegate delegateSetConfig);
        int SetGroupRegisterMonitor(
            TConfig NewConfig, TRegisterMonList RegList, System.TimeSpan Timeout, TDataValuesList? DataList,
            OnConfiguredDelegate delegateSetConfig);
        /// <summary>
        /// Shortest switch form: only the configuration, the list and the timeout, with no
        /// withAction or SaveOnly.
        /// </summary>
        int SetGroupSwitch(
            TConfig NewConfig, TSwitchList SwitchList, System.TimeSpan Timeout);
        int SetGroupSwitch(
            TConfig NewConfig, TSwitchList SwitchList, System.TimeSpan Timeout, bool withAction, bool SaveOnly,
            OnConfiguredDelegate delegateSetConfig);
        int SetGroupData(
            TConfig NewConfig, TDataValuesList DataList, System.TimeSpan Timeout, bool SaveOnly,
            OnConfiguredDelegate delegateSetConfig);
        /// <summary>
        /// The last group drops the completion delegate too.
        /// </summary>
        int SetGroupProfileObjects(
            TConfig NewConfig, TProfileObj[] ProfileObjects, System.TimeSpan Timeout,
            TDataValuesList? DataList, bool SaveOnly, bool TransactNeed, bool SetCancelPrevCfg,
            DevType? Dev);
        int SetGroupTariffPlan(
            TConfig NewConfig, TTariffBody tb, byte[] lgnameACId, byte[] lgnameSDId,
            System.TimeSpan Timeout, TDataValuesList DataList, DevType? Dev);
        int SetGroupRegisterMonitor(
            TConfig NewConfig, TRegisterMonList RegList, System.TimeSpan Timeout, TDataValuesList? DataList);
        int SetGroupSwitch(
            TConfig NewConfig, TSwitchList SwitchList, System.TimeSpan Timeout, bool withAction, bool SaveOnly);
        int SetGroupData(
            TConfig NewConfig, TDataValuesList DataList, System.TimeSpan Timeout, bool SaveOnly);

        /// <summary>
        /// Applies a named template to a batch of devices and passes the given delegate along.
        /// </summary>
        void RunConfig(DeviceData[] devices, string templateName, OnConfiguredDelegate delegateSetConfig);

        /// <summary>
        /// The ConfigToCosem_* calls each return a nullable int and output the Data values and the
        /// selected attribute descriptors; withSend is passed as a flag. Note that DeviceIds comes
        /// before typeid only in this form.
        /// </summary>
        int? ConfigToCosem_ForArchives(
            int clientId, int[] DeviceIds,
            int typeid, int[] CmdIds, string sqlmask, TProfileObj[] profList, byte priority,
            System.TimeSpan ts, object datavals, System.DateTime ApplyTime, DevType Dev,
            object sender, bool withSend, out Data[] data, out Cosem_Attribute_Descriptor_With_Selection[] attributes);

        /// <summary>
        /// Takes lastChange and the calendar and special-day logical names with the tariff body.
        /// </summary>
        int? ConfigToCosem_ForTariff(
            int clientId, int typeid, byte[] cal_log_name, byte[] specday_log_name,
            int[] DeviceIds, System.DateTime lastChange, int[] CmdIds, string sqlmask, TTariffBody tf,
            byte priority, System.TimeSpan ts, System.DateTime ApplyTime, TDataValuesList DataList,
            DevType Dev, object sender, bool withSend, out Data[] data, out Cosem_Attribute_Descriptor_With_Selection[] attributes);

        int? ConfigToCosem_ForCfgRegMon(
            int clientId, int typeid, int[] DeviceIds, System.DateTime lastChange, int[] CmdIds, string sqlmask,
            TRegisterMonList rmlist, byte priority, System.TimeSpan ts,
            System.DateTime ApplyTime, TDataValuesList? DataList, object sender, bool withSend,
            out Data[] data, out Cosem_Attribute_Descriptor_With_Selection[] attributes);

        int? ConfigToCosem_ForCfgSwitch(
            int clientId, int typeid, int[] DeviceIds, System.DateTime lastChange, int[] CmdIds, string sqlmask,
            TSwitchList swlist, byte priority, System.TimeSpan ts, System.DateTime ApplyTime, bool withAction,
            object sender, bool withSend, out Data[] data, out Cosem_Attribute_Descriptor_With_Selection[] attributes);

        /// <summary>
        /// Also takes alarmsConfig, an array of nullable TDataValuesList.
        /// </summary>
        int? ConfigToCosem_ForDataValues(
            int clientId, int typeid, int[] DeviceIds, System.DateTime lastChange, int[] CmdIds, string sqlmask,
            TDataValuesList dvlist, byte priority, System.TimeSpan ts, System.DateTime ApplyTime, TDataValuesList?[] alarmsConfig,
            object sender, bool withSend, out Data[] data, out Cosem_Attribute_Descriptor_With_Selection[] attributes);

        /// <summary>
        /// Paged-reader forms of GetAutoProfileCfg and GetAutoProfileCfgForPeriod that return an
        /// IPagedDataReader instead of filling an out array.
        /// </summary>
        IPagedDataReader<CfgProfileInfo> GetAutoProfileCfgReader(CfgType? profileCfg, TLogName? profile, int[] devices, DateTime date);

        IPagedDataReader<CfgProfileInfo> GetAutoProfileCfgForPeriodReader(int[] devices, DateTime date1, DateTime date2, bool dateSorted);
    }
}
