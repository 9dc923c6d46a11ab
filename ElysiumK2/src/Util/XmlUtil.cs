/*
 * Validates XML streams against one of two shared schema sets, lenient or strict, filled
 * beforehand by AddSchema, and returns error messages instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Elysium.K2.Util {

	public class XmlUtil {
		private static readonly XmlSchemaSet LENIENT_SCHEMAS = new XmlSchemaSet();
		private static readonly XmlSchemaSet STRICT_SCHEMAS = new XmlSchemaSet();

		public static void AddSchema(String filePath, bool strict = false, String ns = "Elysium.K2") {
			(strict ? STRICT_SCHEMAS : LENIENT_SCHEMAS).Add(ns, filePath);
		}

		public static List<String> Validate(Stream stream, bool strict = false) {
			List<String> errors = new List<String>();
			XmlReaderSettings settings = new XmlReaderSettings() {
				ValidationType = ValidationType.Schema,
				Schemas = strict ? STRICT_SCHEMAS : LENIENT_SCHEMAS
			};
			// Collects schema errors and warnings rather than throwing, so reading continues past
			// them.
			settings.ValidationEventHandler += (sender, e) => errors.Add(e.Message);
			using (XmlReader reader = XmlReader.Create(stream, settings)) {
				try {
					while (reader.Read()) { }
				} catch (XmlException e) {
					errors.Add(e.Message);
				}
			}
			return errors;
		}
	}
}
