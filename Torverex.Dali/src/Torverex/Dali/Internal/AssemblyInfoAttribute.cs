/*
 * Declares an internal attribute taking one string argument, which its constructor discards.
 */
using System;
using System.Resources;

namespace Torverex.Dali.Internal
{
  internal class AssemblyInfoAttribute : Attribute
  {
    public AssemblyInfoAttribute(string str)
    {
    }
  }
}
