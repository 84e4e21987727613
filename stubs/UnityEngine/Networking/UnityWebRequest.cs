// Stand-in for the engine's web requests (UnityEngine.Networking UnityWebRequest and its handlers,
// WWW.EscapeURL): a request is really sent over HTTP, at once, when SendWebRequest is called.
using System;
using System.IO;
using System.Net;

namespace UnityEngine.Networking {
  public class UploadHandlerRaw {
    public UploadHandlerRaw(byte[] data) {
      this.data = data;
    }

    public byte[] data { get; }
  }

  public class DownloadHandlerBuffer {
    public byte[] data { get; internal set; }
  }

  public class UnityWebRequestAsyncOperation : AsyncOperation { }

  public class UnityWebRequest : IDisposable {
    public const string kHttpVerbPOST = "POST";

    private readonly WebHeaderCollection _headers = new WebHeaderCollection();

    public UnityWebRequest(string url) {
      this.url = url;
    }

    public string url { get; set; }
    public string method { get; set; } = "GET";
    public UploadHandlerRaw uploadHandler { get; set; }
    public DownloadHandlerBuffer downloadHandler { get; set; }
    public long responseCode { get; private set; }
    public string error { get; private set; }
    public bool isNetworkError { get; private set; }
    public bool isHttpError => responseCode >= 400;
    public float uploadProgress { get; private set; }

    /// <summary>Forty random letters and digits, for a multipart body.</summary>
    public static byte[] GenerateBoundary() {
      const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
      var random = new System.Random();
      var boundary = new byte[40];
      for (int i = 0; i < boundary.Length; i++) {
        boundary[i] = (byte)chars[random.Next(chars.Length)];
      }
      return boundary;
    }

    public void SetRequestHeader(string name, string value) {
      _headers[name] = value;
    }

    /// <summary>Sends the request and waits for the answer; the operation is done when it returns.</summary>
    public UnityWebRequestAsyncOperation SendWebRequest() {
      try {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method;
        foreach (string name in _headers.AllKeys) {
          if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
            request.ContentType = _headers[name];
          } else {
            request.Headers[name] = _headers[name];
          }
        }
        if (uploadHandler != null) {
          using (Stream body = request.GetRequestStream()) {
            body.Write(uploadHandler.data, 0, uploadHandler.data.Length);
          }
        }
        uploadProgress = 1;
        using (var response = (HttpWebResponse)request.GetResponse()) {
          Read(response);
        }
      } catch (WebException e) when (e.Response is HttpWebResponse response) {
        Read(response);
        error = "HTTP/1.1 " + responseCode + " " + response.StatusDescription;
      } catch (Exception e) {
        isNetworkError = true;
        error = e.Message;
      }
      var operation = new UnityWebRequestAsyncOperation();
      operation.Complete();
      return operation;
    }

    private void Read(HttpWebResponse response) {
      responseCode = (long)response.StatusCode;
      using (var data = new MemoryStream()) {
        response.GetResponseStream()?.CopyTo(data);
        if (downloadHandler != null) {
          downloadHandler.data = data.ToArray();
        }
      }
    }

    /// <summary>
    /// Does nothing in this stub, while Unity's Dispose frees the request's native resources.
    /// </summary>
    public void Dispose() { }
  }
}

namespace UnityEngine {
  public static class WWW {
    /// <summary>Form encoding: spaces become '+'.</summary>
    public static string EscapeURL(string s) {
      return WebUtility.UrlEncode(s);
    }
  }
}
