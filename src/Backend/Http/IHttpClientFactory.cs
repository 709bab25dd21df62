/*
 * Builds HttpClient instances, optionally with an extra DelegatingHandler in the pipeline, and
 * must itself be disposed by its owner.
 */
using System;
using System.Net.Http;

namespace Sydenor.Backend.Http
{
    public interface IHttpClientFactory : IDisposable
    {
        HttpClient Create(DelegatingHandler extraHandler = null);
        HttpClient CreateWithUA(DelegatingHandler extraHandler = null);
    }
}
