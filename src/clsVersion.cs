/*
 * Exposes the library version as a constant string through a static property.
 */
using System;

namespace GartaLix
{
    public class clsVersion
    {
    public static string Version { get { return "2.8"; } }
  }
}
