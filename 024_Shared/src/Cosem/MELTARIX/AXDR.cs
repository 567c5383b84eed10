using System;
using System.Globalization;
using System.Runtime.InteropServices;

using SelraNix;

using Add.Utilities;

namespace Add.MELTARIX
{
    /// <summary>
    /// Класс AXDR является оболочкой для функций dll ADDAXAPI.dll. Т.е. является
    /// интерфейсом для вызова функций из dll ADDAXAPI.dll.
    /// </summary>
    public class AXDR
    {
        #region COSEM Constructions
        /// <summary>
        /// Size in bytes of the first output buffer given to the native encoder. If the encoder
        /// reports a larger size, the buffer is grown to exactly that size and encoding runs once
        /// more. The field is static and writable, so a change affects every later call.
        /// </summary>
        public static int BufSize = 65536;

        /// <summary>
        /// Определяет, переводить ли входящие AXDR OctetString последовательности, соответствующие по длине DateTime, Date или Time, в
        /// типизированные переменные
        /// </summary>
        public static bool CodeDateTimeAsOctetString = true;

        /// <summary>
        /// Освобождает память, выделенную под декодированные данные
        /// </summary>
        /// <param name="p">указатель на массив данных</param>
        /// <param name="len">количество элементов в массиве</param>
        [DllImport("ADDAXAPI.dll")]
        private static extern void FreeData(IntPtr p, int len);

        /// <summary>
        /// Освобождает память, выделенную под декодированные дескрипторы атрибутов
        /// </summary>
        /// <param name="p">указатель на массив дескрипторов атрибутов</param>
        /// <param name="len">количество дескрипторов в массиве</param>
        [DllImport("ADDAXAPI.dll")]
        private static extern void FreeDescr(IntPtr p, int len);

        /// <summary>
        /// Освобождает память, выделенную под декодированные дескрипторы методов
        /// </summary>
        /// <param name="p">указатель на массив дескрипторов методов</param>
        /// <param name="len">количество дескрипторов в массиве</param>
        [DllImport("ADDAXAPI.dll")]
        private static extern void FreeMethodDescr(IntPtr p, int len);

        /// <summary>
        /// Encode данных функции
        /// </summary>
        /// <param name="buf">Буфер результата Encode данных</param>
        /// <param name="size">Количество байт в результате Encode данных</param>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id_and_priority">Идентификатор вызова и приоритет</param>
        /// <param name="number_of_descriptors">Количество дескрипторов</param>
        /// <param name="attribute_descriptor">Указатель на массив дескрипторов</param>
        /// <param name="data">Указатель на массив данных</param>
        /// <returns>Количество байт необходимое для записи результата в Buffer</returns>
        [DllImport("ADDAXAPI.dll")]
        private static extern int Encode_Message(IntPtr buf, int size, PduType type, byte invoke_id_and_priority, int number_of_descriptors, IntPtr attribute_descriptor, IntPtr data);

        /// <summary>
        /// Encode данных функции
        /// </summary>
        /// <param name="buf">Буфер результата Encode данных</param>
        /// <param name="size">Количество байт в результате Encode данных</param>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id_and_priority">Идентификатор вызова и приоритет</param>
        /// <param name="number_of_descriptors">Количество дескрипторов</param>
        /// <param name="attribute_descriptor">Указатель на массив дескрипторов атрибутов</param>
        /// <param name="method_descriptor">Указатель на массив дескрипторов методов</param>
        /// <param name="data">Указатель на массив данных</param>
        /// <returns>Количество байт необходимое для записи результата в Buffer</returns>
        [DllImport("ADDAXAPI.dll")]
        private static extern int Encode_MessageEx(IntPtr buf, int size, PduType type, byte invoke_id_and_priority, int number_of_descriptors, IntPtr attribute_descriptor, IntPtr method_descriptor, IntPtr data);
        
        /// <summary>
        /// Decode данных функции
        /// </summary>
        /// <param name="buf">Буфер AXDR-кода данных</param>
        /// <param name="size">Количество байт в буффере</param>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id_and_priority">Идентификатор вызова и приоритет</param>
        /// <param name="number_of_descriptors">Количество декоднных дескрипторов</param>
        /// <param name="attribute_descriptor">Указатель на буфер декодных дескрипторов</param>
        /// <param name="data">Указатель на буфер декодных данных</param>
        /// <returns>0 - если декод проходит нормально, 1 - если декод плохой</returns>
        [DllImport("ADDAXAPI.dll")]
        private static extern int Decode_Message(IntPtr buf, int size, out PduType type, out byte invoke_id_and_priority, out int number_of_descriptors, out IntPtr attribute_descriptor, out IntPtr data);

        /// <summary>
        /// Decode данных функции
        /// </summary>
        /// <param name="buf">Буфер AXDR-кода данных</param>
        /// <param name="size">Количество байт в буффере</param>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id_and_priority">Идентификатор вызова и приоритет</param>
        /// <param name="number_of_descriptors">Количество декоднных дескрипторов</param>
        /// <param name="attribute_descriptor">Указатель на буфер декодных дескрипторов атрибутов</param>
        /// <param name="method_descriptor">Указатель на буфер декодных дескрипторов методов</param>
        /// <param name="data">Указатель на буфер декодных данных</param>
        /// <returns>0 - если декод проходит нормально, 1 - если декод плохой</returns>
        [DllImport("ADDAXAPI.dll")]
        private static extern int Decode_MessageEx(IntPtr buf, int size, out PduType type, out byte invoke_id_and_priority, out int number_of_descriptors, out IntPtr attribute_descriptor, out IntPtr method_descriptor, out IntPtr data);

        /// <summary>
        /// Кодирует в AXDR данные функции
        /// </summary>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id">Приоритетное поле</param>
        /// <param name="descr">Массив дескрипторов</param>
        /// <param name="data">Массив данных</param>
        /// <returns>Buffer AXDR-кода</returns>
        public static byte[] Encode_Message(PduType type, byte invoke_id, Cosem_Attribute_Descriptor_With_Selection[] descr, Data[] data)
        {
            // Marshals the managed arrays into unmanaged memory, calls the native encoder and
            // returns a managed copy of the encoded bytes. A null or empty descr or data array is
            // passed to the encoder as IntPtr.Zero.
            int i;

            IntPtr descr_ptr = IntPtr.Zero, data_ptr = IntPtr.Zero;
            IntPtr res_ptr = Marshal.AllocHGlobal(BufSize);

            // Lengths are compared only when both arrays are non-empty. If one array is null or
            // empty, the other array alone sets the count.
            if (data != null && descr != null && data.Length != 0 && descr.Length != 0 && data.Length != descr.Length)
                throw new ArgumentException("Arrays have different length");

            // This count is passed to the encoder as number_of_descriptors. descr overrides data
            // when both are present, but the check above has already made them equal. Example:
            // data of 3 and descr null gives length 3, with descr_ptr left at zero.
            var length = 0;
            if (data != null && data.Length != 0)
            {
                length = data.Length;
                data_ptr = Marshal.AllocHGlobal(length * Marshal.SizeOf(typeof(Data)));
            }

            if (descr != null && descr.Length != 0)
            {
                length = descr.Length;
                descr_ptr = Marshal.AllocHGlobal(length * Marshal.SizeOf(typeof(Cosem_Attribute_Descriptor_With_Selection)));
            }

            try
            {
                // Elements are written back to back at i * SizeOf(type). The Pack = 1 sequential
                // layouts below must stay in step with what the native library reads.
                for (i = 0; i < length; i++)
                {
                    if (descr != null && descr_ptr != IntPtr.Zero)
                        Marshal.StructureToPtr(descr[i], descr_ptr + i * Marshal.SizeOf(typeof(Cosem_Attribute_Descriptor_With_Selection)), false);

                    if (data != null && data_ptr != IntPtr.Zero)
                        Marshal.StructureToPtr(data[i], data_ptr + i * Marshal.SizeOf(typeof(Data)), false);
                }
                var size = BufSize;
                // The return value is the number of bytes the encoding needs. For example, a
                // result of 70000 against a BufSize of 65536 grows the buffer to 70000 and encodes
                // again.
                var result = Encode_Message(res_ptr, size, type, invoke_id, length, descr_ptr, data_ptr);
                if (result > size)
                {
                    size = result;
                    res_ptr = Marshal.ReAllocHGlobal(res_ptr, (IntPtr)size);
                    result = Encode_Message(res_ptr, size, type, invoke_id, length, descr_ptr, data_ptr);
                }
                // A negative result, or a second result that still exceeds the grown buffer, is
                // treated as failure.
                if (result < 0 || result > size)
                    throw new InvalidOperationException("Encode_Message failed");
                var resultbytes = new byte[result];
                // The bytes are copied out here because the finally block frees res_ptr before the
                // caller sees the result.
                Marshal.Copy(res_ptr, resultbytes, 0, result);
                return resultbytes;
            }
            finally
            {
                Marshal.FreeHGlobal(res_ptr);
                if (descr_ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(descr_ptr);
                if (data_ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(data_ptr);
            }
        }


        /// <summary>
        /// Декодирует из AXDR данные функции
        /// </summary>
        /// <param name="buf">Buffer AXDR-кода</param>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id">Приоритетное поле</param>
        /// <param name="descr">Массив дескрипторов</param>
        /// <param name="data">Массив данных</param>
        public static void Decode_Message(
            byte[] buf,
            out PduType type,
            out byte invoke_id,
            out Cosem_Attribute_Descriptor_With_Selection[] descr,
            out Data[] data)
        {
            var length = 0;
            var descr_ptr = IntPtr.Zero;
            var data_ptr = IntPtr.Zero;

            // The input is copied to unmanaged memory for the decoder. A null buf throws
            // NullReferenceException at buf.Length.
            var buf_ptr = Marshal.AllocHGlobal(buf.Length);
            Marshal.Copy(buf, 0, buf_ptr, buf.Length);
            try
            {
                // length is filled in by the decoder. It sizes both output arrays and is passed
                // again when their native memory is freed.
                Decode_Message(buf_ptr, buf.Length, out type, out invoke_id, out length, out descr_ptr, out data_ptr);

                // When the decoder returns no descriptor block, the result is an empty array, not
                // null. The same holds for data below.
                if (descr_ptr != IntPtr.Zero)
                {
                    descr = new Cosem_Attribute_Descriptor_With_Selection[length];
                    for (var i = 0; i < length; i++)
                    {
                        descr[i] = (Cosem_Attribute_Descriptor_With_Selection)Marshal.PtrToStructure(descr_ptr + i * Marshal.SizeOf(typeof(Cosem_Attribute_Descriptor_With_Selection)), typeof(Cosem_Attribute_Descriptor_With_Selection));

                        var tmp = new Data();
                        // With a zero selector, any parameters from the decoder are replaced with
                        // an empty Data. Only selected descriptors keep parameters, and they pass
                        // through the date conversion first.
                        if (descr[i].Access_selector != 0)
                        {
                            descr[i].Access_parameters.CopyTo(ref tmp);
                            if (CodeDateTimeAsOctetString)
                            {
                                OctetStringToDateTime(ref tmp);
                            }

                            descr[i].Access_parameters = new Data();
                            tmp.CopyTo(ref descr[i].Access_parameters);
                        }
                        else
                            descr[i].Access_parameters = new Data();
                    } //for
                }
                else
                    descr = new Cosem_Attribute_Descriptor_With_Selection[0];

                if (data_ptr != IntPtr.Zero)
                {
                    data = new Data[length];
                    for (var i = 0; i < length; i++)
                    {
                        var value = (Data)Marshal.PtrToStructure(data_ptr + i * Marshal.SizeOf(typeof(Data)), typeof(Data));
                        
                        // Octet strings whose length and content fit a date, time or date-time are
                        // retyped only while CodeDateTimeAsOctetString is set.
                        if (CodeDateTimeAsOctetString)
                        {
                            var res = new Data();
                            value.CopyTo(ref res);
                            OctetStringToDateTime(ref res);
                            res.CopyTo(ref data[i]);
                        }
                        else
                        {
                            value.CopyTo(ref data[i]);
                        }
                    }
                }
                else
                    data = new Data[0];
            }
            finally
            {
                // buf_ptr was allocated here, so it goes back through FreeHGlobal. The decoded
                // blocks belong to the library and are released through its own free functions,
                // using the same length. This happens only after all reads above are done.
                Marshal.FreeHGlobal(buf_ptr);
                if (data_ptr != IntPtr.Zero)
                    FreeData(data_ptr, length);
                if (descr_ptr != IntPtr.Zero)
                    FreeDescr(descr_ptr, length);
            }
        }

        /// <summary>
        /// Кодирует в AXDR данные функции
        /// </summary>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id">Приоритетное поле</param>
        /// <param name="descr">Массив дескрипторов</param>
        /// <param name="method_descr">Массив дескрипторов методов</param>
        /// <param name="data">Массив данных</param>
        /// <returns>Buffer AXDR-кода</returns>
        public static byte[] Encode_MessageEx(PduType type, byte invoke_id, Cosem_Attribute_Descriptor_With_Selection[] descr, Cosem_Method_Descriptor[] method_descr, Data[] data)
        {
            // Same two-pass scheme as Encode_Message, with a third array of method descriptors
            // passed as method_descr_ptr.
            var length = 0;
            IntPtr descr_ptr = IntPtr.Zero, method_descr_ptr = IntPtr.Zero, data_ptr = IntPtr.Zero;
            var res_ptr = Marshal.AllocHGlobal(BufSize);

            if (data != null && descr != null && data.Length != 0 && descr.Length != 0 && data.Length != descr.Length)
                throw new ArgumentException("Arrays have different length");

            // Each non-empty descriptor array must match the length of a non-empty data array.
            if (data != null && method_descr != null && data.Length != 0 && method_descr.Length != 0 && data.Length != method_descr.Length)
                throw new ArgumentException("Arrays have different length");

            if (data != null && data.Length != 0)
            {
                length = data.Length;
                data_ptr = Marshal.AllocHGlobal(length * Marshal.SizeOf(typeof(Data)));
            }

            if (descr != null && descr.Length != 0)
            {
                length = descr.Length;
                descr_ptr = Marshal.AllocHGlobal(length * Marshal.SizeOf(typeof(Cosem_Attribute_Descriptor_With_Selection)));
            }

            if (method_descr != null && method_descr.Length != 0)
            {
                // method_descr is assigned last, so its length overrides the earlier ones when it
                // is present.
                length = method_descr.Length;
                method_descr_ptr = Marshal.AllocHGlobal(length * Marshal.SizeOf(typeof(Cosem_Method_Descriptor)));
            }

            try
            {
                for (var i = 0; i < length; i++)
                {
                    if (descr != null && 0 != descr.Length && descr_ptr != IntPtr.Zero)
                    {
                        Marshal.StructureToPtr(descr[i], descr_ptr + i * Marshal.SizeOf(typeof(Cosem_Attribute_Descriptor_With_Selection)), false);
                        Marshal.StructureToPtr(descr[i], descr_ptr + i * Marshal.SizeOf(typeof(Cosem_Attribute_Descriptor_With_Selection)), false);
                    }

                    if (method_descr != null && 0 != method_descr.Length && method_descr_ptr != IntPtr.Zero)
                        Marshal.StructureToPtr(method_descr[i], method_descr_ptr + i * Marshal.SizeOf(typeof(Cosem_Method_Descriptor)), false);

                    if (data != null && 0 != data.Length && data_ptr != IntPtr.Zero)
                        Marshal.StructureToPtr(data[i], data_ptr + i * Marshal.SizeOf(typeof(Data)), false);
                }
                var size = BufSize;
                // Same resize-and-retry rule as Encode_Message. It applies to the first call only.
                var result = Encode_MessageEx(res_ptr, size, type, invoke_id, length, descr_ptr, method_descr_ptr, data_ptr);
                if (result > size)
                {
                    size = result;
                    res_ptr = Marshal.ReAllocHGlobal(res_ptr, (IntPtr)size);
                    result = Encode_MessageEx(res_ptr, size, type, invoke_id, length, descr_ptr, method_descr_ptr, data_ptr);
                }
                if (result < 0 || result > size)
                    throw new InvalidOperationException("Encode_MessageEx failed");
                var resultbytes = new byte[result];
                Marshal.Copy(res_ptr, resultbytes, 0, result);
                return resultbytes;
            }
            finally
            {
                Marshal.FreeHGlobal(res_ptr);

                if (descr_ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(descr_ptr);

                if (method_descr_ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(method_descr_ptr);

                if (data_ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(data_ptr);
            }
        }

        /// <summary>
        /// Декодирует из AXDR данные функции
        /// </summary>
        /// <param name="buf">Buffer AXDR-кода</param>
        /// <param name="type">Тип PDU</param>
        /// <param name="invoke_id">Приоритетное поле</param>
        /// <param name="descr">Массив дескрипторов атрибутов</param>
        /// <param name="method_descr">Массив дескрипторов методов</param>
        /// <param name="data">Массив данных</param>
        public static void Decode_MessageEx(byte[] buf,
                                     out PduType type,
                                     out byte invoke_id,
                                     out Cosem_Attribute_Descriptor_With_Selection[] descr,
                                     out Cosem_Method_Descriptor[] method_descr,
                                     out Data[] data)
        {
            var length = 0;
            var descr_ptr = IntPtr.Zero;
            var method_descr_ptr = IntPtr.Zero;
            var data_ptr = IntPtr.Zero;

            var buf_ptr = Marshal.AllocHGlobal(buf.Length);
            Marshal.Copy(buf, 0, buf_ptr, buf.Length);
            try
            {
                // The same length sizes the attribute, method and data arrays.
                Decode_MessageEx(buf_ptr, buf.Length, out type, out invoke_id, out length, out descr_ptr, out method_descr_ptr, out data_ptr);
                if (descr_ptr != IntPtr.Zero)
                {
                    descr = new Cosem_Attribute_Descriptor_With_Selection[length];
                    for (var i = 0; i < length; i++)
                    {
                        descr[i] = (Cosem_Attribute_Descriptor_With_Selection)Marshal.PtrToStructure(descr_ptr + i * Marshal.SizeOf(typeof(Cosem_Attribute_Descriptor_With_Selection)), typeof(Cosem_Attribute_Descriptor_With_Selection));

                        var tmp = new Data();
                        // Here the parameters of every descriptor are converted and rebuilt,
                        // whatever Access_selector holds.
                        descr[i].Access_parameters.CopyTo(ref tmp);
                        if (CodeDateTimeAsOctetString)
                        {
                            OctetStringToDateTime(ref tmp);
                        }

                        descr[i].Access_parameters = new Data();
                        tmp.CopyTo(ref descr[i].Access_parameters);
                    }
                }
                else
                    descr = new Cosem_Attribute_Descriptor_With_Selection[0];


                // Method descriptors are copied as they are. No date conversion is applied to
                // them.
                if (method_descr_ptr != IntPtr.Zero)
                {
                    method_descr = new Cosem_Method_Descriptor[length];
                    for (var i = 0; i < length; i++)
                    {
                        method_descr[i] = (Cosem_Method_Descriptor)Marshal.PtrToStructure(method_descr_ptr + i * Marshal.SizeOf(typeof(Cosem_Method_Descriptor)), typeof(Cosem_Method_Descriptor));
                    }
                }
                else
                    method_descr = new Cosem_Method_Descriptor[0];


                if (data_ptr != IntPtr.Zero)
                {
                    data = new Data[length];
                    for (var i = 0; i < length; i++)
                    {
                        var value = (Data)Marshal.PtrToStructure(data_ptr + i * Marshal.SizeOf(typeof(Data)), typeof(Data));
                        if (CodeDateTimeAsOctetString)
                        {
                            var res = new Data();
                            value.CopyTo(ref res);
                            OctetStringToDateTime(ref res);
                            res.CopyTo(ref data[i]);
                        }
                        else
                        {
                            value.CopyTo(ref data[i]);
                        }
                    }
                }
                else
                    data = new Data[0];
            }
            finally
            {
                Marshal.FreeHGlobal(buf_ptr);
                if (data_ptr != IntPtr.Zero) FreeData(data_ptr, length);
                if (descr_ptr != IntPtr.Zero) FreeDescr(descr_ptr, length);
                // Each block is released through the matching library function: data, attribute
                // descriptors, then method descriptors.
                if (method_descr_ptr != IntPtr.Zero) FreeMethodDescr(method_descr_ptr, length);
            }
        }

        /// <summary>
        /// Конвертер, обрабатывающий структуру variant для того чтобы заменить DateTime на OctetString
        /// </summary>
        /// <param name="value">структура variant, которая может хранить DateTime, Time или Date</param>
        /// <returns>true, если в value была осуществлена хотя бы одна конвертация</returns>
        private static bool DateTimeToOctetString(ref Data value)
        {
            // Walks arrays and structures recursively. It fills OctetString from DATE_TIME (12
            // bytes), DATE (5) or TIME (4) values. Other tags are left alone and return false.
            switch (value.Tag)
            {
                case TAG.ARRAY:
                case TAG.STRUCTURE:
                    {
                        var result = false;
                        for (var i = 0; i < value.ArrayOrStruct.Length; i++)
                        {
                            // The element is taken into a local, passed by ref and stored back
                            // only when something changed, so the array slot sees the conversion.
                            var tmp = value.ArrayOrStruct[i];
                            if (DateTimeToOctetString(ref tmp))
                            {
                                value.ArrayOrStruct[i] = tmp;
                                result = true;
                            }
                        }
                        return result;
                    }
                case TAG.DATE_TIME:
                    {
                        value.OctetString.FromArray(DateTimeToOctetString(value.CosemDateTime));
                        return true;
                    }
                case TAG.DATE:
                    {
                        value.OctetString.FromArray(DateToOctetString(value.CosemDate));
                        return true;
                    }
                case TAG.TIME:
                    {
                        value.OctetString.FromArray(TimeToOctetString(value.CosemTime));
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Конвертер, обрабатывающий структуру variant для того чтобы заменить OctetString на DateTime
        /// </summary>
        /// <param name="value">структура variant, которая может хранить OctetString</param>
        /// <returns>true, если в value была осуществлена хотя бы одна конвертация</returns>
        private static bool OctetStringToDateTime(ref Data value)
        {
            // Retypes octet strings by length: 5 bytes as a date, 4 as a time, 12 as a date-time.
            // Any other length, or bytes that fail IsCorrect, leave the value as an octet string
            // and return false. As a result, an ordinary 4-byte octet string that passes the time
            // check is also retyped.
            switch (value.Tag)
            {
                case TAG.ARRAY:
                case TAG.STRUCTURE:
                    {
                        var result = false;
                        for (var i = 0; i < value.ArrayOrStruct.Length; i++)
                        {
                            // Same write-back rule as in DateTimeToOctetString.
                            var tmp = value.ArrayOrStruct[i];
                            if (OctetStringToDateTime(ref tmp))
                            {
                                value.ArrayOrStruct[i] = tmp;
                                result = true;
                            }
                        }
                        return result;
                    }

                case TAG.OCTET_STRING:
                    {
                        switch (value.OctetString.Length)
                        {
                            // Byte order is year_high, year_low, month, day_of_month, day_of_week,
                            // the same as DateToOctetString.
                            case 5:
                                {
                                    var d = new COSEM_Date();
                                    d.year_high = value.OctetString[0];
                                    d.year_low = value.OctetString[1];
                                    d.month = value.OctetString[2];
                                    d.day_of_month = value.OctetString[3];
                                    d.day_of_week = value.OctetString[4];
                                    if (d.IsCorrect())
                                    {
                                        value.CosemDate = d;
                                        return true;
                                    }
                                    return false;
                                }
                            case 4:
                                {
                                    var t = new COSEM_Time();
                                    t.hour = value.OctetString[0];
                                    t.minute = value.OctetString[1];
                                    t.second = value.OctetString[2];
                                    t.hundredths = value.OctetString[3];
                                    if (t.IsCorrect())
                                    {
                                        value.CosemTime = t;
                                        return true;
                                    }
                                    return false;
                                }
                            // Bytes 0-4 hold the date, 5-8 the time, 9-10 the deviation (high byte
                            // first) and 11 the clock status.
                            case 12:
                                {
                                    var dt = new COSEM_Date_Time();
                                    dt.date.year_high = value.OctetString[0];
                                    dt.date.year_low = value.OctetString[1];
                                    dt.date.month = value.OctetString[2];
                                    dt.date.day_of_month = value.OctetString[3];
                                    dt.date.day_of_week = value.OctetString[4];

                                    dt.time.hour = value.OctetString[5];
                                    dt.time.minute = value.OctetString[6];
                                    dt.time.second = value.OctetString[7];
                                    dt.time.hundredths = value.OctetString[8];

                                    dt.deviation_high = value.OctetString[9];
                                    dt.deviation_low = value.OctetString[10];
                                    dt.clock_status = value.OctetString[11];

                                    if (dt.IsCorrect())
                                    {
                                        value.CosemDateTime = dt;
                                        return true;
                                    }
                                    return false;
                                }
                            default:
                                return false;
                        }
                    }
            }
            return false;
        }

        /// <summary>
        /// конвертирует COSEM_Date в массив байт
        /// </summary>
        /// <param name="value">структура COSEM_Date</param>
        /// <returns> массив байт соответствующего DateTimeToOctetString </returns>
        private static byte[] DateToOctetString(COSEM_Date value)
        {
            // Must keep the byte order that OctetStringToDateTime reads, or a round trip would
            // scramble the fields.
            return new[]
                           {
                                value.year_high,
                                value.year_low,
                                value.month,
                                value.day_of_month,
                                value.day_of_week
                           };
        }

        /// <summary>
        /// конвертирует COSEM_Time в массив байт
        /// </summary>
        /// <param name="value">структура COSEM_Time</param>
        /// <returns> массив байт соответствующего TimeToOctetString </returns>
        private static byte[] TimeToOctetString(COSEM_Time value)
        {
            return new[]
                           {
                                value.hour,
                                value.minute,
                                value.second,
                                value.hundredths
                           };
        }

        /// <summary>
        /// конвертирует COSEM_Date_Time в массив байт
        /// </summary>
        /// <param name="value">структура COSEM_Date_Time</param>
        /// <returns> массив байт соответствующего DateTimeToOctetString </returns>
        private static byte[] DateTimeToOctetString(COSEM_Date_Time value)
        {
            // Twelve bytes, matching the packed COSEM_Date_Time layout: 5 date bytes, 4 time
            // bytes, 2 deviation bytes, 1 status byte.
            return new[]
                           {
                                value.date.year_high,
                                value.date.year_low,
                                value.date.month,
                                value.date.day_of_month,
                                value.date.day_of_week,

                                value.time.hour,
                                value.time.minute,
                                value.time.second,
                                value.time.hundredths,

                                value.deviation_high,
                                value.deviation_low,
                                value.clock_status
                           };
        }
        #endregion
    }

    /// <summary>
    /// Pairs a DateTime with a raw clock status byte. Two values are equal only when both fields
    /// are equal.
    /// </summary>
    public struct DateTimeAndClockStatus : IEquatable<DateTimeAndClockStatus>
    {
        private DateTime _dateTime;
        private byte _clockStatus;

        public DateTimeAndClockStatus(DateTime dateTime, byte clockStatus)
        {
            _dateTime = dateTime;
            _clockStatus = clockStatus;
        }

        public DateTime DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        }

        /// <summary>
        /// Field 4: the current clock status, if available.
        /// </summary>
        public byte ClockStatus
        {
            get { return _clockStatus; }
            set { _clockStatus = value; }
        }

        public bool Equals(DateTimeAndClockStatus other)
        {
            // DateTime equality compares ticks only, so values that differ only in Kind compare as
            // equal.
            return _dateTime == other._dateTime && _clockStatus == other._clockStatus;
        }

        public override string ToString()
        {
            // Formats with the current culture, so the text differs between machines and is not
            // meant for parsing.
            return string.Format(CultureInfo.CurrentCulture, "{0} ClockStatus: {1}", DateTime, ClockStatus);
        }

        public override int GetHashCode()
        {
            // XOR of both hashes. Equal values always give equal hashes, as Equals requires.
            return _dateTime.GetHashCode() ^ _clockStatus.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A boxed value of any other type, or null, compares as unequal.
            if (obj is DateTimeAndClockStatus)
            {
                var status = (DateTimeAndClockStatus)obj;
                return Equals(status);
            }
            return false;
        }
    }


    /// <summary>
    /// date of DLMS/COSEM
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1
    )]
    [System.Serializable]
    public struct COSEM_Date
    {
        /// <summary>
        /// part of year
        /// </summary>
        public byte year_high;

        /// <summary>
        /// part of year
        /// </summary>
        public byte year_low;

        /// <summary>
        /// month
        /// </summary>
        public byte month;

        /// <summary>
        /// day
        /// </summary>
        public byte day_of_month;

        /// <summary>
        /// day of week
        /// </summary>
        public byte day_of_week;

        /// <summary>
        /// Преобразует COSEM_Date в DateTime с потерей информации о дне недели
        /// </summary>
        public DateTime Date
        {
            get
            {
                try
                {
                    // The year is two bytes, high byte first. For example, 0x07 and 0xE8 give 7 *
                    // 256 + 232 = 2024.
                    var year = (year_high << 8) + year_low;
                    return new DateTime(year, month, day_of_month);
                }
                catch
                {
                    // Any combination DateTime rejects returns DateTime.MinValue instead of
                    // throwing. This includes day 31 in a 30-day month, or 0xFF fields.
                    return DateTime.MinValue;
                }
            }

            set
            {
                year_high = (byte)(value.Year >> 8);
                year_low = (byte)value.Year;
                month = (byte)value.Month;
                day_of_month = (byte)value.Day;
                // .NET numbers Sunday as 0. Mapping it to 7 gives Monday = 1 through Sunday = 7,
                // the range IsCorrect accepts.
                day_of_week = (byte)value.DayOfWeek;
                if (day_of_week == 0)
                    day_of_week = 7;
            }
        }

        /// <summary>
        /// Проверяет COSEM_Date на непротиворечивость содержащейся информации
        /// </summary>
        public bool IsCorrect()
        {
            // By && over || precedence, months 1-12 and 0xFD-0xFF pass. Days 1-31 and 0xFD-0xFF
            // pass, and weekdays 1-7 and 0xFF. The year is not checked, and day and month are not
            // checked against each other.
            if (month == 0 || month > 12 && month < 0xFD)
                return false;
            if (day_of_month == 0 || day_of_month > 31 && day_of_month < 0xFD)
                return false;
            if (day_of_week == 0 || day_of_week > 7 && day_of_week < 0xFF)
                return false;
            return true;
        }
    }

    /// <summary>
    /// time of DLMS/COSEM 
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1
    )]
    [System.Serializable]
    public struct COSEM_Time
    {
        /// <summary>
        /// hour
        /// </summary>
        public byte hour;

        /// <summary>
        /// minute
        /// </summary>
        public byte minute;

        /// <summary>
        /// second
        /// </summary>
        public byte second;

        /// <summary>
        /// hundredths of a second
        /// </summary>
        public byte hundredths;

        /// <summary>
        /// Преобразует COSEM_Time в TimeSpan
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                int milliseconds;
                var days = 0;
                // A field of 0xFF counts as 0.
                var hours = hour != 0xFF ? hour : 0;
                var minutes = minute != 0xFF ? minute : 0;
                var seconds = second != 0xFF ? second : 0;
                if (hundredths == 0xFF)
                    milliseconds = 0;
                else
                    milliseconds = hundredths * 10;

                return new TimeSpan(days, hours, minutes, seconds, milliseconds);
            }

            set
            {
                hour = (byte)value.Hours;
                minute = (byte)value.Minutes;
                second = (byte)value.Seconds;
                // Milliseconds below 10 are dropped. For example, 457 ms is stored as 45.
                hundredths = (byte)(value.Milliseconds / 10);
            }
        }

        /// <summary>
        /// Проверяет COSEM_Time на непротиворечивость информации
        /// </summary>
        public bool IsCorrect()
        {
            // Each field must be in its normal range (hour 0-23, minute and second 0-59,
            // hundredths 0-99) or exactly 0xFF.
            if (hour > 23 && hour < 0xFF)
                return false;

            if (minute > 59 && minute < 0xFF)
                return false;

            if (second > 59 && second < 0xFF)
                return false;

            if (hundredths > 99 && hundredths < 0xFF)
                return false;
            return true;
        }
    }

    /// <summary>
    /// date_time of DLMS/COSEM
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1
    )]
    [System.Serializable]
    public struct COSEM_Date_Time
    {
        /// <summary>
        /// date
        /// </summary>
        public COSEM_Date date;

        /// <summary>
        /// Time
        /// </summary>
        public COSEM_Time time;

        /// <summary>
        /// part of deviation of client clock and local time
        /// </summary>
        public byte deviation_high;

        /// <summary>
        /// part of deviation of client clock and local time
        /// </summary>
        public byte deviation_low;


        /// <summary>
        /// client clock status
        /// </summary>
        public byte clock_status;

        /// <summary>
        /// Converts COSEM_Date_Time to DateTime
        /// </summary>
        /// <returns> Converted DateTime </returns>
        public DateTime DateTime
        {
            // Adds the time to the date. An unusable date contributes DateTime.MinValue plus the
            // time. Deviation and clock_status are ignored here.
            get { return date.Date.Add(time.Time); }

            set
            {
                // The setter fills date and time only, including day_of_week. Deviation and
                // clock_status keep their previous bytes.
                date.Date = value.Date;
                time.Time = value.TimeOfDay;
            }
        }

        /// <summary>
        /// Checks COSEM_Date_Time for contradictory content of date and time 
        /// </summary>
        /// <returns> true, если COSEM_Date_Time корректная структура, false иначе</returns>
        public bool IsCorrect()
        {
            if (!date.IsCorrect())
                return false;

            if (!time.IsCorrect())
                return false;

            // Deviation is a signed 16-bit value, high byte first. For example, 0xFF and 0xC4 give
            // -60.
            var dev = unchecked((short)((deviation_high << 8) + deviation_low));

            // The value 0x8000 is exempt from the range check. Every other value must lie within
            // -720..720.
            if (unchecked(dev != (short)0x8000))
            {
                if (dev < -720 || dev > 720)
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// cosem_attribute_descriptor of DLMS/COSEM 
    /// </summary>
    [System.Serializable]
    public struct Cosem_Attribute_Descriptor
    {
        /// <summary>
        /// 4 byte. class id
        /// </summary>
        public ushort ClassId;

        /// <summary>
        /// logicalName
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.ByValArray,
            SizeConst = 6
        )]
        public byte[] LogicalName;

        /// <summary>
        /// 1 byte. Attribute id
        /// </summary>
        public sbyte AttributeId;

        /// <summary>
        /// Компоратор двух описателей атрибутов
        /// </summary>
        /// <param name="obj">описатель атрибута</param>
        /// <returns>true - если равны, false - если не равны</returns>
        public override bool Equals(object obj)
        {
            // Any argument that is not a Cosem_Attribute_Descriptor throws ArgumentException, null
            // included, instead of returning false.
            if (!(obj is Cosem_Attribute_Descriptor))
                throw new ArgumentException("Type of obj isn't Cosem_Attribute_Descriptor", "obj");
            return this == (Cosem_Attribute_Descriptor)obj;
        }

        /// <summary>
        /// Хэшер дескриптора атрибута
        /// </summary>
        public override int GetHashCode()
        {
            // Example: LN {1,0,0,8,0,255}, ClassId 3, AttributeId 2 gives 0x010800FF ^ 0x0302 =
            // 0x010803FD. A negative AttributeId becomes 0xFFFF here and covers the ClassId bits.
            return unchecked(((LogicalName[0] ^ LogicalName[1] ^ LogicalName[2]) << 24 | LogicalName[3] << 16 | LogicalName[4] << 8 | LogicalName[5]) ^ ((ClassId << 8) | unchecked((ushort)AttributeId)));
        }

        /// <summary>
        /// перегрузка равенства для описателей
        /// </summary>
        /// <param name="o1">первый desc</param>
        /// <param name="o2">второй desc</param>
        /// <returns>да, если эквивалентны, нет иначе</returns>
        public static bool operator ==(Cosem_Attribute_Descriptor o1, Cosem_Attribute_Descriptor o2)
        {
            // Returns false whenever either LogicalName is null, even if every other field
            // matches. Only indexes 0-5 are compared.
            return o1.LogicalName != null && o2.LogicalName != null
                   && o1.LogicalName[3] == o2.LogicalName[3] &&
                   o1.LogicalName[2] == o2.LogicalName[2] &&
                   o1.LogicalName[4] == o2.LogicalName[4] &&
                   o1.LogicalName[1] == o2.LogicalName[1] &&
                   o1.LogicalName[0] == o2.LogicalName[0] &&
                   o1.LogicalName[5] == o2.LogicalName[5] &&
                   o1.ClassId == o2.ClassId && o1.AttributeId == o2.AttributeId;
        }

        /// <summary>
        /// Неравенство двух дескрипторов атрибутов
        /// </summary>
        /// <param name="o1">первый дескриптор атрибута</param>
        /// <param name="o2">второй дескриптор атрибута</param>
        /// <returns>true - если не равны, false - если равны</returns>
        public static bool operator !=(Cosem_Attribute_Descriptor o1, Cosem_Attribute_Descriptor o2)
        {
            return !(o1 == o2);
        }

        /// <summary>
        /// Конструктор дескриптора атрибута
        /// </summary>
        /// <param name="classId">Идентификатор класса</param>
        /// <param name="logicalName">Логическое имя</param>
        /// <param name="attributeId">Идентификатор атрибута</param>
        public Cosem_Attribute_Descriptor(
            ushort classId,
            byte[] logicalName,
            sbyte attributeId
            )
        {
            ClassId = classId;
            LogicalName = logicalName;
            AttributeId = attributeId;
        }

        /// <summary>
        /// Дескриптор атрибута в строковом представлении
        /// </summary>
        /// <returns>Строковое представление дескриптора атрибута</returns>
        public override string ToString()
        {
            // Indexes 0-5 directly, so LogicalName must be non-null and hold at least six bytes.
            return string.Format(
                "CAD ( Cl={0} LN=({1},{2},{3},{4},{5},{6}) Att={7} )",
                ClassId, LogicalName[0], LogicalName[1], LogicalName[2],
                LogicalName[3], LogicalName[4], LogicalName[5],
                AttributeId
                );
        }
    }

    /// <summary>
    /// cosem_attribute_descriptor_with_selection of DLMS/COSEM
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1
    )]
    [System.Serializable()]
    public struct Cosem_Attribute_Descriptor_With_Selection
    {
        /// <summary>
        /// 4 byte. class id
        /// </summary>
        public ushort ClassId;

        /// <summary>
        /// logicalName
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.ByValArray,
            SizeConst = 6
        )]
        public byte[] LogicalName;

        /// <summary>
        /// 1 byte. Attribute id
        /// </summary>
        public sbyte AttributeId;

        /// <summary>
        /// 1 byte. access selector (0 or 1)
        /// </summary>
        public byte Access_selector;

        /// <summary>
        /// pointer to Data
        /// </summary>
        public Data Access_parameters;

        /// <summary>
        /// Явное приведение типов
        /// </summary>
        /// <param name="cadws">Дескриптор атрибута с выбором</param>
        public static explicit operator Cosem_Attribute_Descriptor(Cosem_Attribute_Descriptor_With_Selection cadws)
        {
            // The access selector and parameters are dropped in the conversion. The LogicalName
            // array is passed on, not cloned.
            return new Cosem_Attribute_Descriptor(cadws.ClassId, cadws.LogicalName, cadws.AttributeId);
        }

        /// <summary>
        /// Конструктор дескриптора атрибута с выбором
        /// </summary>
        /// <param name="classId">Идентификатор класса</param>
        /// <param name="logicalName">Логическое имя</param>
        /// <param name="attributeId">Идентификатор атрибута</param>
        /// <param name="access_selector">Селектор доступа к атрибуту</param>
        /// <param name="access_parameters">Параметры доступа к атрибуту</param>
        public Cosem_Attribute_Descriptor_With_Selection(
            ushort classId,
            byte[] logicalName,
            sbyte attributeId,
            byte access_selector,
            Data access_parameters
            )
        {
            ClassId = classId;
            LogicalName = logicalName;
            AttributeId = attributeId;
            Access_selector = access_selector;
            Access_parameters = access_parameters;
        }

        /// <summary>
        /// Конструктор дескриптора атрибута с выбором (перегрузка)
        /// </summary>
        /// <param name="classId">Идентификатор класса</param>
        /// <param name="logicalName">Логическое имя</param>
        /// <param name="attributeId">Идентификатор атрибута</param>
        public Cosem_Attribute_Descriptor_With_Selection(
           ushort classId,
           byte[] logicalName,
           sbyte attributeId
           )
            : this(classId, logicalName, attributeId, 0, new Data())
        {
        }

        /// <summary>
        /// Конструктор дескриптора атрибута с выбором (перегрузка)
        /// </summary>
        /// <param name="cad">Дескриптор атрибута без выбора</param>
        public Cosem_Attribute_Descriptor_With_Selection(Cosem_Attribute_Descriptor cad)
            : this(cad.ClassId, cad.LogicalName, cad.AttributeId, 0, new Data())
        {
        }

        /// <summary>
        /// Дескриптор атрибута с выбором в строкованом представлении
        /// </summary>
        /// <returns>Строковое представление дескриптора атрибута с выбором</returns>
        public override string ToString()
        {
            // A null LogicalName is printed as NULL instead of being indexed.
            if (LogicalName == null)
            {
                return string.Format(
                                        "CADWS ( Cl={0} LN=(NULL) Att={1} Sel={2} Par={3})",
                                        ClassId, AttributeId, Access_selector, Access_parameters
                                    );
            }
            return string.Format(
                "CADWS ( Cl={0} LN=({1},{2},{3},{4},{5},{6}) Att={7} Sel={8} Par={9})",
                ClassId, LogicalName[0], LogicalName[1], LogicalName[2],
                LogicalName[3], LogicalName[4], LogicalName[5],
                AttributeId, Access_selector, Access_parameters
                );
        }
    }

    /// <summary>
    /// cosem_method_descriptor of DLMS/COSEM 
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1
    )]
    [System.Serializable]
    public struct Cosem_Method_Descriptor
    {
        /// <summary>
        /// 4 byte. class Id
        /// </summary>
        public ushort ClassId;

        /// <summary>
        /// logicalName
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.ByValArray,
            SizeConst = 6
        )]
        public byte[] LogicalName;

        /// <summary>
        /// 1 byte. Method id
        /// </summary>
        public sbyte MethodId;

        /// <summary>
        /// Конструктор дескриптора метода
        /// </summary>
        /// <param name="classId">Идентификатор класса</param>
        /// <param name="logicalName">Логичекое имя</param>
        /// <param name="methodId">Идентификатор метода</param>
        public Cosem_Method_Descriptor(
            ushort classId,
            byte[] logicalName,
            sbyte methodId
            )
        {
            ClassId = classId;
            LogicalName = logicalName;
            MethodId = methodId;
        }

        /// <summary>
        /// Дескриптор метода в строковом представлении
        /// </summary>
        /// <returns>Строковое представление дескриптора метода</returns>
        public override string ToString()
        {
            // Same null handling as the attribute descriptor with selection. Otherwise LogicalName
            // needs at least six bytes.
            if (LogicalName == null)
            {
                return string.Format(
                    "CMD ( Cl={0} LN=(NULL) Method={1})",
                    ClassId, MethodId
                    );
            }
           
            return string.Format(
                "CMD ( Cl={0} LN=({1},{2},{3},{4},{5},{6}) Method={7})",
                ClassId, LogicalName[0], LogicalName[1], LogicalName[2],
                LogicalName[3], LogicalName[4], LogicalName[5],
                MethodId
                );
        }
    }
}
