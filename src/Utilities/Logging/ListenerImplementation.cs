/*
 * Base class for named log listeners: the constructor checks the name and substitutes a
 * DefaultLayout when none is given. Subclasses read the protected Layout and implement closing,
 * event writing and message writing.
 */
using System;
using SelleVan.Utilities.Logging.Layout;

namespace SelleVan.Utilities.Logging
{
    public abstract class ListenerImplementation : IListener
    {
        private ILayout _layout;
        private string _name;

        public abstract void Close();

        public abstract void AddEvent(TraceEvent traceEvent);

        public abstract void AddMessage(string message);
        
        protected ListenerImplementation(string name, ILayout layout)
        {
            // Null and empty names are rejected, but a whitespace-only name passes.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException("Please specified the name of listener", "name");
            }

            if (layout == null)
            {
                // Replacing a null layout here means the Layout property never returns null.
                layout = new DefaultLayout();
            }

            _name = name;
            _layout = layout;
        }

        protected ILayout Layout
        {
            get
            {
                return _layout;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
    }
}
