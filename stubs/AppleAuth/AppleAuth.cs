// Stand-in for the Sign in with Apple plug-in (AppleAuth): the native Apple sign-in is not on
// this host, so the platform reports itself unsupported and a login attempt ends in an error.
using System;
using System.Collections.Generic;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions
    {
        None = 0,
        IncludeFullName = 1,
        IncludeEmail = 2
    }

    public enum AuthorizationErrorCode
    {
        Unknown = 1000,
        Canceled = 1001
    }
}

namespace AppleAuth.Interfaces
{
    /// <summary>
    /// What a successful sign-in gives back.
    /// </summary>
    public interface ICredential
    {
    }

    /// <summary>
    /// An Apple ID credential, holding the tokens.
    /// </summary>
    public interface IAppleIDCredential : ICredential
    {
        byte[] IdentityToken { get; }

        byte[] AuthorizationCode { get; }
    }

    /// <summary>
    /// Why a sign-in failed.
    /// </summary>
    public interface IAppleError
    {
        int Code { get; }

        string LocalizedDescription { get; }
    }

    public interface IAppleAuthManager
    {
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);

        void Update();
    }
}

namespace AppleAuth.Native
{
    /// <summary>
    /// Reads the native plug-in's answers.
    /// </summary>
    public class PayloadDeserializer
    {
    }
}

namespace AppleAuth
{
    /// <summary>
    /// The options and nonce of one login.
    /// </summary>
    public struct AppleAuthLoginArgs
    {
        public AppleAuthLoginArgs(LoginOptions options, string nonce)
        {
        }
    }

    /// <summary>
    /// Runs Apple sign-in; callbacks are delivered from Update.
    /// </summary>
    public class AppleAuthManager : IAppleAuthManager
    {
        private readonly List<Action> pending = new List<Action>();

        public AppleAuthManager(PayloadDeserializer payloadDeserializer)
        {
        }

        /// <summary>
        /// The native Apple sign-in is not available on this host.
        /// </summary>
        public static bool IsCurrentPlatformSupported => false;

        /// <summary>
        /// Answers with an error at the next Update, since there is nothing to sign in with.
        /// </summary>
        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback)
        {
            lock (pending)
            {
                pending.Add(() => errorCallback(new AppleError((int)AuthorizationErrorCode.Unknown, "Sign in with Apple is not supported on this platform.")));
            }
        }

        public void Update()
        {
            Action[] due;
            lock (pending)
            {
                due = pending.ToArray();
                pending.Clear();
            }

            foreach (Action callback in due)
            {
                callback();
            }
        }

        private sealed class AppleError : IAppleError
        {
            public AppleError(int code, string localizedDescription)
            {
                Code = code;
                LocalizedDescription = localizedDescription;
            }

            public int Code { get; }

            public string LocalizedDescription { get; }
        }
    }
}
