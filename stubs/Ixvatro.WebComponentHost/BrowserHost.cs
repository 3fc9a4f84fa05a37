// Stand-in for the browser host of Ixvatro.WebComponentHost (the product's embedded browser), written from its callers
// in 005 (WebComponentSyncManager, the documentation and bundle-settings view models, WebEditor). No page is rendered:
// the host records the scripts it is asked to run, raises LoadingStateChanged when a load completes, and hands page
// events (raised with RaiseJavascriptEvent) to the handlers registered for them.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.WebComponentHost.Server.Wrappers
{
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; private set; }
    }

    /// <summary>
    /// A browser showing one page of the web components.
    /// </summary>
    public interface IBrowserHost
    {
        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        void Load(string address);

        void ExecuteScriptAsync(string script);

        void ShowDevTools();

        /// <summary>
        /// Calls <paramref name="handler"/> with the data of each <paramref name="eventName"/> event that the page's
        /// <paramref name="objectName"/> raises.
        /// </summary>
        void AddJavascriptEventHandler(string objectName, string eventName, EventHandler<string> handler);
    }

    /// <summary>
    /// The browser host for WPF windows.
    /// </summary>
    public class WpfBrowserHost : IBrowserHost
    {
        private readonly Dictionary<string, List<EventHandler<string>>> _javascriptEventHandlers = new Dictionary<string, List<EventHandler<string>>>();

        // Held untyped and made on first use, so the host loads where the WPF presentation assemblies are absent (Mono).
        private object _browserControl;

        public WpfBrowserHost()
        {
            ExecutedScripts = new List<string>();
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        /// <summary>
        /// The element that shows the page.
        /// </summary>
        public FrameworkElement BrowserControl
        {
            get { return (FrameworkElement)(_browserControl ?? (_browserControl = new Border())); }
        }

        public string Address { get; private set; }

        /// <summary>
        /// The scripts run in the page so far, in order.
        /// </summary>
        public IList<string> ExecutedScripts { get; private set; }

        public bool IsDevToolsShown { get; private set; }

        /// <summary>
        /// Starts loading the address; the load completes at once (there is no page to fetch).
        /// </summary>
        public void Load(string address)
        {
            Address = address;
            OnLoadingStateChanged(true);
            OnLoadingStateChanged(false);
        }

        /// <summary>
        /// Reports that the current page finished loading, as the browser does after each (re)load.
        /// </summary>
        public void CompleteLoading()
        {
            OnLoadingStateChanged(false);
        }

        public void ExecuteScriptAsync(string script)
        {
            ExecutedScripts.Add(script);
        }

        public void ShowDevTools()
        {
            IsDevToolsShown = true;
        }

        public void AddJavascriptEventHandler(string objectName, string eventName, EventHandler<string> handler)
        {
            string key = objectName + "." + eventName;
            if (!_javascriptEventHandlers.TryGetValue(key, out List<EventHandler<string>> handlers))
            {
                handlers = new List<EventHandler<string>>();
                _javascriptEventHandlers[key] = handlers;
            }

            handlers.Add(handler);
        }

        /// <summary>
        /// The page's <paramref name="objectName"/> raises <paramref name="eventName"/> with <paramref name="data"/>.
        /// </summary>
        public void RaiseJavascriptEvent(string objectName, string eventName, string data)
        {
            if (_javascriptEventHandlers.TryGetValue(objectName + "." + eventName, out List<EventHandler<string>> handlers))
            {
                foreach (EventHandler<string> handler in handlers.ToArray())
                {
                    handler(this, data);
                }
            }
        }

        private void OnLoadingStateChanged(bool isLoading)
        {
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(isLoading));
        }
    }

    /// <summary>
    /// Passes the page's <c>objectName.eventName</c> events, with their data converted to <typeparamref name="T"/>, to a handler.
    /// </summary>
    public class JavascriptEventHandler<T>
    {
        public JavascriptEventHandler(IBrowserHost browserHost, string objectName, string eventName, EventHandler<T> handler)
        {
            browserHost.AddJavascriptEventHandler(objectName, eventName, (sender, data) => handler(sender, (T)Convert.ChangeType(data, typeof(T))));
        }
    }

    /// <summary>
    /// Passes the page's <c>objectName.eventName</c> events, with their JSON text, to a handler.
    /// </summary>
    public class JavascriptEventHandler2
    {
        public JavascriptEventHandler2(IBrowserHost browserHost, string objectName, string eventName, EventHandler<string> handler)
        {
            browserHost.AddJavascriptEventHandler(objectName, eventName, handler);
        }
    }

    /// <summary>
    /// Runs a script in the page each time a load of it completes.
    /// </summary>
    public class JavascriptPostInitializationCode
    {
        public JavascriptPostInitializationCode(IBrowserHost browserHost, string script)
        {
            browserHost.LoadingStateChanged += (sender, e) =>
            {
                if (!e.IsLoading)
                {
                    browserHost.ExecuteScriptAsync(script);
                }
            };
        }
    }
}

namespace Ixvatro.WebComponentHost.Wrappers.Server
{
    using Ixvatro.WebComponentHost.Server.Wrappers;

    /// <summary>
    /// A browser together with the page-event listeners registered on it.
    /// </summary>
    public class EventListenerHost
    {
        public EventListenerHost(IBrowserHost browser)
        {
            Browser = browser;
        }

        public IBrowserHost Browser { get; private set; }
    }

    public class BrowserHostFactory
    {
        private static readonly BrowserHostFactory _instance = new BrowserHostFactory();

        public static BrowserHostFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A new browser (a WpfBrowserHost) with its listener host.
        /// </summary>
        public EventListenerHost GetEventListenerHost()
        {
            return new EventListenerHost(new WpfBrowserHost());
        }
    }
}

namespace Ixvatro.WebComponentHost.Server.FileSystems
{
    using System.IO;

    /// <summary>
    /// Supplies page resources the host's file system does not hold itself, by resource name.
    /// </summary>
    public interface IBrowserHostFileSystemEnhancer
    {
        IEnumerable<string> SyntheticResourceNames { get; }

        /// <summary>
        /// The resource's content, or null when this enhancer does not supply it.
        /// </summary>
        Stream GetSyntheticResourceStream(string resourceName);
    }
}

namespace Ixvatro.WebComponentHost.Server
{
    using Ixvatro.WebComponentHost.Wrappers.Server;

    /// <summary>
    /// Connects a page's host events to the public methods of <typeparamref name="T"/> (stand-in: keeps the pair;
    /// the stand-in browser raises no host events).
    /// </summary>
    public class HostEventHandler<T>
    {
        public HostEventHandler(T target, EventListenerHost eventListenerHost)
        {
            Target = target;
            EventListenerHost = eventListenerHost;
        }

        public T Target { get; private set; }

        public EventListenerHost EventListenerHost { get; private set; }
    }
}
