/*
 * Pairs an image identifier with the image size, with value equality over both.
 */
using Add.Utilities;
namespace Add.Transfering
{
    public class image_transfer_initiate
    {
        private readonly byte[] _image_identifier;
        private readonly uint _image_size;

        public image_transfer_initiate(byte[] image_identifier, uint image_size)
        {
            this._image_identifier = image_identifier;
            this._image_size = image_size;
        }

        public byte[] image_identifier
        {
            get
            {
                return this._image_identifier;
            }
        }

        public uint image_size
        {
            get
            {
                return this._image_size;
            }
        }

        public override bool Equals(object obj)
        {
            // Equal only when the other object is of this type, with the same size and identifier
            // contents as judged by EqualsHelper.CompareArray; null fails the type check.
            return obj is image_transfer_initiate && ((image_transfer_initiate)obj)._image_size.Equals(_image_size) && EqualsHelper.CompareArray<byte>(((image_transfer_initiate)obj)._image_identifier, _image_identifier);
        }

        public override int GetHashCode()
        {
            // Starts from the size's hash and folds in each identifier byte as hash*31+b, wrapping
            // silently inside unchecked. For example, size 0 with identifier [5] gives 0*31+5 = 5.
            unchecked
            {
                int hash = this._image_size.GetHashCode();
                foreach (byte b in this._image_identifier)
                {
                    hash = hash * 31 + b;
                }
                return hash;
            }
        }
    }
}
