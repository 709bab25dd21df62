/*
 * Describes one rider's profile and serializes it for the multiplayer protocol in a
 * version-dependent layout. The base fields come first, and each higher version only appends
 * fields, so Serialize and Deserialize must use the same version thresholds. To shorten the
 * payload, names are packed into one string, and known avatar URLs are replaced by short tokens
 * that are rebuilt from the rider Id. Two-letter country codes travel as ISO 3166 numeric codes
 * through static lookup caches. Equality and hashing cover every profile field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MPCommon.Messages
{
	public class RiderInfo : IMPNetSerializable, IEquatable<RiderInfo>
	{
		/// <summary>
		/// CareerLevelIndex holds this value when it is unset or when the peer's version predates
		/// the field.
		/// </summary>
		public const byte InvalidCareerLevelIndex = 0xff;

		/// <summary>
		/// Escaping '|' inside each name keeps NameDivider the only place where a '|' appears in
		/// the packed name.
		/// </summary>
		private const char SpecialCharacter = '|';
		private const char EscapeSequence = '^';
		private const string NameDivider = "#|";

		public int Id { get; set; }
		public string Username { get; set; }
		public string Firstname { get; set; }
		public string Lastname { get; set; }
		public string AvatarUrl { get; set; }
		public float Ftp { get; set; }
		public float Weight { get; set; }
		public bool IsRace { get; set; }
		public RiderGender Gender { get; set; }
		public MpRideMode RideMode { get; set; }
		public MPColor Color { get; set; }
		public MPColor ColorSkin { get; set; }
		public ushort JerseyId { get; set; }
		public ushort BikeId { get; set; }
		public string CountryCode { get; set; }
		public string Team { get; set; }
		public byte CareerLevelIndex { get; set; } = InvalidCareerLevelIndex;
		public RiderAvatarInfo AvatarInfo { get; set; } = new RiderAvatarInfo();

		/// <summary>
		/// The base fields are always written, and each version block appends after them, so a
		/// reader at a lower version reads only the prefix it knows. The order here must match
		/// Deserialize exactly.
		/// </summary>
		public void Serialize(LiteNetLib.Utils.NetDataWriter w, uint version)
		{
			w.Put(Id);
			w.Put(ConstructNameInternal(Username, Firstname, Lastname, version));
			w.Put(CompressAvatarUrl(AvatarUrl));
			w.Put(Ftp);
			w.Put(IsRace);
			w.Put((byte)Gender);
			Color.Serialize(w, version);

			if (version > 2)
			{
				w.Put(Weight);
				w.Put(JerseyId);
				ColorSkin.Serialize(w, version);
			}
			if (version > 3)
			{
				w.Put(CompressCountryCode(CountryCode));
				w.Put(Team);
			}
			if (version > 4)
			{
				w.Put(BikeId);
			}
			if (version > 7)
			{
				w.Put(CareerLevelIndex);
			}
			if (version > 8)
			{
				AvatarInfo.Serialize(w, version);
			}
			if (version > 9)
			{
				w.Put((byte)RideMode);
			}
		}

		/// <summary>
		/// Mirrors Serialize field for field. Id is read first because DecompressAvatarUrl builds
		/// token URLs from it.
		/// </summary>
		public void Deserialize(LiteNetLib.Utils.NetDataReader r, uint version)
		{
			Id = r.GetInt();

			var names = ExtractNames(r.GetString(2048), version);
			// Empty names from the wire become null.
			Username = string.IsNullOrEmpty(names.Item1) ? null : names.Item1;
			Firstname = string.IsNullOrEmpty(names.Item2) ? null : names.Item2;
			Lastname = string.IsNullOrEmpty(names.Item3) ? null : names.Item3;

			AvatarUrl = DecompressAvatarUrl(r.GetString(2048));
			Ftp = r.GetFloat();
			IsRace = r.GetBool();
			Gender = (RiderGender)r.GetByte();
			Color = new MPColor(r, version);

			if (version > 2)
			{
				Weight = r.GetFloat();
				JerseyId = r.GetUShort();
				ColorSkin = new MPColor(r, version);
			}
			else
			{
				// Peers at version 2 or below don't send these fields, so fixed defaults are
				// filled in instead.
				Weight = 75;
				JerseyId = 0;
				ColorSkin = new MPColor(242, 193, 124);
			}

			if (version > 3)
			{
				CountryCode = DecompressCountryCode(r.GetUShort());
				var team = r.GetString();
				Team = string.IsNullOrEmpty(team) ? null : team;
			}
			if (version > 4)
			{
				BikeId = r.GetUShort();
			}
			// Older versions get the invalid marker rather than keeping a previous value.
			CareerLevelIndex = version > 7 ? r.GetByte() : InvalidCareerLevelIndex;
			if (version > 8)
			{
				AvatarInfo.Deserialize(r, version);
			}
			if (version > 9)
			{
				RideMode = (MpRideMode)r.GetByte();
			}
		}

		/// <summary>
		/// Compares every field. Floats use Equals, so two NaN values count as equal.
		/// </summary>
		public bool Equals(RiderInfo other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return Id == other.Id
					&& Username == other.Username
					&& Firstname == other.Firstname
					&& Lastname == other.Lastname
					&& AvatarUrl == other.AvatarUrl
					&& Ftp.Equals(other.Ftp)
					&& Weight.Equals(other.Weight)
					&& IsRace == other.IsRace
					&& Gender == other.Gender
					&& Color.Equals(other.Color)
					&& ColorSkin.Equals(other.ColorSkin)
					&& JerseyId == other.JerseyId
					&& BikeId == other.BikeId
					&& CountryCode == other.CountryCode
					&& Team == other.Team
					&& CareerLevelIndex == other.CareerLevelIndex
					&& AvatarInfo.Equals(other.AvatarInfo)
					&& RideMode == other.RideMode;
		}
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			return obj is RiderInfo other && Equals(other);
		}
		/// <summary>
		/// Folds the same fields as Equals with multiply-by-397 and XOR. Null strings are skipped
		/// rather than hashed, and overflow wraps inside unchecked.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Id.GetHashCode();
				if (Username != null) hashCode = (hashCode * 397) ^ Username.GetHashCode();
				if (Firstname != null) hashCode = (hashCode * 397) ^ Firstname.GetHashCode();
				if (Lastname != null) hashCode = (hashCode * 397) ^ Lastname.GetHashCode();
				if (AvatarUrl != null) hashCode = (hashCode * 397) ^ AvatarUrl.GetHashCode();
				hashCode = (hashCode * 397) ^ Ftp.GetHashCode();
				hashCode = (hashCode * 397) ^ Weight.GetHashCode();
				hashCode = (hashCode * 397) ^ IsRace.GetHashCode();
				hashCode = (hashCode * 397) ^ Gender.GetHashCode();
				hashCode = (hashCode * 397) ^ Color.GetHashCode();
				hashCode = (hashCode * 397) ^ ColorSkin.GetHashCode();
				hashCode = (hashCode * 397) ^ JerseyId.GetHashCode();
				hashCode = (hashCode * 397) ^ BikeId.GetHashCode();
				if (CountryCode != null) hashCode = (hashCode * 397) ^ CountryCode.GetHashCode();
				if (Team != null) hashCode = (hashCode * 397) ^ Team.GetHashCode();
				hashCode = (hashCode * 397) ^ CareerLevelIndex.GetHashCode();
				hashCode = (hashCode * 397) ^ AvatarInfo.GetHashCode();
				hashCode = (hashCode * 397) ^ RideMode.GetHashCode();
				return hashCode;
			}
		}

		private static string EncodeSpecialCharacters(string str)
		{
			return str?.Replace(SpecialCharacter, EscapeSequence);
		}

		private static string DecodeSpecialCharacter(string str)
		{
			return str?.Replace(EscapeSequence, SpecialCharacter);
		}

		private static string EncodeToInternal(string firstname, string lastname)
		{
			return EncodeSpecialCharacters(firstname) + NameDivider + EncodeSpecialCharacters(lastname);
		}

		/// <summary>
		/// Before version 4 the whole string is the username. From version 4, a string that splits
		/// at NameDivider yields a first and last name plus a username built from them. Example:
		/// 'ann#|LEE' gives 'ann', 'LEE' and the username 'AnnLee'.
		/// </summary>
		private static Tuple<string, string, string> ExtractNames(string nameInternal, uint version)
		{
			var username = nameInternal;

			if (version < 4)
			{
				return new Tuple<string, string, string>(username, null, null);
			}

			// The limit of two splits only at the first divider, and unless exactly two parts come
			// back, the decoded string is treated as a plain username.
			var firstAndLast = nameInternal?.Split(new[] { NameDivider }, 2, StringSplitOptions.RemoveEmptyEntries);

			// firstname concatenated with lastname
			if (firstAndLast != null && firstAndLast.Length == 2)
			{
				var firstnameExtracted = DecodeSpecialCharacter(firstAndLast[0]);
				var lastnameExtracted = DecodeSpecialCharacter(firstAndLast[1]);

				username = FirstAndLastnameToUsername(firstnameExtracted, lastnameExtracted);
				return new Tuple<string, string, string>(username, firstnameExtracted, lastnameExtracted);
			}

			username = DecodeSpecialCharacter(nameInternal);
			return new Tuple<string, string, string>(username, null, null);
		}

		/// <summary>
		/// From version 4, when both names are present the result is the escaped 'first#|last';
		/// otherwise it is the username, or the one name present, escaped. Older versions get a
		/// plain title-cased join with no divider, e.g. 'ann' and 'LEE' become 'AnnLee'.
		/// </summary>
		private static string ConstructNameInternal(string username, string firstname, string lastname, uint version)
		{
			if (version > 3)
			{
				if (!string.IsNullOrEmpty(firstname) && !string.IsNullOrEmpty(lastname))
				{
					return EncodeToInternal(firstname, lastname);
				}

				if (string.IsNullOrEmpty(username))
					return EncodeSpecialCharacters(lastname ?? firstname); // If for some reason firstname or lastname are empty, use remaining one as an username or return null if both of them are empty

				return EncodeSpecialCharacters(username);
			}
			else
			{
				if (!string.IsNullOrEmpty(firstname) && !string.IsNullOrEmpty(lastname))
				{
					return FirstAndLastnameToUsername(firstname, lastname);
				}

				if (!string.IsNullOrEmpty(username))
					return username;

				return lastname ?? firstname; // If for some reason firstname or lastname are empty, use remaining one as an username or return null if both are empty
			}
		}
		/// <summary>
		/// The URL is swapped for token $1, $2 or $3 only when it exactly equals the URL
		/// DecompressAvatarUrl would build for this Id. The prefix check just skips that rebuild
		/// for other URLs. Unmatched URLs go out unchanged.
		/// </summary>
		private string CompressAvatarUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return url;
			}

			if (url.StartsWith("https://cdn.ridehub.example") && url == DecompressAvatarUrl("$1"))
			{
				return "$1";
			}

			if (url.StartsWith("https://storage.googleapis.com/cdn.ridehub.example")
				&& url == DecompressAvatarUrl("$2"))
			{
				return "$2";
			}

			if (url.StartsWith("https://cdndev.ridehub.example") && url == DecompressAvatarUrl("$3"))
			{
				return "$3";
			}

			return url;
		}

		/// <summary>
		/// Each token expands to a fixed per-host avatar path containing Id. Empty input becomes
		/// null, and any other string passes through.
		/// </summary>
		private string DecompressAvatarUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}

			return url switch
			{
				"$1" => $"https://cdn.ridehub.example/useravatar/{Id}/avatar_mobile.jpg",
				"$2" => $"https://storage.googleapis.com/cdn.ridehub.example/useravatar/{Id}/avatar_mobile.jpg",
				"$3" => $"https://cdndev.ridehub.example/useravatar/{Id}/avatar_mobile.jpg",
				_ => url
			};
		}

		/// <summary>
		/// These static caches are shared by all instances and filled lazily as codes are looked
		/// up. Failed lookups are not cached.
		/// </summary>
		private static readonly Dictionary<string, CountryIso3166> CountryLetterToNumericCache = new Dictionary<string, CountryIso3166>();
		private static readonly Dictionary<ushort, CountryIso3166> CountryNumericToLetterCache = new Dictionary<ushort, CountryIso3166>();

		/// <summary>
		/// Zero on the wire means there is no country or it is unknown.
		/// </summary>
		private const ushort InvalidCountryCodeNumeric = 0;

		/// <summary>
		/// The code is upper-cased before the cache lookup so that 'de' and 'DE' share one entry.
		/// Null and unknown codes become 0.
		/// </summary>
		private static ushort CompressCountryCode(string code)
		{
			if (code == null)
			{
				return InvalidCountryCodeNumeric;
			}

			code = code.ToUpper();

			if (CountryLetterToNumericCache.ContainsKey(code))
			{
				return CountryLetterToNumericCache[code].NumericCode;
			}

			var iso = CountryIso3166.Countries.FirstOrDefault(c => c.TwoLetterCode.Equals(code, StringComparison.InvariantCultureIgnoreCase));

			if (iso == null)
			{
				return InvalidCountryCodeNumeric;
			}

			CountryLetterToNumericCache[code] = iso;
			return CountryLetterToNumericCache[code].NumericCode;
		}

		/// <summary>
		/// The reverse lookup returns null for 0 and for numbers not in the country list.
		/// </summary>
		private static string DecompressCountryCode(ushort code)
		{
			if (code == InvalidCountryCodeNumeric)
			{
				return null;
			}

			if (CountryNumericToLetterCache.ContainsKey(code))
			{
				return CountryNumericToLetterCache[code].TwoLetterCode;
			}

			var iso = CountryIso3166.Countries.FirstOrDefault(c => c.NumericCode == code);

			if (iso == null)
			{
				return null;
			}

			CountryNumericToLetterCache[code] = iso;
			return CountryNumericToLetterCache[code].TwoLetterCode;
		}

		private static string FirstLetterUpperCase(string str)
		{
			// Lower-casing first makes ToTitleCase capitalize only each word's first letter, e.g.
			// 'mcDONALD' becomes 'Mcdonald'. It uses the current culture.
			return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
		}

		private static string FirstAndLastnameToUsername(string firstname, string lastname)
		{
			return FirstLetterUpperCase(firstname) + FirstLetterUpperCase(lastname);
		}
	}
}
