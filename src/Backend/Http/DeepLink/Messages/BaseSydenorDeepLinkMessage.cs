using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    /// <summary>
    /// The base deep link message responsible for parsing parameters 
    /// The scheme <see cref="SydenorUriScheme"/> is used as the only supported
    /// The scheme example would be: com.sydenor.
    /// </summary>
    public abstract class BaseSydenorDeepLinkMessage : IDeepLinkMessage
    {
        /// <summary>
        /// Uri scheme is first part of URI which mean that in in: somescheme://someother/uri/part, scheme is just: somescheme
        /// </summary>
        public const string SydenorUriScheme = "com.sydenor";

        private const string UuIdQueryParamName = "uuid";

        /// <summary>
        /// Gives uri host component which is a deep link action, so for deep link e.q.: "com.sydenor://buy-subscription" URI, 
        /// this property holds value of "buy-subscription" which is sort of action code.
        /// </summary>
        public string UriHost { get; }

        /// <summary>
        /// Gives uri scheme component which is part of typical Sydenor deep link, so for deep link e.q.: "com.sydenor://buy-subscription" URI, 
        /// this property holds value of <see cref="SydenorUriScheme"/>. Field is used as future development proof if they decide to change scheme to something else. 
        /// </summary>
        public string UriScheme { get; }

        /// <summary>
        ///     Gives possible UUID from the new version of SydenorWebView
        /// </summary>
        public string UuId { get; private set; }

        public Uri OriginalUri { get; }


        /// <summary>
        /// Derived types pass their fixed action code. The scheme and host are matched exactly and
        /// case-sensitively, so a mismatch throws before any parameter is parsed.
        /// </summary>
        protected BaseSydenorDeepLinkMessage(string requiredHost, Uri uri)
        {
            UriHost = requiredHost;
            UriScheme = SydenorUriScheme;

            OriginalUri = uri ?? throw new ArgumentNullException(nameof(uri));
            if (UriScheme != OriginalUri.Scheme)
            {
                throw new ArgumentException("Wrong Uri scheme");
            }

            if (UriHost != OriginalUri.Host)
            {
                throw new ArgumentException("Wrong Uri Host");
            }
        }

        /// <summary>
        /// Treats a null dictionary, a missing key and a blank value all as "not present", so
        /// callers need only one check.
        /// </summary>
        protected static bool TryGetParameter(Dictionary<string, string> parameters, string name, out string result)
        {
            if (parameters == null)
            {
                result = null;
                return false;
            }

            if (!parameters.TryGetValue(name, out var resultString))
            {
                result = null;
                return false;
            }

            if (string.IsNullOrWhiteSpace(resultString))
            {
                result = null;
                return false;
            }

            result = resultString;
            return true;
        }

        /// <summary>
        /// A value that int.TryParse rejects counts as missing, for example "12a" or a number
        /// larger than int.MaxValue.
        /// </summary>
        protected static bool TryGetParameterAsInt(Dictionary<string, string> parameters, string name, out int result)
        {
            return TryGetParameter(parameters, name, (s) =>
            {
                if (int.TryParse(s, out int v))
                {
                    return new ValueCreatorResult<int>(v);
                }

                return new ValueCreatorResult<int>();
            }, out result);
        }

        /// <summary>
        /// The creator decides success. A default ValueCreatorResult has ValueCreated false, which
        /// is how a parse failure is reported.
        /// </summary>
        private static bool TryGetParameter<T>(Dictionary<string, string> parameters, string name,
             Func<string,ValueCreatorResult<T> > creator, out T value) where T : struct
        {
            if (TryGetParameter(parameters, name, out string resultString))
            {
                var result = creator(resultString);

                value = result.Value;
                return result.ValueCreated;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Returns null when the URI has no '?' at all. Callers rely on TryGetParameter accepting a
        /// null dictionary.
        /// </summary>
        protected Dictionary<string, string> ParseParametersFromUri(Uri uri)
        {
            //Get GET args
            var stringUri = uri.PathAndQuery;
            int getArgumentStart = stringUri.IndexOf('?');
            if (getArgumentStart == -1)
            {
                return null;
            }

            string getArguments = stringUri.Substring(getArgumentStart + 1);
            return ParseParametersString(getArguments);
        }

        /// <summary>
        /// Re-parses the original URI on every call, which also refreshes UuId. A missing or
        /// non-integer value throws ArgumentException.
        /// </summary>
        protected int GetInt(string paramName)
        {
            if (!TryGetParameterAsInt(ParseParametersFromUri(OriginalUri), paramName, out int value))
            {
                throw new ArgumentException(
                    "Cannot process deeplink: '" + OriginalUri.Host + "'. Missing parameter: '" + paramName +
                    "' in the url: " + OriginalUri.OriginalString);
            }

            return value;
        }

        /// <summary>
        /// Splits on '&amp;' and on the first '=' of each pair, then URL-decodes keys and values as
        /// UTF-8. The method also sets UuId as a side effect.
        /// </summary>
        private Dictionary<string, string> ParseParametersString(string parametersString)
        {
            if (parametersString == null)
            {
                return null;
            }

            if (parametersString.Length == 0 || (parametersString.Length == 1 && parametersString[0] == '?'))
            {
                return null;
            }

            // Decode encoded URI query
            var encoding = System.Text.Encoding.UTF8;
            var result = new Dictionary<string, string>();

            int parametersCount = parametersString.Length;
            // A second leading '?' is skipped so that "??a=1" still yields the key "a".
            int q = (parametersString[0] == '?') ? 1 : 0;
            while (q < parametersCount)
            {
                // Find the key-value pair in the string
                int qValue = -1;
                int qNext = -1;

                // Only the first '=' separates key from value; later '=' characters stay inside
                // the value, so "a=b=c" gives a -> "b=c".
                for (int i = q; i < parametersCount; i++)
                {
                    if (qValue == -1 && parametersString[i] == '=')
                    {
                        qValue = i + 1;
                    }
                    else if (parametersString[i] == '&')
                    {
                        qNext = i;
                        break;
                    }
                }

                // Decode and add
                string key;
                string value = null;
                // A segment with no '=' becomes a key with a null value. That segment runs to the
                // next '&', so "x&a=1" yields the keys "x" and "a".
                if (qValue == -1)
                {
                    // Value not found --> use whole as key
                    int qEnd = (qNext == -1) ? parametersCount : qNext;
                    key = UnityWebRequest.UnEscapeURL(parametersString.Substring(q, qEnd - q), encoding);
                    // Moving past the '&' starts the next segment; past the end it ends the loop.
                    q = qEnd + 1;
                }
                else
                {
                    key = UnityWebRequest.UnEscapeURL(parametersString.Substring(q, qValue - q - 1), encoding);

                    if (qNext == -1)
                    {
                        value = UnityWebRequest.UnEscapeURL(parametersString.Substring(qValue, parametersCount - qValue),
                            encoding);
                        q = parametersCount + 1;
                    }
                    else
                    {
                        value = UnityWebRequest.UnEscapeURL(parametersString.Substring(qValue, qNext - qValue), encoding);
                        q = qNext + 1;
                    }
                }

                // Blank keys are dropped, for example from "&&" or "=v". A repeated key makes
                // Dictionary.Add throw ArgumentException.
                if (!string.IsNullOrWhiteSpace(key))
                {
                    result.Add(key, value);
                }
            }

            // uuid is only recorded when present, so UuId keeps any earlier value if a later parse
            // lacks it.
            if (result.TryGetValue(UuIdQueryParamName, out var parameter))
            {
                UuId = parameter;
            }

            return result;
        }

        private struct ValueCreatorResult<T> where T : struct
        {
            public bool ValueCreated { get; }
            public T Value { get; }

            public ValueCreatorResult(T value)
            {
                Value = value;
                ValueCreated = true;
            }
        }
    }
}
