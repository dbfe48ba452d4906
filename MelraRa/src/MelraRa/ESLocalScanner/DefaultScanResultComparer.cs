using System.Collections.Generic;

namespace MelraRa
{
  /// <summary>
  /// One device per MAC, so a scanned copy and a saved copy of the same device count as equal.
  /// </summary>
  public class DefaultScanResultComparer : IEqualityComparer<ScanResult>
  {
    public bool Equals(ScanResult x, ScanResult y) => x?.MAC == y?.MAC;

    public int GetHashCode(ScanResult obj) => obj.MAC?.GetHashCode() ?? 0;
  }
}
