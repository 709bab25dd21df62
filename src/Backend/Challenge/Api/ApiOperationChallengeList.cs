/*
 * API call to "/challenges/list" that turns the JSON array reply into ChallengeData through
 * ChallengeDataFactory.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Challenge.Models.DataContainer;

namespace Sydenor.Backend.Challenge.Api
{
	/// <summary>
	/// ChallengeDataProvider uses this as the API source for its challenge cache.
	/// </summary>
	public class ApiOperationChallengeList : ApiOperation<List<ChallengeData>>
	{
		public ApiOperationChallengeList() : base(null, null)
		{
		}

		#region Overrided Properties & Methods

		protected override string Uri => "/challenges/list";


		protected override List<ChallengeData> ParseResultArray(IList<object> json)
		{
			return ChallengeDataFactory.ParseChallenges(json);
		}

		#endregion
	}
}
