/*
 * Checks program rules that rest on the JSON and messaging libraries and on JWT checks: OAuth2
 * errors written and parsed under their wire names, configured JSON parameters copied rather than
 * changed, signed tokens checked for expiry, issuer and tampering, and subscribers cut off once
 * disposed. The token tests build their input with SignedToken, which signs with the shared Key.
 * DecodeAndVerify therefore sees a correctly signed token unless a test alters it after signing.
 * The JSON tests call fastJSONConfigurer.Configure first, so the global JSON.Parameters are set
 * before anything is serialised or compared.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Caliburn.Micro;
using fastJSON;
using PeldaRia;
using Sydenor.Backend;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Jwt.Model;
using Xunit;

namespace Sydenor.Tests
{
    /// <summary>
    /// Rules of the program's own code that rest on the fastJSON and Caliburn.Micro stand-ins.
    /// </summary>
    public class LibsTests
    {
        /// <summary>
        /// Algorithm id written into each token header; DecodeAndVerify accepts it for tokens
        /// signed with HMAC-SHA256 by SignedToken.
        /// </summary>
        private const string Hs256AlgorithmId = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256";
        /// <summary>
        /// Used both to sign in SignedToken and to verify in the tests, so an unaltered token
        /// always passes the signature check.
        /// </summary>
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("test-signing-key");

        [Fact]
        public void OAuth2ErrorTravelsUnderItsWireNamesWithNullsLeftOut()
        {
            // Sets the global JSON parameters; both the serialising and the parsing below depend
            // on them, so this runs first.
            fastJSONConfigurer.Configure();

            // Description is left null and the expected output holds only the error member, so
            // null members are left out rather than written as null.
            var json = JSON.ToJSON(new OAuth2Error { Code = "invalid_grant" });
            var parsed = OAuth2ValidationHelper.TryToParseOAuth2Error("{\"error\":\"invalid_grant\",\"error_description\":\"PASSWORD_RESET_REQUIRED\"}");

            Assert.Equal("{\"error\":\"invalid_grant\"}", json);
            Assert.Equal("invalid_grant", parsed.Code);
            Assert.Equal("PASSWORD_RESET_REQUIRED", parsed.Description);
            // A body that is not JSON, such as an HTML gateway page, yields null instead of an
            // exception.
            Assert.Null(OAuth2ValidationHelper.TryToParseOAuth2Error("<html>Bad gateway</html>"));
        }

        [Fact]
        public void ChangedParametersAreACopyThatLeavesTheDefaultsAlone()
        {
            fastJSONConfigurer.Configure();

            // The lambda edits a copy. The asserts show that JSON.Parameters keeps
            // UseValuesOfEnums true, and that GetParameters without an action returns the global
            // instance itself.
            var changed = fastJSONConfigurer.GetParameters(p => p.UseValuesOfEnums = false);

            Assert.False(changed.UseValuesOfEnums);
            Assert.True(JSON.Parameters.UseValuesOfEnums);
            Assert.Same(JSON.Parameters, fastJSONConfigurer.GetParameters());
        }

        [Theory]
        [InlineData(3600, true)]
        [InlineData(-3600, false)]
        public void SignedTokenIsValidUntilItsExpiry(int expiresInSeconds, bool valid)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // nbf is a minute in the past so that only exp differs between the cases: +3600 puts
            // the expiry an hour ahead, -3600 an hour behind.
            var token = SignedToken("{\"exp\":" + (now + expiresInSeconds) + ",\"nbf\":" + (now - 60) + ",\"iss\":\"sydenor\"}");

            // The token's issuer is lower case and the expected one is capitalised, yet
            // IsValidIssuer is asserted true, so the comparison ignores case.
            var verified = new JwtTokenDataProvider().DecodeAndVerify(token, Key, new JwtTokenVerificationSetup { ExpectedIssuer = "Sydenor" });

            Assert.Equal(valid, verified.IsValidExpirationDate);
            Assert.True(verified.IsValidNotBeforeDate);
            Assert.True(verified.IsValidIssuer);
        }

        [Fact]
        public void TokenWithAlteredPayloadIsRejected()
        {
            // The token is signed correctly first; only its middle part is then swapped, leaving
            // header and signature as they were.
            var token = SignedToken("{\"exp\":1}");
            var parts = token.Split('.');
            var altered = parts[0] + "." + JwtHelper.Base64UrlEncode(Encoding.UTF8.GetBytes("{\"exp\":99999999999}")) + "." + parts[2];

            // The signature no longer matches the header and payload. Although the original exp
            // lies long in the past, the result is a thrown SecurityException, not a false expiry
            // flag.
            Assert.Throws<SecurityException>(() => new JwtTokenDataProvider().DecodeAndVerify(altered, Key, new JwtTokenVerificationSetup()));
        }

        [Fact]
        public void SubscriberGetsMessagesUntilDisposed()
        {
            var messenger = new EventAggregator();
            var subscriber = new CountingSubscriber(messenger);

            // Only the first message is handled; after Dispose nothing more is delivered, so the
            // count stays 1.
            messenger.PublishOnCurrentThread("first");
            subscriber.Dispose();
            messenger.PublishOnCurrentThread("second");

            Assert.Equal(1, subscriber.Received);
        }

        /// <summary>
        /// Builds a compact token: the Base64Url header and payload joined by a dot, then a
        /// Base64Url HMAC-SHA256 of that joined text as the third part.
        /// </summary>
        private static string SignedToken(string payloadJson)
        {
            var header = JwtHelper.Base64UrlEncode(Encoding.UTF8.GetBytes("{\"alg\":\"" + Hs256AlgorithmId + "\",\"typ\":\"JWT\"}"));
            var payload = JwtHelper.Base64UrlEncode(Encoding.UTF8.GetBytes(payloadJson));
            using (var hmac = new HMACSHA256(Key))
            {
                // The signature covers the encoded header and payload text, not the raw JSON, so
                // changing either encoded part invalidates it.
                var signature = hmac.ComputeHash(Encoding.UTF8.GetBytes(header + "." + payload));
                return header + "." + payload + "." + JwtHelper.Base64UrlEncode(signature);
            }
        }

        /// <summary>
        /// Counts the string messages delivered through the aggregator it hands to the base
        /// constructor; disposing it is what ends delivery in the test above.
        /// </summary>
        private class CountingSubscriber : EventAggregatorSubscriber, IHandle<string>
        {
            public CountingSubscriber(IEventAggregator messenger) : base(messenger, false)
            {
            }

            public int Received { get; private set; }

            public void Handle(string message)
            {
                Received++;
            }
        }
    }
}
