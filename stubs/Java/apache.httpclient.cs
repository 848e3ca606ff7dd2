// Stand-in for Apache HttpClient (org.apache.http) as the WelraRex SDK's HttpUtil (com/) uses it: a POST with
// its headers, body, time-outs and proxy, sent through HttpWebRequest; TLS and pooling are .NET's own.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using javax.net.ssl;
using org.apache.http.client.config;
using org.apache.http.client.methods;

namespace org.apache.http
{
    public class HttpHost
    {
        public readonly string Host;
        public readonly int Port;

        public HttpHost(string host, int port)
        {
            Host = host;
            Port = port;
        }
    }

    /// <summary>A message body held in memory.</summary>
    public class HttpEntity
    {
        public byte[] Content;
        public string ContentType;
        public string ContentEncoding;
    }

    public class StatusLine
    {
        private readonly int statusCode;

        public StatusLine(int statusCode)
        {
            this.statusCode = statusCode;
        }

        public int getStatusCode()
        {
            return statusCode;
        }
    }
}

namespace org.apache.http.entity
{
    public class StringEntity : HttpEntity
    {
        public StringEntity(string text, string charset)
        {
            Content = Encoding.GetEncoding(charset).GetBytes(text);
            ContentType = "text/plain; charset=" + charset;
        }

        public void setContentEncoding(string encoding)
        {
            ContentEncoding = encoding;
        }

        public void setContentType(string contentType)
        {
            ContentType = contentType;
        }
    }
}

namespace org.apache.http.util
{
    public static class EntityUtils
    {
        public static string toString(HttpEntity entity, string charset)
        {
            // Decodes with the given charset alone, unlike HttpClient, which falls back to it only
            // when the entity's content type names no charset.
            return Encoding.GetEncoding(charset).GetString(entity.Content);
        }

        /// <summary>The body is already read into memory: nothing is left to release.</summary>
        public static void consume(HttpEntity entity)
        {
        }
    }
}

namespace org.apache.http.client.config
{
    public class RequestConfig
    {
        public HttpHost Proxy;
        /// <summary>
        /// Defaults of 100 s to connect and 300 s to read, unlike HttpClient, whose unset time-outs
        /// are -1 and leave the system default.
        /// </summary>
        public int ConnectTimeout = 100000, SocketTimeout = 300000;

        public static Builder custom()
        {
            return new Builder();
        }

        public class Builder
        {
            private readonly RequestConfig config = new RequestConfig();

            public Builder setProxy(HttpHost proxy)
            {
                config.Proxy = proxy;
                return this;
            }

            public Builder setConnectTimeout(int ms)
            {
                config.ConnectTimeout = ms;
                return this;
            }

            public Builder setSocketTimeout(int ms)
            {
                config.SocketTimeout = ms;
                return this;
            }

            /// <summary>Connections come from .NET's own pool: no separate wait to bound.</summary>
            public Builder setConnectionRequestTimeout(int ms)
            {
                return this;
            }

            /// <summary>.NET checks pooled connections itself.</summary>
            public Builder setStaleConnectionCheckEnabled(bool enabled)
            {
                return this;
            }

            public RequestConfig build()
            {
                return config;
            }
        }
    }
}

namespace org.apache.http.client.methods
{
    public class HttpPost
    {
        public readonly string Uri;
        public RequestConfig Config;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        public HttpEntity Entity;

        public HttpPost(string uri)
        {
            Uri = uri;
        }

        public void setConfig(RequestConfig config)
        {
            Config = config;
        }

        public void setHeader(string name, string value)
        {
            Headers[name] = value;
        }

        public void setEntity(HttpEntity entity)
        {
            Entity = entity;
        }
    }

    public class CloseableHttpResponse
    {
        private readonly StatusLine statusLine;
        private readonly HttpEntity entity;

        public CloseableHttpResponse(int statusCode, HttpEntity entity)
        {
            statusLine = new StatusLine(statusCode);
            this.entity = entity;
        }

        public StatusLine getStatusLine()
        {
            return statusLine;
        }

        public HttpEntity getEntity()
        {
            return entity;
        }
    }
}

namespace org.apache.http.ssl
{
    public static class SSLContexts
    {
        public static SSLContext createDefault()
        {
            return new SSLContext();
        }
    }
}

namespace org.apache.http.conn.ssl
{
    public class SSLConnectionSocketFactory
    {
        public SSLConnectionSocketFactory(SSLContext context, HostnameVerifier verifier)
        {
        }

        public static HostnameVerifier getDefaultHostnameVerifier()
        {
            return new HostnameVerifier();
        }
    }
}

namespace org.apache.http.impl.conn
{
    /// <summary>The pool is .NET's: its size sets the connection limit a host.</summary>
    public class PoolingHttpClientConnectionManager
    {
        private int maxTotal = 20;

        public void setMaxTotal(int max)
        {
            // The value is only stored: nothing here caps connections across all hosts, as
            // HttpClient's pool does.
            maxTotal = max;
        }

        public int getMaxTotal()
        {
            return maxTotal;
        }

        public void setDefaultMaxPerRoute(int max)
        {
            // Sets the limit for every host in the whole process, not for this manager alone as in
            // HttpClient.
            ServicePointManager.DefaultConnectionLimit = max;
        }
    }
}

namespace org.apache.http.impl.client
{
    using org.apache.http.conn.ssl;
    using org.apache.http.impl.conn;

    public static class HttpClients
    {
        public static HttpClientBuilder custom()
        {
            return new HttpClientBuilder();
        }
    }

    public class HttpClientBuilder
    {
        private RequestConfig defaultConfig;

        public HttpClientBuilder setSSLSocketFactory(SSLConnectionSocketFactory factory)
        {
            // The factory is ignored: TLS and host-name checks are HttpWebRequest's defaults,
            // whereas HttpClient uses this factory's context and verifier.
            return this;
        }

        public HttpClientBuilder setConnectionManager(PoolingHttpClientConnectionManager manager)
        {
            return this;
        }

        public HttpClientBuilder setDefaultRequestConfig(RequestConfig config)
        {
            defaultConfig = config;
            return this;
        }

        public HttpClientBuilder setConnectionManagerShared(bool shared)
        {
            return this;
        }

        public CloseableHttpClient build()
        {
            return new CloseableHttpClient(defaultConfig);
        }
    }

    public class CloseableHttpClient
    {
        private readonly RequestConfig defaultConfig;

        public CloseableHttpClient(RequestConfig defaultConfig)
        {
            this.defaultConfig = defaultConfig;
        }

        /// <summary>Sends the request; an answer of any status comes back, a failed connection is an IOException.</summary>
        public CloseableHttpResponse execute(HttpPost post)
        {
            RequestConfig config = post.Config ?? defaultConfig ?? new RequestConfig();
            var request = (HttpWebRequest)WebRequest.Create(post.Uri);
            request.Method = "POST";
            // HttpWebRequest's Timeout bounds the whole wait in GetRequestStream and GetResponse,
            // not just the connection as HttpClient's connect time-out does.
            request.Timeout = config.ConnectTimeout;
            request.ReadWriteTimeout = config.SocketTimeout;
            if (config.Proxy != null)
                request.Proxy = new WebProxy(config.Proxy.Host, config.Proxy.Port);
            foreach (var header in post.Headers)
                request.Headers[header.Key] = header.Value;
            HttpWebResponse response;
            try
            {
                if (post.Entity != null)
                {
                    request.ContentType = post.Entity.ContentType;
                    if (post.Entity.ContentEncoding != null)
                        request.Headers["Content-Encoding"] = post.Entity.ContentEncoding;
                    using (Stream body = request.GetRequestStream())
                        body.Write(post.Entity.Content, 0, post.Entity.Content.Length);
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            catch (WebException e)
            {
                throw new java.io.IOException(e.Message, e);
            }
            using (response)
            using (var content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                // The entity holds only the bytes: no content type or encoding is taken from the
                // answer, unlike HttpClient's response entity.
                return new CloseableHttpResponse((int)response.StatusCode, new HttpEntity { Content = content.ToArray() });
            }
        }

        public void close()
        {
        }
    }
}
