/*
 * Tracks a target process together with its parent and children, looking these up through WMI
 * queries on Win32_Process. Each constructor chooses the target and then resolves its parent.
 * Setting Current or Parent recomputes the other, so the two stay paired. When a lookup has to
 * fall back, a timestamped message is kept in LastError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace eDownloadManager
{
    class ProcessEx : Process
    {
        private Process m_currentProcess = null;
        private Process m_parentProcess = null;

        /// <summary>
        /// Resets the parent to null before querying, so a missing WMI row or a parent that has
        /// already exited leaves Parent null rather than stale. GetProcessById throws
        /// ArgumentException when no running process has that id.
        /// </summary>
        private void GetParentProcess()
        {
            string queryStr = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", m_currentProcess.Id);
            ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", queryStr);
            ManagementObjectCollection resultMocs = mos.Get();

            m_parentProcess = null;
            var moEnumerator = resultMocs.GetEnumerator();
            if (!moEnumerator.MoveNext())
                return;
            ManagementBaseObject currentMbo = moEnumerator.Current;
            // WMI returns uint32 properties boxed as UInt32, so the value must be unboxed to that
            // type before the int cast.
            UInt32 parentProcessId = (UInt32)currentMbo["ParentProcessId"];
            try
            {
                m_parentProcess = Process.GetProcessById((int)parentProcessId);
            }
            catch (ArgumentException)
            {
                // the parent process has exited
            }
        }

        private string m_lastError = String.Empty;

        private static List<Process> GetChildProcesses(UInt32 parentProcessId)
        {
            List<Process> list = new List<Process>();
            // Matches every process whose recorded parent id equals the given id. The list is
            // rebuilt on each call and is empty when none match.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ParentProcessId=" + parentProcessId);
            ManagementObjectCollection resultCollection = searcher.Get();
            if (resultCollection.Count > 0)
            {
                foreach (ManagementBaseObject result in resultCollection)
                {
                    UInt32 processId = (UInt32)result["ProcessId"];
                    list.Add(GetProcessById((int)processId));
                }
            }
            return list;
        }
        public ProcessEx() :base()
        {
            m_currentProcess = Process.GetCurrentProcess();
            GetParentProcess();
        }
        public ProcessEx(Process process)
        {
            m_currentProcess = process;
            GetParentProcess();
        }
        public ProcessEx(int processId)
        {
            m_currentProcess = Process.GetProcessById(processId);
            GetParentProcess();
        }
        public ProcessEx(string processName)
        {
            // When several processes share the name, the first one returned becomes the target.
            Process[] currentProcessArr = GetProcessesByName(processName);
            if (currentProcessArr.Length > 0)
            {
                m_currentProcess = currentProcessArr[0];
            }
            else
            {
                m_currentProcess = GetCurrentProcess();
                m_lastError = string.Format("{0}: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "No process found! Fallback to current process.");
            }
            GetParentProcess();
        }
        public Process Current
        {
            get
            {
                return m_currentProcess;
            }
            set
            {
                m_currentProcess = value;
                GetParentProcess();
            }
        }
        public Process Parent
        {
            get
            {
                return m_parentProcess;
            }
            // The target becomes the first child of the given process, and Parent stays as given.
            // With no child, the given process itself becomes the target and its own parent is
            // looked up, so reading Parent then returns the given process's parent.
            set
            {
                m_parentProcess = value;
                List<Process> childs = GetChildProcesses((UInt32)m_parentProcess.Id);
                if (childs.Count > 0)
                {
                    m_currentProcess = childs[0];
                }
                else
                {
                    m_currentProcess = value;
                    GetParentProcess();
                    
                    m_lastError = string.Format("{0}: {1} {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "No process found! Fallback to process Id:", m_currentProcess.Id);
                }
            }
        }
        public List<Process> Childs
        {
            get
            {
                return GetChildProcesses((UInt32)m_currentProcess.Id);
            }
        }
        /// <summary>
        /// Empty until a fallback happens; each fallback overwrites the previous message.
        /// </summary>
        public string LastError
        {
            get
            {
                return m_lastError;
            }
        }
    }
}
