namespace Add.Utilities.Serializers {
    /// <summary>
    /// Объект, который сам пишет и читает свои поля через BitWriter/BitReader.
    /// </summary>
    public interface IBitSerializable {
        void Write(BitWriter writer);
        void Read(BitReader reader);
    }
}
