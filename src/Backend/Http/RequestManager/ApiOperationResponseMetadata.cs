/*
 * Optional response metadata: entity tag, last-modified time and content size, each may be null.
 */
using System;

namespace Sydenor.Backend.Http.RequestManager
{
	public class ApiOperationResponseMetadata
	{
		public string ETag { get; set; }
		public DateTimeOffset? LastModified { get; set; }
		public long? ContentSize { get; set; }
	}
}
