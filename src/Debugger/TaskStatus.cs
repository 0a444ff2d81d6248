using System;
using System.Runtime.InteropServices;

namespace IBM.Data.Tools.Debugger
{
    [ComVisible(false)]
    public class ResourceID
    {
        // Whether the string has been loaded from the resource files.
        // Only load the string the first time it is fetched.
        private bool m_loaded;
        // Resource ID.
        private string m_id;
        // Resource string.
        private string m_string;

        public ResourceID(string id)
        {
            m_loaded = false;
            m_id = id;
            m_string = null;
        }

  
        public string LoadString()
        {
            if (!m_loaded)
            {
                m_string = IBM.Data.Tools.Utilities.Common.CNLS.loadString(m_id);
                m_loaded = true;
            }

            return m_string;
        }

        public override string ToString()
        {
            return this.LoadString();
        }

        public static implicit operator string(ResourceID conv_type_in)
        {
            return conv_type_in.ToString();
        }

        internal string FormatString(params object[] p)
         {
            return string.Format(LoadString(), p);
         }
    }

    /// <summary>
    /// Status of a debugger task, with a localised description.
    /// </summary>
    public class TaskStatus
    {

        // Task is waiting to run.
        public static TaskStatus Pending = new TaskStatus(ResourceIDs.TaskStatusPending);
        // Task is currently in progress.
        public static TaskStatus Running = new TaskStatus(ResourceIDs.TaskStatusRunning);
        // Task completed.
        public static TaskStatus Completed = new TaskStatus(ResourceIDs.TaskStatusCompleted);
        // Task was Cancelled
        public static TaskStatus Cancelled = new TaskStatus(ResourceIDs.TaskStatusCancelled);

        // status description
        private ResourceID m_description;

        
        public  string description
        { 
            get 
            { 
                return m_description.ToString();
            }
        }

        // Convert this value to its description.
        
        public override string ToString()
        {
            return m_description.ToString();
        }

        private TaskStatus(ResourceID description)
        {
            m_description = description;
        }
    }
}
