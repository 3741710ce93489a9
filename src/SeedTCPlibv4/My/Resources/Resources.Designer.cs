using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SeedTCPlibv4.My.Resources
{
    [DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), HideModuleName, StandardModule]
    internal sealed class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(SeedTCPlibv4.My.Resources.Resources.resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SeedTCPlibv4.Resources", typeof(SeedTCPlibv4.My.Resources.Resources).Assembly);
                    SeedTCPlibv4.My.Resources.Resources.resourceMan = temp;
                }
                return SeedTCPlibv4.My.Resources.Resources.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return SeedTCPlibv4.My.Resources.Resources.resourceCulture;
            }
            set
            {
                SeedTCPlibv4.My.Resources.Resources.resourceCulture = value;
            }
        }
    }
}
