/*
 * Describes the image to activate: its size, identification and signature. The arrays are kept as
 * passed, not copied. Equality compares the size and both arrays through
 * EqualsHelper.CompareArray. The hash combines the size with a hash of each array's contents, not
 * its reference. ToString prints each array as space-separated two-digit hex.
 */
using System;
using System.Text;
using Add.Utilities;
namespace Add.Transfering
{
    /// <summary>
    /// информация об образе, который будет активизирован
    /// </summary>
    public class image_to_activate_info
    {
        //размер образа
        private readonly uint _image_size;

        //идентификация образа
        private readonly byte[] _image_identification;

        //подпись образа
        private readonly byte[] _image_signature;

        /// <summary>
        /// Keeps references to the caller's arrays, so later changes to them alter this object's
        /// equality and hash.
        /// </summary>
        public image_to_activate_info(uint image_size, byte[] image_identification, byte[] image_signature)
        {
            _image_size = image_size;
            _image_identification = image_identification;
            _image_signature = image_signature;
        }

        public uint image_size
        {
            get { return _image_size; }
        }

        public byte[] image_identification
        {
            get { return _image_identification; }
        }

        public byte[] image_signature
        {
            get { return _image_signature; }
        }

        public override bool Equals(object obj)
        {
            // Null and objects of any other type compare unequal.
            if (obj == null || !(obj is image_to_activate_info))
            {
                return false;
            }
            image_to_activate_info item = (image_to_activate_info)obj;
            return item._image_size.Equals(this._image_size) && EqualsHelper.CompareArray(item.image_identification, this._image_identification) && EqualsHelper.CompareArray(item.image_signature, this._image_signature);
        }

        public override int GetHashCode()
        {
            // The three parts are combined by XOR, so two instances of equal size with the
            // identification and signature arrays swapped get the same hash.
            return _image_size.GetHashCode() ^ ArrayHash(_image_identification) ^ ArrayHash(_image_signature);
        }

        /// <summary>
        /// Null gives 0. Otherwise the hash starts at 17 and folds in each byte as hash*31+b,
        /// wrapping on overflow. For example, [1, 2] gives (17*31+1)*31+2 = 16370.
        /// </summary>
        private static int ArrayHash(byte[] array)
        {
            if (array == null)
            {
                return 0;
            }
            int hash = 17;
            foreach (byte b in array)
            {
                hash = unchecked(hash * 31 + b);
            }
            return hash;
        }

        /// <summary>
        /// преобразование данного класса к строке
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append('<').Append("image_to_activate_info").Append(':');
            builder.Append(" image_size = ").Append(_image_size);
            builder.Append(", image_identification = ").Append('[');
            bool flag = true;
            // The flag keeps the separator off the first byte, so bytes 0x0A and 0xFF print as [0A
            // FF].
            foreach (byte b in _image_identification)
            {
                if (flag)
                {
                    builder.Append(b.ToString("X2"));
                    flag = false;
                    continue;
                }
                builder.Append(' ').Append(b.ToString("X2"));
            }
            builder.Append(']');
            builder.Append(", image_signature = ").Append('[');
            flag = true;
            foreach (byte b in _image_signature)
            {
                if (flag)
                {
                    builder.Append(b.ToString("X2"));
                    flag = false;
                    continue;
                }
                builder.Append(' ').Append(b.ToString("X2"));
            }
            builder.Append(']');
            builder.Append('>');
            return builder.ToString();
        }
    }
}
