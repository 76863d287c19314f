// Stand-in for Windows PowerShell's System.Management.Automation.PSSnapIn base class, which
// PowerShell 7 does not have (it has no snap-ins). It holds only the three abstract members that
// SPOCmdlets overrides, so the snap-in class compiles; PowerShell 7 imports the module instead.
namespace System.Management.Automation
{
    public abstract class PSSnapIn
    {
        public abstract string Name { get; }

        public abstract string Vendor { get; }

        public abstract string Description { get; }
    }
}
