/*
 * Attribute that takes one string argument, which its constructor does not store.
 */
using System;

namespace A {
    internal class AssemblyInfoAttribute : Attribute {

        #region Constructors

        public AssemblyInfoAttribute(string str) {
        }

        #endregion
    }
}
