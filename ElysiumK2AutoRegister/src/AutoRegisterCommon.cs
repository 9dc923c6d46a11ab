/*
 * Describes validation outcomes carrying property-tagged error messages, a choice of which command
 * files a schedule listing includes, and an XML-serializable set of component parameter value
 * kinds.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Elysium.K2.AutoRegister
{
	public class ValidationResult
	{
		/// <summary>
		/// Shared success result with an empty error list; each failure is built as a new instance
		/// by the message constructor.
		/// </summary>
		public static readonly ValidationResult Success = new ValidationResult() { _success = true, Errors = new List<ValidationError>(0) };

		public bool _success = false;
		public bool Succeeded { get { return _success; } }
		public List<ValidationError> Errors;

		/// <summary>
		/// Leaves _success false and Errors null, so callers must fill Errors themselves.
		/// </summary>
		public ValidationResult()
		{ }
		/// <summary>
		/// Builds a failed result holding exactly one error; Property stays null when no field is
		/// named.
		/// </summary>
		public ValidationResult(string message, string property = null)
		{
			_success = false;
			Errors = new List<ValidationError>() 
			{
				new ValidationError() { Message = message, Property = property }
			};
		}
	}

	public class ValidationError
	{
		public string Property;
		public string Message;
		public ValidationError()
		{ }
	}

	/// <summary>
	/// OnlyParsable is 0, so an unassigned value of this enum lists only parsable files.
	/// </summary>
	public enum ScheduleListingCondition
	{
		/// <summary>
		/// Includes all command files (valid or invalid).
		/// </summary>
		IncludingInvalid = 1,
		/// <summary>
		/// Includes only the command files that can be parsed by the K2 DMS.
		/// </summary>
		OnlyParsable = 0
	}
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "Elysium.K2")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	public enum component_parameter_value_type
	{
		number,
		text,
		password,
		textarea,
		radiobutton,
		boolean,
		bitflag,
		file,
		user,
		combobox,
		pulldown,
		ftp_out,
		cifs_out,
		ftp_param,
		cifs_param,
		/// <summary>
		/// Item is written to and read from XML as "*" instead of by its member name.
		/// </summary>
		[System.Xml.Serialization.XmlEnumAttribute("*")]
		Item
	}
}
