// Stand-in for the Office tools runtime types of an Outlook add-in (Microsoft.Office.Tools.Outlook):
// the add-in base class and the form region base, manifest and factory. The Outlook stand-in
// (stubs/OutlookHost) plays the runtime: it calls the members marked "stand-in" below.
using System;
using System.Windows.Forms;

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory
    {
        public FormRegionManifest CreateFormRegionManifest()
        {
            return new FormRegionManifest();
        }
    }

    public enum FormRegionType
    {
        Separate,
        Adjoining,
        Replacement,
        ReplaceAll
    }

    public class FormRegionManifest
    {
        public string FormRegionName { get; set; }
        public FormRegionType FormRegionType { get; set; }
        public bool ShowInspectorCompose { get; set; }
        public bool ShowInspectorRead { get; set; } = true;
        public bool ShowReadingPane { get; set; }
    }

    public abstract class OutlookAddInBase
    {
        private IServiceProvider serviceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void InternalStartup()
        {
        }

        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        // stand-in: the host loads the add-in
        public void OnStartup()
        {
            Initialize();
            InternalStartup();
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        // stand-in: the host asks for the ribbon object
        public Microsoft.Office.Core.IRibbonExtensibility RequestRibbonExtensibility()
        {
            return CreateRibbonExtensibilityObject();
        }

        // stand-in: the host unloads the add-in
        public void OnShutdown()
        {
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
        }
    }

    public class FormRegionBase : UserControl
    {
        public FormRegionBase(Factory factory, Microsoft.Office.Interop.Outlook.FormRegion formRegion)
        {
            OutlookFormRegion = formRegion;
        }

        public Microsoft.Office.Interop.Outlook.FormRegion OutlookFormRegion { get; private set; }

        public object OutlookItem
        {
            get { return OutlookFormRegion.Item; }
        }

        public event EventHandler FormRegionShowing;
        public event EventHandler FormRegionClosed;

        // stand-in: the host shows and closes the region with its window
        public void RaiseFormRegionShowing()
        {
            if (FormRegionShowing != null)
            {
                FormRegionShowing(this, EventArgs.Empty);
            }
        }

        public void RaiseFormRegionClosed()
        {
            if (FormRegionClosed != null)
            {
                FormRegionClosed(this, EventArgs.Empty);
            }
        }
    }
}
