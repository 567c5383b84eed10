/*
 * Serializable display-template record with an identity key and a display name of up to 30
 * characters. The name is also what ToString returns, so lists show it.
 */
using System;
using Add.Database;
using System.Xml.Serialization;

namespace Add.DisplayData
{
	/// <summary>
	/// Szablon wyœwietlenia
	/// </summary>

	[Serializable]
	[SqlEx.Table("DD_Template")]
	public class Template
	{
		[SqlEx.Identity]	public int TemplateId;

		[SqlEx.SqlType("varchar(30)")]
		public string DisplayName;

		public Template()
		{
		}

		/// <summary>
		/// Uses 0 as the TemplateId for a template that has no assigned key yet.
		/// </summary>
		public Template(string displayName): this(0, displayName)
		{
		}

		public Template(int template, string displayName)
		{
			TemplateId   = template;
			DisplayName  = displayName;
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
