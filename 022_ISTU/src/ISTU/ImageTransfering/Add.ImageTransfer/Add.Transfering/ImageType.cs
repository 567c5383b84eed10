namespace Add.Transfering
{
    /// <summary>
    /// Several names share a value. Converting a number back to a name may give any of the names
    /// for that value.
    /// </summary>
    public enum ImageType : int
    {
        Unsupported = 0,//!< неизвестный образ
        PLM = 1, //!< plm образ
        Host = 2,//!< образ хоста
        USB = 3, //!< образ usb
        GprsModem = 4,//!< образ модема

        Unknown = Unsupported,
        NotFound = Unsupported,
        Som = PLM,
        SOMVersion = PLM,
        Passport = Host,
        Usb = USB,
        USBVersion = USB,
        GPRSVersion = GprsModem
    }
}
