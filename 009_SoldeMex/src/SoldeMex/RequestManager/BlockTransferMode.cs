namespace SoldeMex.RequestManager
{
    /// <summary>
    /// Purpose of the ConformanBlockDataTransferMode:
    /// describes the mode of data transfer used by the client on the per application association basis.
    /// </summary>
    /// <remarks>
    /// If Block transfer with GET.request with list and/or set-request with list is supported, the corresponding confirmBlockDataTransfer flag should be set
    /// If Block transfer with Get.request with list and/or set-request with list is supported,
    /// this attribute describes the mode of block data transfer used by the client.
    /// 0 - default service specific block transfer
    /// 1 - default general block transfer
    /// 2 - force service specific block transfer
    /// 3 - force general block transfer
    /// </remarks>
    public enum BlockTransferMode
    {
        /// <summary>
        /// Default service specific block transfer (as in the case when block transfer is not proposed during association)
        /// </summary>
        DefaultServiceSpecificBlockTransfer = 0,
        /// <summary>
        /// Default general block transfer.
        /// </summary>
        DefaultGeneralBlockTransfer = 1,
        /// <summary>
        /// Force service specific block transfer.
        /// </summary>
        ForceServiceSpecificBlockTransfer = 2,
        /// <summary>
        /// Force general block transfer
        /// </summary>
        ForceGeneralBlockTransfer = 3
    }
}
