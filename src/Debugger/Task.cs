using System;
using System.Runtime.CompilerServices;

namespace IBM.Data.Tools.Debugger
{
    public abstract class Task : ITask
    {
        private EventHandler m_started;
        private EventHandler m_completed;
        private EventHandler m_cancelled;
        
        // data shared with derived classes
        protected string                    m_description;
        protected TaskStatus                m_status = TaskStatus.Pending;
        
        #region properties
        public string description
        {
            get { return this.m_description; }
        }
        /**
         * @see ITask#start
         */
        public bool start()
        {
            // mark ourselves as running
            this.m_status = TaskStatus.Running;
            
            // signal that we are starting
            if( null != m_started ) {
                m_started( this, new EventArgs() );
            }
            
            // start the task in whatever way your derived class knows how to do that
            run();
            return true;
        }
        public TaskStatus status
        {
            get { return this.m_status; }
        }
        public event EventHandler started
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.m_started += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.m_started -= value;
            }
        }
        public event EventHandler completed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.m_completed += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.m_completed -= value;
            }
        }
        public event EventHandler cancelled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.m_cancelled += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.m_cancelled -= value;
            }
        }
        #endregion properties
        #region constructor
        /**
         * construct a task with the given description
         */
        public Task( string description )
        {
            this.m_description = description;
        }
        #endregion constructor
        #region methods
        /**
         * @see ITask#canCancel
         */
        public abstract bool canCancel();
        /**
         * @see ITask#cancel
         */
        public abstract bool cancel();
        /**
         * Send the StartEvent to our listeners
         */
        protected void OnStarted( object source, EventArgs args )
        {
            if( null != this.m_started ) {
                this.m_started( source, args );
            }
        }
        /**
         * Send the CompletedEvent to our listeners
         */
        protected void OnCompleted( object source, EventArgs args )
        {
            if( null != this.m_completed ) {
                this.m_completed( source, args );
            }
        }
        /**
         * Send the CancelledEvent to our listeners
         */
        protected void OnCancelled( object source, EventArgs args )
        {
            if( null != this.m_cancelled ) {
                this.m_cancelled( source, args );
            }
        }
        /**
         * start the task in way your derived class knows how to do
         */
        protected abstract void run();
        #endregion methods
    }
}
