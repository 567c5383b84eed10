/*
 * Turns unit enumeration values into short display symbols through one static lookup table.
 */
using System.Collections.Generic;

namespace SelraNix
{
    public static class UnitParser
    {
        /// <summary>
        /// Returns string.Empty for any value not in the table, so callers cannot tell an unmapped
        /// unit from one with an empty symbol and never get an exception.
        /// </summary>
        public static string UnitEnumToText(unit_enum ue)
        {
            string value;
            if (!_unitEnumToString.TryGetValue(ue, out value))
                return string.Empty;
            return value;
        }

        /// <summary>
        /// Several units share a symbol, for example volume_m3 and corrected_volume both map to
        /// "m³", so the text cannot be mapped back to a unique enum value. A duplicate key added to
        /// this initializer would throw during type initialization, making every call to
        /// UnitEnumToText fail.
        /// </summary>
        static Dictionary<unit_enum, string> _unitEnumToString = new Dictionary<unit_enum, string>
        {
            { unit_enum.time_year, "a" },
            { unit_enum.time_month, "mo" },
            { unit_enum.time_week, "wk" },
            { unit_enum.time_day, "d" },
            { unit_enum.time_hour, "h" },
            { unit_enum.time_minute, "min" },
            { unit_enum.time_second, "s" },
            { unit_enum.phase, "°" },
            { unit_enum.temperature, "°C" },
            { unit_enum.currency, "currency" },
            { unit_enum.length, "m" },
            { unit_enum.speed, "m/s" },
            { unit_enum.volume_m3, "m³" },
            { unit_enum.corrected_volume, "m³" },
            { unit_enum.volume_flux_h, "m³/h" },
            { unit_enum.corrected_volume_flux_h, "m³/h" },
            { unit_enum.volume_flux_d, "m³/d" },
            { unit_enum.corrected_volume_flux_d, "m³/d" },
            { unit_enum.volume_l, "l" },
            { unit_enum.mass, "kg" },
            { unit_enum.force, "N" },
            { unit_enum.energy_newton_meter, "Nm" },
            { unit_enum.pressure_pascal, "Pa" },
            { unit_enum.pressure_bar, "bar" },
            { unit_enum.energy_joule, "J" },
            { unit_enum.thermal_power, "J/h" },
            { unit_enum.active_power, "W" },
            { unit_enum.apparent_power, "VA" },
            { unit_enum.reactive_power, "var" },
            { unit_enum.active_energy, "Wh" },
            { unit_enum.apparent_energy, "VAh" },
            { unit_enum.reactive_energy, "varh" },
            { unit_enum.current, "A" },
            { unit_enum.electrical_charge, "C" },
            { unit_enum.voltage, "V" },
            { unit_enum.electrical_field_strength, "V/m" },
            { unit_enum.capacity, "F" },
            { unit_enum.resistance, "Ω" },
            { unit_enum.resistivity, "Ωm2/m" },
            { unit_enum.magnetic_flux, "Wb" },
            { unit_enum.induction, "T" },
            { unit_enum.magnetic_field_strength, "A/m" },
            { unit_enum.inductivity, "H" },
            { unit_enum.frequency, "Hz" },
            { unit_enum.active_energy_meter, "1/(Wh)" },
            { unit_enum.reactive_energy_meter, "1/(varh)" },
            { unit_enum.apparent_energy_meter, "1/(VAh)" },
            { unit_enum.voltage_square_hour, "V²h" },
            { unit_enum.ampere_square_hour, "A²h" },
            { unit_enum.mass_flux, "kg/s" },
            { unit_enum.conductance_siemens, "S, mho" },
            { unit_enum.temperature_kelvin, "K" },
            { unit_enum.volt_squared_hour_meter_constant, "1/(V²h)" },
            { unit_enum.ampere_squared_hour_meter_constant, "1/(A²h)" },
            { unit_enum.meter_constant, "1/m³" },
            { unit_enum.percentage, "%" },
            { unit_enum.ampere_hours, "Ah" },
            { unit_enum.energy_per_volume, "Wh/m³" },
            { unit_enum.joule_per_volume, "J/m³" },
            { unit_enum.molar_fractio, "Mol %" },
            { unit_enum.mass_density, "g/m³" },
            { unit_enum.pascal_second, "Pa s" },
            { unit_enum.joule_per_kg, "J/kg" },
            { unit_enum.dBm, "dBm" },
            { unit_enum.other, "other" },
            { unit_enum.count, "count" },
        };
    }
}
