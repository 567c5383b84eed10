/// <summary>
/// Holds only public static string fields whose values name sections and subsections for key
/// lookups elsewhere. The empty constructor does nothing, and the class has no other behaviour.
/// </summary>
public class LangDecl
{
	public LangDecl()
	{
	}
	public static string LNG_SECTION_MAIN = "GroupUsers";
	public static string LNG_SUBSECTION_PARAMGROUPS = "ParamGroups";
	public static string LNG_SECTION_DEVREF = "DeviceReference";
	public static string LNG_SUBSECTION_PARAMS = "ParamNames";
	public static string LNG_SUBSECTION_UNITS = "Units";
	public static string LNG_SECTION_IMAGE_TRANSFER = "ImageTransfer";
	public static string LNG_SECTION_BINARY_EDIT = "OctedStringEditor";
}
