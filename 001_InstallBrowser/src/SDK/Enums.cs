namespace InstallBrowser.SDK
{
    /// <summary>
    /// The cases Item.Execute handles.
    /// </summary>
    public enum ExecType
    {
        Installer,
        MSI,
        InstallInf
    }

    public enum OSType
    {
        Common,
        x86,
        x64
    }

    public enum OSVersion
    {
        WinXP,
        WinVista,
        Win7,
        Win8,
        Win81,
        Win10
    }

    /// <summary>
    /// Declared in ascending order: ZTNetFramework compares the values with &lt;= and &gt;=.
    /// </summary>
    public enum NetFrameworkVersion
    {
        None,
        Net10,
        Net11,
        Net20,
        Net30,
        Net35,
        Net40,
        Net45,
        Net451,
        Net452,
        Net46,
        Net461,
        Net462,
        Net47
    }

    /// <summary>
    /// Starts above NetFrameworkVersion so that DependType can hold the values of both. The 2015
    /// names share one value each, so a VC++ 2015 dependency reaches its SP3 registry check.
    /// </summary>
    public enum VCRedistVersion
    {
        VC2005SP1ATLx86 = 100,
        VC2005SP1ATLx64,
        VC2008SP1MFCx86,
        VC2008SP1MFCx64,
        VC2010SP1x86,
        VC2010SP1x64,
        VC2012SP4x86,
        VC2012SP4x64,
        VC2013x86,
        VC2013x64,
        VC2015x86,
        VC2015x64,
        VC2015SP3x86 = VC2015x86,
        VC2015SP3x64 = VC2015x64,
        VC2017x86,
        VC2017x64
    }

    /// <summary>
    /// Each value equals the VCRedistVersion or NetFrameworkVersion value of the same runtime,
    /// because Item.CheckDepend casts one to the other.
    /// </summary>
    public enum DependType
    {
        None = (int)NetFrameworkVersion.None,
        VC2005x86 = (int)VCRedistVersion.VC2005SP1ATLx86,
        VC2005x64 = (int)VCRedistVersion.VC2005SP1ATLx64,
        VC2008x86 = (int)VCRedistVersion.VC2008SP1MFCx86,
        VC2008x64 = (int)VCRedistVersion.VC2008SP1MFCx64,
        VC2010x86 = (int)VCRedistVersion.VC2010SP1x86,
        VC2010x64 = (int)VCRedistVersion.VC2010SP1x64,
        VC2012x86 = (int)VCRedistVersion.VC2012SP4x86,
        VC2012x64 = (int)VCRedistVersion.VC2012SP4x64,
        VC2013x86 = (int)VCRedistVersion.VC2013x86,
        VC2013x64 = (int)VCRedistVersion.VC2013x64,
        VC2015x86 = (int)VCRedistVersion.VC2015x86,
        VC2015x64 = (int)VCRedistVersion.VC2015x64,
        Net40 = (int)NetFrameworkVersion.Net40,
        Net45 = (int)NetFrameworkVersion.Net45,
        Net451 = (int)NetFrameworkVersion.Net451,
        Net452 = (int)NetFrameworkVersion.Net452,
        Net46 = (int)NetFrameworkVersion.Net46
    }
}
