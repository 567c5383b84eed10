using System;
using System.Collections.Generic;
using Add.DevTypeRef;

namespace Add.Interfaces
{
    /// <summary>
    /// Manager for control points, their transformers, external information systems (EIS), customer
    /// codes and UIDs, calculated values and balances. Several members are overloaded by argument
    /// shape: GetCPTransformerRatio(int) returns one float, while the (int, DateTime?, DateTime?)
    /// form returns a TransformerByDate series. GetCPCustomerCode, GetUID1 and GetUID2 each have a
    /// single-cpid form and an int[] form under one eisId. Keep the spelling of SetDefautEIS and
    /// GetDefautEIS as it stands, because callers bind to these names.
    /// </summary>
    public interface ICPManager : IUniqueService
    {
        // entry in CP database
        int AddControlPoint(ControlPointData point);
        // change cp parameters
        void UpdateControlPoints(ControlPointData[] points);
        // get list of control point info by pointId
        ControlPointData[] GetControlPoints(int[] pointIds);
        // Get a list of control points that have no device
        ControlPointData[] GetControlPointsNoDevice();
        // remove entry from cp database.
        void DelControlPoints(int[] pointId, CPStatus deletionReason);

        // configuring CP<->GA bind.
        void SetControlPointGeoAddress(int pointId, CPStatus status, int gaId);
        // Get Geo-Address by point id
        string GetControlPointGeoAddress(int pointId);

        // configuring CP<->device bind.
        void SetControlPointDevice(int pointId, CPStatus status, int devId);
        // getting CP by device Id
        int[] GetCPDeviceIDs(int[] pointId);
        // getting CP Geoaddress by Id
        int[] GetCPAddressIDs(int[] pointId);
        /// <summary>
        /// Returns a control point data object by the device id
        /// </summary>
        /// <param name="devId"></param>
        /// <returns></returns>
        ControlPointData[] FindDeviceControlPoints(int[] devId);

        /// <summary>
        /// Add a transformator to the database.
        /// </summary>
        /// <param name="transformator">An transformator object</param>
        /// <returns>Transformator id</returns>
        int AddTransformator(Transformator transformator);
        /// <summary>
        /// Edit transformator parameters
        /// </summary>
        /// <param name="transId">An integer value of transformator id</param>
        /// <param name="transformator">An transformator object</param>
        void UpdateTransformator(int transId, Transformator transformator);
        /// <summary>
        /// Delete transformator parameter
        /// </summary>
        /// <param name="transId">Delete transformator by transId</param>
        void DeleteTransformator(int transId);
        /// <summary>
        /// Adds transformer to control point
        /// </summary>
        /// <param name="histId"></param>
        /// <param name="cpid"></param>
        /// <param name="transId"></param>
        /// <param name="change">Сhanging an existing configuration</param>
        /// <param name="dateInstalled">Date time</param>
        /// <param name="LastIndication">dis.</param>
        int SetCPTransformator(int histId, int cpid, int transId, bool change, DateTime dateInstalled, Int32 LastIndication);
        /// <summary>
        /// Returns a list of transformers by current state transformator or by transformer installation dates. If all parameters are NULL, the result shows all transformators from database
        /// </summary>
        /// <param name="type"></param>
        /// <param name="status"></param>
        /// <param name="dateInstalled"></param>
        /// <returns></returns>
        Transformator[] GetTransformators(TransformatorType? type, int? status, DateTime? dateInstalled);
        /// <summary>
        /// Return transformator by cpid.
        /// </summary>
        /// <param name="cpid"></param>
        /// <returns></returns>
        Transformator GetCPTransformator(int cpid);
        /// <summary>
        /// Return transformer which is set for the control point
        /// </summary>
        /// <param name="cpid"></param>
        /// <returns></returns>
        Transformator GetCPCurrentTransformer(int cpid);
        /// <summary>
        /// Return voltage transformer which is set for the control point
        /// </summary>
        /// <param name="cpid"></param>
        /// <returns></returns>
        Transformator GetCPVoltageTransformer(int cpid);
        /// <summary>
        /// Return current rasio of the transformator in CP 
        /// </summary>
        /// <param name="cpid"></param>
        /// <returns></returns>
        float GetCPTransformerRatio(int cpid);

        // получить массив прикрепленных трансформаторов к выбранным устройствам
        /// <summary>
        /// Returns the transformer history of the devices
        /// </summary>
        /// <param name="deviceIDs"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        DeviceTransformer[] GetDevicesTransformerHistory(int[] deviceIDs, DateTime dateFrom, DateTime dateTo);
        /// <summary>
        /// Returns the transformer ratios of the control point by date
        /// </summary>
        /// <param name="cpid"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        TransformerByDate[] GetCPTransformerRatio(int cpid, DateTime? dateFrom, DateTime? dateTo);

        /// <summary>
        /// Returns a history of the use of transformers by control point
        /// </summary>
        /// <param name="cpid">control point identifier</param>
        /// <param name="dateTo">time interval</param>
        /// <returns></returns>
        TransfHistory[] GetCPTransformatorHistory(int cpid, DateTime? dateTo);

        /// <summary>
        /// Get device history by control point
        /// </summary>
        /// <param name="cpid"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        DeviceHistory[] GetCPDeviceHistory(int cpid, DateTime? dateTo);

        // getting our CP by device Id
        int[] GetDeviceCPs(int devID);

        /// <summary>
        /// Get list External information system names
        /// </summary>
		string[] GetExternalSystems();
        /// <summary>
        /// Adds a record of ExternalInfoSystem
        /// </summary>
        /// <param name="eiSystem"></param>
        /// <returns></returns>
		int AddEISystem(ExternalInfoSystem eiSystem);
		/// <summary>
		/// Get External information system by id
		/// </summary>
		/// <param name="eisId"></param>
		/// <returns></returns>
		ExternalInfoSystem GetEISystem(int eisId);
        /// <summary>
        /// Updates a record of ExternalInfoSystem
        /// </summary>
        /// <param name="eiSystem"></param>
		void UpdateEISystem(ExternalInfoSystem eiSystem);
        /// <summary>
        /// Renames an existing External Information Systems
        /// </summary>
        /// <param name="eisId"></param>
        /// <param name="newName"></param>
		void RenameEISystem(int eisId, string newName);
        /// <summary>
        /// Deletes the ExternalInfoSystem from the database by id
        /// </summary>
        /// <param name="eisId"></param>
		void DeleteEISystem(int eisId);
        /// <summary>
        /// Binds the External Information Systems to the object group
        /// </summary>
        /// <param name="eisId"></param>
        /// <param name="groupID"></param>
		void AddEISGroup(int eisId, int groupID);
		/// <summary>
		/// Counterpart of AddEISGroup and takes the same eisId and groupID pair.
		/// </summary>
		void RemoveEISGroup(int eisId, int groupID);

		/// <summary>
		/// Deletes the CPs from group by the relevant EIS
		/// </summary>
		/// <param name="cps"></param>
		/// <param name="eisId"></param>
		void RemoveCPsWhichNotInEis(IEnumerable<GroupObjectData> cps, int eisId);
		/// <summary>
		/// Returns all the External information system
		/// </summary>
		/// <returns></returns>
		ExternalInfoSystem[] GetEISystems();
        /// <summary>
        /// Returns the object group bound with External Information Systems
        /// </summary>
        /// <param name="eisId"></param>
        /// <returns></returns>
        int[] GetEISGroups(int eisId);

        /// <summary>
        /// Takes only a group id and no eisId, unlike GetEISGroups.
        /// </summary>
        bool HasEISGroup(int groupID);
        /// <summary>
        /// Sets the customer code value for control point in the database
        /// </summary>
        /// <param name="cpid"></param>
        /// <param name="eisId"></param>
        /// <param name="customerCode"></param>
        void SetCPCustomerCode(int cpid, int eisId, string customerCode);
        /// <summary>
        /// Returns a customer code value for control point in the database
        /// </summary>
        /// <param name="cpid"></param>
        /// <param name="eisId"></param>
        /// <returns></returns>
        string GetCPCustomerCode(int cpid, int eisId);
        /// <summary>
        /// Returns an array of customer codes for control points in the database
        /// </summary>
        /// <param name="cpids"></param>
        /// <param name="eisId"></param>
        /// <returns></returns>
        string[] GetCPCustomerCode(int[] cpids, int eisId);
        /// <summary>
        /// Checks, whether the customer code value is unique for control point.
        /// </summary>
        bool IsUniqueCustomerCode(int cpid, int eisId, string customerCode);

        /// <summary>
		/// UID1
		/// </summary>
		void SetUID1(int cpid, int eisId, string uid1);
		/// <summary>
		/// UID1 values are keyed by the pair of control point and EIS, like customer codes. A value
		/// set for one eisId is read back only with that eisId.
		/// </summary>
		string GetUID1(int cpid, int eisId);
		/// <summary>
		/// Array form: many cpids under a single eisId in one call.
		/// </summary>
		string[] GetUID1(int[] cpids, int eisId);
		/// <summary>
		/// Takes cpid as well as the value, matching IsUniqueCustomerCode's signature.
		/// </summary>
		bool IsUniqueUID1(int cpid, int eisId, string uid1);

		/// <summary>
		/// UID2
		/// </summary>
		void SetUID2(int cpid, int eisId, string uid2);
		/// <summary>
		/// UID2 mirrors UID1: the same key pair, an array overload and a uniqueness check.
		/// </summary>
		string GetUID2(int cpid, int eisId);
		string[] GetUID2(int[] cpids, int eisId);
		bool IsUniqueUID2(int cpid, int eisId, string uid2);

		/// <summary>
		/// Returns int arrays of control point ids, each scoped to the one EIS passed in.
		/// </summary>
		int[] GetCPWithDuplicateUID1(int eisId);
		int[] GetCPWithDuplicateUID2(int eisId);

        /// <summary>
        /// Sets default External Information System
        /// </summary>
        void SetDefautEIS(int eisId);
        /// <summary>
        /// Returns default External Information System
        /// </summary>
        /// <returns></returns>
        ExternalInfoSystem GetDefautEIS();
		/// <summary>
		/// Returns a control point Id corresponding to the customer code in the database
		/// </summary>
		/// <param name="eisId"></param>
		/// <param name="customerCode"></param>
		/// <returns></returns>
		int GetCpIdByCustomerCode(int eisId, string customerCode);
        /// <summary>
        /// Checks whether the meaning is tied to a control point
        /// </summary>
        /// <param name="valueId"></param>
        /// <returns></returns>
		bool IsValueRelatedToCP(int valueId);
        /// <summary>
        /// Checks whether the formula is tied to a control point
        /// </summary>
        /// <param name="formulaId"></param>
        /// <returns></returns>
		bool IsFormulaRelatedToCP(int formulaId);


        /// <summary>
        /// Returns a list of values with data that meet the criteria
        /// </summary>
        /// <param name="dtFilter"></param>
        /// <param name="cpid"></param>
        /// <param name="valueId"></param>
        /// <returns></returns>
        CalcValue[] GetCalcValues(DevType? dtFilter, int? cpid, int? valueId);
        /// <summary>
        /// Returns a formula on the ID
        /// </summary>
        /// <param name="formulaId"></param>
        /// <returns></returns>
        CalcFormula GetCalcFormula(int formulaId);
        /// <summary>
        /// Creates a new data for calculation
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        int NewCalcValue(string name);
        /// <summary>
        /// Updates calculation
        /// </summary>
        /// <param name="valueId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        bool UpdateCalcValue(int valueId, string name);
        /// <summary>
        /// Removes the data calculation
        /// </summary>
        /// <param name="valueId"></param>
        /// <returns></returns>
        bool DelCalcValue(int valueId, bool deleteIfUsed);
        /// <summary>
        /// Adds a formula calculated value
        /// </summary>
        /// <param name="valueId"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        int AddCalcFormula(int valueId, CalcFormulaItem[] items);
        /// <summary>
        /// Updates a formula calculated value
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        bool UpdateCalcFormula(CalcFormula formula);
        /// <summary>
        /// Removes a formula calculated value
        /// </summary>
        /// <param name="formulaId"></param>
        /// <returns></returns>
        bool DelCalcFormula(int formulaId, bool deleteIfUsed);
        /// <summary>
        /// Adds a network for calculated value
        /// </summary>
        /// <param name="formulaId"></param>
        /// <param name="cpids"></param>
        void AddCalcValueToCP(int formulaId, int[] cpids);
        /// <summary>
        /// Removes a network for calculated value
        /// </summary>
        /// <param name="formulaId"></param>
        /// <param name="cpids"></param>
        void DelCalcValueFromCP(int formulaId, int[] cpids);

        /// <summary>
        /// The balance methods share one argument list: a set of BalanceCP, a calculated value id
        /// and a date range. balanceCPs and cpArray play the same role under different names.
        /// </summary>
        BalanceData[] Get15MinBalance(BalanceCP[] balanceCPs, int valueId, DateTime dateFrom, DateTime dateTo);
        BalanceData[] Get30MinBalance(BalanceCP[] balanceCPs, int valueId, DateTime dateFrom, DateTime dateTo);
        BalanceData[] GetHourlyBalance(BalanceCP[] cpArray, int valueId, DateTime dateFrom, DateTime dateTo);
        BalanceData[] GetDailyBalance(BalanceCP[] cpArray, int valueId, DateTime dateFrom, DateTime dateTo);
        /// <summary>
        /// Weekly adds a byte weekDay and Monthly a byte monthDay; the other granularities take no
        /// such argument.
        /// </summary>
        BalanceData[] GetWeeklyBalance(BalanceCP[] cpArray, int valueId, DateTime dateFrom, DateTime dateTo, byte weekDay);
        BalanceData[] GetMonthlyBalance(BalanceCP[] cpArray, int valueId, DateTime dateFrom, DateTime dateTo, byte monthDay);
        /// <summary>
        /// Takes the same arguments as the fixed-interval methods, with no interval in the name.
        /// </summary>
        BalanceData[] GetBalanceForPeriod(BalanceCP[] cpArray, int valueId, DateTime dateFrom, DateTime dateTo);
    }
}
