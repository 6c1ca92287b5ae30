/*
 * Connects form code to the InfoPath host and fills the form's fields when it loads. OnStartup
 * fetches the host's Application and EventManager objects, then FinishInitialization calls
 * InternalStartup, which subscribes OnLoading to the form's Loading event, and raises Startup.
 * OnLoading copies the optional input parameters ID, Owner and PartNo into the main data source.
 * It also builds a part details link from the ID and gives the form a file name if it has none.
 */
using System;
using System.Xml.XPath;
using System.ComponentModel;
using System.Diagnostics;
using System.AddIn.Contract.Collections;
using Microsoft.Office.InfoPath;

namespace Change_Request
{
    [Microsoft.VisualStudio.Tools.Applications.Contract.EntryPointAttribute(0)]
    public sealed class FormCode : XmlFormHostItem
    {
        internal Microsoft.Office.InfoPath.Application Application;
        /// <summary>
        /// Stays null until OnStartup runs; InternalStartup dereferences it, so OnStartup must come
        /// before FinishInitialization.
        /// </summary>
        internal Microsoft.Office.InfoPath.EventManager EventManager;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public FormCode(IRemoteArgumentArrayContract initArgs) : base(initArgs)
        {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override string PrimaryCookie
        {
            get
            {
                return "XmlForm";
            }
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnStartup()
        {
            // Base startup runs first, then both host objects are fetched by type name and key and
            // cast to their InfoPath types.
            base.OnStartup();
            Application = (Microsoft.Office.InfoPath.Application)base.GetHostObject("Microsoft.Office.InfoPath.Application", "Application");
            EventManager = (Microsoft.Office.InfoPath.EventManager)base.GetHostObject("Microsoft.Office.InfoPath.EventManager", "EventManager");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        protected override void FinishInitialization()
        {
            base.FinishInitialization();
            // The Loading handler is attached before Startup is raised, so Startup subscribers run
            // with it already in place.
            InternalStartup();
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            // Shutdown subscribers run before the base shutdown logic.
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
            base.OnShutdown();
        }

        public void InternalStartup()
        {
            // Each call adds another subscription, so calling it twice would make OnLoading run
            // twice per load.
            EventManager.FormEvents.Loading += new LoadingEventHandler(OnLoading);
        }

        public void OnLoading(object sender, LoadingEventArgs e)
        {
            XPathNavigator root = MainDataSource.CreateNavigator();

            // Stays empty when the ID parameter is absent, which also skips the details link
            // below.
            string partId = string.Empty;
            if (e.InputParameters.ContainsKey("ID"))
            {
                e.InputParameters.TryGetValue("ID", out partId);
                root.SelectSingleNode("/my:myFields/my:HiddenFields/my:PartId", NamespaceManager).SetValue(partId);
            }

            if (!string.IsNullOrEmpty(partId))
            {
                // The ID is inserted unencoded; an ID of 42 gives a link ending in ?ID=42.
                string partDetailsUrl = string.Format("http://portal.example/SitePages/Structure%20Browser.aspx?ID={0}", partId);
                root.SelectSingleNode("/my:myFields/my:PartDetailsUrl", NamespaceManager).SetValue(partDetailsUrl);
            }

            string owner = string.Empty;
            if (e.InputParameters.ContainsKey("Owner"))
            {
                e.InputParameters.TryGetValue("Owner", out owner);
                root.SelectSingleNode("/my:myFields/my:Owner", NamespaceManager).SetValue(owner);
            }

            string partNo = string.Empty;
            if (e.InputParameters.ContainsKey("PartNo"))
            {
                e.InputParameters.TryGetValue("PartNo", out partNo);
                // The field receives the raw value, even an empty one, before the fallback below
                // is applied.
                root.SelectSingleNode("/my:myFields/my:PartNo", NamespaceManager).SetValue(partNo);
            }
            if (string.IsNullOrEmpty(partNo))
            {
                // The fallback feeds only the file name, so a missing PartNo gives "CR - Unknown
                // Part Number - " plus a GUID.
                partNo = "Unknown Part Number";
            }

            // The GUID suffix keeps file names unique even when two requests share a part number,
            // e.g. "CR - 1234 - " followed by a new GUID each time a new form loads; a saved form
            // keeps its file name, so saving it again updates the same file.
            XPathNavigator fileName = root.SelectSingleNode("/my:myFields/my:HiddenFields/my:FileName", NamespaceManager);
            if (string.IsNullOrEmpty(fileName.Value))
            {
                fileName.SetValue(string.Format("CR - {0} - {1}", partNo, Guid.NewGuid()));
            }
        }
    }
}
