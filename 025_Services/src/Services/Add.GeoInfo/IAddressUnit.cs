namespace Add.GeoInfo
{
    public interface IAddressUnit
    {
        IAddressType UnitType { get; }
        IAddressUnit Parent { get; }
        IAddressUnits Children { get; }

        IUnitProperties Properties { get; }

        string Name { get; set; }
        int ID { get; }

        void Remove();

        bool CanHaveGrandChildren { get; }

        /// <summary>
        /// %{TypeName} -- имя типа
        /// %{UnitName} -- имя единицы
        /// .. %{TypeName}, {UnitName} ..
        ///
        /// Например КЛАДР-станд, ОКАТО-стандартный, все пункты от root
        /// .. ; Россия, ОКАТО-КЛАДР 78000 ; г.Санкт-Петербург, ОКАТО-КЛАДР 78000000 ..
        /// Например КЛАДР-ОКАТО, все пункты от root
        /// .. ; 78, 78000000 ..
        /// Например КЛАДР-ОКАТО, все пункты до типа оригиналов
        /// .. ; 78000000 ..
        /// Например Имена всех пунктов до типа оригиналов
        /// .. ; г.Санкт-Петербург ..
        /// Например Для почты - индекс дом, корпус, квартира
        /// .. -индекс%G%, д.%{дом}%, корп.%{корпус}%, кв.%{квартира}%
        /// </summary>
        string FullAddress(string format);
    }

    /// <summary>
    /// Properties are looked up by a string name and hold string values.
    /// </summary>
    public interface IUnitProperties
    {
        string this[string name] { get; set; }
        /// <summary>
        /// Read-only overload that takes a second string along with the name. Unlike the
        /// one-argument indexer, it cannot be assigned to.
        /// </summary>
        string this[string name, string def] { get; }
    }
}
