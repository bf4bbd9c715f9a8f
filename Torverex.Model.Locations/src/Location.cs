/*
 * A location kept as a distributed object: the name and the image live in registered properties,
 * so getters and setters read and write those property objects rather than fields.
 */
using Torverex.DistributedData;


namespace Torverex.Model.Locations
{
    public class Location : DistributedObject
    {
        protected readonly IDistributedObjectProperty<string> NameProperty;
        protected IDistributedObjectProperty<LocationImage> ImageProperty;

        public Location(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
            // The name starts as the identifier until Name is set, and the image starts as null.
            NameProperty = RegisterProperty<string>("Name", identifier);
            ImageProperty = RegisterProperty<LocationImage>("Image", null);
        }

        public string Name
        {
            get { return NameProperty.Value; }
            set { NameProperty.Value = value; }
        }

        public LocationImage Image
        {
            get { return ImageProperty.Value; }
            set { ImageProperty.Value = value; }
        }


    }
}
