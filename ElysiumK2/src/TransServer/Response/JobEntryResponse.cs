/*
 * Response listing entered jobs, each with a numeric id and unique alias.
 */
using System;

namespace Elysium.K2.TransServer.Response {
	public class JobEntryResponse : TransServerResponse {
		public Job[] jobs { get; set; }

		public class Job {
			public int id { get; set; }
			public String unique_alias { get; set; }
		}
	}
}
