/*
 * Holds a show's content objects as a serializable model for XML persistence, with a fixed
 * human-readable description.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.ContentModel
{
    [Serializable]
    public sealed class PersistentContentModel : PersistentModel
    {
        public override string ModelDescription
        {
            get { return "Content (Sequences, Effects, ActionPad, etc.)"; }
        }

        /// <summary>
        /// Written as a wrapper element, with each list entry as an Object element.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Object")]
        public List<PersistentContentObject> ContentObjects;
    }
}
