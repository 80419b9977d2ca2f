using System;
using System.IO;
using System.Text;

namespace eDownloadManager
{
    /// <summary>
    /// The protocol of a session: one file under the user's temp folder,
    /// written from the window's thread and from worker threads alike
    /// </summary>
    public class Logging
    {
        #region members

        /// <summary>
        /// kind of a protocol line
        /// </summary>
        public enum MessageType
        {
            Comment,
            Message,
            Warning,
            Error
        }

        /// <summary>
        /// level of a protocol line; a line is written if its level is at or below the DebugLevel
        /// </summary>
        public enum MessageLevel
        {
            Important,
            Normal,
            Advanced,
            Details,
            Verbose,
            Debug
        }

        private static readonly Logging s_Instance = new Logging();
        private readonly object m_oLock = new object();
        private readonly string m_sLogFileName = Path.Combine(Path.GetTempPath(), "eDownloadManager.log");

        #endregion // members

        #region properties

        /// <summary>
        /// the one protocol shared by the application
        /// </summary>
        public static Logging Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// the path of the protocol file
        /// </summary>
        public string LogFileName
        {
            get { return m_sLogFileName; }
        }

        /// <summary>
        /// the highest level written (settings)
        /// </summary>
        public int DebugLevel
        {
            get { return Properties.Settings.Default.DebugLevel; }
        }

        #endregion // properties

        #region public

        /// <summary>
        /// begins a new protocol file for this session
        /// </summary>
        public void StartSession()
        {
            lock (m_oLock)
            {
                File.WriteAllText(m_sLogFileName, String.Empty, Encoding.UTF8);
            }
            WriteLogging(String.Format("Session started: {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName()), MessageType.Comment, MessageLevel.Important);
            WriteLogging(OS.toString(), MessageType.Comment, MessageLevel.Details);
        }

        /// <summary>
        /// closes the protocol of this session
        /// </summary>
        public void EndSession()
        {
            WriteLogging("Session ended", MessageType.Comment, MessageLevel.Important);
        }

        /// <summary>
        /// writes a line to the protocol if its level is at or below the DebugLevel
        /// </summary>
        /// <param name="sText">text of the line</param>
        /// <param name="mtType">kind of the line</param>
        /// <param name="mlLevel">level of the line</param>
        public void WriteLogging(string sText, MessageType mtType, MessageLevel mlLevel)
        {
            if ((int)mlLevel > DebugLevel)
                return;

            lock (m_oLock)
            {
                File.AppendAllText(m_sLogFileName, String.Format("{0:yyyy-MM-dd HH:mm:ss} {1,-8} {2}\r\n", DateTime.Now, mtType, sText), Encoding.UTF8);
            }
        }

        #endregion // public
    }
}
