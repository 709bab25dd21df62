/*
 * POST call to "/challenges/register" that signs the user up for the challenge with the given id.
 */
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Challenge.Api
{
	public class ApiOperationChallengeRegister : ApiOperation
	{
		private int id;

		public ApiOperationChallengeRegister(int id) : base(null)
		{
			this.id = id;
		}

		#region Protected Properties & Methods

		protected override string Uri => "/challenges/register";

		protected override HttpMethod HttpMethod => HttpMethod.Post;

		/// <summary>
		/// The id is sent as the "challengeid" parameter in decimal text, so id 42 becomes "42".
		/// </summary>
		protected override void SetUpParameters(System.Collections.Generic.IDictionary<string, string> p)
		{
			p["challengeid"] = id.ToString();
		}

		#endregion
		
	}
}
