/*
 * Holds the settings and connection map of one debugging session. StartSession fills both,
 * EndSession clears both, and the properties read them in between. ClientID goes through the
 * settings object, so it needs a started session.
 */
using System;

using IBM.Data.Tools.db2vcxml;


namespace IBM.Data.Tools.Debugger.Unified
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DebuggingSession 
    {
      
        private DebuggingSettings m_settings = null;
        private ConnectionMap m_connectionMap = null;

        public DebuggingSession()
        {
        }       

        public DebuggingSettings Settings
        {
            get {return m_settings; }
        }
       
        public String ClientID
        {
            get { return m_settings.getClientID (); }
            set { m_settings.setClientID (value); }
            
        }

        public ConnectionMap ConnectionMap
        {
            get { return m_connectionMap; }
        }

        /// <summary>
        /// Creates a new, empty connection map, but unlike the overload below it does not call that
        /// map's StartSession.
        /// </summary>
        internal void StartSession (DebuggingSettings settings)
        {
            m_settings = settings;
            m_connectionMap = new ConnectionMap ();
        }

        internal void StartSession(DebuggingSettings settings, ConnectionMap connectionMap)
        {
            m_settings = settings;
            m_connectionMap = connectionMap;
            // A null map is kept as given, so ConnectionMap then returns null.
            if (m_connectionMap != null) 
            {
                m_connectionMap.StartSession();
            }
        }

        internal void EndSession()
        {
            m_settings = null;
            m_connectionMap = null;

        }
        
    }

}
