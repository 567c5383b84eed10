using Add.Interfaces;
using Add.DevTypeRef;

namespace Add.MELTARIX
{
	public interface IPriorityManager : IUniqueService
	{
		/// <summary>
		/// Returns priority for the attribute (given by classId, obis and attId).
		/// </summary>
        byte? GetPriority(PduType pduType, string senderName, DevType devType, Cosem_Attribute_Descriptor_With_Selection[] attributeDescriptors, Cosem_Method_Descriptor[] methodDescriptors);

		/// <summary>
		/// Priorities are bytes, so values run from 0 to 255; each pmCatigory carries its own
		/// MinPriority and MaxPriority.
		/// </summary>
		void SetCategoryPriority( int categoryId, byte newPriority );

        pmCatigory[] GetCategories();
    }
}
