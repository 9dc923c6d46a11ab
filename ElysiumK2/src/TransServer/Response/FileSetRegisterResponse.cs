/*
 * Response listing file sets, each pairing its temporary id with an assigned id and embedded code.
 */
using System;

namespace Elysium.K2.TransServer.Response {
	public class FileSetRegisterResponse : TransServerResponse {
		public FileSet[] file_sets { get; set; }
		public class FileSet {
			public int temporary_file_set_id { get; set; }
			public int id { get; set; }
			public String embedded_code { get; set; }
		}
	}
}
