/*
 * Sends JSON bodies by HTTPS POST and returns the response text, using one static pooled
 * connection manager shared by every call. Static state sets the timeout, pool size and an
 * optional proxy; setters change what later calls use. Before sending, each request gets one extra
 * header built from the JSON's "header" object: its name is the hex of requestTime, and its value
 * is the hex of AES-encrypted appId plus requestId, followed by the hex key. Failures are logged
 * and rethrown as WelrarexApiException with an error code.
 */
using com.alibaba.fastjson;
using com.welrarex.opensdk.exception;
using ikvm.@internal;
using io.soft.algorithm.api;
using io.soft.algorithm.util;
using IKVM.Runtime;
using java.io;
using java.lang;
using java.util;
using javax.net.ssl;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.conn.ssl;
using org.apache.http.entity;
using org.apache.http.impl.client;
using org.apache.http.impl.conn;
using org.apache.http.util;
using org.slf4j;

namespace com.welrarex.opensdk.util
{
	public class HttpUtil : java.lang.Object
	{
		private static Logger logger;

		/// <summary>
		/// Shared by every client built in doPostSSL; each is built with
		/// setConnectionManagerShared(true), so closing that client leaves the pool open.
		/// </summary>
		private static PoolingHttpClientConnectionManager connMgr;

		private static RequestConfig requestConfig;

		/// <summary>
		/// Milliseconds; used for the connect, socket and pool-wait timeouts alike.
		/// </summary>
		private static int MAX_TIMEOUT;

		private static int MAX_TOTAL;

		private static string proxyIp;

		private static string proxyPort;

		/// <summary>
		/// Set to true only by setProxy; no code here clears it.
		/// </summary>
		private static bool isProxy;

		/// <summary>
		/// The body is json.ToString(), and getAesData parses that same string. Returns null for
		/// any status other than 200 or when there is no entity.
		/// </summary>
		public static string doPostSSL(string apiUrl, object json)
		{
			HttpPost httpPost = new HttpPost(apiUrl);
			CloseableHttpResponse response = null;
			CloseableHttpClient httpClient;
			if (HttpUtil.getIsProxy())
			{
				HttpHost proxy = HttpUtil.setProxyHttpClient(HttpUtil.proxyIp, HttpUtil.proxyPort);
				// Built per call from the current MAX_TIMEOUT rather than the cached
				// requestConfig, so it has no stale-connection check.
				RequestConfig requestConfig = RequestConfig.custom().setProxy(proxy).setConnectTimeout(HttpUtil.MAX_TIMEOUT).setSocketTimeout(HttpUtil.MAX_TIMEOUT).setConnectionRequestTimeout(HttpUtil.MAX_TIMEOUT).build();
				httpClient = HttpClients.custom().setSSLSocketFactory(HttpUtil.createSSLConnSocketFactory()).setConnectionManager(HttpUtil.connMgr).setDefaultRequestConfig(requestConfig).setConnectionManagerShared(true).build();
				httpPost.setConfig(requestConfig);
			}
			else
			{
				httpClient = HttpClients.custom().setSSLSocketFactory(HttpUtil.createSSLConnSocketFactory()).setConnectionManager(HttpUtil.connMgr).setDefaultRequestConfig(HttpUtil.requestConfig).setConnectionManagerShared(true).build();
				httpPost.setConfig(HttpUtil.requestConfig);
			}
			try
			{
				StringEntity httpEntity = new StringEntity(json.ToString(), "UTF-8");
				httpEntity.setContentEncoding("UTF-8");
				httpEntity.setContentType("application/json");
				// Runs before execute, so a body without a readable header fails before any
				// network traffic.
				HashMap aesDataMap = HttpUtil.getAesData(json);
				httpPost.setHeader((string)aesDataMap.get("key"), (string)aesDataMap.get("value"));
				httpPost.setEntity(httpEntity);
				httpPost.setHeader("apiType", "sdk");
				httpPost.setHeader("sdkVersion", "1.1.8");
				response = httpClient.execute(httpPost);
				// The body is not read here, but the finally block still consumes it so the pooled
				// connection can be reused.
				if (response.getStatusLine().getStatusCode() != 200)
				{
					return null;
				}
				HttpEntity httpEntity2 = response.getEntity();
				if (httpEntity2 == null)
				{
					return null;
				}
				return EntityUtils.toString(httpEntity2, "utf-8");
			}
			catch (System.Exception ex)
			{
				Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
				// A null mapping means the error is not a Java exception, so it is rethrown
				// unchanged.
				if (exception == null)
				{
					throw;
				}
				HttpUtil.logger.error("errorCode:OP00012001; errorMsg:连接出错，请检查连接至该URL的网络环境 {},报错信息{}", apiUrl, exception);
				string errorCode = "OP00012001";
				string errorMsg = new StringBuilder().append("连接出错，请检查连接至该URL的网络环境:").append(apiUrl).append(",报错信息:").append(exception).toString();
				throw new WelrarexApiException(errorCode, errorMsg);
			}
			finally
			{
				try
				{
					if (response != null)
					{
						// Consuming the rest of the entity lets the connection go back to connMgr.
						// An IOException from this or from close is only printed, so it does not
						// replace the value being returned or the exception being thrown.
						EntityUtils.consume(response.getEntity());
					}
					httpClient.close();
				}
				catch (IOException ex2)
				{
					Throwable.instancehelper_printStackTrace(ex2);
				}
			}
		}

		public static bool getIsProxy()
		{
			return HttpUtil.isProxy;
		}

		public static HttpHost setProxyHttpClient(string proxyIp, string proxyPort)
		{
			// Integer.parseInt throws on a non-numeric port, including the default empty string.
			return new HttpHost(proxyIp, Integer.parseInt(proxyPort));
		}

		private static SSLConnectionSocketFactory createSSLConnSocketFactory()
		{
			try
			{
				SSLContext sslContext = org.apache.http.ssl.SSLContexts.createDefault();
				return new SSLConnectionSocketFactory(sslContext, SSLConnectionSocketFactory.getDefaultHostnameVerifier());
			}
			catch (System.Exception ex)
			{
				Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (exception == null)
				{
					throw;
				}
				HttpUtil.logger.error("errorCode:OP00012002;errorMsg:初始化SSL安全连接失败,报错信息:{}", exception);
				string errorCode = "OP00012002";
				string errorMsg = new StringBuilder().append("初始化SSL安全连接失败,报错信息:").append(exception).toString();
				throw new WelrarexApiException(errorCode, errorMsg);
			}
		}

		/// <summary>
		/// Expects json to be a JSON object with a "header" object. A missing header causes an
		/// exception that is reported as OP00011015.
		/// </summary>
		private static HashMap getAesData(object json)
		{
			try
			{
				JSONObject jsonObject = JSON.parseObject(String.valueOf(json));
				JSONObject jsonObject2 = (JSONObject)jsonObject.get("header");
				string appId = jsonObject2.getString("appId");
				string requestTime = jsonObject2.getString("requestTime");
				string requestId = jsonObject2.getString("requestId");
				// For example, requestTime "12" becomes bytes 0x31 0x32, which encode to "3132".
				string key = Hex.encode(String.instancehelper_getBytes(requestTime, "UTF-8"));
				string valueLO = new StringBuilder().append(appId).append(requestId).toString();
				// A new key object is made on every call, and its bytes travel in the header
				// value.
				SymmetricKey symmetricKey = SymmetricKey.newInstance(SymmetricAlg.AES, 128);
				int length = String.instancehelper_getBytes(valueLO, "UTF-8").Length;
				byte[] encryptKeyBytes;
				// A plaintext that is already whole 16-byte blocks is left unpadded: 32 bytes give
				// two blocks. Otherwise PKCS5 padding is used: 20 bytes pad to 32.
				if (length % 16 == 0)
				{
					encryptKeyBytes = symmetricKey.encryptECB(String.instancehelper_getBytes(valueLO, "UTF-8"), Padding.NoPadding);
				}
				else
				{
					encryptKeyBytes = symmetricKey.encryptECB(String.instancehelper_getBytes(valueLO, "UTF-8"), Padding.PKCS5Padding);
				}
				string encryptedKeyValue = Hex.encode(encryptKeyBytes);
				string aesKey = Hex.encode(symmetricKey.getValue());
				// The ciphertext hex comes first and the key hex last. For a 128-bit key, the key
				// is the final 32 hex characters.
				string value = new StringBuilder().append(encryptedKeyValue).append(aesKey).toString();
				HashMap hashMap = new HashMap();
				hashMap.put("key", key);
				hashMap.put("value", value);
				return hashMap;
			}
			catch (System.Exception ex)
			{
				Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (exception == null)
				{
					throw;
				}
				HttpUtil.logger.error("错误信息:{}", exception);
				string errorCode = "OP00011015";
				string errorMsg = "读取SDK报文格式异常，请检查调用编码";
				throw new WelrarexApiException(errorCode, errorMsg);
			}
		}

		/// <summary>
		/// Defaults are 60000 ms and 200 connections. The per-route limit equals the total, so a
		/// single host can use the whole pool.
		/// </summary>
		static HttpUtil()
		{
			HttpUtil.logger = LoggerFactory.getLogger(ClassLiteral<HttpUtil>.Value);
			HttpUtil.MAX_TIMEOUT = 60000;
			HttpUtil.MAX_TOTAL = 200;
			HttpUtil.proxyIp = "";
			HttpUtil.proxyPort = "";
			HttpUtil.isProxy = false;
			HttpUtil.connMgr = new PoolingHttpClientConnectionManager();
			HttpUtil.connMgr.setMaxTotal(HttpUtil.MAX_TOTAL);
			HttpUtil.connMgr.setDefaultMaxPerRoute(HttpUtil.connMgr.getMaxTotal());
			RequestConfig.Builder builder = RequestConfig.custom();
			builder.setConnectTimeout(HttpUtil.MAX_TIMEOUT);
			builder.setSocketTimeout(HttpUtil.MAX_TIMEOUT);
			builder.setConnectionRequestTimeout(HttpUtil.MAX_TIMEOUT);
			builder.setStaleConnectionCheckEnabled(true);
			HttpUtil.requestConfig = builder.build();
		}

		public HttpUtil()
		{
		}

		public static int getMAX_TIMEOUT()
		{
			return HttpUtil.MAX_TIMEOUT;
		}

		/// <summary>
		/// Only requestConfig is rebuilt; proxied calls read MAX_TIMEOUT directly, so they pick up
		/// the new value too.
		/// </summary>
		public static void setMAX_TIMEOUT(int mAX_TIMEOUT)
		{
			HttpUtil.MAX_TIMEOUT = mAX_TIMEOUT;
			HttpUtil.requestConfig = RequestConfig.custom().setConnectTimeout(mAX_TIMEOUT).setSocketTimeout(mAX_TIMEOUT).setConnectionRequestTimeout(mAX_TIMEOUT).setStaleConnectionCheckEnabled(true).build();
		}

		public static int getMAX_TOTAL()
		{
			return HttpUtil.MAX_TOTAL;
		}

		/// <summary>
		/// Changes the total and the per-route limit together, keeping them equal as the static
		/// constructor does.
		/// </summary>
		public static void setMAX_TOTAL(int mAX_TOTAL)
		{
			HttpUtil.MAX_TOTAL = mAX_TOTAL;
			HttpUtil.connMgr.setMaxTotal(mAX_TOTAL);
			HttpUtil.connMgr.setDefaultMaxPerRoute(mAX_TOTAL);
		}

		/// <summary>
		/// Nothing is checked here; a bad port fails only when the next doPostSSL parses it.
		/// </summary>
		public static void setProxy(string proxyIp, string proxyPort)
		{
			HttpUtil.proxyIp = proxyIp;
			HttpUtil.proxyPort = proxyPort;
			HttpUtil.isProxy = true;
		}
	}
}
