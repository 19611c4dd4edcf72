/*
 * Picks the watcher and connector implementations named in the configuration.
 */
using BriraRa.CaseLauncher.Connector;
using BriraRa.CaseLauncher.Interfaces;
using BriraRa.CaseLauncher.Watcher;

namespace BriraRa.CaseLauncher
{
    public static class WatcherConnectorFactory
    {
        public enum Watcher
        {
            NOWATCHER,
            FILE,
            HTTP1,
            HTTP2
        }

        public enum Viewer
        {
            NOVIEWER,
            DSS,
            CMPS
        }

        public static ICaseDataWatcher GetWatcher()
        {
            switch (ConfigManager.Watcher)
            {
                case Watcher.FILE:
                    return new FileWatcher();
                case Watcher.HTTP1:
                    return new Http1Watcher();
                case Watcher.HTTP2:
                    return new Http2Watcher();
            }
            // NOWATCHER, or any value not listed, yields null, so callers must check the result.
            // Errors thrown while building a watcher, such as a missing URL for Http1Watcher,
            // propagate to the caller.
            return null;
        }

        public static ISystemConnector GetConnector()
        {
            switch (ConfigManager.Viewer)
            {
                case Viewer.DSS:
                    return new DSSConnector();
                case Viewer.CMPS:
                    return new CMPSConnector();
            }
            // NOVIEWER likewise yields null.
            return null;
        }
    }
}
