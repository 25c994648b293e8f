namespace Teldera.Plugin.DataSource.Boxnet.Properties
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal sealed class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    var temp = new ResourceManager(Strings.Get(977137717), typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap Image1
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139684), resourceCulture); }
        }

        internal static Icon Icon1
        {
            get { return (Icon) ResourceManager.GetObject(Strings.Get(977139707), resourceCulture); }
        }

        internal static Bitmap Image2
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139588), resourceCulture); }
        }

        internal static Bitmap Image3
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977135491), resourceCulture); }
        }

        internal static Bitmap Image4
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139611), resourceCulture); }
        }

        internal static Bitmap Image5
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139630), resourceCulture); }
        }

        internal static Bitmap Image6
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139647), resourceCulture); }
        }

        internal static Icon Icon2
        {
            get { return (Icon) ResourceManager.GetObject(Strings.Get(977139539), resourceCulture); }
        }

        internal static Bitmap Image7
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139548), resourceCulture); }
        }

        internal static Bitmap Image8
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139573), resourceCulture); }
        }

        internal static Bitmap Image9
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139466), resourceCulture); }
        }

        internal static Icon Icon3
        {
            get { return (Icon) ResourceManager.GetObject(Strings.Get(977139481), resourceCulture); }
        }

        internal static Bitmap Image10
        {
            get { return (Bitmap) ResourceManager.GetObject(Strings.Get(977139500), resourceCulture); }
        }

        internal static Icon Icon4
        {
            get { return (Icon) ResourceManager.GetObject(Strings.Get(977126832), resourceCulture); }
        }
    }
}
