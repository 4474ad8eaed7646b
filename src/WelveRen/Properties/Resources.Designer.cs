namespace WelveRen.Properties
{
    /// <summary>
    /// The program's images, from Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("WelveRen.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap LampGreenOn => (global::System.Drawing.Bitmap)ResourceManager.GetObject("LampGreenOn");

        internal static global::System.Drawing.Bitmap LampRedOn => (global::System.Drawing.Bitmap)ResourceManager.GetObject("LampRedOn");

        internal static global::System.Drawing.Bitmap LampGreyOn => (global::System.Drawing.Bitmap)ResourceManager.GetObject("LampGreyOn");

        internal static global::System.Drawing.Bitmap LampYellowOn => (global::System.Drawing.Bitmap)ResourceManager.GetObject("LampYellowOn");

        internal static global::System.Drawing.Bitmap ObreNixMessengerHeader => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ObreNixMessengerHeader");

        internal static global::System.Drawing.Bitmap GaldetixLogo => (global::System.Drawing.Bitmap)ResourceManager.GetObject("GaldetixLogo");
    }
}
