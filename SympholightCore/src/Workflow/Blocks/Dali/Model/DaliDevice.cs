/*
 * Holds a device as a Guid identity plus an editable display name, and converts it to and from an
 * "ID:name" text form through the string constructor and Serialize. Equality, ordering and hashing
 * use only the ID, so renaming a device never changes its identity.
 */
using System;
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    public class DaliDevice : IComparable, ISerializableData
    {
        /// <summary>
        /// Has Guid.Empty as its ID, so it equals any device whose ID is Guid.Empty.
        /// </summary>
        public static readonly DaliDevice Empty = new DaliDevice();

        private DaliDevice()
        {
            this.ID = Guid.Empty;
            this.Name = string.Empty;
        }

        public DaliDevice(string serializedData)
        {
            // The text form is the ID, a colon and the name; only the first colon separates them,
            // so a name that contains a colon is kept whole.
            var data = serializedData.Split(new[] { ':' }, 2);
            if (data.Length != 2)
            {
                throw new ArgumentException("serializedData");
            }

            // Guid.Parse throws when the text before the colon is not a valid Guid.
            this.ID = Guid.Parse(data[0]);
            this.Name = data[1];
        }

        public DaliDevice(Guid id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public Guid ID { get; }
        public string Name { get; set; }

        public int CompareTo(object obj)
        {
            var other = obj as DaliDevice;
            if (other == null)
            {
                // Null or any other type gives -1, which also makes Equals false for them.
                return -1;
            }

            return this.ID.CompareTo(other.ID);
        }

        public override bool Equals(object obj)
        {
            return this.CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }

        public string Serialize()
        {
            // Guid's default text format has no colons, so the constructor reads this back
            // unchanged.
            return this.ID.ToString() + ':' + this.Name;
        }
    }
}
