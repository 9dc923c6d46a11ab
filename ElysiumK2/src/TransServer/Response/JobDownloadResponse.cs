/*
 * Response saying whether a download is zipped, and the zip file name.
 */
using System;

namespace Elysium.K2.TransServer.Response {
	public class JobDownloadResponse : TransServerResponse {
		public Nullable<bool> zip_flg { get; set; }
		public String zip_file_name { get; set; }
	}
}
