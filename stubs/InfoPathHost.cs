// A stand-in for the InfoPath host and its add-in contracts, not InfoPath: only what FormCode calls,
// plus the host's part of opening a form on a template and closing it.
using System;
using System.Collections.Generic;
using System.Xml;
using System.AddIn.Contract.Collections;

namespace System.AddIn.Contract.Collections
{
    // How the host hands the opened form to the form code.
    public interface IRemoteArgumentArrayContract
    {
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Contract
{
    public sealed class EntryPointAttribute : Attribute
    {
        public EntryPointAttribute(int index)
        {
        }
    }
}

namespace Microsoft.Office.InfoPath
{
    public delegate void LoadingEventHandler(object sender, LoadingEventArgs e);

    public class LoadingEventArgs : EventArgs
    {
        public IDictionary<string, string> InputParameters { get; internal set; }
    }

    public class FormEvents
    {
        public event LoadingEventHandler Loading;

        internal void RaiseLoading(object sender, IDictionary<string, string> inputParameters)
        {
            if (Loading != null)
            {
                Loading(sender, new LoadingEventArgs { InputParameters = inputParameters });
            }
        }
    }

    public class EventManager
    {
        public FormEvents FormEvents { get; } = new FormEvents();
    }

    public class Application
    {
    }

    // The opened form: its data, loaded from the template, and its one Application and EventManager.
    public class XmlForm : IRemoteArgumentArrayContract
    {
        internal readonly XmlDocument MainDataSource = new XmlDocument();
        internal readonly XmlNamespaceManager NamespaceManager;
        internal readonly Dictionary<string, object> HostObjects = new Dictionary<string, object>
        {
            ["Microsoft.Office.InfoPath.Application"] = new Application(),
            ["Microsoft.Office.InfoPath.EventManager"] = new EventManager(),
        };

        public XmlForm(string templatePath)
        {
            MainDataSource.Load(templatePath);
            NamespaceManager = new XmlNamespaceManager(MainDataSource.NameTable);
            foreach (XmlAttribute attribute in MainDataSource.DocumentElement.Attributes)
            {
                if (attribute.Prefix == "xmlns")
                {
                    NamespaceManager.AddNamespace(attribute.LocalName, attribute.Value);
                }
            }
        }
    }

    public abstract class XmlFormHostItem
    {
        private XmlForm form;

        protected XmlFormHostItem(IRemoteArgumentArrayContract initArgs)
        {
            form = (XmlForm)initArgs;
        }

        protected abstract string PrimaryCookie { get; }

        // Both are null once the form is closed and the host torn down.
        public XmlDocument MainDataSource => form?.MainDataSource;

        public XmlNamespaceManager NamespaceManager => form?.NamespaceManager;

        protected object GetHostObject(string typeName, string cookie)
        {
            return form.HostObjects[typeName];
        }

        protected virtual void OnStartup()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnShutdown()
        {
            form = null;
        }

        // The host's part: start the form code, then load the form with the launch parameters.
        public void Open(IDictionary<string, string> inputParameters)
        {
            OnStartup();
            FinishInitialization();
            ((EventManager)GetHostObject("Microsoft.Office.InfoPath.EventManager", "EventManager")).FormEvents.RaiseLoading(this, inputParameters);
        }

        public void Close()
        {
            OnShutdown();
        }
    }
}
