using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ValriRen.Utilities.Applications
{
    /// <summary>
    /// enumerates the running processes
    /// </summary>
    public class EnumProcesses
    {
        /// <summary>
        /// Gets or sets the processes.
        /// </summary>
        /// <value>
        /// The processes.
        /// </value>
        public List<Process> Processes { get; set; }
        /// <summary>
        /// Gets or sets the process names.
        /// </summary>
        /// <value>
        /// The process names.
        /// </value>
        public List<string> ProcessNames { get; set; }

        /// <summary>
        /// Gets the processes.
        /// </summary>
        public void GetProcesses()
        {
            // This is a snapshot taken at call time. Later GetProcess calls reuse it until it is
            // empty.
            Processes = new List<Process>(Process.GetProcesses());
            ProcessNames = new List<string>();
            foreach (Process p in Processes)
            {
                // Names are kept per process, so duplicates remain when several processes share a
                // name.
                if (!string.IsNullOrEmpty(p.ProcessName))
                    ProcessNames.Add(p.ProcessName);
            }
        }

        /// <summary>
        /// Gets the process.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>processes whose name contains the given name</returns>
        public List<Process> GetProcess(string name)
        {
            // The snapshot is refreshed only when missing or empty, so a later lookup may see
            // processes that have since exited.
            if (Processes == null || Processes.Count == 0)
                GetProcesses();
            List<Process> l = new List<Process>();
            // A null, empty or whitespace name returns an empty list without scanning.
            if (!string.IsNullOrWhiteSpace(name))
            {
                foreach (Process p in Processes)
                {
                    // The match is a case-insensitive substring test, so "note" matches "notepad".
                    if (!string.IsNullOrEmpty(p.ProcessName) && p.ProcessName.ToLower().Contains(name.ToLower()))
                    {
                        l.Add(p);
                    }
                }
            }
            return l;
        }
        /// <summary>
        /// Gets the process.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="p">The p.</param>
        /// <returns>number of processes found</returns>
        public int GetProcess(string name, out List<Process> p)
        {

            // The return value is always the count of the list returned through p.
            p = GetProcess(name);

            return p.Count;

        }
    }
}
