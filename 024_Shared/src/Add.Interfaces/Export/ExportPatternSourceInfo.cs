using System;

namespace Add.Export
{
	/// <summary>
	/// A source of a report pattern (IExportFormater.GetPatternSources).
	/// </summary>
	[Serializable]
	public struct ExportPatternSourceInfo
	{
	}
}
