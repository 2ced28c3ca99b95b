namespace OCSSynchro.Properties
{
    /// <summary>Accès aux ressources de Properties/Resources.resx (ressource OCSSynchro.Properties.Resources).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("OCSSynchro.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap kitwarning
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("kitwarning"); }
        }
    }
}
