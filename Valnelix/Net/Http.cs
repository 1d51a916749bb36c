using System;
using System.Text;
using System.Net;
using System.Web;
using System.IO;

namespace Valnelix.Net
{
  public class Http
  {
    public static bool UseAutoProxy = false;
    public static bool UseProxy = false;
    public static IWebProxy _defaultProxy = null;
    public static Exception lastException;

    public static void Init()
    {
    }

    #region Network functions
    //---------------------------

    /// <summary>
    /// Setup a proxy for HTTP requests.
    /// </summary>
    /// <param name="host"></param>
    /// <param name="port"></param>
    /// <param name="user"></param>
    /// <param name="passwd"></param>
    /// <returns></returns>
    public static IWebProxy SetupProxy(string host, int port, string user, string passwd)
    {
      if (host == null)
      {
        _defaultProxy = null;
        return null;
      }

      WebProxy proxy = new WebProxy(host, port);
      proxy.BypassProxyOnLocal = true;
      proxy.Credentials = new NetworkCredential(user, passwd);
      UseProxy = true;
      _defaultProxy = proxy;

      return _defaultProxy;
    }

    //---------------------------

    /// <summary>
    /// Get IWebProxy object as defined with DefineProxy or from the system proxy settings.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    static IWebProxy GetProxy(string url)
    {
      try
      {
        UseProxy = true;
        if (_defaultProxy == null)
        {
          _defaultProxy = WebRequest.GetSystemWebProxy();
        }

        return _defaultProxy;
      }
      catch
      {
      }

      return null;
    }

    //---------------------------

    /// <summary>
    /// URL encode a string
    /// </summary>
    /// <param name="str">String to be coded.</param>
    /// <returns></returns>
    public static string UrlEncode(string str)
    {
      return HttpUtility.UrlEncode(str);
    }

    //---------------------------

    /// <summary>
    /// URL decode a string
    /// </summary>
    /// <param name="str">String to be decoded.</param>
    /// <returns></returns>
    public static string UrlDecode(string str)
    {
      return HttpUtility.UrlDecode(str);
    }

    //---------------------------

    /// <summary>
    /// Get a HTTP request. This request is a combination of several attempts:
    /// - By default, a the URL is requested via the system's proxy
    /// - If a system proxy is not defined or the proxy does not work, a second
    ///   attempt is preformed, this time directly via the NET as configured in NET (48:17.1) 
    /// </summary>
    /// <param name="requrl">URL</param>
    /// <returns>Text content of the reply</returns>
    public static string GetRequest(string requrl)
    {
      return GetRequest(requrl, false);
    }

    public static string DumpHeaders(WebHeaderCollection hdrs)
    {
      StringBuilder sb = new StringBuilder(hdrs.Count);

      foreach (string key in hdrs.Keys)
      {
        sb.AppendFormat("      {0}={1}\r\n", key, hdrs[key]);
      }

      return sb.ToString();
    }
    //---------------------------

    /// <summary>
    /// Get a HTTP request. This request is a combination of several attempts:
    /// - By default, a the URL is requested via the system's proxy
    /// - If a system proxy is not defined or the proxy does not work, a second
    ///   attempt is preformed, this time directly via the NET as configured in NET (48:17.1) 
    /// </summary>
    /// <param name="requrl">URL</param>
    /// <param name="skipproxy">true if GET request should not use the system proxy / NET settings</param>
    /// <returns>Text content of the reply</returns>
    public static string GetRequest(string requrl, bool skipproxy)
    {
      string content = null;
      lastException = null;
      HttpWebResponse res = null;

      try
      {
#if DEBUG 
        Console.WriteLine("URL: {0} ({1} proxy)", requrl, skipproxy ? "no" : "use");
#endif

        // V677: That uri builer routine was meant to fix mulitple problem with weather stations.
        // (system's don't comply with the URL standard). However, it does not work properly. Upon a re-direct
        // it raises an exception due to the invalid QUERY part. The alternative is to re-code all REST calls
        // to fully comply with the standard.. not gonna do that.
        UriBuilder uriBuilder = new UriBuilder(requrl);
        HttpWebRequest req = HttpWebRequest.Create(uriBuilder.Uri) as HttpWebRequest;
        req.Proxy = (Http.UseProxy && !skipproxy) ? GetProxy(requrl) : null;
        req.ContentType = "text/txt; charset=utf-8";
        req.Accept = "text/txt";
        req.Method = "GET";
        Encoding encoding = new UTF8Encoding();
        req.AllowAutoRedirect = true;
        res = req.GetResponse() as HttpWebResponse;
        content = new StreamReader(res.GetResponseStream()).ReadToEnd();

        // Redirects? Sometimes... had to add it. Not many weather stations
        // follow RFC.
        try
        {
          switch (res.StatusCode)
          {
            case HttpStatusCode.Moved: // 301: Resource changed, Redirect.
            case HttpStatusCode.Found: // 302: Need to repeat request. What the **** is this? Moved!
              // The RFC dictated that the request can change the request method upon redirection,
              // however, no browser implemented this outdated feature properly. Everybody gets a re-direct
              // now, some using method GET, some use the original methou.
              // FORUNRELY, POST requests can only be submitted by sending an HTMLFROM2, so 302s must not have an issue
              // with trying to re-submit a POST resulting in 404 Not Found
              string url = res.Headers[HttpResponseHeader.Location];
              req.Abort();
              res = null;

              return GetRequest(url);

            case HttpStatusCode.UseProxy:
            case HttpStatusCode.ProxyAuthenticationRequired:
              if (!skipproxy)
                goto default;

              req.Abort();
              return GetRequest(requrl, false);

            case HttpStatusCode.OK:
            case HttpStatusCode.SeeOther:
            case HttpStatusCode.NotModified:
            default:
              res.Close();
              res = null;
              break;
          }
        }
        catch (Exception ex)
        {
          lastException = ex;
        }
      } catch (WebException ex)
      {
        // Bloody 401 response.. below navigator level, nobody seeems to know how to
        // handle that. We better integrated it in the request process.
        if (!ex.Message.Contains("(401)") && Http.UseProxy )
        {
          if (!skipproxy)
          {
            return GetRequest(requrl, true);
          }
        }

        lastException = ex;
      }
      catch (Exception ex)
      {
        lastException = ex;
      }

      return content;
    }

    //---------------------------

    /// <summary>
    /// Send an XML request to a REST server. 
    /// </summary>
    /// <param name="requrl"></param>
    /// <param name="requestdata"></param>
    /// <returns></returns>
    public static string XMLRequest(string requrl, string requestdata)
    {
      return PostRequest(requrl, "text/xml", requestdata);
    }

    //---------------------------

    /// <summary>
    /// Send a POST request to a server.
    /// </summary>
    /// <param name="requrl"></param>
    /// <param name="contenttype"></param>
    /// <param name="requestdata"></param>
    /// <returns></returns>
    public static string PostRequest(string requrl, string contenttype, string requestdata)
    {
      return DoRequest(requrl, "POST", contenttype, requestdata, false);
    }

    //---------------------------

    public static string DoRequest(string requrl, string method, string contenttype, string requestdata, bool useproxy)
    {
      string content = "";

      if (requrl == null || requrl.Length == 0)
        return "";

      lastException = null;
      HttpWebResponse res = null;

      // Redirect is not valid for POST requests so we repeat the request after the right URL.
      try
      {
        bool isText = contenttype.Contains("text") || contenttype.Contains("urlencoded");

        // Create a request object and set the paramters
        UriBuilder uriBuilder = new UriBuilder(requrl);
        HttpWebRequest req = HttpWebRequest.Create(uriBuilder.Uri) as HttpWebRequest;
        req.Proxy = (Http.UseProxy || useproxy) ? GetProxy(requrl) : null;
        req.ContentType = isText ? string.Format("{0}; charset=utf-8", contenttype) : contenttype;
        req.Accept = contenttype;
        req.Method = method;

        // Encode the posting and set the length of the stream
        byte[] buffer = Valnelix.Util.PWBin.StrToByteArray(requestdata);
        req.ContentLength = buffer.Length;
        req.AllowWriteStreamBuffering = true;
        req.AllowAutoRedirect = true;

        // Get the stream object and write the post data
        Stream stream = req.GetRequestStream();
        stream.Write(buffer, 0, buffer.Length);
        stream.Flush();
        stream.Close();

        res = req.GetResponse() as HttpWebResponse;

        content = new StreamReader(res.GetResponseStream()).ReadToEnd();

        try
        {
          switch (res.StatusCode)
          {
            case HttpStatusCode.Moved: // 301: Resource changed, Redirect.
            case HttpStatusCode.Found: // 302: Need to repeat request. What the **** is this? Moved!
              // The RFC dictated that the request can change the request method upon redirection,
              // however, no browser implemented this outdated feature properly. Everybody gets a re-direct
              // now, some using method GET, some use the original methou.
              // FORUNRELY, POST requests can only be submitted by sending an HTMLFROM2, so 302s must not have an issue
              // with trying to re-submit a POST resulting in 404 Not Found
#if DEBUG
              Console.WriteLine("Re-direct '{0}' after DoRequest\n{1}", req.Address, DumpHeaders(res.Headers));
#endif
              string url = res.Headers[HttpResponseHeader.Location];
              return Valnelix.Net.Http.XMLRequest(url, requestdata);

            case HttpStatusCode.UseProxy:
            case HttpStatusCode.ProxyAuthenticationRequired:
              if (useproxy)
                goto default;

              return DoRequest(requrl, method, contenttype, requestdata, true);

            case HttpStatusCode.OK:
            case HttpStatusCode.SeeOther:
            case HttpStatusCode.NotModified:
            default:
              break;
          }
        }
        catch (Exception ex)
        {
          lastException = ex;
        }
        finally
        {
          res.Close();
        }
      } catch (WebException ex)
      {
        if (!Http.UseProxy)
          return DoRequest(requrl, method, contenttype, requestdata, true);

        lastException = ex;
      }
      catch (Exception ex)
      {
        lastException = ex;
      }

      return content;
    }

    #endregion
  }
}
