/*
 * Promise-based HTTP contract in which each call yields the response body as a string; headers are
 * optional and may be null.
 */
using System;
using System.Collections.Generic;

namespace VelteVio.Foundation.Async.Http
{
    public interface IHttpClient
    {
        Promise<String> Get(String url, IDictionary<String, String> headers = null);
        Promise<String> Post(String url, String data, IDictionary<String, String> headers = null);
    }
}
