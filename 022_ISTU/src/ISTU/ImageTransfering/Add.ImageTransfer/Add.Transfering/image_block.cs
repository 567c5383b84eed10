namespace Add.Transfering
{
    /// <summary>
    /// Блок образа
    /// </summary>
    public class image_block
    {
        private readonly uint _image_block_number;

        /// <summary>
        /// Holds the array passed in, not a copy. The constructor accepts null.
        /// </summary>
        private readonly byte[] _image_block_value;

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="image_block_number">номер блока</param>
        /// <param name="image_block_value">значение блока</param>
        public image_block(uint image_block_number, byte[] image_block_value)
        {
            _image_block_number = image_block_number;
            _image_block_value = image_block_value;
        }

        /// <summary>
        /// номер блока
        /// </summary>
        public uint image_block_number
        {
            get { return _image_block_number; }
        }

        /// <summary>
        /// значение блока
        /// </summary>
        public byte[] image_block_value
        {
            get { return _image_block_value; }
        }
    }
}
