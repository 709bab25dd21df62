/*
 * Turns the partner list JSON array into records. Each object's fields are read with a default (0
 * or null) when they are missing, and the mode string is mapped to a record mode.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.VirtualPartner
{
	public static class VirtualPartnerDataFactory
	{
		public static IReadOnlyList<VirtualPartnerData> ParseRouteRecords(IList<object> jsonArray)
		{
			return JsonConvertor.ParseList(jsonArray, ParseRecord);
		}

		private static VirtualPartnerData ParseRecord(IDictionary<string, object> json)
		{
			var result = new VirtualPartnerData
			{
				ActivityId = JsonConvertor.GetInt(json, "workoutid", 0),
				UserName = JsonConvertor.GetString(json, "username", null),
				UserGender = UserDataFactory.ParseGender(JsonConvertor.GetString(json, "usersex", null)),
				UserAvatarUrl = JsonConvertor.GetString(json, "useravatar", null),
				UserFtp = JsonConvertor.GetInt(json, "userftp", 0),
				Duration = System.TimeSpan.FromMilliseconds(JsonConvertor.GetInt(json, "duration", 0)),
				DeviceName = JsonConvertor.GetString(json, "devicename", null),
				AverageSpeed = JsonConvertor.GetFloat(json, "speedavg", 0f),
				RecordMode = RouteRecordModeExtension.ParseFromString(JsonConvertor.GetString(json, "mode", null)),
				FirebaseUid = JsonConvertor.GetString(json, "firebase_uid", null)
			};

			// Power per kg is average power divided by weight, so 250 W at 75 kg gives about 3.33.
			// A missing or zero weight gives 0 instead of infinity or NaN.
			var powerTotal = JsonConvertor.GetFloat(json, "poweravg", 0f);
			var userWeight = JsonConvertor.GetFloat(json, "userweight", 0f);
			result.AveragePowerPerKg = userWeight <= 0 ? 0 : powerTotal / userWeight;

			return result;
		}
	}
}
