/*
 * Login methods: credential login or sign-up, or Facebook or Apple sign-in; CredentialsLogin is
 * the zero default.
 */
using System;
using Sydenor.Backend;
using Sydenor.UI.Dashboard;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.Utils;
using UnityEngine;
using Action = System.Action;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Sydenor.UI.Login
{
    public enum LoginType
    {
        CredentialsLogin,
        CredentialsSignUp,
        Facebook,
        Apple
    }
}
