using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Add.Briteno
{
  #region Metadata
  /// <summary>
  /// Тариф, по которому ведутся показания
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "xsdDanePomiarowe")]
  public enum Tariff
  {
    /// <summary>
    /// These members have no XmlEnum, so XmlSerializer writes the member name itself. Renaming
    /// Total to Rate3 changes the XML text.
    /// </summary>
    Total,
    Rate1,
    Rate2,
    Rate3
  }
  /// <summary>
  /// Событие имеет 4 возможных варианта и определяет событие, 
  /// послужившее причиной записи текущих показаний.
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "xsdDanePomiarowe")]
  public enum EventType
  {
    Start,
    Stop,
    Instant,
    Other
  }
  /// <summary>
  /// Период измерения (энергии) может принимать только следующие значения из списка:
  /// 1`, 3`, 5`, 12`, 15`, 30`, 60`.
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "xsdDanePomiarowe")]
  public enum ProfileDT
  {
    /// <summary>
    /// C# names cannot start with a digit, so each member is ItemN and XmlEnum maps it to the text
    /// "N". For example, Item15 is read and written as "15".
    /// </summary>
    [XmlEnum(Name = "1")]
    Item1,
    [XmlEnum(Name = "3")]
    Item3,
    [XmlEnum(Name = "5")]
    Item5,
    [XmlEnum(Name = "12")]
    Item12,
    [XmlEnum(Name = "15")]
    Item15,
    [XmlEnum(Name = "30")]
    Item30,
    [XmlEnum(Name = "60")]
    Item60
  }
  /// <summary>
  /// Множитель может принимать только следующие значения из списка: 1, K, 1000, M, 1000000, G, 1000000000. 
  /// Случай `1` означает, что мнодитель отсутствует. Возможные символы измерения так выбраны, чтобы упростить трансформацию порядка для TARIFF, STABLE.
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "xsdDanePomiarowe")]
  public enum Mult
  {
    /// <summary>
    /// Written as "1" in XML, which the summary defines as no multiplier.
    /// </summary>
    [XmlEnum(Name = "1")]
    None,
    /// <summary>
    /// K, M and G have no XmlEnum and are written as the letters. The numeric forms 1000, 1000000
    /// and 1000000000 are separate members, and a value of 1000 never reads back as K.
    /// </summary>
    K,
    [XmlEnum(Name = "1000")]
    Item1000,
    M,
    [XmlEnum(Name = "1000000")]
    Item1000000,
    G,
    [XmlEnum(Name = "1000000000")]
    Item1000000000
  }
  /// <summary>
  /// Тип электропотребления (период). 
  /// Season может принимать только значения 'S' (летний) или 'W' (зимний).
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "xsdDanePomiarowe")]
  public enum Season
  {
    S,    // — летний
    W    // — зимний
  }
  /// <summary>
  /// ValueType указывает тип значений, записанных в File. Z может принимать следующие значения:  'Energy'  — измеренное электропотребление (активное, реактивное); 'State'   — регистры состояний; 'Power'   — регистры имеющие показания мощности.
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "xsdDanePomiarowe")]
  public enum ValueType
  {
    /// <summary>
    /// The enum is named ValueType, which hides System.ValueType inside Add.Briteno; write
    /// System.ValueType in full there when the base type is meant.
    /// </summary>
    Energy,
    State,
    Power
  }
  #endregion
}
