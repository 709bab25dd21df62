/*
 * Error body of an OAuth 2 reply, mapped from the "error" and "error_description" JSON fields.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Api.OAuth2
{
    [Serializable]
	public class OAuth2Error
	{
		[DataMember (Name = "error")]
		public string Code { get; set; }
		[DataMember (Name = "error_description")]
		public string Description { get; set; }

        public override string ToString() {
            return "Code: "+Code+", Description: "+Description;
        }
	}
	
}
