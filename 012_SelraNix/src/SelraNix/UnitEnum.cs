namespace SelraNix
{
    /// <summary>
    /// Refer to IEC62056-61(2001), table4-when in explanation on specific data types and is based on IEC61158-6.
    /// </summary>
    public enum unit_enum
    {
        /// <summary> year (a).                        (1)年</summary>
        time_year               = 1,
        /// <summary> calendar month (d).              (2)月</summary>
        time_month              = 2,
        /// <summary> week (wk).                       (3)周</summary>
        time_week               = 3,
        /// <summary> day (d).                         (4)天</summary>
        time_day                = 4,
        /// <summary> hour (h).                        (5)时</summary>
        time_hour               = 5,
        /// <summary> minute (min).                    (6)分</summary>
        time_minute             = 6,
        /// <summary> second (s).                      (7)秒</summary>
        time_second             = 7,
        /// <summary> degree from zero to 2Pi rad(°).  (8)角度</summary>
        phase                   = 8,
        /// <summary> kelvin (K).                      (9)温度</summary>
        temperature             = 9,
        /// <summary> currency (e.g. Euro, Local Currency).  (10)货币</summary>
        currency                = 10,
        /// <summary> metre (m).                        (11)长度</summary>
        length                  = 11,
        /// <summary> metre per second (=3,6 km/h).     (12)速度</summary>
        speed                   = 12,
        /// <summary> cubic metre (m³) measured at metering condition
        /// (*). For volume at base condition see
        /// unit value "14" corrected volume.        (13)体积(³).在计量条件下测量</summary>
        volume_m3               = 13,
        /// <summary> Corrected volume(f), equals base volume
        /// corrected by metering and pressure values at defined
        /// base temperature.                        (14) 修正体积</summary>
        corrected_volume        = 14,
        /// <summary> cubic metre per hour.   (15)体积/时</summary>
        volume_flux_h           = 15,
        /// <summary> corrected cubic metre per hour.   (16)修正体积/时</summary>
        corrected_volume_flux_h = 16,
        /// <summary> cubic metre per day.              (17)体积/天</summary>
        volume_flux_d           = 17,
        /// <summary> corrected cubic metre per day.    (18)修正立方米/天</summary>
        corrected_volume_flux_d = 18,
        /// <summary> Litre. See special rules of use specific
        /// to the physical layer.                   (19)升 .物理层使用的特殊规则</summary>
        volume_l                = 19,
        /// <summary> kilogram (kg).                 (20)千克</summary>
        mass                    = 20,
        /// <summary> newton (N).                    (21)牛</summary>
        force                   = 21,
        /// <summary> newton metre (Nm).             (22)牛顿米</summary>
        energy_newton_meter     = 22,
        /// <summary> pascal, (= 10⁻⁵ bar) (P) .   (23)帕斯</summary>
        pressure_pascal         = 23,
        /// <summary> bar (= 10⁵ pa).                (24)巴</summary>
        pressure_bar            = 24,
        /// <summary> joule (J).                     (25)焦耳</summary>
        energy_joule            = 25,
        /// <summary> joule per hour.                (26)焦耳/时</summary>
        thermal_power           = 26,
        /// <summary> watt (W).                      (27)有功功率</summary>
        active_power            = 27,
        /// <summary> volt-ampere (VA).              (28)视在功率</summary>
        apparent_power          = 28,
        /// <summary> var.                           (29)无功功率</summary>
        reactive_power          = 29,
        /// <summary> watt hour (Wh).                (30)有功电能</summary>
        active_energy           = 30,
        /// <summary> volt-ampere hour.              (31)视在电能</summary>
        apparent_energy         = 31,
        /// <summary> var hour.                      (32)无功电能</summary>
        reactive_energy         = 32,
        /// <summary> ampere (A).                    (33)电流</summary>
        current                 = 33,
        /// <summary> coulomb (C).                   (34)电荷</summary>
        electrical_charge       = 34,
        /// <summary> volt (V).                      (35)电压</summary>
        voltage                 = 35,
        /// <summary> V/m.                           (36)电场强度</summary>
        electrical_field_strength = 36,
        /// <summary> farad (f).                     (37)电容</summary>
        capacity                = 37,
        /// <summary> ohm (Ω).                       (38)电阻</summary>
        resistance              = 38,
        /// <summary> Ωm².                           (39)电阻率</summary>
        resistivity             = 39,
        /// <summary> weber (Wb).                    (40)磁通量</summary>
        magnetic_flux           = 40,
        /// <summary> tesla (T).                     (41)磁感应</summary>
        induction               = 41,
        /// <summary> A/m.                           (42)磁场强度</summary>
        magnetic_field_strength = 42,
        /// <summary> henry (H).                     (43)电感</summary>
        inductivity             = 43,
        /// <summary> hertz (Hz).                    (44)频率</summary>
        frequency               = 44,
        /// <summary> source side active energy (Wh).            (45)源端有功电量</summary>
        active_energy_meter     = 45,
        /// <summary> source side reactive energy (VARh).        (46) 源无功电量</summary>
        reactive_energy_meter   = 46,
        /// <summary> source side apparent energy (VAh).         (47) 源端视在功率</summary>
        apparent_energy_meter   = 47,
        /// <summary> V²h.                                       (48)V²h</summary>
        voltage_square_hour     = 48,
        /// <summary> A²h.                                       (49)A²h</summary>
        ampere_square_hour      = 49,
        /// <summary> kg/s.                                      (50) 质量流</summary>
        mass_flux               = 50,
        /// <summary> siemens (- siemens = 1/ "ohm").            (51) 电导率</summary>
        conductance_siemens     = 51,
        /// <summary> kelvin (K).                                (52)开尔文</summary>
        temperature_kelvin      = 52,
        /// <summary> V²h/counts.   (53) V²h / 计数</summary>
        volt_squared_hour_meter_constant  = 53,
        /// <summary> A²h/counts.   (54) A²h / 计数的</summary>
        ampere_squared_hour_meter_constant = 54,
        /// <summary> Wh/count.   (55) W h / 计数</summary>
        meter_constant          = 55,
        /// <summary> %            (56) 百分比</summary>
        percentage              = 56,
        /// <summary> A h        (57) 电池容量，即蓄电池容量（安∙时）</summary>
        ampere_hours            = 57,
        /// <summary> Wh/m³.  (60) 体积能量(瓦时 / 立方米)</summary>
        energy_per_volume       = 60,
        /// <summary> J/m³    (61) 体积能量(焦耳/立方米)</summary>
        joule_per_volume        = 61,
        /// <summary> Mol %   (62) 摩尔分数（摩尔百分比）</summary>
        molar_fractio           = 62,
        /// <summary> kg/m³   (63) 质量密度</summary>
        mass_density            = 63,
        /// <summary> Pa s    (64) 压力时间</summary>
        pascal_second           = 64,
        /// <summary> J/kg    (65) 比焦?</summary>
        joule_per_kg            = 65,
        /// <summary>
        /// 58, 59 and 66..69 have no member, so a cast of those values gives unnamed values. 70 is
        /// the only name between 65 and 254. The underlying type is int, so values above 255 also
        /// cast without error.
        /// </summary>
        dBm                     = 70,
        /// <summary> other unit.          (254) 其他的</summary>
        other                   = 254,
        /// <summary> unit less, dimension less, count. (255) 无量纲的计数</summary>
        count                   = 255
    }
}
