/*
 * Holds the single criterion for boot image queries, an optional default flag, where null means
 * the criterion is not set.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.BootImageManagement
{
  [DataContract]
  public class BootImageFilter : AbstractFilter
  {
    #region Properties

    [DataMember]
    public bool? IsDefault { get; set; }

    #endregion

    #region AbstractFilter-Implementation

    //
    // Clear
    //
    public override void Clear()
    {
        IsDefault = null;
    }

    //
    // Equals
    //
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        BootImageFilter otherBootImageFilter = obj as BootImageFilter;
      if (otherBootImageFilter == null)
        {
            return false;
        }
        return otherBootImageFilter.IsDefault == IsDefault;
    }

    // GetHashCode()
    public override int GetHashCode()
    {
        // A nullable with no value hashes to 0, and false also hashes to 0, so an unset filter
        // hashes like IsDefault false even though Equals tells the two apart.
        return IsDefault.GetHashCode();
    }

    //
    // CheckIsValid
    //
    protected override bool CheckIsValid()
    {
        // The filter is valid only when IsDefault holds a value, so a freshly constructed or
        // cleared filter reports invalid.
        return IsDefault != null;
    }

    #endregion


  }

}
