/*
 * Wraps an IPlugin in EventArgs so it can be passed as the payload of an event handler.
 */
using System;

namespace SqlMiM.Common
{
    public class IPluginEventArgs : EventArgs
    {
        private IPlugin plugin;

        public IPluginEventArgs(IPlugin plugin)
        {
            Plugin = plugin;
        }

        public IPlugin Plugin
        {
            get { return plugin; }
            set { plugin = value; }
        }
    }
}
