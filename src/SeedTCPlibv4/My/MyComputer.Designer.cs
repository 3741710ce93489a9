using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace SeedTCPlibv4.My
{
    [GeneratedCode("MyTemplate", "10.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
    internal class MyComputer : Microsoft.VisualBasic.Devices.Computer
    {
        [EditorBrowsable(EditorBrowsableState.Never), DebuggerHidden]
        public MyComputer()
            : base()
        {
        }
    }
}
