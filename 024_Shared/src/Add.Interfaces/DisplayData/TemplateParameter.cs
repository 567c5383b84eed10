/*
 * Serializable record of one parameter in a display template. It is linked to its template by
 * TemplateId and holds a six-byte logical name, a display name and a parameter type.
 */
using System;
using Add.DisplayData;
using Add.Utilities;
using System.Xml.Serialization;
using Add.Database;

namespace Add.DisplayData
{
	/// <summary>
	/// Summary description for TemplateParameter.
	/// </summary>
	[Serializable]
	[SqlEx.Table("DD_TemplateParameter")]

	public class TemplateParameter
	{
		public int              TemplateId;

		/// <summary>
		/// Stored in a binary(6) column, so the array is expected to hold six bytes.
		/// </summary>
		[SqlEx.SqlType("binary(6)")]
		public byte[]           LogicalName;

		[SqlEx.SqlType("varchar(50)")]
		public string           DisplayName;

		public EParamType       ParamType;

		/// <summary>
		/// Excluded from the table mapping, so it exists only in memory.
		/// </summary>
		[SqlEx.SqlIgnore]
		public int              Checked;


		public TemplateParameter()
		{
		}

		public TemplateParameter(int template, string displayName, byte[] logicalName, EParamType paramType)
		{
			this.TemplateId   = template;
			this.DisplayName  = displayName;
			this.LogicalName  = logicalName;
			this.ParamType    = paramType;
		}

		public override string ToString()
		{
			return this.DisplayName;
		}
	}
}
