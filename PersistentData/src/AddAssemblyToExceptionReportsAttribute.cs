using System;

namespace PersistentData
{
  /// <summary>
  /// Set this attribute in AssemblyInfo.cs to include persistent assembly objects 
  /// in exception reports. This information is useful for debugging problems related to outdated database schemas. 
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public class AddAssemblyToExceptionReportsAttribute : Attribute
  {
    /// <summary>
    /// No-argument constructor, so the attribute can be applied as [AddAssemblyToExceptionReports]
    /// with no arguments.
    /// </summary>
    public AddAssemblyToExceptionReportsAttribute()
    {

    }
  }
  
}
