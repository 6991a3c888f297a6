namespace DominoAddin
{
    partial class MailSecurityFormRegion
    {
        public MailSecurityFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// What Outlook asks for the form region: its manifest, and the region for a mail item.
        /// </summary>
        public partial class MailSecurityFormRegionFactory
        {
            private Microsoft.Office.Tools.Outlook.FormRegionManifest _Manifest;

            public MailSecurityFormRegionFactory()
            {
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                MailSecurityFormRegion.InitializeManifest(this._Manifest, Globals.Factory);
            }

            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get { return this._Manifest; }
            }

            public MailSecurityFormRegion CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                if (!(formRegion.Item is Microsoft.Office.Interop.Outlook.MailItem))
                {
                    return null;
                }
                return new MailSecurityFormRegion(formRegion);
            }
        }
    }
}
