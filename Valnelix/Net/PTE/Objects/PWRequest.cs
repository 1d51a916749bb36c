/*
 * Gives scripts the HTTP request served by an HttpListener. Reading a member returns part of the
 * request, such as URL pieces, method, headers, cookies, query fields or form fields. sendcookie
 * and sendheader write to the response instead. Cookies, headers, query fields, the raw body and
 * the decoded form are each built on first use and cached in fields, so the body stream is read at
 * most once.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  public class PWRequest : PWStatic
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWRequest), "Request");

    HttpListenerContext _httpContext;
    PWArray _headers;
    PWArray _cookies;
    PWArray _get;
    PWArray _post;
    string _rawpost;

    public static new void Init()
    {
    }

    public PWRequest(HttpListenerContext ctx)
    {
      _httpContext = ctx;
      _cookies = null;
      _headers = null;
      _get = null;
      _post = null;
      _rawpost = null;
    }

    public override object Member(PteExpression expr, string name)
    {
      // Without a listener context, every member, unknown ones included, yields this text instead
      // of throwing.
      if (_httpContext == null)
        return "No HTTP contaxt";

      switch (name)
      {
        case "base":
          return _httpContext.Request.Url.GetLeftPart(UriPartial.Authority);

        case "cookies":
          if (_cookies == null)
          {
            _cookies = new PWArray(_httpContext.Request.Cookies.Count);
            foreach (Cookie c in _httpContext.Request.Cookies)
            {
              _cookies[c.Name] = new PWString(c.Value);
            }
          }
          return _cookies;

        case "get":
          if (_get == null)
            _get = new PWArray(_httpContext.Request.QueryString);
          return _get;

        case "rawpost":
          if (_rawpost == null)
            this.GetRawPost();
          return _rawpost;

        case "post":
          // Decoding reads the body through GetRawPost, so asking for "post" also fills "rawpost".
          if (_post == null)
            this.DecodePost();
          return _post;

        case "headers":
          if (_headers == null)
            _headers = new PWArray(_httpContext.Request.Headers);
          return _headers;

        case "method":
          return _httpContext.Request.HttpMethod;

        case "query":
          return _httpContext.Request.Url.Query;

        case "sendcookie":
          {
            PWArray expected = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));
            _httpContext.Response.AppendCookie(new Cookie(expected[0].ToString(), expected[1].ToString()));
            return true;
          }

        case "sendheader":
          {
            PWArray expected = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));
            _httpContext.Response.AddHeader(expected[0].ToString(), expected[1].ToString());
            return true;
          }

        case "session":
          return expr.Parser.SessionVars;

        case "sessionid":
          return expr.Parser.SessionId;

        case "type":
          return _httpContext.Request.HttpMethod;

        case "url":
          return _httpContext.Request.Url.GetLeftPart(UriPartial.Path);

        case "user":
          return _httpContext.User != null ? _httpContext.User.Identity.Name : "";

        default:
          return base.Member(expr, name);
      }
    }

    /// <summary>
    /// Splits a field name into base name and subscript: "opt['size']" gives "opt" and "size",
    /// while "tags[]" gives "tags" and an empty subscript.
    /// </summary>
    static Regex reArrayPost = new Regex(@"([^\[]*)\[['""]?([^'""\]]*)", RegexOptions.Compiled);

    bool GetRawPost()
    {
      if (_rawpost == null)
      {
        // This is set before any early return, so a missing, oversize or unreadable body leaves an
        // empty string and is never read again.
        _rawpost = "";
        HttpListenerRequest req = _httpContext.Request;
        if (!req.HasEntityBody)
          return false;

        Stream ist = req.InputStream;
        Encoding enc = req.ContentEncoding;

        // Max POST length is 64K byte newlines ;)
        if (req.ContentLength64 > 65536)
          return false;

        // The buffer is one char over the limit, so a body without a declared length that runs
        // past 65536 chars fills the extra slot and is dropped as too long.
        StreamReader reader = new StreamReader(ist, enc);
        char[] buf = new char[65537];
        int total = 0, n;
        while (total < buf.Length && (n = reader.Read(buf, total, buf.Length - total)) > 0)
          total += n;
        bool tooLong = total > 65536;
        if (!tooLong)
          _rawpost = new string(buf, 0, total);
        reader.Close();
        ist.Close();
        if (tooLong)
          return false;
      }
      return true;
    }

    bool DecodePost()
    {
      if (_post == null)
      {
        // When the body is unread or not form-encoded, "post" still yields this empty array.
        _post = new PWArray(10);
        if (this.GetRawPost())
        {
          string contenttype = _httpContext.Request.ContentType;
          string[] parts = (contenttype ?? "").Split(';');

          // Only the media type before any ";" counts, compared case-insensitively; any other type
          // returns false.
          switch (parts[0].Trim().ToLower())
          {
            case "application/x-www-form-urlencoded":
              string[] fields = _rawpost.Split('&');
              foreach (string field in fields)
              {
                // "a=b=c" stores "b" under "a", and a field without "=" stores null.
                string[] keyval = field.Split('=');
                string key = Http.UrlDecode(keyval[0]).Trim();

                if (key.Length == 0) // This happens if request was addded to URL
                  continue;

                string val = keyval.Length > 1 ? Http.UrlDecode(keyval[1]) : null;

                // A '[' at position 0 does not count. "tags[]=x&tags[]=y" appends both values to
                // one array, and "opt[size]=3" sets "size" inside "opt".
                if (key.IndexOf('[') > 0) // Arrays first!
                {
                  Match m = reArrayPost.Match(key);
                  if (m.Groups.Count == 3)
                  {
                    key = m.Groups[1].Value;
                    PWArray leaf = (PWArray)_post.Get(key);
                    if (leaf == null)
                    {
                      leaf = new PWArray(1);
                      _post.Set(key, leaf);
                    }
                    if (m.Groups[2].Value.Length == 0)
                      leaf.Add(val);
                    else
                      leaf.Set(m.Groups[2].Value, val);
                  }
                }
                else
                {
                  _post.Set(key, val);
                }
              }
              break;
            default:
              return false;
          }
        }
      }
      return true;
    }
  }
}
