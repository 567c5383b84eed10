using System;

namespace Add.Utilities.Serializers {
    internal class BitSerializerConstants {
        /// <summary>
        /// The length prefix is 2 bytes normally and 4 bytes when the type byte carries
        /// BIG_VARIABLE_DATA_FLAG.
        /// </summary>
        public const int VARIABLE_VALUE_LENGTH_SIZE = 2;
        public const int VARIABLE_BIG_VALUE_LENGTH_SIZE = 4;

        /// <summary>
        /// 65535 is the largest length a 2-byte prefix can hold. Longer payloads use the big types.
        /// </summary>
        public const int VARIABLE_VALUE_MAX_SIZE = UInt16.MaxValue;
        /// <summary>
        /// Bit 7 of the type byte. Type codes must stay below 128, or masking in
        /// ReadVariableValueBytes would change them.
        /// </summary>
        public const byte BIG_VARIABLE_DATA_FLAG = 128;
    }
}
/* Инвариант сериализованного byte массива переменновго размера (строка/массив)
 * 
 * [T]{[F][L1][L0]}{[V1]..[V0]}  - фактически используемые данные.
 * 
 * Где:
 *    T - байт кода типа сериализованных данных
 *    F - если бит 8 = 0 то L представлено 2 байтами [L1][L0]. 
 *        Если бит 8 = 1 то L представлено 4 байтами [L1][L0][LN]..[L2].
 *    Lx - байты, образующие длину сериализованных данных машинного порядка байт.
 *        Для [L1][L0] в случае F = 0, для [L1][L0][LN]..[L2] в случае F = 1.
 *    Vx - сериализованные данные длиной L.
 */

/* Инвариант сериализованного byte массива фиксированного размера
 * [T][V1]..[V0]   - фактически используемые данные.
 * 
 * Где:
 *    T - байт кода типа сериализованных данных  
 *    Vx - сериализованные данные фиксированного размера для каждого типа.
 */
