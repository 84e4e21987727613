/*
 * Buffers recent Unity log messages and builds a multipart/form-data POST request that carries
 * them with system details, the user's text, a savegame and an optional screenshot. Awake
 * subscribes to Application.logMessageReceivedThreaded, which can fire off the main thread, so the
 * shared log list is only touched under a lock. ReportBug writes the header text and each form
 * part through WriteField into one in-memory body, and WriteAttachmentFields adds the optional
 * parts. It then wraps the bytes in a UnityWebRequest and returns it unsent, so the caller must
 * start it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectAutomata
{
  public class BugReporter : MonoBehaviour
  {
    // HockeyApp API documentation: https://support.hockeyapp.net/kb/api/api-crashes
    private const string POST_URL = "https://rink.hockeyapp.net/api/2/apps/YOUR_APP_ID/crashes/upload";

    /// <summary>
    /// Max number of log entries being stored.
    /// </summary>
    public int logCapacity = 1000;

    /// <summary>
    /// Oldest entry sits at the front and newest at the back. The list is also the lock object
    /// shared by the logging callback and GetLog.
    /// </summary>
    private LinkedList<LogEntry> _logEntries = new LinkedList<LogEntry>();

    /// <summary>
    /// Create handlers for logging.
    /// </summary>
    private void Initialize()
    {
      Application.logMessageReceivedThreaded += OnLogMessageReceivedThreaded;
    }

    /// <summary>
    /// Stores log entries in a queue with a certain capacity.
    /// </summary>
    private void OnLogMessageReceivedThreaded(string logString, string stackTrace, LogType type)
    {
      // The callback can run on worker threads, so the eviction and the append happen under the
      // same lock that GetLog takes.
      lock (_logEntries)
      {
        // Once the count has passed logCapacity, each message evicts one entry before adding one,
        // so with the default 1000 the list settles at 1001 entries. Lowering logCapacity later
        // does not shrink the list, since each message removes at most one entry.
        if (_logEntries.Count > logCapacity)
        {
          _logEntries.RemoveFirst();
        }
        _logEntries.AddLast(new LogEntry(logString, stackTrace, type));
      }
    }

    /// <summary>
    /// Compile logging into string.
    /// </summary>
    /// <returns>Logging info</returns>
    private string GetLog()
    {
      var builder = new StringBuilder();
      // Holding the lock while enumerating stops a logging thread from changing the list mid-loop,
      // which would make the LinkedList enumerator throw.
      lock (_logEntries)
      {
        foreach (var entry in _logEntries)
        {
          // Each entry already ends in a line break, so AppendLine leaves a blank line between
          // entries.
          builder.AppendLine(entry.ToString());
        }
      }

      return builder.ToString();
    }

    /// <summary>
    /// Create a request to post bug report.
    /// </summary>
    public UnityWebRequest ReportBug(string error, string description, string user, string contact, byte[] savegame, Texture2D screenshot)
    {
      // Taken in UTC and written below as long date and time strings, which follow the current
      // culture.
      var now = DateTime.Now.ToUniversalTime();

      // Header with meta data
      var header = new StringBuilder();
      header.AppendLine("Package: AllaRel.RiseOfIndustry");
      header.AppendLine("Version: Default");
      header.AppendLine($"OS: {SystemInfo.operatingSystem} ({SystemInfo.operatingSystemFamily})");
      header.AppendLine($"Manufacturer: {SystemInfo.deviceModel}");
      header.AppendLine($"Model: {SystemInfo.deviceModel} ({SystemInfo.deviceType})");
      header.AppendLine($"Date: {now.ToLongDateString()} {now.ToLongTimeString()}");
      header.AppendLine($"CrashReporter Key: {SystemInfo.deviceUniqueIdentifier}");
      header.AppendLine();
      // BugReporterUI passes the form title as error. The description goes into this header and is
      // also sent as its own form part.
      header.AppendLine($"Error: {error}");
      header.AppendLine($"Version: {GameVersion.Get()}");
      header.AppendLine();
      header.AppendLine(description);

      // The same boundary is written as text in every part delimiter, in the closing delimiter and
      // in the Content-Type header, so it must not change between them.
      byte[] boundary = UnityWebRequest.GenerateBoundary();
      Encoding encoding = Encoding.UTF8;
      byte[] content;

      using (MemoryStream stream = new MemoryStream())
      {
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
          // Send initial bug report
          WriteField(writer, encoding, boundary, encoding.GetBytes(header.ToString()),
                     "log", "text/plain", "log.txt");
          WriteField(writer, encoding, boundary, encoding.GetBytes(description),
                         "description", "text/plain", "description.txt");
          WriteField(writer, encoding, boundary, encoding.GetBytes(user),
                         "userID", "text/plain");
          WriteField(writer, encoding, boundary, encoding.GetBytes(contact),
                         "contact", "text/plain");

          // Attach additional files
          WriteAttachmentFields(writer, encoding, boundary, savegame, screenshot);

          // Terminate body
          writer.Write(encoding.GetBytes("\r\n--" + encoding.GetString(boundary) + "--\r\n"));
        }
        // Disposing the BinaryWriter closes the MemoryStream, but ToArray still works on a closed
        // MemoryStream.
        content = stream.ToArray();
      }

      // The request is only configured here; the caller calls SendWebRequest and reads the
      // buffered response.
      var request = new UnityWebRequest(POST_URL);
      request.uploadHandler = new UploadHandlerRaw(content);
      request.downloadHandler = new DownloadHandlerBuffer();
      request.method = UnityWebRequest.kHttpVerbPOST;

      request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=" + encoding.GetString(boundary));

      return request;
    }

    /// <summary>
    /// Writes a form-data container.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="encoding"></param>
    /// <param name="boundary">Form element seperator</param>
    /// <param name="data">Raw data</param>
    /// <param name="fieldName">Form element name</param>
    /// <param name="mimeType">MIME content-type</param>
    /// <param name="filename">Filename for file attachments</param>
    private void WriteField(BinaryWriter writer, Encoding encoding, byte[] boundary, byte[] data, string fieldName, string mimeType, string filename = null)
    {
      // Each part is a CRLF, the delimiter line, the Content-Disposition line, the Content-Type
      // line and a blank line, followed by the raw bytes. No line break follows the bytes, because
      // the leading CRLF of the next delimiter ends them.
      StringBuilder formdata = new StringBuilder();

      formdata.Append("Content-Disposition: form-data; name=\"" + fieldName + "\"");
      // A null or empty filename leaves out the filename clause, so the part is sent as a plain
      // form value rather than a file.
      if (!string.IsNullOrEmpty(filename))
      {
        formdata.Append("; filename=\"" + filename + "\"");
      }
      formdata.Append("\r\n");

      writer.Write(encoding.GetBytes("\r\n--" + encoding.GetString(boundary) + "\r\n"));
      writer.Write(encoding.GetBytes(formdata.ToString()));
      writer.Write(encoding.GetBytes("Content-Type: " + mimeType + "\r\n\r\n"));
      writer.Write(data);
    }

    /// <summary>
    /// Writes a form-data entry for each attachment.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="encoding"></param>
    /// <param name="boundary">Form element seperator</param>
    /// <param name="savegame">Savegame</param>
    /// <param name="screenshot">Screenshot</param>
    private void WriteAttachmentFields(BinaryWriter writer, Encoding encoding, byte[] boundary, byte[] savegame, Texture2D screenshot)
    {
      // Attachment names are numbered only over the parts actually written. For example, with no
      // log entries but a savegame and a screenshot, the savegame becomes attachment0 and the
      // screenshot becomes attachment1.
      var fieldIndex = 0;
      // The player log part is skipped while nothing has been logged.
      if (_logEntries.Count > 0)
      {
        WriteField(writer, encoding, boundary,
                   encoding.GetBytes(GetLog()),
                   $"attachment{fieldIndex++}", "text/plain", "player-log.txt");
      }
      if (savegame != null)
      {
        WriteField(writer, encoding, boundary,
                   savegame,
                   $"attachment{fieldIndex++}", "application/octet-stream", "savegame.sav");
      }
      if (screenshot != null)
      {
        // As the last possible part, the screenshot uses fieldIndex without incrementing it.
        WriteField(writer, encoding, boundary,
                   screenshot.EncodeToJPG(),
                   $"attachment{fieldIndex}", "image/jpeg", "screenshot.jpg");
      }
    }

    private void Awake()
    {
      Initialize();
    }

    /// <summary>
    /// Holds one captured message. ToString gives the upper-cased log type, a colon and the
    /// message, then the stack trace on the next line; for example, a Warning starts with WARNING:.
    /// </summary>
    private struct LogEntry
    {
      public string logString;
      public string stackTrace;
      public LogType type;

      public LogEntry(string logString, string stackTrace, LogType type)
      {
        this.logString = logString;
        this.stackTrace = stackTrace;
        this.type = type;
      }

      public override string ToString()
      {
        return $"{type.ToString().ToUpper()}: {logString}\r\n{stackTrace}\r\n";
      }
    }
  }
}
