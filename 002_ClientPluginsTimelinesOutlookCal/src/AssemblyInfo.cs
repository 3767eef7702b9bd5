using System.Reflection;

// Information about this assembly is defined by the following attributes. 

[assembly: AssemblyTitle("ClientPlugins.Timelines.OutlookCalendar")]
[assembly: AssemblyCompany("Oblatix OÜ")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyProduct("ClientPlugins.Timelines.OutlookCalendar")]
[assembly: AssemblyCopyright("Copyright © OblaTix OÜ 2017. All rights reserved.")]
[assembly: AssemblyTrademark("")]

// The assembly version has following format :
//
// Major.Minor.Build.Revision
//
[assembly: AssemblyVersion("4.3.1.0")]

// The following attributes can be set to control the signing behavior of the assembly
[assembly: AssemblyDelaySign(false)]
