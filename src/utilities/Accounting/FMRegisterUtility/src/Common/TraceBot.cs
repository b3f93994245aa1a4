/*
 * Trace listener that adds each message to a log file, indented by IndentSize times IndentLevel
 * spaces; Switcher sends all its output through one shared instance. The file is opened lazily
 * through an inner TextWriterTraceListener on the first write, and it is flushed after every
 * message. Any log left by an earlier run is deleted on construction.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.IO;

namespace FMRegisterUtility
{
  class TraceBot : System.Diagnostics.TraceListener
  {
    internal TraceBot()
    {
      // A relative name, so the log lands in the current working directory, which can differ from
      // the executable's folder used for the options file.
      MessageFileName = "FMRegisterUtility.log";

      try
      {
        if (File.Exists(MessageFileName))
        {
          FileInfo fileToDelete = new FileInfo(MessageFileName);
          fileToDelete.Delete();
        }
      }
      catch{}
    }

    internal bool TraceToWindow { get; set; }

    internal string MessageFileName { get; set; }

    internal bool TraceToFile
    {
      get { return m_TraceToFile; }
      set
      {
        if (m_TraceToFile == value)
          return;

        m_TraceToFile = value;

        // Turning file output off drops the inner listener; the next write after turning it on
        // again creates a new one.
        if (!m_TraceToFile)
          m_MessageFile = null;
      }
    }

    public override void Write(string msg)
    {
      msg = _IndentMessage(msg);

      if (TraceToFile)
      {
        if (m_MessageFile == null)
        {
          m_MessageFile = new TextWriterTraceListener(MessageFileName);
          Trace.WriteLine("Writing MessageLog to " + MessageFileName);
        }
        m_MessageFile.Write(msg);
        m_MessageFile.Flush();
      }
    }

    public override void WriteLine(string msg)
    {
      msg = _IndentMessage(msg);

      if (TraceToFile)
      {
        if (m_MessageFile == null)
        {
          m_MessageFile = new TextWriterTraceListener(MessageFileName);
          Trace.WriteLine("Writing MessageLog to " + MessageFileName);
        }
        m_MessageFile.WriteLine(msg);
        m_MessageFile.Flush();
      }
    }

    private string _IndentMessage(string msg)
    {
      if (IndentSize == 0 || IndentLevel == 0)
        return msg;

      // Example: IndentSize 4 with IndentLevel 2 adds 8 leading spaces.
      return string.Format(CultureInfo.CurrentCulture, "{0}{1}", new string(' ', IndentSize * IndentLevel), msg);
    }

    private static string UniqueTempFilename
    {
      get
      {
        string path = String.Empty;
        int index = 0;

        // Tries MessageLogFile_0.txt, then _1 and so on in the temp folder until a name is free.
        do
        {
          string pathBase = System.IO.Path.GetTempPath();
          path = String.Format(CultureInfo.InvariantCulture, @"{0}\MessageLogFile_{1}.txt", pathBase, index++);
        }
        while (System.IO.File.Exists(path));

        return path;
      }
    }

    private System.Diagnostics.TextWriterTraceListener m_MessageFile;
    private bool m_TraceToFile = true;
  }
}
