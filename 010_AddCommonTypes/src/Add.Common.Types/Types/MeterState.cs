namespace DorlaNex.Common.Types
{
	/// <summary>
	/// Describes the state of the meter in the registration process.
	/// </summary>
    public enum MeterState : byte
	{
		/// <summary>
		/// Meter is ready for collecting.
		/// </summary>
        Ready = 0,

		/// <summary>
		/// Initial state.
		/// </summary>
        Unregistered,

		/// <summary>
		/// Load account and manufacturer were requested.
		/// </summary>
		IdentifiersQuerying,
        
		/// <summary>
		/// Load profile identifiers and scalers were requested.
		/// </summary>
		ProfilesConfigurationQuerying,
		
        /// <summary>
        /// Values are implicit, so CollectionDisabled is 4 and AssociationError is 7. Unknown is
        /// pinned at 8, so inserting a member before it would duplicate 8.
        /// </summary>
        CollectionDisabled,

		/// <summary>
		/// Addressing name was reset.
		/// </summary>
		AssociationClosed,

		/// <summary>
		/// Addressing name is provided.
		/// </summary>
		AssociationOpenning,

        /// <summary>
        /// Key change error
        /// </summary>
        AssociationError,

        Unknown = 8,
	}
}
