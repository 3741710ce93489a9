using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SeedTCPlibv4.My
{
    [HideModuleName, DebuggerNonUserCode, StandardModule]
    internal sealed class MySettingsProperty
    {

        [System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
        internal static SeedTCPlibv4.My.MySettings Settings
        {
            get
            {
                return SeedTCPlibv4.My.MySettings.Default;
            }
        }
    }
}
