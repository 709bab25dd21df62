/*
 * Converts decoded challenge JSON into ChallengeData for caching. Each challenge is read field by
 * field, its status text is mapped to ChallengeStatus and its "segments" object becomes a segment
 * list. ChallengeSegmentItem also uses the segment type constants.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Challenge.Models.DataContainer;
using PeldaRia.Utils;

namespace Sydenor.Backend.Challenge
{
	public static class ChallengeDataFactory
	{
		/// <summary>
		/// 1 marks a route segment and 6 a workout segment; ParseSegment accepts only these two
		/// ids.
		/// </summary>
		public const int ChallengeSegmentTypeRoute = 1;
		public const int ChallengeSegmentTypeWorkout = 6;

		#region Public Methods

		public static List<ChallengeData> ParseChallenges(IList<object> jsonArray)
		{
			return JsonConvertor.ParseList(jsonArray, ParseChallenge);
		}

		#endregion

		#region MyRegion

		static ChallengeData ParseChallenge(IDictionary<string, object> json)
		{
			// Some fields come from differently named keys: LogoUrl from "logo" and CareerPoints
			// from "experience_for_completion". Both dates are read as UTC.
			return new ChallengeData {
					Id = JsonConvertor.GetInt(json, "id"),
					IsCompleted = JsonConvertor.GetBool(json, "iscompleted"),
					IsSigned = JsonConvertor.GetBool(json, "issigned"),
					DateFrom = JsonConvertor.GetDateTimeUtc(json, "datefrom"),
					DateTo = JsonConvertor.GetDateTimeUtc(json, "dateto"),
					Title = JsonConvertor.GetString(json, "title"),
					LogoUrl = JsonConvertor.GetString(json, "logo"),
					Descshort = JsonConvertor.GetString(json, "descshort"),
					Status = ParseStatus(JsonConvertor.GetString(json, "status")),
					RacersCount = JsonConvertor.GetInt(json, "racerscount"),
					CareerPoints = JsonConvertor.GetInt(json, "experience_for_completion"),
					ChallengeSegments = ParseChallengeSegmentData(JsonConvertor.GetJsonObject(json, "segments"))
			};
		}

		/// <summary>
		/// Unknown or null status text falls back to Planned instead of failing.
		/// </summary>
		static ChallengeStatus ParseStatus(string strStatus)
		{
			switch (strStatus) {
				case "planned":
					return ChallengeStatus.Planned;
				case "actual":
					return ChallengeStatus.Actual;
				case "finished":
					return ChallengeStatus.Finished;
				default:
					return ChallengeStatus.Planned;
			}
		}

		/// <summary>
		/// The segments arrive as a JSON object, not an array. Its keys are ignored and its values
		/// are parsed, so {"a":{…},"b":{…}} gives two segments; a null or empty object gives an
		/// empty list.
		/// </summary>
		static List<ChallengeSegmentData> ParseChallengeSegmentData(IDictionary<string, object> segmentsJson)
		{
			var challenges = new List<ChallengeSegmentData>();

			if (segmentsJson.IsNullOrEmpty()) {
				return challenges;
			}

			challenges = JsonConvertor.ParseList(segmentsJson.Values.ToList(), ParseSegment);
			return challenges;
		}

		/// <summary>
		/// Returns the segment only for type 1 or 6, and null for any other type; both the route
		/// and the workout id are copied whatever the type.
		/// </summary>
		static ChallengeSegmentData ParseSegment(IDictionary<string, object> json)
		{
			var segTypeId = JsonConvertor.GetInt(json, "segmenttypeid");
			var result = new ChallengeSegmentData {
					SegmentTypeId = segTypeId,
					Finished = JsonConvertor.GetBool(json, "finished"),
					WorkoutId = JsonConvertor.GetInt(json, "intervalid"),
					RouteId = JsonConvertor.GetInt(json, "routeid")
			};

			switch (segTypeId) {
				case ChallengeSegmentTypeRoute:
					return result;

				case ChallengeSegmentTypeWorkout:
					return result;

				default:
					return null;
			}
		}

		#endregion
	}
}
